/*
 * Describes a group of strokes by a single value: the entropy of the turning-angle histogram of
 * the first stroke. Two descriptors are compared by the summed absolute difference of their
 * values, and Dist2Prob turns that distance into a score. The values are written to XML and read
 * back as one comma-separated, invariant-culture string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Recognizer.HoP
{
    /*
     * This class was created as a simple implementation of a text descriptor.
     */
    [Serializable]
    public class DescriptorText1 : IDescriptor, IXmlSerializable
    {
        private double[] description;
        /// <summary>
        /// Turning angles fall in [0, pi], so six bins make each bin pi/6 wide.
        /// </summary>
        private int histogramBins = 6;

        /// <summary>
        /// Length of the description array built by the stroke constructor.
        /// </summary>
        private int bins = 1;

        public double[] Values
        {
            get { return description; }
        }

         public double MaxDistance
        {
            get { return 10; }
        }

        /// <summary>
        /// Leaves description null; ReadXml fills it, since XML serialization creates the object
        /// through this parameterless constructor.
        /// </summary>
        public DescriptorText1()
        {
            
        }

        public DescriptorText1(Strokes strokes, Strokes prev, Strokes next)
        {
            description = new double[bins];
            ComputeDescription(strokes, prev, next);
        }

        private void ComputeDescription(Strokes strokes, Strokes prev, Strokes next)
        {
            description[0] = ComputeEntropy(strokes[0]);
        }

        private double ComputeEntropy(Stroke stroke)
        {
            //if stroke had less than 3 points, entropy is considered 0
            if (stroke.Points.Count < 3)
            {
                return 0;
            }

            int[] histogram = new int[histogramBins];
            double div = Math.PI / histogramBins;

            Point a = default(Point);
            Point b = default(Point);
            //for each point P(i), a is the vector P(i-1) -> P(i) and b is the vector P(i) -> P(i+1)
            //the turning angle is the angle between a and b, from their dot product
            for (int i = 1; i < stroke.Points.Count - 1; i++)
            {
                a.X = stroke.Points[i].X - stroke.Points[i - 1].X;
                a.Y = stroke.Points[i].Y - stroke.Points[i - 1].Y;

                b.X = stroke.Points[i + 1].X - stroke.Points[i].X;
                b.Y = stroke.Points[i + 1].Y - stroke.Points[i].Y;

                // Acos gives an angle in [0, pi]. For example, points (0,0), (1,0), (1,1) give
                // a=(1,0) and b=(0,1), a dot product of 0 and an angle of pi/2, so the index is
                // floor((pi/2)/(pi/6)) = 3.
                double angle = Math.Acos((a.X * b.X + a.Y * b.Y) / (Math.Sqrt(a.X * a.X + a.Y * a.Y) * Math.Sqrt(b.X * b.X + b.Y * b.Y)));

                // NaN comes from a zero-length vector when a point repeats (0/0), or from rounding
                // that pushes the cosine just past ±1; either case is counted as no turn.
                if (double.IsNaN(angle))
                {
                    angle = 0;
                }

                int histoIdx = (int)Math.Floor(angle / div);

                // Only an angle of exactly pi reaches index histogramBins, and it goes to the last
                // bin, as a full reversal.
                if (histoIdx == histogramBins)
                {
                    histoIdx = histogramBins - 1;
                }

                histogram[histoIdx]++;
            }

            //computing entropy based on histogram
            double entropy = 0;
            for (int i = 0; i < histogramBins; i++)
			{
                if (histogram[i] != 0)
                {
                    // Each count is divided by the number of interior points, which is the
                    // histogram total. All angles in one bin give 0, and an even spread over six
                    // bins gives log2(6) ≈ 2.585.
                    double value = (double)histogram[i] / (double)(stroke.Points.Count - 2);
                    entropy -= value * Math.Log(value, 2);
                }
			}

            return entropy;
        }

        public double Distance(IDescriptor desc)
        {
            DescriptorText1 descriptor = null;
            try
            {
                // A descriptor of another type makes the cast throw, and the method then reports
                // -1 instead of a distance.
                descriptor = (DescriptorText1) desc;
            }
            catch (Exception)
            {
                return -1;
            }

            double dist = 0;
            // Loops over this descriptor's length, so the other descriptor needs at least as many
            // values.
            for (int i = 0; i < description.Length; i++)
            {
                dist += Math.Abs(description[i] - descriptor.Values[i]);
            }

            return dist;
        }

        public double Dist2Prob(double distance)
        {
            // A distance of 0 gives |(1-1)/e - 1| = 1. A distance of 10 gives |(e-1)/e - 1| = 1/e
            // ≈ 0.368.
            return Math.Abs((Math.Exp((distance / MaxDistance)) - 1) / Math.E - 1);
        }

        public int Type
        {
            get { return 12; }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The array length comes from the number of parts in the text, so any count is
            // accepted; because empty entries are removed, empty text yields an empty array.
            string descriptionString = reader.ReadString();
            string[] separatedValues = descriptionString.Split(elementsSeparator, StringSplitOptions.RemoveEmptyEntries);
            description = new double[separatedValues.Length];
            for (int i = 0; i < separatedValues.Length; i++)
			{
                description[i] = double.Parse(separatedValues[i], CultureInfo.InvariantCulture);
			}
        }

        /// <summary>
        /// Field initializers run at construction, so the separator is set before ReadXml or
        /// WriteXml is called.
        /// </summary>
        private char[] elementsSeparator = { ',' };

        public void WriteXml(XmlWriter writer)
        {
            //Transform array of descriptions to string
            string descriptionString = "";
            for (int i = 0; i < description.Length; i++)
            {
                // The invariant culture writes '.' as the decimal mark, so it cannot clash with
                // the comma separator, and ReadXml parses it with the same culture.
                descriptionString += description[i].ToString(CultureInfo.InvariantCulture);
                if (i < description.Length - 1)
                {
                    descriptionString += elementsSeparator[0];
                }
            }
            writer.WriteString(descriptionString);
        }

        public override string ToString()
        {

            String str = "Text1 Descriptor: (";
            for (int i = 0; i < this.description.Length; i++)
            {
                // Uses the current culture and two decimals, so this text is for display and is
                // not read back.
                str += this.description[i].ToString("0.00");

                if (i != this.description.Length - 1)
                {
                    str += ", ";
                }
            }
            str += ")";

            return str;
        }

    }
}
