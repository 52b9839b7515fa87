/*
 * Builds a complete-linkage hierarchical clustering of the given elements in the constructor, and
 * lets callers cut the resulting merge tree at a distance. Every element starts as its own
 * union-find node, and all element pairs are sorted by distance. The closest pair is merged again
 * and again, and each merge is recorded as a Link whose children are the two merged clusters'
 * earlier links. After each merge, pairs that touch the new cluster are rescored as the largest
 * element distance between the two clusters, and the list is re-sorted. GetClusters then walks the
 * links down from the last merge, splitting any link that lies above the threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Recognizer.Clustering
{
    public class CompleteLinkageClustering<T> : IClusteringMethod<T>
    {
        /// <summary>
        /// Merges still pending, kept sorted by ascending distance. Their aID and bID index into
        /// nodes, so they stay the original element positions even after those elements join larger
        /// clusters.
        /// </summary>
        private List<Pair<T>> pairs;
        /// <summary>
        /// One Link for each successful union, in merge order. Pairs are dropped only when both
        /// ends already share a cluster, so after construction the last entry spans every element.
        /// </summary>
        private List<Link<T>> links;
        /// <summary>
        /// One node per input element, at the same index. Only a root node holds the current merged
        /// element list and link.
        /// </summary>
        private List<CLACUnionFind<T>> nodes;

        #region constructor

        public CompleteLinkageClustering(IEnumerable<T> elements, IInterelementDistance<T> distance)
        {
            // Make a vector of nodes
            nodes = new List<CLACUnionFind<T>>();
            // The input is enumerated again through Count and ElementAt, here and in ComputePairs,
            // so it must yield the same order each time for the stored indices to match these
            // nodes.
            for (int i = 0; i < elements.Count(); i++)
            {
                CLACUnionFind<T> node = new CLACUnionFind<T>(new List<T>() { elements.ElementAt(i) });
                nodes.Add(node);
            }

            // Cluster list
            links = new List<Link<T>>();

            // Compute all valid pairs and sort by distance
            pairs = ComputePairs(elements, distance);

            while (pairs.Any())
            {
                // Pop the first pair (minimum distance)
                Pair<T> minPair = pairs.First();
                pairs.RemoveAt(0);
                CLACUnionFind<T> a = nodes[minPair.aID];
                CLACUnionFind<T> b = nodes[minPair.bID];
                // Union records a new Link on the surviving root. It returns false only when both
                // ends already share a root.
                bool unioned = a.Union(b, minPair);

                if (unioned)
                {
                    // This is a root link
                    Link<T> rootLink = a.Find().link;
                    links.Add(rootLink);

                    // Update all remaining links
                    CLACUnionFind<T> clusterA = a.Find();
                    for (int i = 0; i < pairs.Count; i++)
                    {
                        Pair<T> pair = pairs[i];
                        CLACUnionFind<T> pairA = nodes[pair.aID];
                        CLACUnionFind<T> pairB = nodes[pair.bID];
                        // Both ends now lie in one cluster, which includes duplicate pairs between
                        // the two clusters just merged. The pair is removed and i steps back, so
                        // the entry that shifts into this slot is not skipped.
                        if (pairA.IsUnionedWith(pairB))
                        {
                            pairs.RemoveAt(i);
                            i--;
                            continue;
                        }

                        // Complete linkage: the rescored distance is the largest distance between
                        // any element of the merged cluster and any element of the other end's
                        // cluster. Example: merged {p,q} against {r}, with d(p,r)=2 and d(q,r)=5,
                        // gives 5.
                        if (pairA.IsUnionedWith(clusterA))
                        {
                            CLACUnionFind<T> clusterB = pairB.Find();
                            // MinValue is always replaced, because both clusters hold at least one
                            // element.
                            double maxDist = double.MinValue;
                            for (int j = 0; j < clusterA.elements.Count; j++)
                            {
                                T a_dash = clusterA.elements.ElementAt(j);
                                for (int k = 0; k < clusterB.elements.Count; k++)
                                {
                                    T b_dash = clusterB.elements.ElementAt(k);
                                    double dist = distance.Distance(a_dash, b_dash);

                                    if (dist > maxDist)
                                        maxDist = dist;
                                }
                            }

                            pair.dist = maxDist;
                            // Writing the pair back keeps the list entry updated even if Pair<T>
                            // is a value type, where pair would be a copy.
                            pairs[i] = pair;

                            continue;
                        }

                        // Same rescoring with the roles swapped, for pairs whose b end lies in the
                        // merged cluster.
                        if (pairB.IsUnionedWith(clusterA))
                        {
                            CLACUnionFind<T> clusterB = pairA.Find();
                            double maxDist = double.MinValue;
                            for (int j = 0; j < clusterA.elements.Count; j++)
                            {
                                T a_dash = clusterA.elements.ElementAt(j);
                                for (int k = 0; k < clusterB.elements.Count; k++)
                                {
                                    T b_dash = clusterB.elements.ElementAt(k);
                                    double dist = distance.Distance(a_dash, b_dash);

                                    if (dist > maxDist)
                                        maxDist = dist;
                                }
                            }

                            pair.dist = maxDist;
                            pairs[i] = pair;

                            continue;
                        }
                    }

                    // Sort array
                    pairs.Sort(CompareByDistanceAscending);
                }
            }
        }

        #endregion constructor

        #region properties

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers change what GetClusters
        /// walks.
        /// </summary>
        public List<Link<T>> Links
        {
            get
            {
                return this.links;
            }
        }

        #endregion properties

        #region IClusteringMethod<T> Members

        /// <summary>
        /// The argument is ignored. The clusters come from the elements given to the constructor,
        /// cut at threshold 1.
        /// </summary>
        public IEnumerable<IEnumerable<T>> Cluster(IEnumerable<T> elements)
        {
            return GetClusters(1);
        }

        /// <summary>
        /// Starting from the last link, a link whose distance exceeds distThresh is split into its
        /// two children, and a link at or below it becomes one cluster. A null child link means
        /// that side was a single element that was never merged, so its element list is added
        /// directly. Example: a root at 4 with child links at 1 and 3 and threshold 2 yields the
        /// distance-1 cluster, then splits the distance-3 link.
        /// </summary>
        public List<List<T>> GetClusters(double distThresh)
        {
            // With no link there is nothing to cut: each element is its own cluster.
            if (links.Count == 0)
                return nodes.Select(n => n.elements).ToList();

            List<List<T>> clusters = new List<List<T>>();

            Stack<Link<T>> toProcess = new Stack<Link<T>>();
            // The last link is the final merge, so it is the root covering every element.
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
                {
                    clusters.Add(link.elements);
                }
            }

            return clusters;
        }

        #endregion IClusteringMethod<T> Members

        #region methods

        /// <summary>
        /// Maps each element pair to its distance, keyed with the earlier element first. Add throws
        /// if the same pair of values appears twice, as happens when the input contains duplicates.
        /// </summary>
        public Dictionary<KeyValuePair<T, T>, double> ComputeDistances(IEnumerable<T> elements, IInterelementDistance<T> distance)
        {
            Dictionary<KeyValuePair<T, T>, double> computed = new Dictionary<KeyValuePair<T, T>, double>();
            for (int i = 0; i < elements.Count(); i++)
            {
                for (int j = i + 1; j < elements.Count(); j++)
                {
                    double tmpDist = distance.Distance(elements.ElementAt(i), elements.ElementAt(j));
                    
                    KeyValuePair<T, T> pair = new KeyValuePair<T, T>(elements.ElementAt(i), elements.ElementAt(j));
                    computed.Add(pair, tmpDist);
                }
            }
            return computed;
        }

        /// <summary>
        /// Produces each index pair i&lt;j once, so n elements give n(n-1)/2 pairs, sorted so that
        /// the closest pair comes first.
        /// </summary>
        public List<Pair<T>> ComputePairs(IEnumerable<T> elements, IInterelementDistance<T> distance)
        {
            List<Pair<T>> computed = new List<Pair<T>>();
            for (int i = 0; i < elements.Count(); i++)
            {
                T first = elements.ElementAt(i);
                for (int j = i + 1; j < elements.Count(); j++)
                {
                    T second = elements.ElementAt(j);
                    double dist = distance.Distance(first, second);
                    Pair<T> pair = new Pair<T>(first, second, i, j, dist);
                    computed.Add(pair);
                }
            }

            // Sort array
            computed.Sort(CompareByDistanceAscending);

            return computed;
        }

        #endregion methods

        #region Comparers

        /// <summary>
        /// Equal distances compare as 0, and List.Sort is not stable, so tied pairs may come out in
        /// any order.
        /// </summary>
        private static int CompareByDistanceAscending(Pair<T> a, Pair<T> b)
        {
            if (a.dist == b.dist)
                return 0;
            else if (a.dist > b.dist)
                return 1;
            else
                return -1;
        }

        #endregion
    }

    /// <summary>
    /// Union-find node that, at a root, also carries the cluster's elements and the Link describing
    /// how that cluster was built.
    /// </summary>
    public class CLACUnionFind<T>
    {
        #region data

        private CLACUnionFind<T> parent;
        private uint rank;
        /// <summary>
        /// Meaningful only on a root: Union replaces the root's list and leaves absorbed nodes
        /// holding their old lists.
        /// </summary>
        public List<T> elements;
        /// <summary>
        /// Null until this node becomes the root of a merge, which is how GetClusters recognises a
        /// single-element side.
        /// </summary>
        public Link<T> link;
        public T seed;

        #endregion data

        #region constructor

        /// <summary>
        /// The list must be non-empty, because First throws on an empty one. The node starts as its
        /// own root with rank 0.
        /// </summary>
        public CLACUnionFind(List<T> elements)
        {
            this.parent = this;
            this.elements = elements;
            link = null;
            seed = elements.First();
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Recursive find with path compression: each node on the way is pointed straight at the
        /// root, which is then returned. A root returns itself.
        /// </summary>
        public CLACUnionFind<T> Find()
        {
            if (this.parent != this)
                this.parent = parent.Find();
            return parent;
        }

        public bool IsUnionedWith(CLACUnionFind<T> other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            CLACUnionFind<T> left = this.Find();
            CLACUnionFind<T> right = other.Find();

            return left == right;
        }

        /// <summary>
        /// Merges the two roots and returns true, or returns false when they are already one root.
        /// The surviving root gets a merged list with its own elements first, plus a new Link. The
        /// absorbed cluster's link and elements are always passed as the Link's first child, and
        /// the pair's endpoints are ordered to match.
        /// </summary>
        public bool Union(CLACUnionFind<T> other, Pair<T> pair)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            CLACUnionFind<T> left = this.Find();
            CLACUnionFind<T> right = other.Find();
            if (left == right)
                return false;
            else if (left.rank > right.rank)
            {
                // Here the left root is attached under the right one, so right survives and its
                // rank grows by left's rank.
                left.parent = right;
                
                List<T> allElements = new List<T>();
                allElements.AddRange(right.elements);
                allElements.AddRange(left.elements);

                Link<T> newRootLink = new Link<T>(left.link, right.link, left.elements, right.elements, allElements, pair.dist, pair.a, pair.b);

                right.elements = allElements;
                right.link = newRootLink;
                right.rank += left.rank;
            }
            else if (left.rank < right.rank)
            {
                right.parent = left;

                List<T> allElements = new List<T>();
                allElements.AddRange(left.elements);
                allElements.AddRange(right.elements);

                Link<T> newRootLink = new Link<T>(right.link, left.link, right.elements, left.elements, allElements, pair.dist, pair.b, pair.a);

                left.elements = allElements;
                left.link = newRootLink;
                left.rank += right.rank;
            }
            else
            {
                // Equal ranks: left survives and its rank rises by one. For example, two
                // singletons at rank 0 give a root at rank 1.
                right.parent = left;
                left.rank++;

                List<T> allElements = new List<T>();
                allElements.AddRange(left.elements);
                allElements.AddRange(right.elements);

                Link<T> newRootLink = new Link<T>(right.link, left.link, right.elements, left.elements, allElements, pair.dist, pair.b, pair.a);

                left.elements = allElements;
                left.link = newRootLink;
            }

            return true;
        }

        #endregion methods
    }
}
