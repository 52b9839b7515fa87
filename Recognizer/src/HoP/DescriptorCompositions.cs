using System;

namespace Recognizer.HoP
{
    /// <summary>
    /// Histogram of compositions of writing directions: each stroke is written as a chain of
    /// direction codes (directions sectors, one code per step of step points), and every run of
    /// length consecutive codes is counted, so there are directions^length values.
    /// </summary>
    [Serializable]
    public class DescriptorCompositions : ValuesDescriptor
    {
        public DescriptorCompositions()
        { }

        public DescriptorCompositions(Strokes strokes)
            : this(strokes, 8, 2, 1)
        { }

        public DescriptorCompositions(Strokes strokes, int directions, int length, int step)
        {
            description = new double[(int)Math.Pow(directions, length)];
            int count = 0;
            foreach (Stroke stroke in strokes)
            {
                int[] codes = new int[Math.Max(0, (stroke.Length - 1) / step)];
                for (int i = 0; i < codes.Length; i++)
                {
                    Point a = stroke[i * step], b = stroke[(i + 1) * step];
                    double angle = Math.Atan2(b.Y - a.Y, b.X - a.X) + Math.PI;
                    codes[i] = Math.Min(directions - 1, (int)(angle / (2 * Math.PI) * directions));
                }
                for (int i = 0; i + length <= codes.Length; i++)
                {
                    int composition = 0;
                    for (int k = 0; k < length; k++)
                        composition = composition * directions + codes[i + k];
                    description[composition]++;
                    count++;
                }
            }
            Normalize(description, count);
        }

        public override double MaxDistance
        {
            get { return 2; }
        }

        public override int Type
        {
            get { return (int)DescriptorType.COMPOSITIONS; }
        }
    }
}
