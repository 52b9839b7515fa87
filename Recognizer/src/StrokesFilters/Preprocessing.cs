using System;
using System.Collections.Generic;
using System.Linq;
using Recognizer.Distance;
using Recognizer.Filters;
using Recognizer.StrokeSegmentation;

namespace Recognizer.StrokesFilters
{
    /// <summary>
    /// Preprocessing of strokes before descriptors and features are computed. Every method returns
    /// new strokes (same Id and order) and leaves its input alone.
    /// </summary>
    public static class Preprocessing
    {
        /// <summary>
        /// Drops repeated points and smooths the rest; with resample the points are also spread
        /// evenly along each stroke.
        /// </summary>
        public static Strokes Preprocess(Strokes strokes, bool resample)
        {
            Strokes distinct = new StrokesPointsFilter(new DistanceFilter(1, EuclideanDistance.GetInstance())).Filter(strokes);
            Strokes preprocessed = SmoothQuadraticBezier(distinct);
            return resample ? Resample(preprocessed) : preprocessed;
        }

        /// <summary>
        /// Spreads each stroke's points evenly along its arc, keeping their number.
        /// </summary>
        public static Strokes Resample(Strokes strokes)
        {
            return new Strokes(strokes.Select(s => CopyFields(s, Resample(s.Points, s.Length))));
        }

        /// <summary>
        /// Resamples each stroke to n points spread evenly along its arc.
        /// </summary>
        public static Strokes Resample(Strokes strokes, int n)
        {
            return new Strokes(strokes.Select(s => CopyFields(s, Resample(s.Points, n))));
        }

        /// <summary>
        /// Replaces each inner point by the middle of the quadratic Bezier curve that joins the
        /// midpoints of its two segments, with the point as control point. The ends stay.
        /// </summary>
        public static Strokes SmoothQuadraticBezier(Strokes strokes)
        {
            return new Strokes(strokes.Select(s =>
            {
                Point[] points = s.Points.ToArray();
                for (int i = 1; i < points.Length - 1; i++)
                    points[i].Set(0.125 * s[i - 1].X + 0.75 * s[i].X + 0.125 * s[i + 1].X,
                        0.125 * s[i - 1].Y + 0.75 * s[i].Y + 0.125 * s[i + 1].Y);
                return CopyFields(s, points);
            }));
        }

        /// <summary>
        /// Splits the strokes into primitive pieces at their corners.
        /// </summary>
        public static Strokes Decompose(Strokes strokes)
        {
            return MergeFC.SegmentStrokes(strokes);
        }

        private static List<Point> Resample(List<Point> points, int n)
        {
            List<Point> resampled = new List<Point>(n);
            if (points.Count < 2 || n < 2)
            {
                resampled.AddRange(points.Take(n));
                return resampled;
            }
            double[] arc = new double[points.Count];
            for (int i = 1; i < points.Count; i++)
                arc[i] = arc[i - 1] + points[i - 1].Distance(points[i]);
            int j = 0;
            for (int k = 0; k < n; k++)
            {
                double d = arc[arc.Length - 1] * k / (n - 1);
                while (j < points.Count - 2 && arc[j + 1] < d)
                    j++;
                double span = arc[j + 1] - arc[j];
                double r = span > 0 ? Math.Min(1, (d - arc[j]) / span) : 0;
                Point a = points[j], b = points[j + 1];
                resampled.Add(new Point(a.X + r * (b.X - a.X), a.Y + r * (b.Y - a.Y),
                    a.T + (long)(r * (b.T - a.T)), a.P + r * (b.P - a.P)));
            }
            return resampled;
        }

        private static Stroke CopyFields(Stroke stroke, IEnumerable<Point> points)
        {
            Stroke copy = stroke.Clone(true);
            copy.Points.Clear();
            copy.Points.AddRange(points);
            return copy;
        }
    }
}
