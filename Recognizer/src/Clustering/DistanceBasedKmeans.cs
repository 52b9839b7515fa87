/*
 * Groups elements into at most ClustersCount clusters using only a pairwise distance, where each
 * center is always one of the elements. Cluster picks starting centers farthest-first. It then
 * alternates two steps: AssignSamples fills one list per center with the elements nearest to it,
 * and RecountCenters replaces each center with the member whose summed distance to the rest of its
 * cluster is smallest. The cluster lists and the center array stay index-aligned throughout, so
 * empty clusters are removed from both before recounting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Recognizer.Distance;

namespace Recognizer.Clustering
{
    public class DistanceBasedKmeans<T> : IClusteringMethod<T>
    {
        /// <summary>
        /// Upper bound on the number of clusters. Fewer come back when there are fewer elements or
        /// when clusters empty out, and a value of zero or less yields no clusters.
        /// </summary>
        public readonly int ClustersCount;
        protected IDistance<T> clustersDistanceMethod;

        public DistanceBasedKmeans(IDistance<T> clustersDistanceMethod, int clustersCount)
        {
            this.clustersDistanceMethod = clustersDistanceMethod;
            ClustersCount = clustersCount;
        }

        /// <summary>
        /// Assigns <paramref name="elements"/> to closest cluster's center and puts it in the list. 
        /// </summary>
        /// <param name="elements"> Elements to Assign </param>
        /// <param name="centers"> Centers to assign elements to </param>
        /// <param name="clusters"> Lists of clustered elements to place new members in. </param>
        private void AssignSamples(IEnumerable<T> elements, T[] centers, List<List<T>> clusters)
        {
            //cleans the clusters
            for (int i = 0; i < clusters.Count; i++)
                clusters[i].Clear();

            foreach (var element in elements)
            {
                double minDist = Double.MaxValue;
                int minI = 0;

                for (int i = 0; i < centers.Length; i++)
                {
                    double dist = clustersDistanceMethod.Distance(element, centers[i]);

                    // The strict comparison keeps the earliest center on ties. An element whose
                    // every distance is Double.MaxValue or NaN falls into cluster 0.
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minI = i;
                    }
                }

                clusters[minI].Add(element);
            }
        }

        // Gets the new center
        private T[] RecountCenters(List<List<T>> clusters, T[] centers)
        {
            // Copy of the centers taken before they are overwritten in place, returned so the
            // caller can detect convergence.
            T[] oldCenters = new T[centers.Length];
            for (int i = 0; i < centers.Length; i++)
                oldCenters[i] = centers[i];

            for (int i = 0; i < clusters.Count; i++)
            {
                double minDistAvg = Double.MaxValue;
                int minI = 0;
                // Medoid search: picks the member with the smallest summed distance to all members
                // of its cluster. For example, on a line with points 1, 2 and 10, the sums are 10,
                // 9 and 17, so 2 becomes the center. The cost is quadratic in cluster size.
                for (int j = 0; j < clusters[i].Count; j++)
                {
                    double distAvg = 0;
                    for (int k = 0; k < clusters[i].Count; k++)
                        distAvg += clustersDistanceMethod.Distance(clusters[i][j], clusters[i][k]);

                    if (distAvg < minDistAvg)
                    {
                        minDistAvg = distAvg;
                        minI = j;
                    }
                }

                // Requires a non-empty cluster, otherwise index 0 is out of range; Cluster removes
                // empty clusters beforehand.
                centers[i] = clusters[i][minI];
            }

            return oldCenters;

        }

        /// <summary>
        /// Starts from distinct elements chosen furthest first (the first element, then each time
        /// the element furthest from the chosen ones) and repeats assigning and recounting until
        /// the centers stay or 100 rounds pass. Clusters left empty are dropped.
        /// </summary>
        public IEnumerable<IEnumerable<T>> Cluster(IEnumerable<T> elements)
        {
            List<T> samples = new List<T>(elements);
            List<T> centers = new List<T>();
            List<int> chosen = new List<int>();
            while (chosen.Count < Math.Min(ClustersCount, samples.Count))
            {
                int furthest = 0;
                double furthestDist = -1;
                // This loop is skipped while nothing is chosen, so the first sample becomes the
                // first center. Because furthestDist starts at -1, an unchosen sample at distance
                // zero can still be picked, so indices stay distinct even among duplicate values.
                for (int i = 0; i < samples.Count && chosen.Count > 0; i++)
                {
                    double dist = chosen.Min(c => clustersDistanceMethod.Distance(samples[i], samples[c]));
                    if (!chosen.Contains(i) && dist > furthestDist)
                    {
                        furthestDist = dist;
                        furthest = i;
                    }
                }
                chosen.Add(furthest);
                centers.Add(samples[furthest]);
            }

            List<List<T>> clusters = centers.Select(c => new List<T>()).ToList();
            for (int round = 0; round < 100 && centers.Count > 0; round++)
            {
                AssignSamples(samples, centers.ToArray(), clusters);
                // Walks backwards so that removals don't shift indices still to be checked,
                // keeping clusters and centers aligned.
                for (int i = clusters.Count - 1; i >= 0; i--)
                    if (clusters[i].Count == 0)
                    {
                        clusters.RemoveAt(i);
                        centers.RemoveAt(i);
                    }
                T[] newCenters = centers.ToArray();
                T[] oldCenters = RecountCenters(clusters, newCenters);
                centers = newCenters.ToList();
                // Uses the default equality of T, so reference types compare by identity unless
                // Equals is overridden. The returned clusters come from the last assignment, made
                // before this recount.
                if (oldCenters.SequenceEqual(newCenters))
                    break;
            }
            return clusters;
        }

        public List<Link<T>> Links
        {
            get {return null; } 
        }

        public List<List<T>> GetClusters(double distThresh)
        {
            return null;
        }
    }
}
