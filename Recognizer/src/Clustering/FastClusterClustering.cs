/*
 * Builds an agglomerative clustering tree over a sequence of elements and cuts it into flat
 * clusters. The constructor fills a symmetric distance matrix using the supplied inter-element
 * distance and passes it to FastCluster.Cluster. It then turns each returned merge into a Link
 * that holds both children, the merged elements and the merge distance. GetClusters walks down
 * from the last merge and splits every link whose distance exceeds the threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Recognizer.Clustering;

namespace Recognizer.Clustering
{
    /// <summary>
    /// Agglomerative clustering implemented using fast algorithm implemented in C.
    /// </summary>
    class FastClusterClustering<T> : IClusteringMethod<T>
    {
        private List<Link<T>> links;
        private FastCluster.method_codes method;

        public List<Link<T>> Links
        {
            get { return links; }
        }

        public FastClusterClustering(IEnumerable<T> elements, IInterelementDistance<T> distance, FastCluster.method_codes method)
        {
            this.method = method;

            this.links = new List<Link<T>>();
            // Indices 0..n-1 hold one single-element Link per input element. Merge i is appended
            // at index n+i, so ind1 and ind2 of later merges can point to earlier merges.
            List<Link<T>> tmp = new List<Link<T>>();

            foreach (T el in elements)
            {
                List<T> elements_tmp = new List<T>();
                elements_tmp.Add(el);
                Link<T> link = new Link<T>(null, null, null, null, elements_tmp, 0, default(T), default(T));
                tmp.Add(link);
            }


            double[,] distances = ComputeDistances(elements, distance);
            List<FastCluster.FastLink> clustering = FastCluster.Cluster(distances, method);

            for (int i = 0; i < clustering.Count; i++)
            {
                FastCluster.FastLink fastLink = clustering[i];

                Link<T> leftLink = tmp[fastLink.ind1];
                Link<T> rightLink = tmp[fastLink.ind2];

                List<T> elements_tmp = new List<T>();
                elements_tmp.AddRange(leftLink.elements);
                elements_tmp.AddRange(rightLink.elements);

                // The ind values index tmp, while idx1 and idx2 index the input sequence, so
                // elements must enumerate in the same order every time it is read.
                Link<T> link = new Link<T>(leftLink, rightLink, leftLink.elements, rightLink.elements, elements_tmp, fastLink.dist, elements.ElementAt(fastLink.idx1), elements.ElementAt(fastLink.idx2));

                tmp.Add(link);
                // Only merges go into links, in the order they are returned, so its last entry is
                // the root.
                links.Add(link);


            }
        }

        public double[,] ComputeDistances(IEnumerable<T> elements, IInterelementDistance<T> distance)
        {
            int count = elements.Count();
            double[,] distances = new double[count, count];
            for (int i = 0; i < count; i++)
            {
                // Only the upper triangle is computed and then mirrored, giving n(n-1)/2 distance
                // calls. The diagonal stays 0.
                for (int j = i + 1; j < elements.Count(); j++)
                {
                    double dist = distance.Distance(elements.ElementAt(i), elements.ElementAt(j));
                    distances[i, j] = dist;
                    distances[j, i] = dist;
                }
            }
            return distances;
        }


        #region IClusteringMethod<T> Members

        public IEnumerable<IEnumerable<T>> Cluster(IEnumerable<T> elements)
        {
            // The argument is not read. The clusters come from the tree built in the constructor,
            // cut at threshold 1.
            return GetClusters(1);
        }

        public List<List<T>> GetClusters(double distThresh)
        {
            List<List<T>> clusters = new List<List<T>>();

            Stack<Link<T>> tmp = new Stack<Link<T>>();
            // With fewer than two elements links is empty and Last throws. Example: merges {a,b}
            // at 0.5 and {a,b,c} at 2.0 with threshold 1 give [a,b] and [c].
            tmp.Push(links.Last());

            while (tmp.Count > 0)
            {
                Link<T> link = tmp.Pop();

                if (link.distance > distThresh)
                {
                    if (link.leftLink != null)
                        tmp.Push(link.leftLink);
                    else
                        clusters.Add(link.leftElements);

                    if (link.rightLink != null)
                        tmp.Push(link.rightLink);
                    else
                        clusters.Add(link.rightElements);
                }
                else
                    clusters.Add(link.elements);

            }

            return clusters;
        }

        #endregion
    }
}
