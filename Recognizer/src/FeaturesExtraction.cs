using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Recognizer
{
    /// <summary>
    /// Features computed on a sequence of points.
    /// </summary>
    public static class FeaturesExtraction
    {
        public static RectangleF BoundingRect(IList<Point> points)
        {
            return new Stroke(points).Bounds;
        }

        /// <summary>
        /// Signed turning angle at each point (0 at both ends): >= 0 clockwise, &lt; 0
        /// counter-clockwise, as seen on a screen whose y axis points down.
        /// </summary>
        public static double[] Curvatures(IList<Point> points, bool absolute)
        {
            double[] curvatures = new double[points.Count];
            for (int i = 1; i < points.Count - 1; i++)
            {
                double dx1 = points[i].X - points[i - 1].X;
                double dy1 = points[i].Y - points[i - 1].Y;
                double dx2 = points[i + 1].X - points[i].X;
                double dy2 = points[i + 1].Y - points[i].Y;
                curvatures[i] = Math.Atan2(dx1 * dy2 - dy1 * dx2, dx1 * dx2 + dy1 * dy2);
                if (absolute)
                    curvatures[i] = Math.Abs(curvatures[i]);
            }
            return curvatures;
        }
    }
}
