/* Stand-in for the native hierarchical clustering library "clac" that FastCluster calls.
   CSCLAC(method, n, D) takes the condensed distances D (pairs (0,1), (0,2), ..., (n-2,n-1)) and
   returns n-1 merges. A merge joins the clusters ind1 and ind2 (0..n-1 are the elements, n+k is
   the cluster made by merge k) at distance dist; idx1 and idx2 are the closest pair of elements
   across the two. Distances between clusters follow the Lance-Williams update of the method;
   Ward, centroid and median work on squared distances and report their square roots. */
#include <float.h>
#include <math.h>
#include <stdlib.h>

typedef struct { int ind1; int ind2; double dist; int idx1; int idx2; } merge;

enum { SINGLE, COMPLETE, AVERAGE, WEIGHTED, WARD, CENTROID, MEDIAN };

static merge *merges = NULL;

merge *CSCLAC(int method, int n, const double *condensed)
{
    int squared = method == WARD || method == CENTROID || method == MEDIAN;
    double *d = malloc(sizeof(double) * n * n);   /* distances between active clusters */
    double *e = malloc(sizeof(double) * n * n);   /* distances between elements */
    int *id = malloc(sizeof(int) * n);            /* cluster id of each active slot, -1 when merged */
    int *size = malloc(sizeof(int) * n);
    int *owner = malloc(sizeof(int) * n);         /* slot holding each element */
    merges = realloc(merges, sizeof(merge) * (n > 1 ? n - 1 : 1));

    for (int i = 0, c = 0; i < n; i++)
    {
        id[i] = i;
        size[i] = 1;
        owner[i] = i;
        d[i * n + i] = e[i * n + i] = 0;
        for (int j = i + 1; j < n; j++, c++)
        {
            e[i * n + j] = e[j * n + i] = condensed[c];
            d[i * n + j] = d[j * n + i] = squared ? condensed[c] * condensed[c] : condensed[c];
        }
    }

    for (int k = 0; k < n - 1; k++)
    {
        int a = -1, b = -1;
        for (int i = 0; i < n; i++)
            for (int j = i + 1; j < n; j++)
                if (id[i] >= 0 && id[j] >= 0 && (a < 0 || d[i * n + j] < d[a * n + b]))
                {
                    a = i;
                    b = j;
                }

        merge *m = &merges[k];
        m->ind1 = id[a];
        m->ind2 = id[b];
        m->dist = squared ? sqrt(d[a * n + b]) : d[a * n + b];
        m->idx1 = m->idx2 = -1;
        for (int x = 0; x < n; x++)
            for (int y = 0; y < n; y++)
                if (owner[x] == a && owner[y] == b && (m->idx1 < 0 || e[x * n + y] < e[m->idx1 * n + m->idx2]))
                {
                    m->idx1 = x;
                    m->idx2 = y;
                }

        double dab = d[a * n + b];
        for (int i = 0; i < n; i++)
        {
            if (id[i] < 0 || i == a || i == b)
                continue;
            double dai = d[a * n + i], dbi = d[b * n + i], na = size[a], nb = size[b], ni = size[i], v;
            switch (method)
            {
                case SINGLE: v = fmin(dai, dbi); break;
                case COMPLETE: v = fmax(dai, dbi); break;
                case AVERAGE: v = (na * dai + nb * dbi) / (na + nb); break;
                case WEIGHTED: v = (dai + dbi) / 2; break;
                case WARD: v = ((na + ni) * dai + (nb + ni) * dbi - ni * dab) / (na + nb + ni); break;
                case CENTROID: v = (na * dai + nb * dbi) / (na + nb) - na * nb * dab / ((na + nb) * (na + nb)); break;
                default: v = (dai + dbi) / 2 - dab / 4; break;
            }
            d[a * n + i] = d[i * n + a] = v;
        }
        for (int x = 0; x < n; x++)
            if (owner[x] == b)
                owner[x] = a;
        size[a] += size[b];
        id[a] = n + k;
        id[b] = -1;
    }

    free(d);
    free(e);
    free(id);
    free(size);
    free(owner);
    return merges;
}
