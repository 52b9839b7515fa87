/*
 * Builds a 24-bin histogram of the directions between every pair of points of the strokes, each
 * pair taken once from the earlier point to the later, then hands the counts and the pair count to
 * Normalize.
 */
using System;

namespace Recognizer.HoP
{
    /// <summary>
    /// Histogram of the directions from each point to every later point, divided by the number of
    /// pairs.
    /// </summary>
    [Serializable]
    public class DescriptorExhaustiveA : ValuesDescriptor
    {
        private const int bins = 24;

        public DescriptorExhaustiveA()
        { }

        public DescriptorExhaustiveA(Strokes strokes)
        {
            description = new double[bins];
            Point[] points = AllPoints(strokes);
            // n points give n(n-1)/2 pairs; fewer than two points give 0.
            int pairs = 0;
            for (int i = 0; i < points.Length; i++)
                for (int j = i + 1; j < points.Length; j++)
                {
                    // Adding π moves atan2's range to 0 through 2π, so each bin spans 15 degrees;
                    // a pair straight to the right gives π, bin 12.
                    double angle = Math.Atan2(points[j].Y - points[i].Y, points[j].X - points[i].X) + Math.PI;
                    // Min keeps an angle of exactly 2π in bin 23 instead of 24.
                    description[Math.Min(bins - 1, (int)(angle / (2 * Math.PI) * bins))]++;
                    pairs++;
                }
            Normalize(description, pairs);
        }

        public override double MaxDistance
        {
            get { return 2; }
        }

        public override int Type
        {
            get { return (int)DescriptorType.EXHAUSTIVE_A; }
        }
    }
}
