using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Recognizer.HoP
{
    /// <summary>
    /// A descriptor that is a vector of values: L1 distance, probability from distance and
    /// invariant-culture, comma-separated XML.
    /// </summary>
    [Serializable]
    public abstract class ValuesDescriptor : IDescriptor, IXmlSerializable
    {
        protected double[] description;

        private char[] elementsSeparator = new char[] { ',' };

        public double[] Values
        {
            get { return description; }
        }

        public abstract double MaxDistance { get; }
        public abstract int Type { get; }

        /// <summary>
        /// L1 distance, -1 for a descriptor of another type.
        /// </summary>
        public double Distance(IDescriptor desc)
        {
            if (desc == null || desc.GetType() != GetType())
                return -1;

            double distance = 0;
            for (int i = 0; i < description.Length; i++)
                distance += Math.Abs(description[i] - desc.Values[i]);
            return distance;
        }

        public double Dist2Prob(double distance)
        {
            return Math.Abs((Math.Exp(distance / MaxDistance) - 1) / Math.E - 1);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            string content = reader.ReadString();
            description = content.Split(elementsSeparator, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteString(string.Join(elementsSeparator[0].ToString(), description.Select(v => v.ToString(CultureInfo.InvariantCulture))));
        }

        public override string ToString()
        {
            return SymbolsDatabase.GetDescriptorName(Type) + ": (" + string.Join(", ", description.Select(v => v.ToString("0.00"))) + ")";
        }

        /// <summary>
        /// All points of the strokes in drawing order.
        /// </summary>
        protected static Point[] AllPoints(Strokes strokes)
        {
            return strokes.SelectMany(s => s.Points).ToArray();
        }

        /// <summary>
        /// Divides the values by their count (nothing when it is 0).
        /// </summary>
        protected static void Normalize(double[] values, int count)
        {
            for (int i = 0; i < values.Length && count > 0; i++)
                values[i] /= count;
        }
    }
}
