using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Recognizer.Filters
{
    /// <summary>
    /// Removes points figure orientation noise from the sequence. Returns the original sequence if no orientation noise is found.
    /// </summary>
    public class OrientationFilter : IPointsFilter
    {
        /// <summary>
        /// Length of horizontal or vertical projection shorter than length of diagonal multiplied by this ratio will cause the sequence to be considered as a decreasing stroke. 
        /// </summary>
        public readonly double DiagonalRatio;

        /// <summary>
        /// Value in [0,1]. 
        /// </summary>
        public readonly double CurvatureRatio;

        /// <summary>
        /// Creates new instance of stroke orientation removal filter.
        /// </summary>
        /// <param name="diagonalRatio">Length of horizontal or vertical projection shorter than length of diagonal multiplied by this ratio will cause the sequence to be considered as a decreasing stroke.</param>
        public OrientationFilter(double diagonalRatio, double curvatureRatio)
        {
            this.DiagonalRatio = diagonalRatio;
            this.CurvatureRatio = curvatureRatio;
        }

        #region IFilter Members

        public IList<Point> Filter(IList<Point> points)
        {
            // A stroke whose endpoints coincide, or that has a zero-size box, leaves diagonal at 0
            // and the ratios non-finite.
            RectangleF bounds = FeaturesExtraction.BoundingRect(points);
            double diagonal = Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height);
            double xProj = points.Last().X - points.First().X;
            double yProj = points.Last().Y - points.First().Y;
            double xLen = Math.Abs(xProj) / diagonal;
            double yLen = Math.Abs(yProj) / diagonal;
            bool decreasing;//A decreasing stroke is stroke that is mostly decreasing in the horizontal direction.

            // The vertical test runs first, so a stroke that is long in both directions is
            // oriented by its y direction.
            if (yLen > this.DiagonalRatio)
            {//vertical orientation noise - direction determines whether it is a decreasing stroke or not
                decreasing = yProj < 0;
            }
            else if (xLen > this.DiagonalRatio)
            {//horizontal orientation noise - direction determines whether it is a decreasing stroke or not.
                decreasing = xProj < 0;
            }
            else
            {//computes curvature ratio
                double[] curvature = FeaturesExtraction.Curvatures(points, false);
                double negCurvature = 0;
                double posCurvature = 0;
                foreach (double v in curvature)
                {
                    if (v >= 0)
                    {
                        posCurvature += v;//clockwise curvature
                    }
                    else
                    {
                        negCurvature -= v;//counterclockwise curvature
                    }
                }
                // With no positive curvature, the ratio is infinite and any negative curvature
                // counts as decreasing.
                decreasing = negCurvature > 0 && (negCurvature / posCurvature) > this.CurvatureRatio;
            }

            if (!decreasing)
            {//the stroke is not the decreasing stroke - no orientation noise
                return points;
            }

            // Returns a new reversed array and never changes the input list.
            return points.Reverse().ToArray();//otherwise flip the point sequence so that it represents the increasing stroke

        }

        #endregion
    }

}
