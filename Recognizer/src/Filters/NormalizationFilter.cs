using System.Collections.Generic;

namespace Recognizer.Filters
{
    /// <summary>
    /// Normalizes points being in given source rectangle to fit in given
    /// destination rectangle.
    /// </summary>
    public class NormalizationFilter : IPointsFilter
    {
        private readonly System.Drawing.RectangleF original;
        private readonly System.Drawing.RectangleF normalized;

        /// <summary>
        /// Creates new instance of normalization filter<br/>
        /// when source rectangle describes bounding box of points,<br/>
        /// and destination rectangle describes canvas. 
        /// </summary>
        /// <param name="original">Source rectangle.</param>
        /// <param name="normalized">Destination rectangle.</param>
        public NormalizationFilter(System.Drawing.RectangleF original,
            System.Drawing.RectangleF normalized)
            : this(original, normalized, false)
        {
        }

        /// <summary>
        /// Creates new instance of normalization filter<br/>
        /// when source rectangle describes bounding box of points,<br/>
        /// and destination rectangle describes canvas. 
        /// </summary>
        /// <param name="original">Source rectangle.</param>
        /// <param name="normalized">Destination rectangle.</param>
        /// <param name="maintainAspectRatio">
        /// If set to true, normalized rectangle will be squeezed to meet original<br/>
        /// rectangle aspect ratio. Otherwise normalized rectangle will be streched to the full.  
        /// </param>
        public NormalizationFilter(System.Drawing.RectangleF original,
            System.Drawing.RectangleF normalized,
            bool maintainAspectRatio)
        {
            //zero with is replaced with 1 to avoid exceptions
            if (original.Width == 0)
            {
                // Changing the local copy keeps the divisions in Filter from yielding infinity or
                // NaN for points all on one line.
                original.Width = 1;
            }

            //zero height is replaced with 1 to avoid exceptions
            if (original.Height == 0)
            {
                original.Height = 1;
            }

            this.original = original;

            //correcting aspect ratio if user wants to do so
            if (maintainAspectRatio)
            {
                // These are scale factors, destination size over source size, for each axis and
                // not aspect ratios; the smaller one is used for both axes.
                double originalRatio = (double)normalized.Width / (double)original.Width;
                double normalizedRatio = (double)normalized.Height / (double)original.Height;

                if (originalRatio < normalizedRatio)
                {
                    //we should make normalized height smaller
                    int w = (int)(originalRatio * original.Height);
                    
                    //we should move it to the center of normalized
                    //what means, to the half of the new height
                    normalized.Y += (normalized.Height - w) / 2;

                    //we should change update normalized rectangle
                    normalized.Height = w;
                }
                else if (originalRatio > normalizedRatio)
                {
                    //we should make normalized width smaller
                    int h = (int)(normalizedRatio * original.Width);

                    //we should move it to the center of normalized
                    //what means, to the half of the new width
                    normalized.X += (normalized.Width - h) / 2;

                    //we should change update normalized rectangle
                    normalized.Width = h;
                }

            }

            this.normalized = normalized;
        }

        /// <summary>
        /// Filters a set of data points.
        /// </summary>
        /// <param name="points">Set of points to be filtered.</param>
        /// <returns>Set of filtered points.</returns>
        public IList<Point> Filter(IList<Point> points)
        {
            Point[] result = new Point[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                result[i] = Filter(points[i]);
            }

            return result;
        }


        /// <summary>
        /// Filters a point.
        /// </summary>
        /// <param name="point">Point to be filtered.</param>
        /// <returns>Filtered point.</returns>
        public Point Filter(Point point)
        {
            // Relative position in the source, 0 at its left or top edge and 1 at the right or
            // bottom edge; points outside the source map outside the destination.
            double deltaX = (point.X - original.X) / original.Width;
            double deltaY = (point.Y - original.Y) / original.Height;

            return new Point(
                normalized.X + deltaX * normalized.Width,
                normalized.Y + deltaY * normalized.Height, point.T, point.P);
        }

        /// <summary>
        /// Filters a set of data points - applies the filter backwards.
        /// </summary>
        /// <param name="points">Set of points to be filtered.</param>
        /// <returns>Set of filtered points.</returns>
        public IList<Point> FilterBack(IList<Point> points)
        {
            Point[] result = new Point[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                result[i] = FilterBack(points[i]);
            }

            return result;
        }


        /// <summary>
        /// Filters a point - applies the filter backwards.
        /// </summary>
        /// <param name="point">Point to be filtered.</param>
        /// <returns>Filtered point.</returns>
        public Point FilterBack(Point point)
        {
            // Divides by the destination size, so a zero width or height here, which the
            // constructor does not replace, gives infinity or NaN.
            double deltaX = (point.X - normalized.X) / normalized.Width;
            double deltaY = (point.Y - normalized.Y) / normalized.Height;

            return new Point(
                deltaX * original.Width + original.X,
                deltaY * original.Height + original.Y, point.T, point.P);
        }

        public NormalizationFilter CreateInverseFilter()
        {
            // The new filter does not keep the aspect ratio, but since normalized was already
            // adjusted the mapping is still the exact inverse, except that a source side replaced
            // with 1 is not restored.
            return new NormalizationFilter(normalized, original);
        }
    }
}
