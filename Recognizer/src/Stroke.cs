/*
 * Holds one ink trace as an ordered list of Points, plus flags the recognizer sets on it. It
 * derives geometry from the points: bounds, step lengths, arc length and segments. It also offers
 * nearest-point searches, in-place transformations and XML round-tripping. The geometry properties
 * are recomputed from the list on every access, so they follow the current points but cost a full
 * pass each time. Transformations write each changed struct back into the list, and a shallow
 * clone shares that list, so transforming one stroke also changes its shallow clones. The XML
 * content stores each point as "x y t p", with the points joined by commas.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Recognizer
{
    /// <summary>
    /// One trace of ink: its points with times relative to TimeStamp, and the marks the recognizer
    /// puts on it.
    /// </summary>
    [Serializable]
    public class Stroke : IXmlSerializable, IEnumerable<Point>
    {
        public static readonly string ID_ATTRIBUTE = "Id";
        public static readonly string TIMESTAMP_ATTRIBUTE = "TimeStamp";

        private List<Point> points;

        public double mode;//1 -> text; 0 -> shape
        public bool used;
        public bool split;
        // inclusive range of the parent trace's points this stroke covers (equal when whole)
        public int pointsFrom;
        public int pointsTo;
        public double textProbability;
        public DiagramEntities.LineEntity lineEntity;

        public int Id { get; set; }

        /// <summary>
        /// Position of the stroke in the collection that is being worked on.
        /// </summary>
        public int ManagedId { get; set; }

        public long TimeStamp { get; set; }

        public string TraceColor { get; set; }
        public double TraceWidth { get; set; }
        public double TraceHeight { get; set; }

        public List<Point> Points
        {
            get { return points; }
        }

        public int Length
        {
            get { return points.Count; }
        }

        public Point this[int i]
        {
            get { return points[i]; }
            set { points[i] = value; }
        }

        public RectangleF Bounds
        {
            get
            {
                // An empty stroke yields RectangleF.Empty; without this check, Min would throw on
                // the empty sequence.
                if (points.Count == 0)
                    return RectangleF.Empty;
                double minX = points.Min(p => p.X);
                double minY = points.Min(p => p.Y);
                double maxX = points.Max(p => p.X);
                double maxY = points.Max(p => p.Y);
                // The extremes are narrowed to float, so very large or finely spaced coordinates
                // lose digits in the bounds.
                return new RectangleF((float)minX, (float)minY, (float)(maxX - minX), (float)(maxY - minY));
            }
        }

        /// <summary>
        /// Lengths of the steps between consecutive points.
        /// </summary>
        public List<double> Distances
        {
            get
            {
                List<double> distances = new List<double>();
                // A stroke of n points gives n-1 distances; with zero or one point the list is
                // empty, and ArcLength is then 0.
                for (int i = 1; i < points.Count; i++)
                    distances.Add(points[i - 1].Distance(points[i]));
                return distances;
            }
        }

        public double ArcLength
        {
            get { return Distances.Sum(); }
        }

        public List<LineSegment> LineSegments
        {
            get
            {
                List<LineSegment> segments = new List<LineSegment>();
                for (int i = 1; i < points.Count; i++)
                    segments.Add(new LineSegment(points[i - 1], points[i]));
                return segments;
            }
        }

        #region CONSTRUCTORS
        public Stroke()
            : this(0, new Point[0])
        {
        }

        public Stroke(IEnumerable<Point> points)
            : this(0, points)
        {
        }

        public Stroke(int id, IEnumerable<Point> points)
        {
            Id = id;
            // ToList copies the incoming sequence, so later changes to the caller's collection do
            // not reach this stroke.
            this.points = points.ToList();
        }
        #endregion

        /// <summary>
        /// Copy with the same Id and fields; a shallow copy shares the list of points.
        /// </summary>
        public Stroke Clone(bool deep = false)
        {
            // MemberwiseClone copies every field, including the flags and the lineEntity
            // reference, which both strokes then share.
            Stroke s = (Stroke)MemberwiseClone();
            if (deep)
                s.points = new List<Point>(points);
            return s;
        }

        #region NEAREST POINTS
        public Point ClosestPoint(Point q, out double distance)
        {
            Point closest = new Point();
            // With no points the loop never runs, so the result is the default point (0,0) with
            // distance left at Double.MaxValue.
            distance = Double.MaxValue;
            foreach (Point p in points)
            {
                double d = p.Distance(q);
                if (d < distance)
                {
                    distance = d;
                    closest = p;
                }
            }
            return closest;
        }

        public Point ClosestEndPoint(Point q)
        {
            double distance;
            return ClosestEndPoint(q, out distance);
        }

        public Point ClosestEndPoint(Point q, out double distance)
        {
            // Needs at least one point; on an empty stroke, points[0] throws.
            double dFirst = points[0].Distance(q);
            double dLast = points[points.Count - 1].Distance(q);
            distance = Math.Min(dFirst, dLast);
            // On a tie the first point is returned, while FurthestEndPoint returns the last one,
            // so for equidistant ends the two methods give different points.
            return dFirst <= dLast ? points[0] : points[points.Count - 1];
        }

        public Point FurthestEndPoint(Point q, out double distance)
        {
            double dFirst = points[0].Distance(q);
            double dLast = points[points.Count - 1].Distance(q);
            distance = Math.Max(dFirst, dLast);
            return dFirst > dLast ? points[0] : points[points.Count - 1];
        }

        /// <summary>
        /// The nearest pair of points: { point of this stroke, point of the other }.
        /// </summary>
        public Point[] ClosestPoints(Stroke stroke, out double distance)
        {
            Point[] pair = new Point[2];
            distance = Double.MaxValue;
            foreach (Point p in points)
            {
                double d;
                // Each point of this stroke is matched with its nearest point on the other stroke,
                // so the cost grows with the product of the two lengths. If either stroke is
                // empty, the pair stays at default points and distance stays at Double.MaxValue.
                Point q = stroke.ClosestPoint(p, out d);
                if (d < distance)
                {
                    distance = d;
                    pair[0] = p;
                    pair[1] = q;
                }
            }
            return pair;
        }
        #endregion

        #region TRANSFORMATIONS
        public void Scale(double scale, double centerX, double centerY)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Point p = points[i];
                // Each offset from the center is multiplied by scale, while T and P stay; e.g.
                // scale 2 about (0,0) sends (3,4) to (6,8).
                p.Set(centerX + scale * (p.X - centerX), centerY + scale * (p.Y - centerY));
                // Point is a struct, so the changed copy must be stored back, or the list keeps
                // the old point.
                points[i] = p;
            }
        }

        public void Translate(double x, double y)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Point p = points[i];
                p.Set(p.X + x, p.Y + y);
                points[i] = p;
            }
        }

        /// <summary>
        /// Rotates by angle (radians) about the center; the offsets are truncated to integers.
        /// </summary>
        public void Rotate(double angle, double centerX, double centerY)
        {
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            for (int i = 0; i < points.Count; i++)
            {
                Point p = points[i];
                double dx = p.X - centerX;
                double dy = p.Y - centerY;
                // The casts truncate toward zero. For example, rotating by 0 about (0,0) moves
                // (1.5, 2.7) to (1, 2), so even an identity rotation can shift points.
                p.Set(centerX + (int)(cos * dx - sin * dy), centerY + (int)(sin * dx + cos * dy));
                points[i] = p;
            }
        }

        /// <summary>
        /// Mirrors about the horizontal line y = bottom.
        /// </summary>
        public void FlipUD(double bottom)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Point p = points[i];
                // Reflects each point across y = bottom; e.g. with bottom 10, y 4 becomes 16.
                p.Y = 2 * bottom - p.Y;
                points[i] = p;
            }
        }

        /// <summary>
        /// Mirrors about the vertical line x = right.
        /// </summary>
        public void FlipLR(double right)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Point p = points[i];
                p.X = 2 * right - p.X;
                points[i] = p;
            }
        }
        #endregion

        #region XML SERIALIZATION
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the whole Stroke element: Id and TimeStamp attributes, then points as "x y t p"
        /// separated by ','.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Both attributes are required; a missing one passes null to Parse, which throws.
            Id = int.Parse(reader.GetAttribute(ID_ATTRIBUTE), CultureInfo.InvariantCulture);
            TimeStamp = long.Parse(reader.GetAttribute(TIMESTAMP_ATTRIBUTE), CultureInfo.InvariantCulture);
            points = new List<Point>();
            // IsEmptyElement must be read before ReadStartElement moves past the start tag; an
            // empty element has no end tag to consume, hence the early return.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
                return;
            string text = reader.ReadString();
            foreach (string s in text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each comma-separated term must hold four space-separated numbers; a term with
                // fewer throws an index error.
                string[] c = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                points.Add(new Point(double.Parse(c[0], CultureInfo.InvariantCulture), double.Parse(c[1], CultureInfo.InvariantCulture),
                    long.Parse(c[2], CultureInfo.InvariantCulture), double.Parse(c[3], CultureInfo.InvariantCulture)));
            }
            // Consumes the closing tag, leaving the reader just after this element for the caller.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Only the attributes and the text are written here; the enclosing element itself comes
        /// from the serializer that calls this.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString(ID_ATTRIBUTE, Id.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(TIMESTAMP_ATTRIBUTE, TimeStamp.ToString(CultureInfo.InvariantCulture));
            StringBuilder text = new StringBuilder();
            foreach (Point p in points)
                text.Append(String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3},", p.X, p.Y, p.T, p.P));
            writer.WriteString(text.ToString());
        }
        #endregion

        #region ENUMERABLE IMPLEMENTATION
        public IEnumerator<Point> GetEnumerator()
        {
            // Enumerates the live list, so changing the points during a foreach throws, as it does
            // for any List.
            return points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return points.GetEnumerator();
        }
        #endregion
    }
}
