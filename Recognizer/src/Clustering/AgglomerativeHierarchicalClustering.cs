/*
 * Groups elements bottom-up, starting with one cluster per element and merging the closest pair of
 * clusters on each pass. It stops when the cluster count falls to ClustersCount or when even the
 * closest pair is farther apart than SeparationDistance. The injected set-distance method is asked
 * for every pair of clusters on every pass.
 */
using System.Collections.Generic;
using System.Linq;

namespace Recognizer.Clustering
{
    public class AgglomerativeHierarchicalClustering<T> : IClusteringMethod<T>
    {
        protected Distance.SetsDistance.ISetsDistance<T> clustersDistanceMethod;

        public readonly int ClustersCount; // final number of clusters
        public readonly double SeparationDistance; // higher dist value represent the two elements separated from the same cluster

        public AgglomerativeHierarchicalClustering(Distance.SetsDistance.ISetsDistance<T> clustersDistanceMethod, int clustersCount, double separationDistance)
        {
            this.clustersDistanceMethod = clustersDistanceMethod;
            this.ClustersCount = clustersCount;
            this.SeparationDistance = separationDistance;
        }

        public IEnumerable<IEnumerable<T>> Cluster(IEnumerable<T> elements)
        {
            var clusters = new List<List<T>>();

            // initially each item is a cluster
            foreach (var item in elements)
            {
                clusters.Add(new List<T>());
                clusters.Last().Add(item);
            }

            // For example, 5 elements with ClustersCount 2 allow at most 3 merges; with no
            // elements the loop never runs.
            while (clusters.Count > ClustersCount)
            {
                // find minimal distance between clusters
                var distMin = double.MaxValue;
                int mergeInd1 = 0, mergeInd2 = 0;

                for (int i = 0; i < clusters.Count - 1; ++i)
                {
                    for (int j = i + 1; j < clusters.Count; ++j)
                    {
                        var d = clustersDistanceMethod.Distance(clusters[i], clusters[j]);
                        // On ties the strict comparison keeps the first pair found, which is the
                        // one with the lowest i and then the lowest j.
                        if (d < distMin)
                        {
                            distMin = d;
                            mergeInd1 = i;
                            mergeInd2 = j;
                        }
                    }
                }

                // A distance exactly equal to SeparationDistance still merges; only a strictly
                // greater distance stops clustering early.
                if (distMin > SeparationDistance)
                {
                    break;
                }

                // merge two clusters
                clusters[mergeInd1].AddRange(clusters[mergeInd2]);
                // mergeInd2 is always greater than mergeInd1, so removing it leaves the merged
                // cluster at its index.
                clusters.RemoveAt(mergeInd2);
            }

            return clusters.Select(c => c.AsEnumerable());
        }

        public List<Link<T>> Links
        {
            get { return null; }
        }

        public List<List<T>> GetClusters(double distThresh)
        {return null;
        }

    } // class
}
