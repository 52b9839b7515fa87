/*
 * Describes the timing of a drawing as a histogram of time gaps between points taken at growing
 * strides. ComputeDescription first gathers the largest and the summed gap between neighbouring
 * points within strokes into maxDeltaT and sumT. It also joins all points, with their times
 * shifted onto the first stroke's clock. It then compares points 1, 2, 4 and more apart, and
 * AssignToHistogram scales each gap against a bound drawn from those two fields, so both must be
 * set before the histogram pass. Counts are divided by their total, which caps the L1 distance at
 * 2.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Recognizer.HoP
{
    [Serializable]
    public class DescriptorT : IDescriptor, IXmlSerializable
    {
        /// <summary>
        /// Largest gap between consecutive points of one stroke; sumT holds the sum of those gaps.
        /// Both are written by ComputeDescription and read by AssignToHistogram.
        /// </summary>
        private double maxDeltaT = new double();
        private double sumT = new double();
        private double[] description;
        /// <summary>
        /// The description has bins + 1 slots, because AssignToHistogram uses indices 0 through
        /// bins.
        /// </summary>
        private int bins = 16;

        private char[] elementsSeparator = new char[] { ',' };

        public double[] Values
        {
            get { return description; }
        }

        public double MaxDistance
        {
            get { return 2; }
        }

        public DescriptorT() { }
        public DescriptorT(Strokes strokes)
        {
            description = new double[bins + 1];

            ComputeDescription(strokes);
        }

        private void ComputeDescription(Strokes strokes)
        {
            int total = 0;

            List<Point> unitedPoints = new List<Point>();

            // Find max.dt, sum.dt
            for (int i = 0; i < strokes.Count; i++)
            {
                int offset = 0;

                if (i > 0)
                {
                    // Each stroke's point times are shifted by the distance in milliseconds of its
                    // timestamp from the first stroke's timestamp.
                    DateTime time1 = new DateTime(strokes[0].TimeStamp);
                    // Stroke timestamps are read as DateTime ticks.
                    DateTime time2 = new DateTime(strokes[i].TimeStamp);
                    TimeSpan ts = time2 - time1;
                    offset = (int)ts.TotalMilliseconds;
                }

                for (int j = 0; j < strokes[i].Points.Count; j++)
                {
                    if (j > 0)
                    {
                        // Gaps between strokes are left out of maxDeltaT and sumT.
                        double dt = Math.Abs(strokes[i].Points[j].T - strokes[i].Points[j - 1].T);
                        maxDeltaT = Math.Max(maxDeltaT, dt);
                        sumT += dt;
                    }

                    Point offsetPoint = strokes[i].Points[j];
                    offsetPoint.T += offset;
                    unitedPoints.Add(offsetPoint);
                }
            }

            // Calc histogram
            int jLim = (int)Math.Pow(2, Math.Ceiling(Math.Log(unitedPoints.Count, 2)) - 1);
            for (int j = 1; j < unitedPoints.Count; j *= 2)
            {
                // Walks back from the last point in steps of j, pairing each point with the one j
                // places earlier, which gives floor((n-1)/j) gaps per stride. With 5 points, the
                // strides 1, 2 and 4 give 4, 2 and 1 gaps, so total is 7.
                for (int i = unitedPoints.Count - 1; i >= j; i -= j)
                {
                    double delta_t = Math.Abs(unitedPoints[i].T - unitedPoints[i - j].T);
                    AssignToHistogram(delta_t, j, jLim);
                    total++;
                }
            }

            // Normalize histogram's output
            for (int i = 0; i < description.Length; i++)
            {
                // With fewer than two points, total is 0 and every bin stays 0.
                description[i] /= Math.Max(total, 1);
            }
        }

        private void AssignToHistogram(double value, int j, int jLim)
        {
            double maxValue = 0;
            // The bound grows with the stride. Stride 1 uses the largest single gap, the last
            // stride uses the whole summed time, and strides between use a straight blend.
            // Example: maxDeltaT 10, sumT 100 and jLim 8 at j = 4 give 0.5·10 + 0.5·100 = 55.
            // Stride 1 is checked first, so with two points, where jLim is also 1, maxDeltaT is
            // used.
            if (j == 1)
            {
                maxValue = maxDeltaT;
            }
            else if (j == jLim)
            {
                maxValue = sumT;
            }
            else
            {
                maxValue = (1 - (double)j / jLim) * maxDeltaT + (double)j / jLim * sumT;
            }

            for (int i = 0; i <= bins; i++)
            {
                // Slot 0 holds values above the bound, and slot i holds values in (max·(1-i/bins),
                // max·(1-(i-1)/bins)]. The last slot also takes a value of 0.
                if (value > maxValue - maxValue / bins * i || i == bins)
                {
                    description[i]++;
                    return;
                }
            }
        }

        public double Distance(IDescriptor desc)
        {
            DescriptorT d = null;

            try
            {
                // Casting a descriptor of another type throws, and the method then reports -1.
                d = (DescriptorT)desc;
            }
            catch (Exception)
            {
                return -1;
            }

            double distance = 0.0;

            for (int i = 0; i < description.Length; i++)
            {
                distance += Math.Abs(description[i] - d.Values[i]);
            }

            return distance;
        }

        public double Dist2Prob(double distance)
        {
           // Gives 1 at distance 0, about 0.76 at 1 and 1/e ≈ 0.37 at the maximum of 2.
           return  Math.Abs((Math.Exp(distance / MaxDistance) - 1) / Math.E - 1);
        }


        #region IXmlSerializable Members

        public int Type
        {
            get
            {
                return (int)DescriptorType.BASIC_T;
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
            // Length follows the stored list, so it need not be bins + 1.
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
            string descriptorStr = "Basic T Descriptor: (";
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
