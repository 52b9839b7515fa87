using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Recognizer.Filters
{
    /// <summary>
    /// Maps points into the target rectangle on their own, with no shared aspect ratio, so each
    /// axis is stretched separately.
    /// </summary>
    public class AdaptiveNormalizationFilter : IPointsFilter
    {
        private readonly Rectangle normalized;

        public AdaptiveNormalizationFilter(Rectangle normalized)
        {
            this.normalized = normalized;
        }

        /// <summary>
        /// Perform an adaptive normalization. The points are normalized to a unit square, 
        /// then the points are scaled to fit into the 'normalized' rectangle. The scale depends
        /// on the point distribution of the provided points (they do not have to form a stroke).
        /// </summary>
        /// <param name="points">The points to normalize.</param>
        /// <returns>The normalized points.</returns>
        public IList<Point> Filter(IList<Point> points)
        {
            List<Point> normalizedPoints = new List<Point>(points.Count);
            RectangleF originalBounds = FeaturesExtraction.BoundingRect(points);
            // Clamping to 1 avoids dividing by zero for a zero-width or zero-height point set.
            // Such an axis then maps onto the rectangle's origin.
            double xScale = Math.Max(1, originalBounds.Width);
            double yScale = Math.Max(1, originalBounds.Height);
            int adaptedX, adaptedY;
            foreach (Point p in points)
            {
                double relX = (p.X - originalBounds.X) / xScale;
                double relY = (p.Y - originalBounds.Y) / yScale;
                // The int cast truncates. A point on the far edge lands exactly at X + Width.
                adaptedX = normalized.X + (int)(relX * normalized.Width);
                adaptedY = normalized.Y + (int)(relY * normalized.Height);
                normalizedPoints.Add(new Point(adaptedX, adaptedY));
            }
            return normalizedPoints;
        }
    }
}
