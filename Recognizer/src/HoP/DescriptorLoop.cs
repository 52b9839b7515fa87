/*
 * Turns a set of strokes into a fixed-length feature vector and compares two such vectors. The
 * constructor joins all stroke points into one sequence and fills the vector in sections. It first
 * stores the shape ratio and total turning, then a histogram of turning angles between consecutive
 * segments and a histogram of segment directions. Last comes the share of points in each cell of a
 * grid laid over the strokes' bounds. Distance sums absolute differences between two vectors,
 * Dist2Prob maps that sum to a score, and ReadXml and WriteXml store the vector as one
 * comma-separated string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Drawing;

namespace Recognizer.HoP { 
    [SerializableAttribute]
    internal class DescriptorLoop : IDescriptor, IXmlSerializable
    {
        /// <summary>
        /// Number of bins in each of the two angle histograms; grid is the number of cells per side
        /// of the occupancy grid.
        /// </summary>
        int binSize = 8;
        int grid;
        List<RectangleF> gridRectangles;
        /// <summary>
        /// Layout: [0] aspect ratio, [1] total turning over 2π, then binSize turning bins, binSize
        /// direction bins and grid*grid cell shares.
        /// </summary>
        double[] description;
        char[] elementsSeparator = { ',' };
        public double[] Values { get { return description; } }

        public DescriptorLoop()
        { }

        public DescriptorLoop(Strokes strokes) : this(strokes, 8, 6)
        {}

        public DescriptorLoop(Strokes strokes, int binSize, int grid)
        {
            this.binSize = binSize;
            this.grid = grid;
            // The 18 covers the two scalars plus two histograms of 8 bins; with grid 6 the vector
            // has 18 + 36 = 54 entries.
            description = new double[18 + grid*grid];

            //compute description
            ComputeDescription(strokes);
        }

        private void ComputeDescription(Strokes strokes)
        {
            // Strokes are concatenated, so the turning and direction loops also treat the jump
            // from the end of one stroke to the start of the next as a segment.
            List<Point> points = new List<Point>();
            for (int i = 0; i < strokes.Count; i++)
                points.AddRange(strokes[i].Points);

            double globalAngle = 0;

            //compute angle differences
            for (int i = 1; i < points.Count - 1; i++)
            {
                Point nextSegment = points[i + 1] - points[i];
                Point previousSegment = points[i] - points[i - 1];
                double angle = Math.Acos((nextSegment.X * previousSegment.X + nextSegment.Y * previousSegment.Y) / (Math.Sqrt(Math.Pow(nextSegment.X, 2) + Math.Pow(nextSegment.Y, 2)) * Math.Sqrt(Math.Pow(previousSegment.X, 2) + Math.Pow(previousSegment.Y, 2))));
                // A zero-length segment, as from a repeated point, makes the cosine 0/0 and Acos
                // returns NaN; such a turn is counted as 0.
                if (double.IsNaN(angle)) angle = 0;
                globalAngle += angle;
                // Angles lie in [0, pi]; with 8 bins each spans pi/8. A value of exactly pi goes
                // to the last bin.
                AssignToHistogram(angle, Math.PI, 2, binSize);
            }

            //normalise angle differences
            for (int i = 2; i < 2 + binSize; i++)
                description[i] /= points.Count - 2;

            //compute angle histogram
            for (int i = 1; i < points.Count; i++)
            {
                Point segment = points[i] - points[i - 1];
                Point xaxis = new Point(100, 0);
                // Acos of the cosine with the x axis ignores the sign of Y, so (0,5) and (0,-5)
                // both give π/2 and land in the same bin; directions are folded into [0, π].
                double angle = Math.Acos((segment.X * xaxis.X + segment.Y * xaxis.Y) / (Math.Sqrt(Math.Pow(segment.X, 2) + Math.Pow(segment.Y, 2)) * Math.Sqrt(Math.Pow(xaxis.X, 2) + Math.Pow(xaxis.Y, 2))));
                if (double.IsNaN(angle)) angle = 0;
                AssignToHistogram(angle, Math.PI, 2 + binSize, binSize);
            }

            //normalise angle histogram
            for (int i = 2 + binSize; i < 2 + 2 * binSize; i++)
                description[i] /= points.Count - 1;


            // The cells must exist before any point is assigned to them.
            PrepareBoxes(strokes.Bounds);

            // Each point adds one to the first cell that contains it; dividing by the point count
            // below turns these counts into shares.
            for (int i = 0; i < points.Count; i++)
                AssignPointsToHistogram(points[i], 2 + 2 * binSize);
            
            for (int i = 2 + 2 * binSize; i < 2 + 2 * binSize + grid*grid; i++)
                description[i] /= points.Count;

            // misc
            description[0] = (double)Math.Min(strokes.Bounds.Width, strokes.Bounds.Height)/Math.Max(strokes.Bounds.Width, strokes.Bounds.Height);
            // The turns of a convex closed loop traced once add up to 2π, which makes this entry
            // 1.
            description[1] = globalAngle/(2*Math.PI);
        }

        private void PrepareBoxes(RectangleF bounds)
        {
            gridRectangles = new List<RectangleF>();
            double stepx = bounds.Width / grid;
            double stepy = bounds.Height / grid;
            for (int i = 0; i < grid; i++)
            {
                for (int j = 0; j < grid; j++)
                {
                    // Each cell is widened by 1 on every side, so neighbouring cells overlap and
                    // points on a shared border or just outside the bounds still find a cell;
                    // cells are stored in row-major order.
                    RectangleF gridRect = new RectangleF((float)(bounds.Left + j * stepx - 1), (float)(bounds.Top + i* stepy -1), (float)(stepx + 2), (float)(stepy + 2));
                    gridRectangles.Add(gridRect);
                }
            }
        }
        public double MaxDistance { get { return 4; } }

        public int Type { get { return SymbolsDatabase.DESCRIPTOR_LOOP; } }

        /// <summary>
        /// Example: value 1.0 with norm π and length 8 gives a step of about 0.393; 1.0 is not
        /// below 0.393 or 0.785 but is below 1.178, so bin offset+2 is increased.
        /// </summary>
        private void AssignToHistogram(double value, double norm, int offset, int length)
        {
            double step = norm / length;
            for (int i = 0; i < length; ++i)
                if (value < step * (i + 1) || i == length - 1)
                {
                    description[offset + i]++;
                    return;
                }
        }

        private void AssignPointsToHistogram(Point point, int offset)
        {
            // Coordinates are truncated to integers before the containment test.
            System.Drawing.Point pt = new System.Drawing.Point((int)point.X, (int)point.Y);

            for(int i = 0; i < gridRectangles.Count; ++i)
                if (gridRectangles[i].Contains(pt))
                {
                    description[offset + i]++;
                    return;
                }
        }

        /// <summary>
        /// Returns -1 when the cast to DescriptorLoop fails; otherwise it is the sum of absolute
        /// differences over this vector's length.
        /// </summary>
        public double Distance(IDescriptor desc)
        {
            DescriptorLoop m = null;
            try
            {
                m = (DescriptorLoop)desc;
            }
            catch (Exception)
            {
                return -1;
            }

            double dist = 0;
            for (int i = 0; i < description.Length; i++)
                dist += Math.Abs(description[i] - m.Values[i]);

            return dist;
        }

        public double Dist2Prob(double distance)
        {
            // A distance of 0 maps to 1, and a distance equal to MaxDistance (4) gives |(e − 1)/e
            // − 1| = 1/e, about 0.37.
            return Math.Abs((Math.Exp(distance / MaxDistance) - 1) / Math.E - 1);
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Parsing uses the invariant culture, as does WriteXml, so the comma stays only a
            // separator.
            string str = reader.ReadString();
            string[] vals = str.Split(elementsSeparator, StringSplitOptions.RemoveEmptyEntries);
            // The array length follows the number of stored values; binSize and grid are not
            // restored from the XML.
            description = new double[vals.Length];
            for (int i = 0; i < vals.Length; ++i)
                description[i] = double.Parse(vals[i], CultureInfo.InvariantCulture);
        }

        public void WriteXml(XmlWriter writer)
        {
            string str = "";
            for (int i = 0; i < description.Length; ++i)
            {
                // The invariant culture keeps the decimal point a dot, so it never clashes with
                // the comma separator.
                str += description[i].ToString(CultureInfo.InvariantCulture);
                if (i < description.Length - 1)
                    str += elementsSeparator[0];
            }
            writer.WriteString(str);
        }

        public override string ToString()
        {
            string desc = "Loop Descriptor: (";
            for (int i = 0; i < description.Length; i++)
            {
                // Uses the current culture with two decimals, for display only.
                desc += description[i].ToString("0.00");
                if (i != description.Length - 1)
                    desc += ", ";
            }
            desc += ")";
            return desc;
        }
    }
}
