using System;

namespace Recognizer.HoP
{
    /// <summary>
    /// The all-pairs counterpart of DescriptorXY: histograms of |dx| and of |dy| over every pair of
    /// points, scaled to the bounding box and divided by the number of pairs.
    /// </summary>
    [Serializable]
    public class DescriptorExhaustiveXY : ValuesDescriptor
    {
        private const int bins = 12;

        public DescriptorExhaustiveXY()
        { }

        public DescriptorExhaustiveXY(Strokes strokes)
        {
            description = new double[2 * bins];
            Point[] points = AllPoints(strokes);
            double width = Math.Max(1, strokes.Bounds.Width);
            double height = Math.Max(1, strokes.Bounds.Height);
            int pairs = 0;
            for (int i = 0; i < points.Length; i++)
                for (int j = i + 1; j < points.Length; j++)
                {
                    description[Math.Min(bins - 1, (int)(Math.Abs(points[j].X - points[i].X) / width * bins))]++;
                    description[bins + Math.Min(bins - 1, (int)(Math.Abs(points[j].Y - points[i].Y) / height * bins))]++;
                    pairs++;
                }
            Normalize(description, pairs);
        }

        public override double MaxDistance
        {
            get { return 4; }
        }

        public override int Type
        {
            get { return (int)DescriptorType.EXHAUSTIVE_XY; }
        }
    }
}
