using System.Collections.Generic;
using System.Linq;

namespace Recognizer.Clustering
{
    /// <summary>
    /// Single linkage: clusters merge in the order of their closest pair of elements.
    /// </summary>
    public class SingleLinkageClustering<T> : IClusteringMethod<T>
    {
        private List<Link<T>> links = new List<Link<T>>();
        // one list per element, handed out when there is no link to cut
        private List<List<T>> singletons;

        public SingleLinkageClustering(IEnumerable<T> elements, IInterelementDistance<T> distance)
        {
            List<T> list = elements.ToList();
            List<CLACUnionFind<T>> nodes = list.Select(e => new CLACUnionFind<T>(new List<T>() { e })).ToList();
            singletons = nodes.Select(n => n.elements).ToList();

            List<Pair<T>> pairs = new List<Pair<T>>();
            for (int i = 0; i < list.Count; i++)
                for (int j = i + 1; j < list.Count; j++)
                    pairs.Add(new Pair<T>(list[i], list[j], i, j, distance.Distance(list[i], list[j])));
            // a stable sort keeps ties in the order of the elements
            foreach (Pair<T> pair in pairs.OrderBy(p => p.dist))
            {
                if (nodes[pair.aID].Union(nodes[pair.bID], pair))
                    links.Add(nodes[pair.aID].Find().link);
            }
        }

        public List<Link<T>> Links
        {
            get { return links; }
        }

        public IEnumerable<IEnumerable<T>> Cluster(IEnumerable<T> elements)
        {
            return GetClusters(1);
        }

        /// <summary>
        /// Cuts the dendrogram at the threshold; the same cluster always comes as the same list.
        /// </summary>
        public List<List<T>> GetClusters(double distThresh)
        {
            if (links.Count == 0)
                return new List<List<T>>(singletons);

            List<List<T>> clusters = new List<List<T>>();
            Stack<Link<T>> toProcess = new Stack<Link<T>>();
            toProcess.Push(links.Last());
            while (toProcess.Count > 0)
            {
                Link<T> link = toProcess.Pop();
                if (link.distance > distThresh)
                {
                    if (link.leftLink != null)
                        toProcess.Push(link.leftLink);
                    else
                        clusters.Add(link.leftElements);
                    if (link.rightLink != null)
                        toProcess.Push(link.rightLink);
                    else
                        clusters.Add(link.rightElements);
                }
                else
                    clusters.Add(link.elements);
            }
            return clusters;
        }
    }
}
