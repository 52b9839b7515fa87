using System.Collections.Generic;

namespace Recognizer.Filters
{
    /// <summary>
    /// point filter - zero phase filters
    /// </summary>
    public interface IPointsFilter
    {
        /// <summary>
        /// Returns a filtered copy of the point list, with no phase shift.
        /// </summary>
        IList<Point> Filter(IList<Point> points);
    }

    /// <summary>
    /// 1D filter, zero phase
    /// </summary>
    public interface IValuesFilter
    {
        /// <summary>
        /// Filters a 1D sequence, with no phase shift, into a new array.
        /// </summary>
        double[] Filter(IList<double> values);
    }
}
