/*
 * Holds an ordered group of pen strokes and answers geometric questions about it: combined bounds,
 * nearness to other strokes or groups, closest and furthest points, and size ordering. It also
 * applies in-place transforms to every stroke and reads or writes the group as XML. The bounds and
 * the concatenated line segments are computed lazily and cached behind two flags. Every method
 * here that changes the stroke list or moves strokes clears those flags through
 * InvalidateFeatures, so the next read recomputes them. Equality comes in three forms: IEquatable
 * compares sorted stroke Ids, and the two nested comparers compare by set membership or by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Collections;

namespace Recognizer
{
    [Serializable]
    public sealed class Strokes : IXmlSerializable, IEnumerable<Stroke>, IEquatable<Strokes>
    {

        public int continuous;//-1 -> undefined; 0 -> sequential ; 1 -> parallel (strokes can have same times in trace elements)
        public static readonly string STROKES_ELEMENT = "Strokes";
        public static readonly string COUNT_ATTRIBUTE = "Count";

        /// <summary>
        /// The backing list; StrokesList hands out this same instance, so edits through it bypass
        /// cache invalidation.
        /// </summary>
        private List<Stroke> strokes;

        /// <summary>
        /// Together with areLineSegmentsSet, tells whether the cached value next to it reflects the
        /// current strokes; both are cleared only by InvalidateFeatures.
        /// </summary>
        private bool isBoundsSet;
        private RectangleF bounds;

        private List<LineSegment> lineSegments;
        private bool areLineSegmentsSet;
        public string name ="";
        public Stroke this[int i]
        {
            get { return strokes[i]; }
            set { strokes[i] = value; }
        }

        public int Count
        {
            get { return strokes.Count; }
        }

        /// <summary>
        /// Returns the live internal list, not a copy.
        /// </summary>
        public List<Stroke> StrokesList
        {
            get { return strokes; }
        }

        public RectangleF Bounds
        {
            get
            {
                // Bounds are cached until InvalidateFeatures runs. The indexer setter and changes
                // made through StrokesList do not invalidate, so after those the cached value can
                // describe the old strokes.
                if (!isBoundsSet)
                {
                    bounds = GetBounds();
                    isBoundsSet = true;
                }
                return bounds;
            }
        }

        /// <summary>
        /// Cached like Bounds, and the cached list itself is returned, so a caller that edits it
        /// changes what later reads see.
        /// </summary>
        public List<LineSegment> LineSegments
        {
            get
            {
                if (!areLineSegmentsSet)
                {
                    lineSegments = GetLineSegments();
                    areLineSegmentsSet = true;
                }
                return lineSegments;
            }
        }

        /// <summary>
        /// Sums each stroke's Length on every call with no caching, for example strokes of 10 and
        /// 25 points give 35; an empty group gives 0.
        /// </summary>
        public int PointsCount
        {
            get
            {
                int sum = 0;
                for (int i = 0; i < strokes.Count; i++)
                    sum += strokes[i].Length;
                return sum;
            }
        }

        #region NEARBY SEARCH

        /// <summary>
        /// Grows this group's box and the stroke's box outward on every side by Utils.Diagonal of
        /// that box times ratio, rounded to an int, then tests overlap; if Diagonal returns 50 and
        /// ratio is 0.2, each box grows by 10 per side, so gaps up to 20 still count as neighbours.
        /// </summary>
        public bool IsSpatialNeighbours(Stroke stroke, double ratio)
        {
           // Copies are taken because RectangleF is a struct and Inflate mutates it; the cached
           // Bounds must stay untouched.
           RectangleF b1 = new RectangleF(Bounds.Location, Bounds.Size);
           RectangleF b2 = new RectangleF(stroke.Bounds.Location, stroke.Bounds.Size);
           int d1 = (int) Math.Round(Utils.Diagonal(b1) * ratio);
           int d2 = (int)Math.Round(Utils.Diagonal(b2) * ratio);
           b1.Inflate(d1, d1);
           b2.Inflate(d2, d2);
           return b1.IntersectsWith(b2);
        }

        /// <summary>
        /// Same inflate-and-overlap test as IsSpatialNeighbours, with another group's combined
        /// bounds in place of a single stroke's.
        /// </summary>
        public bool AreSpatialNeighbours(Strokes strokes, double ratio)
        {
            RectangleF b1 = new RectangleF(Bounds.Location, Bounds.Size);
            RectangleF b2 = new RectangleF(strokes.Bounds.Location, strokes.Bounds.Size);
            int d1 = (int)Math.Round(Utils.Diagonal(b1) * ratio);
            int d2 = (int)Math.Round(Utils.Diagonal(b2) * ratio);
            b1.Inflate(d1, d1);
            b2.Inflate(d2, d2);
            return b1.IntersectsWith(b2);
        }

        /// <summary>
        /// Tests whether the centre of the stroke's bounds lies in this group's bounds. Inflate
        /// adds the truncated product on each side, so a negative ratio shrinks the box: width 100
        /// with ratio -0.1 loses 10 per side, leaving 80.
        /// </summary>
        public bool IsCentroidInside(Stroke stroke, double shrinkRatio = 0)
        {
            if (shrinkRatio != 0)
            {
                RectangleF b = new RectangleF(Bounds.Location, Bounds.Size);
                b.Inflate((int)(b.Width * shrinkRatio), (int)(b.Height * shrinkRatio));
                return b.Contains((float)Utils.CenterX(stroke.Bounds), (float)Utils.CenterY(stroke.Bounds));
            }
            else
                return Bounds.Contains((float)Utils.CenterX(stroke.Bounds), (float)Utils.CenterY(stroke.Bounds));
        }

        /// <summary>
        /// The other group's centre is computed once up front, then tested against this group's
        /// box, optionally inflated as in the single-stroke overload.
        /// </summary>
        public bool IsCentroidInside(Strokes strokes, double shrinkRatio = 0)
        {
           PointF p = new PointF((float)Utils.CenterX(strokes.Bounds), (float)Utils.CenterY(strokes.Bounds));
            if (shrinkRatio != 0)
            {
                RectangleF b = new RectangleF(Bounds.Location, Bounds.Size);
                b.Inflate((int)(b.Width * shrinkRatio), (int)(b.Height * shrinkRatio));
                return b.Contains(p);
            }
            else
                return Bounds.Contains(p);
        }

        /// <summary>
        /// Copies the strokes, sorts them by descending bounding-box area and keeps the first
        /// (int)(Count * ratio); with 5 strokes and ratio 0.5 that is 2, and the default ratio 1
        /// keeps all of them, largest first.
        /// </summary>
        public Strokes Largest(double ratio = 1)
        {
            List<Stroke> list = new List<Stroke>(); 
            list.AddRange(this.strokes);
            list.Sort(CompareByBB);
            Strokes largest = new Strokes();
            int n = (int)(list.Count * ratio);
            for (int i = 0; i < n; i++)
                largest.AddStroke(list[i]);
            return largest;
        }

        /// <summary>
        /// Returns original indices in largest-first order, e.g. areas (10, 40, 20) give [1, 2, 0].
        /// ManagedId is written on the shared Stroke objects themselves to carry each index through
        /// the sort, overwriting any earlier value.
        /// </summary>
        public List<int> PermutationFromBiggest()
        {
            List<Stroke> list = new List<Stroke>();
            list.AddRange(this.strokes);
            for (int i = 0; i < list.Count; i++)
                list[i].ManagedId = i;
            list.Sort(CompareByBB);
            List<int> ret = new List<int>();
            for (int i = 0; i < list.Count; i++)
                ret.Add(list[i].ManagedId);
            return ret;
        }

        /// <summary>
        /// Orders by descending area: a larger area returns -1 so it sorts first. Equal areas
        /// return 0, and List.Sort is not stable, so their relative order may change.
        /// </summary>
        private static int CompareByBB(Stroke a, Stroke b)
        {
            double areaA = a.Bounds.Width * a.Bounds.Height;
            double areaB = b.Bounds.Width * b.Bounds.Height;
            if (areaA == areaB)
                return 0;
            else if (areaA < areaB)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// Descending by stroke count, so groups with more strokes sort first.
        /// </summary>
        public static int CompareByCount(Strokes a, Strokes b)
        {
            if (a.Count == b.Count)
                return 0;
            else if (a.Count < b.Count)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// Measures from this group's bottom-right corner to each candidate's top-left corner,
        /// skipping candidates already in this group. For example, Right=100, Bottom=50 and a
        /// candidate at Left=103, Top=54 give 5. Only a minimum strictly below distanceThresh is
        /// returned, and md is written only in that case; otherwise md keeps the caller's value and
        /// null comes back.
        /// </summary>
        public Stroke ClosestSpatialRightBottomNeighbour(Strokes strokes, double distanceThresh, ref double md)
        {
            Stroke closestStroke = null;
            double minDistance = Double.MaxValue;
            for (int i = 0; i < strokes.Count; i++)
            {
                if (!this.strokes.Contains(strokes[i]))
                {
                    double diffX = strokes[i].Bounds.Left - Bounds.Right;
                    double diffY = strokes[i].Bounds.Top - Bounds.Bottom;
                    double distance = Math.Sqrt(Math.Pow(diffX, 2) + Math.Pow(diffY, 2));
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        closestStroke = strokes[i];
                    }
                }
            }
            if (minDistance < distanceThresh)
            {
                md = minDistance;
                return closestStroke;
            }
            else return null;
        }
        /// <summary>
        /// Brute force over every stroke pair, delegating each pair to Stroke.ClosestPoints and
        /// keeping the strictly smaller result, so earlier pairs win ties. With either group empty,
        /// distance stays Double.MaxValue and two default points are returned.
        /// </summary>
        public Point[] ClosestPoints(Strokes strokes, out double distance)
        {
            distance = Double.MaxValue;
            Point[] pair = new Point[2];
            for (int i = 0; i < Count; i++)
                for (int j = 0; j < strokes.Count; j++)
                {
                    double newDist;
                    Point[] newPair = this[i].ClosestPoints(strokes[j], out newDist);
                    if (newDist < distance)
                    {
                        distance = newDist;
                        pair = newPair;
                    }
                }
            return pair;
        }

        /// <summary>
        /// pair[0] is the nearest point on this group and pair[1] is the query point it was
        /// measured against; an empty group or list leaves distance at Double.MaxValue.
        /// </summary>
        public Point[] ClosestPoints(List<Point> points, out double distance)
        {
            distance = Double.MaxValue;
            Point[] pair = new Point[2];
            for (int i = 0; i < Count; i++)
                for (int j = 0; j < points.Count; j++)
                {
                    double newDist;
                    Point newP = this[i].ClosestPoint(points[j], out newDist);
                    if (newDist < distance)
                    {
                        distance = newDist;
                        pair[0] = newP;
                        pair[1] = points[j];
                    }
                }
            return pair;
        }

        /// <summary>
        /// Finds the first exact coordinate match, scanning strokes in order and points within
        /// each; on no match both outputs are -1.
        /// </summary>
        public void FindIndices(Point q, out int stroke, out int point)
        {
            for (int i = 0; i < Count; i++)
                for (int j = 0; j < this[i].Length; j++)
                {
                    var p = this[i][j];
                    if (p.X == q.X && p.Y == q.Y)
                    {
                        stroke = i;
                        point = j;
                        return;
                    }
                }
            stroke = -1;
            point = -1;
        }
        /// <summary>
        /// Asks each stroke for its end point nearest to q and keeps the overall minimum; returns
        /// null, a default point and Double.MaxValue when the group is empty.
        /// </summary>
        public Stroke ClosestStrokeEndPoints(Point q, out double distance, out Point closest)
        {
            closest = new Point();
            Stroke tmpStroke = null;
            distance = Double.MaxValue;
            for (int strokeIndex = 0; strokeIndex < Count; strokeIndex++)
            {
                double newDist;
                var tmp = this[strokeIndex].ClosestEndPoint(q, out newDist);
                if (newDist < distance)
                {
                    distance = newDist;
                    closest = tmp;
                    tmpStroke = this[strokeIndex];
                }
            }
            return tmpStroke;
        }

        /// <summary>
        /// The out parameter doubles as scratch for each stroke's result and is only set to the
        /// true minimum after the loop; with no strokes it ends as Double.MaxValue and a default
        /// point is returned.
        /// </summary>
        public Point ClosestPoint(Point q, out double distance)
        {
            Point ret = new Point();
            double retDistance = Double.MaxValue;
            for (int i = 0; i < Count; i++)
            {
                Point tmp = this[i].ClosestPoint(q, out distance);
                if(distance<retDistance)
                {
                    retDistance = distance;
                    ret = tmp;
                }
            }
            distance = retDistance;
            return ret;            
        }

        /// <summary>
        /// Mirror of ClosestPoint over stroke end points, starting from double.MinValue so any real
        /// distance replaces it; an empty group leaves that value.
        /// </summary>
        public Point FurthestEndPointPoint(Point q, out double distance)
        {
            Point ret = new Point();
            double retDistance = double.MinValue;
            for (int i = 0; i < Count; i++)
            {
                Point tmp = this[i].FurthestEndPoint(q, out distance);
                if (distance > retDistance)
                {
                    retDistance = distance;
                    ret = tmp;
                }
            }
            distance = retDistance;
            return ret;
        }

        /// <summary>
        /// Only the stroke's first and last points are tested against all points of this group;
        /// pair[0] lies in the group and pair[1] is the chosen end point. On a tie the last end
        /// point is used. The stroke must have at least one point, since stroke[0] is read
        /// unconditionally.
        /// </summary>
        public Point[] ClosestPointEndPoint(Stroke stroke, out double distance)
        {
            distance = Double.MaxValue;
            Point[] pair = new Point[2];

            double distance1, distance2;
            Point endpointA = stroke[0];
            Point endpointB = stroke[stroke.Length - 1];
            Point closestA, closestB;

            closestA = ClosestPoint(endpointA, out distance1);
            closestB = ClosestPoint(endpointB, out distance2);
            if (distance1 < distance2)
            {
                pair[0] = closestA;
                pair[1] = endpointA;
                distance = distance1;
            }
            else
            {
                pair[0] = closestB;
                pair[1] = endpointB;
                distance = distance2;
            }
            return pair;
        }

        /// <summary>
        /// Matches by Id, so a different Stroke object carrying the same Id counts as contained.
        /// </summary>
        public bool Contains(Stroke stroke)
        {
            for (int i = 0; i < strokes.Count; i++)
                if (strokes[i].Id == stroke.Id)
                    return true;
            return false;
        }

        /// <summary>
        /// Matches with the == operator instead of by Id.
        /// </summary>
        public bool Contains2(Stroke stroke)
        {
            for (int i = 0; i < strokes.Count; i++)
                if (strokes[i] == stroke)
                    return true;
            return false;
        }

        /// <summary>
        /// Builds a fresh ascending list on each read; Equals relies on this sort to make order
        /// irrelevant.
        /// </summary>
        public List<int> SortedStrokesID
        {
            get
            {
                List<int> ids = new List<int>();
                for (int i = 0; i < strokes.Count; i++)
                    ids.Add(strokes[i].Id);
                ids.Sort();
                return ids;
            }
        }
        /// <summary>
        /// The hash is the sum of stroke hashes, which ignores order, so both derived comparers
        /// give equal groups equal hashes. Enumerable.Sum over int runs checked and throws
        /// OverflowException instead of wrapping.
        /// </summary>
        public abstract class StrokesEqualityComparer : EqualityComparer<Strokes>
        {
            public override int GetHashCode(Strokes obj)
            {
                return obj.Sum(s => s.GetHashCode());
            }
        }
        #region STROKES SETS COMPARERS
        /// <summary>
        /// Uses Union under Stroke's default equality: the groups match when the distinct union is
        /// as large as each group. {a,b} and {b,a} give a union of 2 and match, while {a,b} and
        /// {a,c} give 3 and do not.
        /// </summary>
        public class SameStrokesComparer : StrokesEqualityComparer
        {
            public override bool Equals(Strokes x, Strokes y)
            {
                int unionCount = x.Union(y).Count();
                return x.Count == unionCount && y.Count == unionCount;
            }
        }
        /// <summary>
        /// Equal only when both groups have the same length and the == operator holds at every
        /// position.
        /// </summary>
        public class SameStrokesSameOrderComparer : StrokesEqualityComparer
        {
            public override bool Equals(Strokes x, Strokes y)
            {
                if (x.Count != y.Count)
                    return false;
                for (int i = 0; i < x.Count; i++)
                    if (x[i] != y[i])
                        return false;
                return true;
            }
        }
        #endregion
        #endregion

        #region CONSTRUCTORS
        public Strokes() : this(new Stroke[0])
        {

        }

        /// <summary>
        /// Every constructor funnels into the IEnumerable overload, where ToList copies the input,
        /// so later changes to the caller's array do not reach this group.
        /// </summary>
        public Strokes(params Stroke[] strokes)
            : this(strokes.AsEnumerable())
        {
            
        }

        /// <summary>
        /// Wraps each point array in its own Stroke, one stroke per array.
        /// </summary>
        public Strokes(params Point[][] points)
            : this(points.Select(p => new Stroke(p)))
        {

        }

        public Strokes(IEnumerable<Stroke> strokes)
        {
            this.strokes = strokes.ToList();
            InvalidateFeatures();
        }
        #endregion

        /// <summary>
        /// A shallow clone shares the same Stroke objects, so transforming them through either
        /// group moves both. The deep form copies each stroke with Clone(true). In both cases name
        /// and continuous keep their defaults.
        /// </summary>
        public Strokes Clone(bool deep = false)
        {
            Strokes s = new Strokes();
            for (int i = 0; i < strokes.Count; i++)
            {
                if (deep)
                    s.AddStroke(strokes[i].Clone(true));
                else
                    s.AddStroke(strokes[i]);
            }
            return s;
        }

        public void AddStroke(Stroke s)
        {
            strokes.Add(s);
            InvalidateFeatures();
        }

        /// <summary>
        /// Enumerates s through its generic enumerator and appends the strokes in order.
        /// </summary>
        public void AddStrokes(Strokes s)
        {
            strokes.AddRange(s);
            InvalidateFeatures();
        }

        public void RemoveStrokes()
        {
            strokes.Clear();
            InvalidateFeatures();
        }

        public void RemoveStrokeAt(int i)
        {
            strokes.RemoveAt(i);
            InvalidateFeatures();
        }

        /// <summary>
        /// Emptiness is checked so an empty group is left as is; the caches are cleared either way.
        /// </summary>
        public void RemoveLast()
        {
            if (strokes.Count > 0)
                strokes.RemoveAt(strokes.Count-1);
            InvalidateFeatures();
        }

        public void RemoveStroke(Stroke stroke)
        {
            strokes.Remove(stroke);
            InvalidateFeatures();
        }

        /// <summary>
        /// True as soon as any stroke Id appears in both groups; this is quadratic in the two
        /// counts.
        /// </summary>
        public bool IsSharingStrokes(Strokes strokes2)
        {
            for (int i = 0; i < strokes.Count; i++)
                for (int j = 0; j < strokes2.Count; j++)
                    if (strokes[i].Id == strokes2[j].Id)
                        return true;
            return false;
        }

        /// <summary>
        /// True when every stroke of strokes2 is found in this group through List.Contains rather
        /// than by Id; an empty strokes2 is always a subset.
        /// </summary>
        public bool IsSubset(Strokes strokes2)
        {
            for (int i = 0; i < strokes2.Count; i++)
                if (!strokes.Contains(strokes2[i]))
                    return false;
            return true;
        }

        #region TRANSFORMATIONS
        /// <summary>
        /// The centre is taken from the bounds as they stand before any stroke moves.
        /// </summary>
        public void ScaleCenter(double scale)
        {
            Scale(scale, Utils.CenterX(Bounds), Utils.CenterY(Bounds));
        }

        /// <summary>
        /// Each Stroke is transformed in place, so clones that share the objects see the change;
        /// the group's caches are cleared only after the loop.
        /// </summary>
        public void Scale(double scale, double centerX, double centerY)
        {
            foreach (Stroke s in strokes)
                s.Scale(scale, centerX, centerY);
            InvalidateFeatures();
        }

        public void Translate(double x, double y)
        {
            foreach (Stroke s in strokes)
                s.Translate(x, y);
            InvalidateFeatures();
        }

        /// <summary>
        /// Bounds is read on every iteration, but the cache is not cleared until after the loop, so
        /// every stroke rotates about the same original centre.
        /// </summary>
        public void Rotate(double angle)
        {
            foreach (Stroke s in strokes)
                s.Rotate(angle, Utils.CenterX(Bounds), Utils.CenterY(Bounds));
            InvalidateFeatures();
        }

        public void Rotate(double angle, double centerX, double centerY)
        {
            foreach (Stroke s in strokes)
                s.Rotate(angle, centerX, centerY);
            InvalidateFeatures();
        }

        /// <summary>
        /// The bottom edge is read once before any stroke flips, so every stroke mirrors about that
        /// same line.
        /// </summary>
        public void FlipUD()
        {
            double bottom = Bounds.Bottom;
            foreach (Stroke s in strokes)
                s.FlipUD(bottom);
            InvalidateFeatures();
        }

        /// <summary>
        /// Like FlipUD, the right edge is fixed before the loop so all strokes share one mirror
        /// line.
        /// </summary>
        public void FlipLR()
        {
            double right = Bounds.Right;
            foreach (Stroke s in strokes)
                s.FlipLR(right);
            InvalidateFeatures();
        }
        #endregion

        /// <summary>
        /// Only clears the flags; the values are recomputed on the next read of Bounds or
        /// LineSegments.
        /// </summary>
        public void InvalidateFeatures()
        {
            isBoundsSet = false;
            areLineSegmentsSet = false;
        }

        /// <summary>
        /// Takes the union of the stroke boxes. For example, (0,0,10,10) and (5,20,10,5) give minX
        /// 0, maxX 15, minY 0, maxY 25, hence (0,0,15,25).
        /// </summary>
        private RectangleF GetBounds()
        {
            double minX = Double.MaxValue;
            double maxX = Double.MinValue;
            double minY = Double.MaxValue;
            double maxY = Double.MinValue;
            foreach (Stroke s in strokes)
            {
                RectangleF b = s.Bounds;
                if (b.Left < minX)
                    minX = b.Left;
                if (b.Right > maxX)
                    maxX = b.Right;
                if (b.Top < minY)
                    minY = b.Top;
                if (b.Bottom > maxY)
                    maxY = b.Bottom;
            }
            return new RectangleF((float)minX, (float)minY, (float)(maxX - minX), (float)(maxY - minY));
        }

        /// <summary>
        /// Concatenates each stroke's segments in stroke order, with no joining segment between one
        /// stroke's end and the next stroke's start.
        /// </summary>
        private List<LineSegment> GetLineSegments()
        {
            List<LineSegment> segments = new List<LineSegment>();
            for (int i = 0; i < strokes.Count; i++)
                segments.AddRange(strokes[i].LineSegments);
            return segments;
        }

        #region XML SERIALIZATION
        /// <summary>
        /// Returning null is the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The attribute has to be read before ReadStartElement, which moves the reader past
            // the start tag; a missing or non-numeric Count makes int.Parse throw.
            int count = int.Parse(reader.GetAttribute(COUNT_ATTRIBUTE));
            // A group of no strokes is written as an empty element, which has no end tag to read.
            bool isEmpty = reader.IsEmptyElement;
            strokes = new List<Stroke>();
            reader.ReadStartElement(STROKES_ELEMENT);
            XmlSerializer s = new XmlSerializer(typeof(Stroke));
            // Exactly count Stroke elements are deserialized, so the attribute must agree with the
            // child elements written by WriteXml.
            for (int i = 0; i < count; i++)
                strokes.Add((Stroke) s.Deserialize(reader));
            if (!isEmpty)
                reader.ReadEndElement();
        }

        /// <summary>
        /// The writer is already inside the wrapping element, so the Count attribute goes first,
        /// since attributes must precede any child content, and then one serialized Stroke element
        /// follows per stroke.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString(COUNT_ATTRIBUTE, Count.ToString());
            XmlSerializer s = new XmlSerializer(typeof(Stroke));
            foreach (Stroke stroke in strokes)
                s.Serialize(writer, stroke);
        }
        #endregion

        #region ENUMERABLE IMPLEMENTATION
        /// <summary>
        /// Re-reads Count and the indexer at each step instead of using the list enumerator, so
        /// changing the list during a loop does not throw.
        /// </summary>
        public IEnumerator<Stroke> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }
        #endregion

        #region ENUMERABLE IMPLEMENTATION
        /// <summary>
        /// This non-generic path uses the list's own enumerator, which throws if the list changes
        /// during enumeration.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return strokes.GetEnumerator();
        }
        #endregion

        #region EQUALITY
        /// <summary>
        /// Compares the sorted Id lists, so order is ignored but multiplicity is not: Ids (3,1)
        /// equal (1,3), while (1,1) do not equal (1,2).
        /// </summary>
        public bool Equals(Strokes other)
        {
            if (strokes.Count != other.strokes.Count)
                return false;
            List<int> ids = SortedStrokesID;
            List<int> otherIDs = other.SortedStrokesID;
            for (int i = 0; i < ids.Count; i++)
                if (ids[i] != otherIDs[i])
                    return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Produces the stroke Ids in list order inside parentheses, appended with a comma
        /// separator by Utils.AppendCollection.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder("(");
            int[] ids = strokes.Select(s => s.Id).ToArray();
            Utils.AppendCollection(strBuilder, ids, ",");
            strBuilder.Append(")");
            return strBuilder.ToString();
        }
    }
}
