using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Recognizer.HoP;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;


namespace Recognizer.HoP
{
    /// <summary>
    /// Valors basats en diferniecies en X i Y entre dos punts
    /// </summary>
    [Serializable]
    public class DescriptorXY : IDescriptor, IXmlSerializable
    {
        /// <summary>
        /// maxDeltaX and maxDeltaY are only raised by the Math.Max calls and are never reset, so
        /// ComputeDescription must run once per instance.
        /// </summary>
        private double maxDeltaX;
        private double maxDeltaY;
        private double bbWidth;
        private double bbHeight;

        private double[] description;
        public double[] Values { get { return description; } }

        public double MaxDistance { get { return 4; } }

        private int bins = 7;

        // Format
        private char[] elementsSeparator = new char[] { ',' };

        /// <summary>
        /// Creates an empty Distance Descriptor
        /// </summary>
        public DescriptorXY()
        { }

        /// <summary>
        /// Creates a Basic Distance Descriptor based on XY coordinates
        /// </summary>
        public DescriptorXY(Strokes strokes)
        {
            // Two histograms, for X and then for Y, of bins + 1 = 8 cells each. The last cell of
            // each takes values no larger than the lower bound of the bin before it.
            description = new double[2 * bins + 2];
            ComputeDescription(strokes);
        }

        /// <summary>
        /// Computes the description
        /// </summary>
        private void ComputeDescription(Strokes strokes)
        {
            bbWidth = strokes.Bounds.Width;
            bbHeight = strokes.Bounds.Height;

            List<Point> points = new List<Point>();
            for (int s = 0; s < strokes.Count; s++)
            {
                for (int p = 1; p < strokes[s].Points.Count; p++)
                {
                    maxDeltaX = Math.Max(Math.Abs(strokes[s].Points[p].X - strokes[s].Points[p - 1].X), maxDeltaX);
                    maxDeltaY = Math.Max(Math.Abs(strokes[s].Points[p].Y - strokes[s].Points[p - 1].Y), maxDeltaY);
                }

                points.AddRange(strokes[s].Points);
            }

            // Per calcular els scalers, no utilitzarem tots els punts. Altrament, aquest algorisme sera O(n^2), el que per inputs de mida
            // molt gran erarira molt. Per tant, utilitzarem aquest mecanisme en comptes de fer el mateix i desprs redueix la mida, i depen de la ultima lnia,
            // s ms homogeni en quant a resultats obtinguts.

            // J = fora, i = distance
            int nDistances = 0;
            int j = 1;
            // jLim is the largest power of two below the point count: 100 points gives 2^(7-1) =
            // 64. It marks the last step, where whole-box extents are used as the scale.
            int jLim = (int)Math.Pow(2, Math.Ceiling(Math.Log(points.Count, 2)) - 1);
            // Step j doubles each round (1, 2, 4, ...), so only O(n log n) point pairs are
            // compared instead of all of them.
            while (j < points.Count)
            {
                for (int i = points.Count - 1; i >= j; i -= j)
                {
                    double deltaX = Math.Abs(points[i].X - points[i - j].X);
                    double deltaY = Math.Abs(points[i].Y - points[i - j].Y);
                    AssignToHistogram(deltaX, 0, j, jLim);
                    AssignToHistogram(deltaY, 1, j, jLim);
                    nDistances++;
                }

                // When j does not divide the count, the backward pass misses the start of the
                // path, so it is also sampled forward from point 0.
                if ((points.Count % j) > 0) // Si hi ha "overlap" entre els punts calculats i els el final del camí
                {
                    for (int i = 0; (i + j) < points.Count; i += j)
                    {
                        double deltaX = Math.Abs(points[i + j].X - points[i].X);
                        double deltaY = Math.Abs(points[i + j].Y - points[i].Y);
                        AssignToHistogram(deltaX, 0, j, jLim);
                        AssignToHistogram(deltaY, 1, j, jLim);
                        nDistances++;
                    }
                }

                j *= 2;
            }

            // Divint per nDistances tenim entre 0 i 1 a l'histograma
            for (int d = 0; d < description.Length; d++)
            {
                // After dividing, each histogram cell holds its share of all pairs measured; both
                // features count into the same nDistances.
                if (nDistances != 0) description[d] /= nDistances;
            }
        }

        /// <summary>
        /// Adds the value to the histogram of the given feature (bins + 1 cells per feature)
        /// </summary>
        private void AssignToHistogram(double value, int feature, int j, int jLim)
        {
            // feature: 0 -> delta X, 1-> deltaY
            int startIndex = (feature == 0) ? 0 : bins + 1;

            // Calculem la diagonal i la busquem en funció de la j-essima partició
            double auxDiagonal = 0;
            if (j == 1) // en aquest cas utilitzem només deltaX i deltaY, regardless de d1
            {
                auxDiagonal = (feature == 0) ? maxDeltaX : maxDeltaY;
            }
            else if (j == jLim) // Ultima iteraci utilitzem la diagonal sencera
            {
                // This scale only applies when j reaches exactly jLim.
                auxDiagonal = (feature == 0) ? bbWidth : bbHeight;
            }
            else
            {
                // Between those two cases the scale moves linearly from the largest single-step
                // delta to the box size: at j/jLim = 0.5 it is their mean.
                auxDiagonal = (feature == 0) ? (1 - (double)j / jLim) * maxDeltaX + (double)j / jLim * bbWidth :
                    (1 - (double)j / jLim) * maxDeltaY + (double)j / jLim * bbHeight;
            }

            for (int i = 0; i <= bins; i++)
            {
                // The bins go from the top down: index 0 takes values above (bins-1)/bins of the
                // scale. A value of 0, or a scale of 0, matches no bin and is left out.
                if (value > (auxDiagonal - auxDiagonal / bins * i))
                {
                    description[startIndex + i] += 1;
                    break;
                }
            }
        }

        /// <summary>
        /// Manhattan distance between instances
        /// </summary>
        public double Distance(IDescriptor desc)
        {
            // A descriptor of another type makes the cast throw, and -1 is returned; callers must
            // treat a negative value as no match.
            DescriptorXY other = null;
            try
            {
                other = (DescriptorXY)desc;
            }
            catch (Exception)
            {
                return -1;
            }

            double distance = 0;
            for (int i = 0; i < description.Length; i++)
            {
                distance += Math.Abs(description[i] - other.Values[i]);
            }
            return distance;
        }

        public double Dist2Prob(double distance)
        {
            // Maps distance 0 to 1 - 1/e ≈ 0.63 and distance 4 to 1. Beyond about 5.25 the inner
            // term rises past 0 and the result grows again.
            return Math.Abs((Math.Exp(distance / MaxDistance) - 1) / Math.E - 1);
        }

        public int Type { get { return (int)DescriptorType.XY; } }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The values are read as comma-separated numbers in the invariant culture, as
            // WriteXml writes them.
            string xmlElements = reader.ReadString();
            string[] elements = xmlElements.Split(elementsSeparator, StringSplitOptions.RemoveEmptyEntries);
            description = new double[elements.Length];
            for (int i = 0; i < elements.Length; i++)
            {
                description[i] = double.Parse(elements[i], CultureInfo.InvariantCulture);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            string xmlElements = "";
            for (int i = 0; i < description.Length; i++)
            {
                xmlElements += description[i].ToString(CultureInfo.InvariantCulture);
                if (i < description.Length - 1)
                    xmlElements += elementsSeparator[0];
            }
            writer.WriteString(xmlElements);
        }

        #endregion

        public override string ToString()
        {
            string value = "Basic X,Y Descriptor: (";
            for (int i = 0; i < description.Length; i++)
            {
                value += description[i].ToString("0.00");
                if (i != description.Length - 1)
                    value += ", ";
            }
            value += ")";
            return value;
        }
    }
}
