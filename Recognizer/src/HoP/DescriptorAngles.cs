/*
 * Describes a drawing by a histogram of turning angles and compares two such histograms. The
 * points of all strokes are joined in order, so the step from one stroke's last point to the next
 * stroke's first point also counts as a segment. Each angle between consecutive segments falls
 * into one of bins equal slices of [0, π]. The counts are divided by the number of angles so they
 * sum to 1. Distance is the L1 gap between two histograms, and the values go to and from XML as
 * comma-separated numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Recognizer.HoP
{
    [Serializable]
    public class DescriptorAngles : IDescriptor, IXmlSerializable
    {
        private double[] description;

        // The number of histogram bins, one would also
        // like to experiment with unequal bin widths,
        // e.g. with narrow bins around phi = 90deg
        private int bins = 8;

        private char[] elementsSeparator = new char[] { ',' };

        public double[] Values
        {
            get { return description; }
        }

        public double MaxDistance
        {
            // Two histograms that each sum to 1 differ by at most 2 under the L1 sum in Distance.
            get { return 2; }
        }

        public DescriptorAngles() { }
        public DescriptorAngles(Strokes strokes) : this(strokes, 8) { }

        public DescriptorAngles(Strokes strokes, int bins)
        {
            this.bins = bins;
            description = new double[bins];

            ComputeDescription(strokes);
        }

        private void ComputeDescription(Strokes strokes)
        {
            List<Point> unitedPoints = new List<Point>();

            for (int i = 0; i < strokes.Count; i++)
            {
                unitedPoints.AddRange(strokes[i].Points);
            }


            for (int i = 1; i < unitedPoints.Count - 1; i++)
            {
                Point PBC = unitedPoints[i + 1] - unitedPoints[i];
                Point PAB = unitedPoints[i] - unitedPoints[i - 1];

                // Acos of the normalized dot product gives the turn in [0, π]: 0 for a straight
                // continuation, π for a reversal. A repeated point makes a zero-length segment and
                // gives NaN.
                double angleDif = Math.Acos((PBC.X * PAB.X + PBC.Y * PAB.Y) / (Math.Sqrt(Math.Pow(PBC.X, 2) + Math.Pow(PBC.Y, 2)) * Math.Sqrt(Math.Pow(PAB.X, 2) + Math.Pow(PAB.Y, 2))));

                AssignToHistogram(angleDif);
            }

            // Number of angles measured. With fewer than three points it is at most 0, and the
            // histogram stays all zeros.
            int total = unitedPoints.Count - 2;
            for (int i = 0; i < description.Length; i++)
            {
                if(total > 0)
                    description[i] /= total;
            }
        }

        private void AssignToHistogram(double value)
        {
            double binWidth = Math.PI / bins;

            // Scans from the top slice down, so a value on a boundary goes to the higher slice.
            // With 8 bins each slice is about 0.393 wide, and an angle of 1.0 lands in slice 2.
            // NaN fails every test and falls to slot 0.
            for (int i = bins - 1; i >= 1; i--)
            {
                if (value >= binWidth * i)
                {
                    description[i]++;
                    return;
                }
            }
            description[0]++;
        }



        public double Distance(IDescriptor desc)
        {
            DescriptorAngles d = null;

            try
            {
                // A descriptor of another type makes the cast throw, and -1 is returned instead of
                // a distance.
                d = (DescriptorAngles)desc;
            }
            catch (Exception)
            {
                return -1;
            }

            double distance = 0.0;

            for (int i = 0; i < description.Length; i++)
            {
                // The other descriptor must hold at least as many values as this one.
                distance += Math.Abs(description[i] - d.Values[i]);
            }

            return distance;
        }


        public double Dist2Prob(double distance)
        {
            // Maps distance 0 to 1 and the maximum distance 2 to 1/e ≈ 0.37; a distance of 1 gives
            // about 0.76.
            return Math.Abs((Math.Exp(distance / MaxDistance) - 1) / Math.E - 1);
        }


        #region IXmlSerializable Members

        public int Type
        {
            get
            {
                return (int)DescriptorType.ANGLE;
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
            // The array length follows the number of stored values, not bins.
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
            string descriptorStr = "Angles Descriptor: (";
            for (int i = 0; i < description.Length; i++)
            {
                descriptorStr += description[i].ToString("0.00");

                if (i != description.Length - 1)
                    descriptorStr += ", ";
            }
            return descriptorStr + ")";
        }
    }
}
