using System.Linq;
using Recognizer.Filters;

namespace Recognizer.StrokesFilters
{
    /// <summary>
    /// Passes the points of every stroke through a points filter; the new strokes keep the Id and
    /// fields of the old ones.
    /// </summary>
    public class StrokesPointsFilter : IStrokesFilter
    {
        private IPointsFilter pointsFilter;

        public StrokesPointsFilter(IPointsFilter pointsFilter)
        {
            this.pointsFilter = pointsFilter;
        }

        public Strokes Filter(Strokes strokes)
        {
            return new Strokes(strokes.Select(s =>
            {
                Stroke filtered = s.Clone(true);
                filtered.Points.Clear();
                filtered.Points.AddRange(pointsFilter.Filter(s.Points));
                return filtered;
            }));
        }
    }
}
