/*
 * Builds one fixed-length feature vector from several measurements of a drawing and compares two
 * such vectors by L1 distance. It copies the values of DescriptorExhaustiveXY and
 * DescriptorExhaustiveA. It then appends the stroke count, the total turning within strokes in
 * full turns, and the width-to-height ratio of the strokes' bounds. The values round-trip through
 * XML as comma-separated invariant-culture numbers.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Drawing;

namespace Recognizer.HoP
{
    class DescriptorSpecific : IDescriptor, IXmlSerializable
    {
        private double[] description;
        /// <summary>
        /// Total vector length. The two copied descriptors together must fill at most 48 slots,
        /// since three more values follow them.
        /// </summary>
        private int bins = 51;

        private char[] elementsSeparator = new char[] { ',' };

        public double[] Values
        {
            get { return description; }
        }

        public double MaxDistance
        {
            get { return 2; }
        }

        public DescriptorSpecific() { }
        public DescriptorSpecific(Strokes strokes)
        {
            description = new double[bins];

            ComputeDescription(strokes);
        }

        private void ComputeDescription(Strokes strokes)
        {
            DescriptorExhaustiveXY dXY = new DescriptorExhaustiveXY(strokes);
            DescriptorExhaustiveA dA = new DescriptorExhaustiveA(strokes);

            // The XY values fill the start of the array, and the angle values follow directly
            // after them.
            for (int i = 0; i < dXY.Values.Length; i++)
            {
                description[i] = dXY.Values[i];
            }

            for (int i = 0; i < dA.Values.Length; i++)
            {
                description[i + dXY.Values.Length] = dA.Values[i];
            }

            int offset = dXY.Values.Length + dA.Values.Length;

            description[offset] = strokes.Count;

            double init_angle = 0;
            // Turns are summed only inside each stroke, so the gap between strokes adds nothing.
            // Example: a closed square drawn as one five-point stroke turns π/2 at three inner
            // corners, giving 3π/2, stored as 0.75.
            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 1; j < strokes[i].Length - 1; j++)
                {
                    init_angle += GetAngle(strokes[i][j - 1], strokes[i][j], strokes[i][j + 1]);
                }
            }

            description[offset + 1] = init_angle / (2 * Math.PI);


            double ratio;
            // Example: bounds of 40 by 20 give 2.
            ratio = (double)strokes.Bounds.Width / (double)strokes.Bounds.Height;

            if (strokes.Bounds.Height == 0)
            {
                ratio = strokes.Bounds.Width;
            }



            description[offset + 2] = ratio;
        }



        public double Distance(IDescriptor desc)
        {
            DescriptorSpecific d = null;

            try
            {
                // A descriptor of another type makes the cast throw, and -1 is returned.
                d = (DescriptorSpecific)desc;
            }
            catch (Exception)
            {
                return -1;
            }

            double distance = 0.0;

            for (int i = 0; i < description.Length; i++)
            {
                // Every slot, including stroke count, turns and ratio, adds its absolute
                // difference with the same weight.
                distance += Math.Abs(description[i] - d.Values[i]);
            }

            return distance;
        }


        public double Dist2Prob(double distance)
        {
            // Gives 1 at distance 0 and 1/e ≈ 0.37 at distance 2.
            return Math.Abs((Math.Exp(distance / MaxDistance) - 1) / Math.E - 1);
        }


        #region IXmlSerializable Members

        public int Type
        {
            get
            {
                return (int)DescriptorType.SPECIFIC;
            }
        }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException();
        }


        public void ReadXml(XmlReader reader)
        {
            string desc = reader.ReadString();
            string[] descStr = desc.Split(elementsSeparator, StringSplitOptions.RemoveEmptyEntries);
            // The array takes the length of the stored list rather than bins.
            description = new double[descStr.Length];
            for (int i = 0; i < descStr.Length; i++)
            {
                description[i] = Double.Parse(descStr[i], CultureInfo.InvariantCulture);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            string desc = "";
            for (int i = 0; i < description.Length; i++)
            {
                desc += description[i].ToString(CultureInfo.InvariantCulture);

                if (i < description.Length - 1)
                {
                    desc += elementsSeparator[0];
                }
            }
            writer.WriteString(desc);
        }

        #endregion

        public override string ToString()
        {
            string descriptorStr = "Specific Descriptor: (";
            for (int i = 0; i < description.Length; i++)
            {
                descriptorStr += description[i].ToString("0.00");

                if (i != description.Length - 1)
                    descriptorStr += ", ";
            }
            return descriptorStr + ")";
        }
        /// <summary>
        /// Computes the angle between three points
        /// </summary>
        /// <param name="P1">Point 1</param>
        /// <param name="P2">Point 2</param>
        /// <param name="P3">Point 3</param>
        private double GetAngle(Point P1, Point P2, Point P3)
        {
            // PAB runs from P1 to P2 and PBC from P2 to P3; the angle between them is the turn at
            // P2, in [0, π].
            Point PBC = P3 - P2;
            Point PAB = P2 - P1;

            // A cosine that rounds just past ±1 is kept within it. NaN comes from zero-length
            // segments or repeated points, and such cases count as no turn.
            double angleDif = Math.Acos(Math.Max(-1, Math.Min(1, (PBC.X * PAB.X + PBC.Y * PAB.Y) / (Math.Sqrt(Math.Pow(PBC.X, 2) + Math.Pow(PBC.Y, 2)) * Math.Sqrt(Math.Pow(PAB.X, 2) + Math.Pow(PAB.Y, 2))))));

            if (Double.IsNaN(angleDif))
            {
                angleDif = 0;
            }

            return angleDif;
        }


    }
}
