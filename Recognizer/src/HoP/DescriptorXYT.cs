/*
 * Builds a 24-value descriptor of how a set of strokes moves: three 8-bin histograms of absolute
 * X, Y and time differences between points of all strokes joined in drawing order. The strokes
 * constructor runs ComputeDescription once; it first fills the per-step maxima and bounding-box
 * fields that AssignToHistogram reads as bin ranges, then walks point pairs at growing index
 * distances. Distance compares two descriptors bin by bin, Dist2Prob turns that distance into a
 * score, and the XML members save and restore only the histogram values.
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
    public class DescriptorXYT : IDescriptor, IXmlSerializable
    {
        public double[] Values
        {
            get { return description; }
        }

        /// <summary>
        /// After normalization each of the three histograms sums to at most 1, so the bin-by-bin
        /// absolute difference between two descriptors is at most 2 per histogram and 6 in all.
        /// </summary>
        public double MaxDistance
        {
            get { return 6.0; }
        }

        /// <summary>
        /// These hold the largest change between consecutive points inside any single stroke; they
        /// start at 0 and set the bin range for neighbouring points.
        /// </summary>
        double maxDeltaX;
        double maxDeltaY;
        double maxDeltaT;

        /// <summary>
        /// The bounding-box size of all strokes is the bin range for the widest point spacing.
        /// </summary>
        double bbWidth;
        double bbHeight;

        int spaceBins = 8;
        int timeBins = 8;

        double[] description;

        /// <summary>
        /// The histogram stays null until ReadXml fills it.
        /// </summary>
        public DescriptorXYT() { 
            
        }
        public DescriptorXYT(Strokes strokes)
        {
            // X bins sit at indices 0 to 7, Y bins at 8 to 15 and time bins at 16 to 23.
            description = new double[2 * spaceBins + timeBins];
            ComputeDescription(strokes);
        }


        private void ComputeDescription(Strokes strokes)
        {
            bbWidth = strokes.Bounds.Width;
            bbHeight = strokes.Bounds.Height;

            List<Point> points = new List<Point>();
            int timeShift = 0;

            for (int i = 0; i < strokes.Count; i++)
            {
                // Lo primero es ver cuan separados en milisegundos estan los trazos el uno del otro
                if (i != 0)
                {
                    // Distance in milliseconds of this stroke's start from the first stroke's,
                    // added to the points of the current stroke.
                    DateTime tl = new DateTime(strokes[0].TimeStamp);
                    DateTime tit = new DateTime(strokes[i].TimeStamp);
                    TimeSpan t = tit - tl;
                    timeShift = (int)t.TotalMilliseconds;
                }

                // Maxima come only from pairs inside one stroke, so the jump between strokes never
                // widens the ranges; the time shift below adds the same amount to a whole stroke
                // and leaves these deltas unchanged.
                for (int j = 1; j < strokes[i].Points.Count; j++)
                {
                    maxDeltaX = Math.Max(Math.Abs(strokes[i].Points[j].X - strokes[i].Points[j - 1].X), maxDeltaX);
                    maxDeltaY = Math.Max(Math.Abs(strokes[i].Points[j].Y - strokes[i].Points[j - 1].Y), maxDeltaY);
                    maxDeltaT = Math.Max(Math.Abs(strokes[i].Points[j].T - strokes[i].Points[j - 1].T), maxDeltaT);
                }

                for (int j = 0; j < strokes[i].Points.Count; j++)
                {
                    Point p = strokes[i].Points[j];
                    p.T += timeShift;
                    // The shifted point is written back into the stroke, so the caller's strokes
                    // keep the shifted times afterwards.
                    strokes[i].Points[j] = p;
                }

                points.AddRange(strokes[i].Points);
            }

            int it = 0;
            int itLines = 0;
            // This is the largest power of two strictly below the point count, which is also the
            // last split the loop reaches: 10 points give 8, 8 points give 4, and 1 point gives 0
            // with no split run.
            int splitLimit = (int)Math.Pow(2, Math.Ceiling(Math.Log(points.Count, 2)) - 1);
            for (int split = 1; split < points.Count; split *= 2)
            {
                // Pairs points that are split apart, walking back from the last one: with 10
                // points and split 4 it takes 9 with 5, then 5 with 1.
                for (int j = points.Count - 1; j >= split; j -= split)
                {
                    double valueX = Math.Abs(points[j].X - points[j - split].X);
                    double valueY = Math.Abs(points[j].Y - points[j - split].Y);

                    AssignToHistogram(valueX, 0, split, splitLimit);
                    AssignToHistogram(valueY, 1, split, splitLimit);

                    it++;

                    // Time uses only neighbouring points, so itLines ends at the point count minus
                    // one; a pair across a stroke boundary spans the step from one stroke's last
                    // point to the next stroke's first on the shifted time scale.
                    if (split == 1)
                    {
                        double valueT = Math.Abs(points[j].T - points[j - split].T);
                        AssignToHistogram(valueT, 2, split, splitLimit);
                        itLines++;
                    }
                }

                // When the backward chain misses index 0, a forward chain from the first point
                // adds pairs as well: for 10 points and split 4 it adds 0 with 4 and 4 with 8.
                // Split 1 divides every count evenly, so it skips this.
                if (points.Count % split > 0)
                {
                    for (int j = 0; j + split < points.Count; j += split)
                    {
                        double valueX = Math.Abs(points[j + split].X - points[j].X);
                        double valueY = Math.Abs(points[j + split].Y - points[j].Y);

                        AssignToHistogram(valueX, 0, split, splitLimit);
                        AssignToHistogram(valueY, 1, split, splitLimit);

                        it++;
                    }
                }
            }

            // With a single point, it and itLines stay 0 and every bin stays 0.
            for (int j = 0; j < description.Length; j++)
            {
                if (j < 2 * spaceBins)
                {
                    // Spatial bins are divided by the number of spatial pairs and time bins by the
                    // number of neighbour pairs, turning counts into fractions.
                    description[j] /= Math.Max(it, 1);
                }
                else
                {
                    description[j] /= Math.Max(itLines, 1);
                }
            }
        }

        private void AssignToHistogram(double value, int feature, int j, int jLim)
        {
            int descInitIndex = 0;
            double maxBin = maxDeltaT;
            int bins = spaceBins;

            switch (feature)
            {
                case 0:
                    descInitIndex = 0;
                    bins = spaceBins;
                    // Neighbouring points use the largest single step, the widest split uses the
                    // bounding box, and splits in between blend the two: with jLim 8 and split 4
                    // the range is half of each.
                    if (j == 1)
                        maxBin = maxDeltaX;
                    else if (j == jLim)
                        maxBin = bbWidth;
                    else
                        maxBin = (1.0 - (double)j / jLim) * maxDeltaX + (double)j / jLim * bbWidth;
                    break;
                case 1:
                    descInitIndex = spaceBins;
                    bins = spaceBins;
                    if (j == 1)
                        maxBin = maxDeltaY;
                    else if (j == jLim)
                        maxBin = bbHeight;
                    else
                        maxBin = (1.0 - (double)j / jLim) * maxDeltaY + (double)j / jLim * bbHeight;
                    break;
                case 2:
                    descInitIndex = 2 * spaceBins;
                    bins = timeBins;
                    maxBin = maxDeltaT;
                    break;
            }

            // Assign the value to a bin
            for (int k = 0; k < bins; k++)
            {
                // Bin k takes values of at least maxBin minus k sevenths of it, so bin 0 holds the
                // largest differences: with maxBin 14 the thresholds are 14, 12, 10 and so on down
                // to 0, and a value of 11 lands in bin 2.
                if (value >= maxBin - (maxBin / (bins - 1)) * k)
                {
                    description[descInitIndex + k]++;
                    break;
                }
            }
        }

        public double Distance(IDescriptor desc)
        {
            DescriptorXYT otherDesc = null;
            try
            {
                // A descriptor of another type fails the cast and yields -1 instead of a distance.
                otherDesc = (DescriptorXYT)desc;
            }
            catch(Exception)
            {
                return -1; // Errorneous distance
            }

            double dist = 0;
            for (int iterator = 0; iterator < description.Length; iterator++)
            {
                dist += Math.Abs(description[iterator] - otherDesc.Values[iterator]);
            }
            return dist;
        }
        public double Dist2Prob(double distance)
        {
            // The score falls from 1 at distance 0 to about 0.368, which is 1/e, at MaxDistance; a
            // distance of 3 gives about 0.761.
            return Math.Abs(((Math.Exp(distance / MaxDistance) - 1) / Math.E) - 1);
        }

        public int Type { get { return (int)DescriptorType.XYT; } }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }
        private char[] elementsSeparator = new char[]{','};

        public void ReadXml(XmlReader reader)
        {
            // The histogram is stored as a comma-separated list in invariant number format, and
            // its length is taken from that list.
            string s = reader.ReadString();
            string[] elements = s.Split(elementsSeparator, StringSplitOptions.RemoveEmptyEntries);
            description = new double[elements.Length];
            for (int i = 0; i < elements.Length; i++)
            {
                description[i] = double.Parse(elements[i], CultureInfo.InvariantCulture);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            string s = "";
            for (int i = 0; i < description.Length; i++)
            {
                // Invariant culture keeps the decimal point fixed, so ReadXml can parse the text
                // back under any locale.
                s += description[i].ToString(CultureInfo.InvariantCulture);
                if (i < description.Length - 1)
                {
                    s += elementsSeparator[0];
                }
            }
            writer.WriteString(s);
        }

        #endregion



        public override string ToString()
        {
            string w = "Composed X,Y,T Descriptor: (\n";
            for (int i = 0; i < description.Length; i++)
            {
                w += description[i].ToString("0.00"); 
                if (i != description.Length - 1)
                    w+= ", ";

                // A line break after every 8 values puts the X, Y and time histograms on separate
                // rows.
                if ((i + 1) % spaceBins == 0)
                    w += "\n";
            }

            return w + ")";
        }
    }
}
