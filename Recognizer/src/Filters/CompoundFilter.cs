/*
 * Chains point filters into one, running them in the given order so each filter receives the
 * previous filter's output.
 */
using System.Collections.Generic;
using System.Linq;

namespace Recognizer.Filters
{
    public class CompoundFilter : IPointsFilter
    {
        readonly IPointsFilter[] filters;

        public CompoundFilter(params IPointsFilter[] filters)
            : this(filters.AsEnumerable())
        {
        }

        public CompoundFilter(IEnumerable<IPointsFilter> filters)
        {
            // The sequence is copied to an array once, so later changes to the passed collection
            // don't alter the chain.
            this.filters = filters.ToArray();
        }

        public IList<Point> Filter(IList<Point> points)
        {
            foreach (var filter in filters)
                points = filter.Filter(points);
            return points;
        }
    }
}
