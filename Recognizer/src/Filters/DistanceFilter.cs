using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Recognizer.Distance;

namespace Recognizer.Filters
{
    /// <summary>
    /// Pass only points that have given distance.
    /// </summary>
    public class DistanceFilter : IPointsFilter
    {
        readonly int distanceThreshold;
        readonly IPointsDistance distanceFunc;

        /// <summary>
        /// Returns a sequence in which all consecutive points have the given distance.
        /// </summary>
        /// <param name="distanceThreshold">Min distance between points in the returned sequence.</param>
        /// <param name="distanceFunc">Distance function used to decide the distance between two points.</param>
        public DistanceFilter(int distanceThreshold, IPointsDistance distanceFunc)
        {
            this.distanceThreshold = distanceThreshold;
            this.distanceFunc = distanceFunc;
        }

        #region IFilter Members
        public IList<Point> Filter(IList<Point> points)
        {
            // Each point is compared with the last kept point, not its raw predecessor, so slow
            // drifts still keep a point once per threshold distance. The first point is always
            // kept.
            List<Point> filteredPoints = new List<Point>(points.Count);
            if (points.Count > 0)
            {
                filteredPoints.Add(points[0]);

                for (int i = 1; i < points.Count; i++)
                {
                    if (distanceFunc.Distance(filteredPoints.Last(), points[i]) >= distanceThreshold)
                    {
                        filteredPoints.Add(points[i]);
                    }
                }
            }
            return filteredPoints;
        }
        #endregion
    }
}
