/*
 * Builds a shape descriptor for ink strokes from where their points lie inside the strokes'
 * bounding box. The box is split into a square grid of cells and a series of nested windows that
 * form concentric rings. Each point adds one count to a cell and at most one ring. The counts are
 * then divided by the total point count. Descriptors are compared by summing absolute differences,
 * and that sum can be turned into a probability-like score. The values are stored in XML as a
 * comma-separated list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Ink;
using System.Drawing;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Recognizer.HoP
{
    [Serializable]
    public class DescriptorMass : IDescriptor, IXmlSerializable
    {
        int grid;
        private List<RectangleF> gridRectangles;
        private List<RectangleF> windowsRectangles;
        private double[] description;

        public double[] Values
        {
            get { return description; }
        }

        public double MaxDistance
        {
            get { return 4; }
        }

        int windows = 4;
        float percents = 0.1f;

        /// <summary>
        /// This is the index where the ring bins begin in description. The value 9 matches the
        /// default 3x3 grid, and the full constructor recomputes it as grid*grid.
        /// </summary>
        int offset = 9;

        char[] elementsSeparator = new char[] { ',' };

        public DescriptorMass()
        {
        }

        public DescriptorMass(Strokes strokes)
            : this(strokes, 3, 4)
        {
        }

        /// <summary>
        /// Layout of description: the first grid*grid values are cell bins in row-major order, and
        /// one ring bin per window follows. For example, grid 3 and windows 4 give 13 values, with
        /// the rings at indexes 9 to 12.
        /// </summary>
        public DescriptorMass(Strokes strokes, int grid, int windows)
        {
            this.grid = grid;
            this.windows = windows;

            offset = grid * grid;
            description = new double[offset + windows];

            ComputeDescription(strokes);
        }

        private void ComputeDescription(Strokes strokes)
        {
            PrepareBoxes(strokes.Bounds);
            int N = 0;

            for (int i = 0; i < strokes.Count; i++)
            {
                N += strokes[i].Length;
                for (int j = 0; j < strokes[i].Length; j++)
                {
                    AssignToHistogram(strokes[i][j]);
                }
            }

            //normalize
            for (int i = 0; i < description.Length; i++)
            {
                // Each bin becomes a fraction of all points, so the cell bins sum to at most 1,
                // and so do the ring bins.
                description[i] /= N;
            }
        }

        private void PrepareBoxes(RectangleF bounds)
        {
            gridRectangles = new List<RectangleF>();
            float w_g = bounds.Width / grid;
            float h_g = bounds.Height / grid;
            for (int i = 0; i < grid; i++)
            {
                for (int j = 0; j < grid; j++)
                {
                    // Each cell is widened by 1 on every side so that border points, truncated to
                    // integers, still land in some cell. As a result, neighbouring cells overlap.
                    RectangleF r = new RectangleF(
                        bounds.Left + j * w_g - 1f,
                        bounds.Top + i * h_g - 1f,
                        w_g + 2f,
                        h_g + 2f);
                    gridRectangles.Add(r);
                }
            }

            windowsRectangles = new List<RectangleF>();
            for (int i = 0; i < windows; i++)
            {
                // Window i is shrunk on each side by i*10% of the box size. With 4 windows the
                // margins are 0%, 10%, 20% and 30%, so the innermost window keeps the middle 40%.
                float w_p = bounds.Width * (i * percents);
                float h_p = bounds.Height * (i * percents);
                RectangleF r = new RectangleF(bounds.Location, bounds.Size);
                r.Inflate(-w_p, -h_p);
                r.Inflate(1f, 1f);
                windowsRectangles.Add(r);
            }
        }

        private void AssignToHistogram(Recognizer.Point point)
        {
            System.Drawing.Point p = new System.Drawing.Point((int)point.X, (int)point.Y);
            int i;
            for (i = 0; i < gridRectangles.Count; i++)
            {
                RectangleF r = gridRectangles[i];
                if (r.Contains(p))
                {
                    description[i]++;
                    // Because cells overlap, the first matching cell in row-major order takes the
                    // point and the loop stops, so the point is counted once.
                    break;
                }
            }

            for (i = 0; i < windowsRectangles.Count; i++)
            {
                // The innermost window counts every point inside it. Each outer window counts only
                // the ring between itself and the next window. A point outside window 0 adds to no
                // ring bin.
                if (i == windowsRectangles.Count - 1)
                    if (windowsRectangles[i].Contains(p))
                    {
                        description[offset + i]++;
                        break;
                    }

                if (windowsRectangles[i].Contains(p))
                    if (!windowsRectangles[i + 1].Contains(p))
                    {
                        description[offset + i]++;
                        break;
                    }
            }
        }

        /// <summary>
        /// A descriptor of another type yields -1. Otherwise the result is the L1 distance, and
        /// since each half of the vector sums to at most 1, it lies between 0 and 4, which matches
        /// MaxDistance.
        /// </summary>
        public double Distance(IDescriptor desc)
        {
            DescriptorMass descHoP = null;
            try
            {
                descHoP = (DescriptorMass)desc;
            }
            catch (Exception)
            {
                return -1;
            }

            double d = 0;
            for (int i = 0; i < description.Length; i++)
            {
                d += Math.Abs(description[i] - descHoP.Values[i]);
            }

            return d;
        }

        public double Dist2Prob(double distance)
        {
            // Distance 0 maps to 1 and distance 4 maps to 1/e, about 0.37, with the score falling
            // steadily in between.
            return Math.Abs((Math.Exp(distance / this.MaxDistance) - 1) / Math.E - 1);
        }

        public int Type
        {
            get { return (int)ShapeDescriptorType.Mass; }
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            string elementString = reader.ReadString();
            string[] elements = elementString.Split(this.elementsSeparator, StringSplitOptions.RemoveEmptyEntries);

            // Only the values are restored, and their count comes from the text; grid, windows and
            // offset keep their field defaults.
            description = new double[elements.Length];
            for (int i = 0; i < elements.Length; i++)
            {
                description[i] = Double.Parse(elements[i], CultureInfo.InvariantCulture);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Writing with the invariant culture and a comma between values matches what ReadXml
            // parses, so the values survive a round trip.
            string elementString = "";
            for (int i = 0; i < description.Length; i++)
            {
                elementString += description[i].ToString(CultureInfo.InvariantCulture);
                if (i < description.Length - 1)
                {
                    elementString += this.elementsSeparator[0];
                }
            }
            writer.WriteString(elementString);
        }

        public override string ToString()
        {
            string representation = "Mass Descriptor: (";
            for (int i = 0; i < description.Length; i++)
            {
                representation += description[i].ToString("0.00");
                if (i != description.Length - 1)
                    representation += ", ";
            }
            representation += ")";
            return representation;
        }
    }
}
