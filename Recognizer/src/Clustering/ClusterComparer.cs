/*
 * Treats two stroke lists as equal when they have the same count and every stroke in the first has
 * a stroke with the same Id somewhere in the second, so order does not matter. The hash is only
 * the count, which equal lists always share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Recognizer.Clustering
{
    public class ClusterComparer : IEqualityComparer<List<Stroke>>
    {
        public bool Equals(List<Stroke> a, List<Stroke> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            foreach (var stroke in a)
            {
                var found = false;
                foreach (var stroke2 in b)
                {
                    if (stroke2.Id == stroke.Id)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        public int GetHashCode(List<Stroke> obj)
        {
            // Using only the count keeps the hash consistent with Equals whatever the order of the
            // strokes, at the cost of many lists sharing a bucket.
            return obj == null ? 0 : obj.Count;
        }
    }
}
