/*
 * Declares a generic clustering contract with thresholded cluster retrieval and links, plus a
 * pairwise element distance contract.
 */
using System.Collections.Generic;
using Recognizer.Distance;

namespace Recognizer.Clustering
{
    public interface IClusteringMethod<T>
    {
        IEnumerable<IEnumerable<T>> Cluster(IEnumerable<T> elements);
        /// <summary>
        /// Returns clusters cut at the given distance threshold.
        /// </summary>
        List<List<T>> GetClusters(double distThresh);
        List<Link<T>> Links { get;  }
    }

    public interface IInterelementDistance<T>
    {
        double Distance(T a, T b);
    }

}
