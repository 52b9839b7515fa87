/* Stand-in for the trained text/non-text stroke classifiers GalsazaDll.dll, FAGalsazaDll.dll,
   GalsazaTntClassifier.dll and TNT-FA1.1_norm\GalsazaTNTEngine.dll. Built once per library:
   -DWITH_DICTIONARY gives Init(dictionary, threshold), -DWITH_METHOD Init(method, threshold),
   neither Init(threshold); -DWITH_TIMES gives Classify the pen-up lengths argument.
   A stroke is labelled 1 (shape) when the diagonal of its bounding box is larger than threshold
   times the median diagonal of all strokes, else 0 (text). */
#include <stdlib.h>

typedef struct { int x, y; } point;

static double threshold = 1;
static int *labels = NULL;

#if defined(WITH_DICTIONARY)
void Init(const char *dictionary, double thresh) { threshold = thresh; }
#elif defined(WITH_METHOD)
void Init(int method, double thresh) { threshold = thresh; }
#else
void Init(double thresh) { threshold = thresh; }
#endif

static int compare(const void *a, const void *b)
{
    double d = *(const double *)a - *(const double *)b;
    return (d > 0) - (d < 0);
}

#ifdef WITH_TIMES
void Classify(const point *points, const int *strokeStarts, const int *penUp, int strokeCount, int **result)
#else
void Classify(const point *points, const int *strokeStarts, int strokeCount, int **result)
#endif
{
    double *diagonals = malloc(sizeof(double) * (strokeCount > 0 ? strokeCount : 1));
    double *sorted = malloc(sizeof(double) * (strokeCount > 0 ? strokeCount : 1));
    labels = realloc(labels, sizeof(int) * (strokeCount > 0 ? strokeCount : 1));
    for (int s = 0; s < strokeCount; s++)
    {
        int minX = points[strokeStarts[s]].x, maxX = minX, minY = points[strokeStarts[s]].y, maxY = minY;
        for (int i = strokeStarts[s]; i < strokeStarts[s + 1]; i++)
        {
            if (points[i].x < minX) minX = points[i].x;
            if (points[i].x > maxX) maxX = points[i].x;
            if (points[i].y < minY) minY = points[i].y;
            if (points[i].y > maxY) maxY = points[i].y;
        }
        double w = maxX - minX, h = maxY - minY;
        diagonals[s] = sorted[s] = w * w + h * h;
    }
    qsort(sorted, strokeCount, sizeof(double), compare);
    /* squared diagonals: compare against the squared threshold */
    double median = strokeCount > 0 ? sorted[strokeCount / 2] : 0;
    for (int s = 0; s < strokeCount; s++)
        labels[s] = diagonals[s] > threshold * threshold * median ? 1 : 0;
    free(diagonals);
    free(sorted);
    *result = labels;
}

void Done(void)
{
    free(labels);
    labels = NULL;
}
