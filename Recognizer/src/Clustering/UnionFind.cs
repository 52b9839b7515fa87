using System;

namespace Recognizer.Clustering
{
    /// <summary>
    /// Disjoint-set node for one stroke; the root of each set holds the smallest and largest value
    /// of all its members.
    /// </summary>
    public class UnionFind
    {
        // Parent node in set
        private UnionFind parent;
        // Rank of node
        private UInt32 rank; // number of children
        // data stored at every node 
        public int index; // we only need to know which stroke it is. Stroke can be found in a list using this index. Warning: The stroke must not have moved in the list.
        /// <summary>
        /// Only the root's min and max cover the whole cluster; a non-root node keeps a stale range
        /// once merged.
        /// </summary>
        public double min;
        public double max;

        public UnionFind(int index, double value)
        {
            this.parent = this;
            this.index = index;
            this.min = value; // The min we use when comparing cluster distances.
            this.max = value; // Max can be used for other calculations like diagonal length etc
        }

        /// <summary>
        /// Path compression: every node visited is repointed straight at the root, so later lookups
        /// are shorter.
        /// </summary>
        public UnionFind Find()
        {
            if (this.parent != this)
            {
                this.parent = this.parent.Find();
            }
            return this.parent;
        }

        public bool IsUnionedWith(UnionFind other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return this.Find() == other.Find(); // are they unioned with each other
        }

        public bool Union(UnionFind other)
        {

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            UnionFind r1 = this.Find(); // this
            UnionFind r2 = other.Find(); // other

            // Returning false lets callers tell a real merge from a pair that was already joined.
            if (r1 == r2) // If they are already in the same cluster (Equivalence class) - return - nothing to do.
            {
                return false;
            }

            // Hanging the lower-rank root under the higher one keeps trees shallow; the surviving
            // root absorbs the other's range.
            if (r1.rank < r2.rank) // If r2 has more children than r1.
            {
                r1.parent = r2; // Make r2 parent.
                if (r1.min < r2.min) // Choose the smallest value as min.
                {
                    r2.min = r1.min;
                }
                if (r1.max > r2.max) // Choose the largest value as max.
                {
                    r2.max = r1.max;
                }
            }
            else if (r1.rank > r2.rank) // if r1 has more children than r2.
            {
                r2.parent = r1; // Make r1 parent.
                if (r2.min < r1.min)
                {
                    r1.min = r2.min;
                }
                if (r2.max > r1.max)
                {
                    r1.max = r2.max;
                }
            }
            else // If in do not have "more children"...
            {
                // With equal ranks either root may win, but the winner's rank must grow by one.
                // Example: ranges [2,5] and [4,9] merge into [2,9].
                r2.parent = r1; // Make r1 parent.
                r1.rank++; // Increment the number of children we have.
                if (r2.min < r1.min) // Choose the smallest value as min.
                {
                    r1.min = r2.min;
                }
                if (r2.max > r1.max) // Choose the largest value as max.
                {
                    r1.max = r2.max;
                }
            }
            return true;
        }
    }
}
