/*
 * Renders the strokes into a Pattern and copies the extractor's short features into a double array
 * that later calls compare. Distance sums absolute differences between two such arrays, and
 * Dist2Prob turns that sum into a likelihood. ReadXml and WriteXml store the values as
 * comma-separated text. A descriptor built with the empty constructor has no values until ReadXml
 * fills them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

using Recognizer.OfflineFeatures;

namespace Recognizer.HoP
{
    /// <summary>
    /// Wraps a fixed-length offline feature vector of shorts taken from a rendered pattern of the
    /// strokes.
    /// </summary>
    [Serializable]
    public class DescriptorOffline : IDescriptor, IXmlSerializable
    {
        private double[] description;

        private char[] elementsSeparator = new char[] { ',' };

        public double[] Values
        {
            get { return description; }
        }

        public double MaxDistance
        {
            get { return 10; }
        }

        public DescriptorOffline() { }
        public DescriptorOffline(Strokes strokes, OfflineFeatureExtractor featureExtractor = null)
        {
            // Each descriptor built without an extractor gets a new one of its own.
            if (featureExtractor == null)
            {
                featureExtractor = new OfflineFeatureExtractor();
            }

            // This is 530 slots. CopyTo throws if the extractor returns more values.
            description = new double[530];

            ComputeDescription(strokes, featureExtractor);
        }

        private void ComputeDescription(Strokes strokes, OfflineFeatureExtractor featureExtractor)
        {
            Pattern offlinePattern = new Pattern(strokes);
            short[] descriptor = featureExtractor.ExtractOfflineFeatures(offlinePattern);
            // If the extractor returns fewer than 530 values, the remaining slots stay 0.
            descriptor.CopyTo(description, 0);
        }

        public double Distance(IDescriptor desc)
        {
            DescriptorOffline d = null;

            // If the other descriptor is of another type, the cast throws and -1 is returned
            // instead of a distance.
            try
            {
                d = (DescriptorOffline)desc;
            }
            catch (Exception)
            {
                return -1;
            }

            double distance = 0.0;

            // The loop runs over this array's length, so the other descriptor needs at least as
            // many values.
            for (int i = 0; i < description.Length; i++)
            {
                distance += Math.Abs(description[i] - d.Values[i]);
            }

            return distance;
        }


        /// <summary>
        /// With 530 values, a total distance of 5300 gives 5300 / 530 / 10 = 1, so the result is
        /// |(e-1)/e - 1| ≈ 0.37. Distance 0 gives 1.
        /// </summary>
        public double Dist2Prob(double distance)
        {
            // The distance sums the raw short features, so it is taken per feature; MaxDistance is
            // 10 here, because these features span a wider range than the normalised histograms.
            return Math.Abs((Math.Exp(distance / description.Length / MaxDistance) - 1) / Math.E - 1);
        }


        #region IXmlSerializable Members

        public int Type
        {
            get
            {
                return (int)DescriptorType.OFFLINE;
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
            // The array length comes from the stored text, so it need not be 530.
            description = new double[descStr.Length];
            for (int i = 0; i < descStr.Length; i++)
            {
                description[i] = Double.Parse(descStr[i]);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            string desc = "";
            // Values are written with the current culture, and ReadXml parses them the same way,
            // so both must run under the same culture.
            for (int i = 0; i < description.Length; i++)
            {
                desc += description[i].ToString();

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
            string descriptorStr = "Offline Descriptor: (";
            for (int i = 0; i < description.Length; i++)
            {
                descriptorStr += description[i].ToString("0.000000000");

                if (i != description.Length - 1)
                    descriptorStr += ", ";
            }
            return descriptorStr + ")";
        }
    }
}
