/*
 * Builds one feature vector for a set of strokes by joining the values of three other descriptors,
 * and compares two such vectors by their summed absolute difference. The strokes constructor fills
 * the vector. The parameterless constructor leaves it null until ReadXml parses it from XML text,
 * so Values, Distance, WriteXml and ToString need one of these two paths to have run first.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Recognizer.HoP
{
    /// <summary>
    /// Descriptor composed of the exhaustive XY, exhaustive A and compositions descriptors
    /// </summary>
    [Serializable]
    internal class DescriptorComposed : IDescriptor, IXmlSerializable
    {
        private double[] description;

        public double[] Values
        {
            get { return description; }
        }

        public double MaxDistance
        {
            get { return 10; }
        }

        private char[] elementsSeparator = new char[] { ',' };

        public DescriptorComposed()
        {
        }

        public DescriptorComposed(Strokes strokes)
        {
            // The XY values come first, then the A values, then the composition values, each block
            // starting where the previous one ended. Their combined length must fit in 90, and any
            // unused tail stays 0.
            description = new double[90];
            ComputeDescription(strokes);
        }

        private void ComputeDescription(Strokes strokes)
        {
            DescriptorExhaustiveXY descXY = new DescriptorExhaustiveXY(strokes);
            DescriptorExhaustiveA descA = new DescriptorExhaustiveA(strokes);
            DescriptorCompositions descCompositions = new DescriptorCompositions(strokes, 6, 2, 1);

            for (int i = 0; i < descXY.Values.Length; i++)
                description[i] = descXY.Values[i];
            for (int i = 0; i < descA.Values.Length; i++)
                description[i + descXY.Values.Length] = descA.Values[i];
            for (int i = 0; i < descCompositions.Values.Length; i++)
                description[i + descXY.Values.Length + descA.Values.Length] = descCompositions.Values[i];
        }

        public double Distance(IDescriptor desc)
        {
            DescriptorComposed other = null;
            try
            {
                // If desc is not a DescriptorComposed the cast throws, and the method returns -1
                // instead of a distance.
                other = (DescriptorComposed)desc;
            }
            catch (Exception)
            {
                return -1;
            }

            double dist = 0;
            // The loop runs over this vector's length, so other must hold at least as many values.
            for (int i = 0; i < description.Length; i++)
                dist += Math.Abs(description[i] - other.Values[i]);

            return dist;
        }

        public double Dist2Prob(double distance)
        {
            // Distance 0 gives |(1 - 1)/e - 1| = 1, and distance 10 gives |(e - 1)/e - 1| = 1/e,
            // about 0.37.
            return Math.Abs((Math.Exp(distance / MaxDistance) - 1) / Math.E - 1);
        }

        public int Type
        {
            get { return SymbolsDatabase.DESCRIPTOR_COMPOSED; }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            string content = reader.ReadString();
            // Empty pieces from doubled or trailing commas are dropped, and the array is sized to
            // the remaining count rather than 90.
            string[] elements = content.Split(elementsSeparator, StringSplitOptions.RemoveEmptyEntries);
            description = new double[elements.Length];
            for (int i = 0; i < elements.Length; i++)
                description[i] = double.Parse(elements[i], CultureInfo.InvariantCulture);
        }

        public void WriteXml(XmlWriter writer)
        {
            string content = "";
            // Writes the comma-separated, invariant-culture form that ReadXml parses, with no
            // trailing comma, so the values round-trip.
            for (int i = 0; i < description.Length; i++)
            {
                content += description[i].ToString(CultureInfo.InvariantCulture);
                if (i < description.Length - 1)
                    content += elementsSeparator[0];
            }
            writer.WriteString(content);
        }

        public override string ToString()
        {
            string result = "Composed Descriptor: (";
            for (int i = 0; i < description.Length; i++)
            {
                result += description[i].ToString("0.00");
                if (i != description.Length - 1)
                    result += ", ";
            }
            return result + ")";
        }
    }
}
