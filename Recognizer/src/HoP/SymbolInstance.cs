/*
 * Represents one recognized symbol in a sketch: a group of strokes with a name, a confidence
 * score, an optional structural descriptor and links to other symbols, plus XML round-tripping of
 * the id, descriptor and strokes. Connection points are derived from the strokes on first use by
 * ComputeConnectionPoints, which picks a rule by symbol name (arrow, decision, or the ray rule for
 * connection, data, process and terminator) and caches the resulting array. ClosestConnectionPoint
 * and ClosestConnectionPointEndPoint search that cache and turn the winning index into a
 * DiagramEntities connection type. Computing the points with annotated left false first deletes
 * very short strokes, so a query can change Strokes. Geometry helpers intersect segments with
 * strokes for the ray rule and for DoubleIntersectionRatio, and two static comparers order symbols
 * by bounding-box centre.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.ComponentModel.Design;
using Recognizer;

using Microsoft.Ink;

namespace Recognizer.HoP
{
    /// <summary>
    /// Instance of a symbol.
    ///   - a grouping of strokes to form an instance of the symbol.
    ///   - classification score from the recognizer
    ///   - strokes of the symbol instance
    ///   - descriptor of the symbol, used by recognizer as a structural descriptor in the feature-based framewrok
    ///   - the descriptor should be described by its generator that will compute the descriptor on demand
    /// </summary>
    [Serializable()]
    public class SymbolInstance : System.Xml.Serialization.IXmlSerializable
    {
        private int id;
        private String symbolName;
        private Strokes strokes;
        private IDescriptor descriptor;
        /// <summary>
        /// Decides whether WriteXml emits the stroke collection; ReadXml sets it to true when
        /// strokes were read, and WriteXml resets it to false when strokes is null.
        /// </summary>
        private Boolean saveStrokes;

        public String fileName;
        public int no;
        /// <summary>
        /// Recognizer score, printed by ToString with three decimals and carried over by Clone; the
        /// field no is not copied by Clone.
        /// </summary>
        public double confidence;

        // Slot Filling Symbol Assingment ======================================
        public String text;

        // extended ============================================================
        // ConnectionPoint
        public ConnectionPoint fromPoint;
        /// <summary>
        /// Both fromPoint and toPoint are cleared to -1 in every constructor, because a default
        /// struct would hold stroke id 0 and IsEmpty would report it as set.
        /// </summary>
        public ConnectionPoint toPoint;
        // ---------------------------------------------------------------------

        // to use in merging labels-connections phase
        public SymbolInstance fromSymbol;
        /// <summary>
        /// Plain references to other instances; Clone assigns them as they are, so a clone points
        /// at the same linked symbols, not at copies.
        /// </summary>
        public SymbolInstance toSymbol;

        public Point fPoint;
        public Point tPoint;
        public int s1cpt; // structural point
        public int s2cpt; // structural point

        // ---------------------------------------------------------------------

        // sketch understanding algorithms
        public Boolean textInside;

        // arrows recognition
        public Strokes head;
        public Strokes shaft;

        public String nodeName;

        /// <summary>
        /// Replacing the collection leaves the cached connectionPoints as they were; they are
        /// computed once and kept until ComputeConnectionPoints runs again.
        /// </summary>
        public Strokes Strokes
        {
            get { return strokes; }
            set { strokes = value; }
        }
        public IDescriptor Descriptor
        {
            get { return descriptor; }
            set { descriptor = value; }
        }
        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        public String Name
        {
            get { return symbolName; }
            set { symbolName = value; }
        }
        /// <summary>
        /// Controls serialization only; strokes are still held in memory whether this is true or
        /// false.
        /// </summary>
        public Boolean SaveStrokes
        {
            get { return saveStrokes; }
            set { saveStrokes = value; }
        }

        /// <summary>
        /// Both ids start at -1 and keep that value until a caller assigns them; Clone copies both.
        /// </summary>
        public int shapeId = -1;
        public int connectionId = -1;    // connection context in diagram generation grammar

       

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SymbolInstance()
        {
            // Only this constructor creates an empty collection; the others store whatever is
            // passed, which may be null.
            strokes = new Strokes();
            // Sets stroke and point ids to -1 so that IsEmpty reports no connection yet.
            fromPoint.Clear();
            toPoint.Clear();
        }

        /// <summary>
        /// Group of strokes constructor.
        /// </summary>
        /// <param name="strokes">group of strokes</param>
        public SymbolInstance(Strokes strokes)
            : this(null, strokes)
        {
        }

        /// <summary>
        /// Symobol descriptor constructor.
        /// </summary>
        /// <param name="descriptor">structural descriptor</param>
        public SymbolInstance(IDescriptor descriptor)
            : this(descriptor, null)
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="descriptor">structural descriptor</param>
        /// <param name="strokes">group of strokes</param>
        public SymbolInstance(IDescriptor descriptor, Strokes strokes)
        {
            // Either argument may be null, as the one-argument constructors pass; methods that
            // read strokes.Bounds or strokes.Count need a non-null collection, while WriteXml
            // handles null strokes.
            this.descriptor = descriptor;
            this.strokes = strokes;
            fromPoint.Clear();
            toPoint.Clear();
        }


        /// <summary>
        /// Clones symbol instance with new strokes set.
        /// </summary>
        /// <param name="newStrokes"></param>
        /// <returns></returns>
        public SymbolInstance Clone(Strokes newStrokes)
        {
            // Builds the copy on a fresh instance, so id, saveStrokes, fromPoint, toPoint, head,
            // shaft, nodeName and the cached connection points keep their constructor values and
            // the points are recomputed when next needed.
            SymbolInstance clSymbol = new SymbolInstance();

            // Each stroke's Id is used to look up its counterpart in newStrokes, so newStrokes
            // must answer that lookup for every Id this symbol holds.
            for (int i = 0; i < this.Strokes.Count; i++)
                clSymbol.Strokes.AddStroke(newStrokes[this.Strokes[i].Id]);

            clSymbol.Name = this.Name;
            clSymbol.fileName = this.fileName;
            clSymbol.confidence = this.confidence;
            clSymbol.connectionId = this.connectionId;
            // The descriptor object is shared with the source instance, not duplicated.
            clSymbol.descriptor = this.descriptor;
            clSymbol.text = this.text;
            clSymbol.shapeId = this.shapeId;
            clSymbol.fromSymbol = this.fromSymbol;
            clSymbol.toSymbol = this.toSymbol;
            return clSymbol;
        }

        /// <summary>
        /// Deletes in place every stroke whose Length is at most the limit; Length counts points
        /// elsewhere in this class, so the default of 1 removes single-point strokes.
        /// </summary>
        public void RemoveShortStrokes(int length = 1)
        {
            for (int i = 0; i < strokes.Count; i++)
            {
                if (strokes[i].Length <= length)
                {
                    strokes.RemoveStrokeAt(i);
                    // Stepping back re-checks the index after removal shifts later strokes down;
                    // with lengths [1, 1, 5], both short strokes go, where without it the second
                    // would be skipped.
                    i--;
                }
            }
        }
     
        /// <summary>
        /// Two symbols conflict when their stroke groups share strokes, as decided by
        /// Strokes.IsSharingStrokes.
        /// </summary>
        public Boolean IsInConflict(SymbolInstance symbol)
        {
            return Strokes.IsSharingStrokes(symbol.Strokes);
        }

        /// <summary>
        /// Value holder pairing a point with two neighbouring points and a distance to a head, set
        /// only through its constructor.
        /// </summary>
        private struct PointCandidate
        {
            public Point point;
            public Point neigh1;
            public Point neigh2;
            public double distToHead;

            public PointCandidate(Point point, Point neigh1, Point neigh2, double dist)
            {
                this.point = point;
                this.neigh1 = neigh1;
                this.neigh2 = neigh2;
                this.distToHead = dist;
            }
        }

        /// <summary>
        /// Addresses one point as a stroke id plus a point index; -1 in strokeId marks an empty
        /// value.
        /// </summary>
        public struct ConnectionPoint
        {
            public int strokeId;
            public int pointId;
            public void Clear() { strokeId = -1; pointId = -1; }
            /// <summary>
            /// Only strokeId is tested, so a value with a stroke id and pointId -1 still counts as
            /// set.
            /// </summary>
            public Boolean IsEmpty() { return strokeId == -1; }
            public Boolean Equal(ConnectionPoint other)
            {
                if (this.strokeId == other.strokeId && this.pointId == other.pointId) return true;
                return false;
            }
        };


        /// <summary>
        /// Closest point from vector q on bounding box of current symbol.
        /// </summary>
        /// <param name="q"></param>
        /// <param name="distance"></param>
        /// <param name="cpt"></param>
        /// <returns></returns>
        public Point ClosestConnectionPoint(Point q, out double distance, out int cpt)
        {
            // Names without a rule leave the cache null, so for them this recomputes on every
            // call; for the other names the first call also deletes short strokes.
            if (connectionPoints == null)
                ComputeConnectionPoints();

            distance = Double.MaxValue;
            Point cp = new Point();
            int id = -1;
            // Names without a rule have no connection points, and nothing is found.
            for (int i = 0; connectionPoints != null && i < connectionPoints.Length; i++)
            {
                double dist = connectionPoints[i].Distance(q);

                // Strict comparison keeps the lowest index on ties, so equal distances to top and
                // right yield the top code.
                if (dist < distance)
                {
                    distance = dist;
                    cp = connectionPoints[i];
                    id = i;
                }
            }

            // The index of the nearest connection point maps to a structural point code. Any
            // other index gives the centre, such as an arrow's fifth point, or -1 when there are
            // no points.
            switch (id)
            {
                case 0:
                    // Only index 0 and 1 differ by name; for an arrow they mean the from and to
                    // ends.
                    if (Name.CompareTo("arrow") == 0) cpt = DiagramEntities.ConnectionPoint.CONNECTION_TYPE_ARROW_FROM;
                    else cpt = DiagramEntities.ConnectionPoint.CONNECTION_TYPE_TOP;
                    break;
                case 1:
                    if (Name.CompareTo("arrow") == 0) cpt = DiagramEntities.ConnectionPoint.CONNECTION_TYPE_ARROW_TO;
                    else cpt = DiagramEntities.ConnectionPoint.CONNECTION_TYPE_RIGHT;
                    break;
                case 2:
                    cpt = DiagramEntities.ConnectionPoint.CONNECTION_TYPE_BOTTOM;
                    break;
                case 3:
                    cpt = DiagramEntities.ConnectionPoint.CONNECTION_TYPE_LEFT;
                    break;
                default:
                    cpt = DiagramEntities.ConnectionPoint.CONNECTION_TYPE_CENTER;
                    break;
            }

            // With no cached points this returns a default Point with distance left at
            // Double.MaxValue and cpt set to center.
            return cp;
        }

        /// <summary>
        /// Tests both ends of the stroke against this symbol and returns a pair: element 0 is the
        /// symbol's connection point and element 1 the stroke end that reached it.
        /// </summary>
        public Point[] ClosestConnectionPointEndPoint(Stroke stroke, out double distance, out int cpt)
        {
            distance = Double.MaxValue;
            Point[] cp = new Point[2];
            int cpt1, cpt2;
            Point p = stroke[0];
            Point q = stroke[stroke.Length - 1];

            double dist1, dist2;
            Point connectionA = ClosestConnectionPoint(p, out dist1, out cpt1);
            Point connectionB = ClosestConnectionPoint(q, out dist2, out cpt2);

            // On equal distances the stroke's last point wins; a single-point stroke gives the
            // same point for both ends.
            if (dist1 < dist2)
            {
                cp[0] = connectionA;
                cp[1] = p;
                distance = dist1;
                cpt = cpt1;
            }
            else
            {
                cp[0] = connectionB;
                cp[1] = q;
                distance = dist2;
                cpt = cpt2;
            }

            return cp;
        }


        /// <summary>
        /// Cache for the points chosen by ComputeConnectionPoints; arrows fill five slots, the
        /// other named rules four, and unknown names leave it null.
        /// </summary>
        private Point[] connectionPoints;
        /// <summary>
        /// Pass annotated as true to keep strokes untouched; otherwise strokes of one point or
        /// fewer are removed before the points are derived.
        /// </summary>
        public void ComputeConnectionPoints(Boolean annotated = false)
        {
           
            // A null Name falls through to default, giving no connection points.
            switch (Name)
            {
                case "arrow":
                    if (!annotated) RemoveShortStrokes();
                    connectionPoints = GetArrowConnectionPoints();
                    break;
                case "decision":
                    if (!annotated) RemoveShortStrokes();
                    connectionPoints = GetDecisionConnectionPoints();
                    break;
                case "connection":
                case "data":
                case "process":
                case "terminator":
                    if (!annotated) RemoveShortStrokes();
                    connectionPoints = GetConnectionPointsRays();
                    break;
                default:
                    connectionPoints = null;
                    break;
            }
        }


        /// <summary>
        /// Gets connection points for the current symbol.
        /// </summary>
        /// <returns></returns>
        public Point[] GetConnectionPoints()
        {
            if (connectionPoints == null)
                ComputeConnectionPoints(false);

            return connectionPoints;
        }


        /// <summary>
        /// Gets decision connection points.
        /// </summary>
        /// <returns></returns>
        private Point[] GetDecisionConnectionPoints()
        {
            // For each box side, picks the stroke point whose coordinate is closest to it; a
            // diamond with box top 0 gets its top vertex (50, 0) with distance 0.
            System.Drawing.RectangleF box = strokes.Bounds;

            Point[] cp = new Point[4];
            double[] dist = new double[] { Double.MaxValue, Double.MaxValue, Double.MaxValue, Double.MaxValue };

            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Points.Count; j++)
                {
                    double d1, d2, d3, d4;

                    d1 = System.Math.Abs(strokes[i][j].Y - box.Top);
                    d2 = System.Math.Abs(strokes[i][j].X - box.Right);
                    d3 = System.Math.Abs(strokes[i][j].Y - box.Bottom);
                    d4 = System.Math.Abs(strokes[i][j].X - box.Left);

                    // Strict comparison keeps the first point met when several lie equally close
                    // to a side.
                    if (d1 < dist[0]) { dist[0] = d1; cp[0] = strokes[i][j]; }
                    if (d2 < dist[1]) { dist[1] = d2; cp[1] = strokes[i][j]; }
                    if (d3 < dist[2]) { dist[2] = d3; cp[2] = strokes[i][j]; }
                    if (d4 < dist[3]) { dist[3] = d4; cp[3] = strokes[i][j]; }
                }
            }
            // Slots are ordered top, right, bottom, left, matching the codes in
            // ClosestConnectionPoint; with no strokes all four stay default Points.
            return cp;
        }


        /// <summary>
        /// Gets connection points based on casted rays from the center of a minimal bounding box.
        /// </summary>
        /// <returns></returns>
        private Point[] GetConnectionPointsRays()
        {
            // Casts four rays from the box centre to the midpoints of its sides and keeps, for
            // each, the first stroke segment that crosses it; for a box (0,0,100,50) the top ray
            // runs from (50,25) to (50,0) and meets an edge along y 0 at (50,0).
            System.Drawing.RectangleF box = strokes.Bounds;
            Point center = new Point(Utils.CenterX(box), Utils.CenterY(box));

            Point top = new Point(Utils.CenterX(box), box.Top);
            Point right = new Point(box.Right, Utils.CenterY(box));
            Point bottom = new Point(Utils.CenterX(box), box.Bottom);
            Point left = new Point(box.Left, Utils.CenterY(box));

            Point[] cp = new Point[4];
            bool[] taken = new bool[] { false, false, false, false };
            Point intersection = new Point();

            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Points.Count - 1; j++)
                {
                    // Only the segment's first point is tested against the centre, so a segment
                    // that starts on the other side is not tried for this ray.
                    if (!taken[0] && strokes[i][j].Y < center.Y)
                    {
                        if (LineSegmentsIntersection(center, top, strokes[i][j], strokes[i][j + 1], ref intersection))
                        {
                            cp[0] = intersection; taken[0] = true;
                            // Leaves only the inner point loop; further strokes are still visited
                            // but every ray is already taken, so nothing changes.
                            if (taken[0] && taken[1] && taken[2] && taken[3]) break;
                        }
                    }

                    if (!taken[1] && strokes[i][j].X > center.X)
                    {
                        if (LineSegmentsIntersection(center, right, strokes[i][j], strokes[i][j + 1], ref intersection))
                        {
                            cp[1] = intersection; taken[1] = true;
                            if (taken[0] && taken[1] && taken[2] && taken[3]) break;
                        }
                    }

                    if (!taken[2] && strokes[i][j].Y > center.Y)
                    {
                        if (LineSegmentsIntersection(center, bottom, strokes[i][j], strokes[i][j + 1], ref intersection))
                        {
                            cp[2] = intersection; taken[2] = true;
                            if (taken[0] && taken[1] && taken[2] && taken[3]) break;
                        }
                    }

                    if (!taken[3] && strokes[i][j].X < center.X)
                    {
                        if (LineSegmentsIntersection(center, left, strokes[i][j], strokes[i][j + 1], ref intersection))
                        {
                            cp[3] = intersection; taken[3] = true;
                            if (taken[0] && taken[1] && taken[2] && taken[3]) break;
                        }
                    }
                }
            }

            // Rays that met no stroke fall back to the midpoint of that box side.
            if (!taken[0]) cp[0] = top;
            if (!taken[1]) cp[1] = right;
            if (!taken[2]) cp[2] = bottom;
            if (!taken[3]) cp[3] = left;

            return cp;
        }

        /// <summary>
        /// Gets connection points at bounding box of symbol.
        /// </summary>
        /// <returns></returns>
        private Point[] GetDefaultConnectionPoints()
        {
            // Midpoints of the four box sides in the order top, right, bottom, left.
            System.Drawing.RectangleF box = strokes.Bounds;

            Point top = new Point(Utils.CenterX(box), box.Top);
            Point right = new Point(box.Right, Utils.CenterY(box));
            Point bottom = new Point(Utils.CenterX(box), box.Bottom);
            Point left = new Point(box.Left, Utils.CenterY(box));

            return new Point[4] { top, right, bottom, left };
        }

        /// <summary>
        /// Gets connection point for arrow symbols based on decomposed strokes.
        /// </summary>
        /// <returns></returns>
        private Point[] GetArrowConnectionPoints2()
        {
            // --- decompose and filter strokes ------------
            Strokes filteredStrokes = new Strokes();
            Strokes decomposedStrokes = new Strokes();

            // Variant of the arrow rule working on the raw strokes: FindArrow fills the filtered
            // and decomposed collections, and a null in either means no decomposition.
            DescriptorArrows descr = new DescriptorArrows();
            descr.FindArrow(strokes, ref filteredStrokes, ref decomposedStrokes);
            Point[] cp = new Point[5];

            // --- cannot decompose -> return from default -------
            if (filteredStrokes == null || decomposedStrokes == null)
            {
                System.Drawing.RectangleF box2 = strokes.Bounds;
                Point top2 = new Point(Utils.CenterX(box2), box2.Top);
                Point right2 = new Point(box2.Right, Utils.CenterY(box2));
                Point bottom2 = new Point(Utils.CenterX(box2), box2.Bottom);
                Point left2 = new Point(box2.Left, Utils.CenterY(box2));
                Point center2 = new Point(Utils.CenterX(box2), Utils.CenterY(box2));

                // Fallback orders points by box shape: a 100 by 20 box gives top, right, bottom,
                // left, centre, and a 20 by 100 box gives left, bottom, right, top, centre.
                if (box2.Width > box2.Height)
                {
                    cp[0] = top2;
                    cp[1] = right2;
                    cp[2] = bottom2;
                    cp[3] = left2;
                    cp[4] = center2;
                }
                else
                {
                    cp[0] = left2;
                    cp[1] = bottom2;
                    cp[2] = right2;
                    cp[3] = top2;
                    cp[4] = center2;
                }
                return cp;
            }

            // --------------------------------------------------
            System.Drawing.RectangleF box = filteredStrokes.Bounds;
            System.Drawing.RectangleF decomposedBox = decomposedStrokes.Bounds;
            // The centre comes from the filtered strokes, while distances are measured to the
            // decomposed strokes' points.
            Point center = new Point(Utils.CenterX(box), Utils.CenterY(box));

            Point closest = new Point(0, 0);
            Point neighbor = new Point(0, 0);
            Point farest = new Point(0, 0);

            int closestStrokeIndex = 0;
            int closestPointPosition = 0;

            int farestStrokeIndex = 0;
            int farestPointPosition = 0;

            double minDistance = Double.MaxValue;
            double maxDistance = Double.MinValue;

            Point top = new Point(Utils.CenterX(box), box.Top);
            Point right = new Point(box.Right, Utils.CenterY(box));
            Point bottom = new Point(Utils.CenterX(box), box.Bottom);
            Point left = new Point(box.Left, Utils.CenterY(box));

            // One pass records the decomposed point nearest to the centre (the tail) and the
            // farthest (the tip), with their stroke and point positions.
            for (int i = 0; i < decomposedStrokes.Count; i++)
            {
                for (int j = 0; j < decomposedStrokes[i].Length; j++)
                {
                    double dist = center.Distance(decomposedStrokes[i][j]);

                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        closest = decomposedStrokes[i][j];
                        closestStrokeIndex = i;
                        closestPointPosition = j;
                    }

                    if (dist > maxDistance)
                    {
                        maxDistance = dist;
                        farest = decomposedStrokes[i][j];
                        farestStrokeIndex = i;
                        farestPointPosition = j;
                    }
                }
            }

            // --------------------------------------------------------

            neighbor = decomposedStrokes[closestStrokeIndex][Math.Max(0, closestPointPosition - 10)];
            // The neighbour lies up to 10 points from the closest point along its stroke, stepping
            // toward the farthest point when it comes later in stroke and point order, else
            // backward, clamped to the stroke's ends.
            if (farestStrokeIndex > closestStrokeIndex ||
                (farestStrokeIndex == closestStrokeIndex && farestPointPosition > closestPointPosition))
                neighbor = decomposedStrokes[closestStrokeIndex][Math.Min(decomposedStrokes[closestStrokeIndex].Length - 1, closestPointPosition + 10)];

            double longerSide = Math.Max(decomposedBox.Width, decomposedBox.Height);
            if (longerSide == 0) longerSide = 1;
            // A decomposed box of 100 by 40 gives 0.4 and replaces the neighbour with the farthest
            // point; 100 by 20 gives 0.2 and keeps it; a zero longer side is set to 1 so the ratio
            // becomes 0.
            double aspectRatio = Math.Min(decomposedBox.Width, decomposedBox.Height) / longerSide;
            if (aspectRatio > 0.3)
                neighbor = farest;

            // parallel lines or not
            if (Math.Abs(closest.X - neighbor.X) < Math.Abs(closest.Y - neighbor.Y))
            {
                // Reached when the offset from closest point to neighbour is mostly vertical: slot
                // 0 and 2 become left and right, and slot 1 the box side away from the neighbour.
                double dtop = neighbor.Distance(top);
                double dbottom = neighbor.Distance(bottom);
                if (dtop < dbottom)
                {
                    cp[0] = left;
                    cp[1] = bottom;
                    cp[2] = right;
                }
                else
                {
                    cp[0] = left;
                    cp[1] = top;
                    cp[2] = right;
                }
            }
            else
            {
                double dleft = neighbor.Distance(left);
                double dright = neighbor.Distance(right);
                // Mostly horizontal offset: slot 0 and 2 become top and bottom, and slot 1 the
                // side away from the neighbour.
                if (dright < dleft)
                {
                    cp[0] = top;
                    cp[1] = left;
                    cp[2] = bottom;
                }
                else
                {
                    cp[0] = top;
                    cp[1] = right;
                    cp[2] = bottom;
                }
            }

            // tip
            cp[3] = farest;

            // tail
            cp[4] = closest;

            return cp;
        }

        private Point[] GetArrowConnectionPoints()
        {
            // Collects the Manhattan step length between consecutive points of every stroke to
            // estimate the typical point spacing.
            System.Collections.Generic.List<double> distances = new System.Collections.Generic.List<double>();
            for (int i = 0; i < strokes.Count; i++)
                for (int j = 1; j < strokes[i].Length; j++)
                    distances.Add(System.Math.Abs(strokes[i][j].X - strokes[i][j - 1].X) + System.Math.Abs(strokes[i][j].Y - strokes[i][j - 1].Y));

            distances.Sort();
            // Upper median: steps [1, 2, 2, 3, 5] give index 2, value 2, and [1, 2, 3, 4] give
            // index 2, value 3; at least one stroke with two points is needed, as an empty list
            // makes this index throw.
            double medianDistance = distances[distances.Count / 2];

            // --- decompose and filter strokes ------------
            Strokes smoothedStrokes = Recognizer.StrokesFilters.Preprocessing.SmoothQuadraticBezier(Strokes);
            // Strokes are smoothed, then decomposed, and only the decomposed result is handed to
            // FindArrow.
            Strokes filteredStrokes = Recognizer.StrokesFilters.Preprocessing.Decompose(smoothedStrokes);

            Strokes filteredStrokes2 = new Strokes();
            Strokes decomposedStrokes = new Strokes();

            DescriptorArrows descr = new DescriptorArrows();
            descr.FindArrow(filteredStrokes, ref filteredStrokes2, ref decomposedStrokes);
            Point[] cp = new Point[5];

            // --- cannot decompose -> return from default -------
            if (filteredStrokes2 == null || decomposedStrokes == null)
            {
                // Same shape-based fallback as in GetArrowConnectionPoints2, built from the
                // unsmoothed strokes.
                System.Drawing.RectangleF box2 = strokes.Bounds;
                Point top2 = new Point(Utils.CenterX(box2), box2.Top);
                Point right2 = new Point(box2.Right, Utils.CenterY(box2));
                Point bottom2 = new Point(Utils.CenterX(box2), box2.Bottom);
                Point left2 = new Point(box2.Left, Utils.CenterY(box2));
                Point center2 = new Point(Utils.CenterX(box2), Utils.CenterY(box2));

                if (box2.Width > box2.Height)
                {
                    cp[0] = top2;
                    cp[1] = right2;
                    cp[2] = bottom2;
                    cp[3] = left2;
                    cp[4] = center2;
                }
                else
                {
                    cp[0] = left2;
                    cp[1] = bottom2;
                    cp[2] = right2;
                    cp[3] = top2;
                    cp[4] = center2;
                }
                return cp;
            }

            // Distances below are measured from the centre of the filtered box, and d from
            // Utils.Diagonal of that box is the radius used for the neighbour walk and the tip
            // check.
            System.Drawing.RectangleF box = filteredStrokes2.Bounds;
            System.Drawing.RectangleF decomposedBox = decomposedStrokes.Bounds;
            Point center = new Point(Utils.CenterX(box), Utils.CenterY(box));

            Point closest = new Point(0, 0);
            Point neighbor = new Point(0, 0);
            Point farest = new Point(0, 0);

            int closestStrokeIndex = 0;
            int closestPointPosition = 0;

            double minDistance = Double.MaxValue;
            double maxDistance = Double.MinValue;

            double d = Utils.Diagonal(box);

            Point top = new Point(Utils.CenterX(box), box.Top);
            Point right = new Point(box.Right, Utils.CenterY(box));
            Point bottom = new Point(Utils.CenterX(box), box.Bottom);
            Point left = new Point(box.Left, Utils.CenterY(box));

            // Records the decomposed point nearest to the centre, with its stroke and position,
            // and the point farthest from it.
            for (int i = 0; i < decomposedStrokes.Count; i++)
            {
                for (int j = 0; j < decomposedStrokes[i].Length; j++)
                {
                    double dist = center.Distance(decomposedStrokes[i][j]);

                    if (dist < minDistance)
                    {
                        minDistance = dist;
                        closest = decomposedStrokes[i][j];
                        closestStrokeIndex = i;
                        closestPointPosition = j;
                    }

                    if (dist > maxDistance)
                    {
                        maxDistance = dist;
                        farest = decomposedStrokes[i][j];
                    }
                }
            }

            // Walks along the closest point's stroke toward its farther end and stops at the first
            // point at radius d or more; the first step is always taken, so the neighbour is the
            // last point of that run.
            bool isLineSegment = false;
            int stopPosition;
            Point start = decomposedStrokes[closestStrokeIndex][0];
            // When the start and end are equally far from the closest point, the walk runs
            // backward toward the start; if the walk has no step, the neighbour stays at (0, 0).
            if (start.Distance(decomposedStrokes[closestStrokeIndex][closestPointPosition]) <
                decomposedStrokes[closestStrokeIndex][decomposedStrokes[closestStrokeIndex].Length - 1]
                    .Distance(decomposedStrokes[closestStrokeIndex][closestPointPosition]))
            {
                // start approx
                for (stopPosition = closestPointPosition + 1; stopPosition < decomposedStrokes[closestStrokeIndex].Length;
                     stopPosition++)
                {
                    // The break needs isLineSegment, which is set after the first step, so only a
                    // later point outside d ends the walk.
                    if (!(decomposedStrokes[closestStrokeIndex][stopPosition].Distance(center) < d))
                    {
                        if (isLineSegment) break;
                    }
                    neighbor = decomposedStrokes[closestStrokeIndex][stopPosition];
                    isLineSegment = true;
                }
            }
            else
            {
                // end approx
                for (stopPosition = closestPointPosition - 1; stopPosition >= 0; stopPosition--)
                {
                    if (!(decomposedStrokes[closestStrokeIndex][stopPosition].Distance(center) < d))
                    {
                        if (isLineSegment) break;
                    }

                    neighbor = decomposedStrokes[closestStrokeIndex][stopPosition];
                    isLineSegment = true;
                }
            }

            // parallel lines or not
            if (Math.Abs(closest.X - neighbor.X) < Math.Abs(closest.Y - neighbor.Y))
            {
                double dtop = neighbor.Distance(top);
                double dbottom = neighbor.Distance(bottom);
                if (dtop < dbottom)
                {
                    cp[0] = left;
                    cp[1] = bottom;
                    cp[2] = right;
                }
                else
                {
                    cp[0] = left;
                    cp[1] = top;
                    cp[2] = right;
                }
            }
            else
            {
                double dleft = neighbor.Distance(left);
                double dright = neighbor.Distance(right);
                if (dright < dleft)
                {
                    cp[0] = top;
                    cp[1] = left;
                    cp[2] = bottom;
                }
                else
                {
                    cp[0] = top;
                    cp[1] = right;
                    cp[2] = bottom;
                }
            }

            // estimating tip...

            List<Point> points = new List<Point>();

            // Both ends of each decomposed stroke are candidates; a single-point stroke adds the
            // same point twice.
            for (int i = 0; i < decomposedStrokes.Count; i++)
            {
                points.Add(decomposedStrokes[i][0]);
                points.Add(decomposedStrokes[i][decomposedStrokes[i].Length - 1]);
            }

            List<Point> extremePoints = new List<Point>();

            for (int i = 0; i < points.Count; i++)
            {
                bool isExtremePoint = true;
                for (int j = 0; j < points.Count; j++)
                {
                    if (i == j) continue;
                    double dd = points[i].Distance(points[j]);
                    // An end is extreme only if every other end lies at least twice the median
                    // step away; with median 3, an end 5 away from another is dropped, and the two
                    // copies from a single-point stroke drop each other.
                    if (dd < medianDistance * 2)
                    {
                        isExtremePoint = false;
                        break;
                    }
                }
                if (isExtremePoint) extremePoints.Add(points[i]);
            }
            double maxDist = Double.MinValue;
            for (int i = 0; i < extremePoints.Count; i++)
            {
                double dist = extremePoints[i].Distance(center);
                if (dist > maxDist)
                {
                    maxDist = dist;
                    cp[3] = extremePoints[i];
                }
            }

            // With no extreme end, or one nearer to the centre than d, the tip falls back to the
            // farthest decomposed point.
            if (extremePoints.Count == 0 || cp[3].Distance(center) < d)
                cp[3] = farest;
            // The tail slot holds the decomposed point nearest to the centre.
            cp[4] = closest;
            return cp;
        }

        /// <summary>
        /// Symmetric matrix of pairwise distances; only the upper half is computed and mirrored,
        /// and the diagonal keeps its default 0.
        /// </summary>
        double[,] ComputePointDistances(List<Point> points)
        {
            double[,] distances = new double[points.Count, points.Count];
            for (int i = 0; i < points.Count; i++)
                for (int j = i + 1; j < points.Count; j++)
                {
                    distances[i, j] = points[i].Distance(points[j]);
                    distances[j, i] = distances[i, j];
                }
            return distances;
        }

        /// <summary>
        /// Gets intersection area measure of the symbol by computing two sperate line segments from the bounding box of the symbol and computing its intersection with symbol strokes.
        /// </summary>
        /// <returns></returns>
        public double DoubleIntersectionRatio()
        {
            // Measures how closed the shape is: eight vertical and eight horizontal lines inside
            // the box are tested, and each line crossing the strokes exactly twice scores 1.
            System.Drawing.RectangleF box = strokes.Bounds;

            Point topLeft = new Point(box.Left, box.Top);
            Point topRight = new Point(box.Right, box.Top);
            Point bottomRight = new Point(box.Right, box.Bottom);
            Point bottomLeft = new Point(box.Left, box.Bottom);

            int n = 10;
            Point horizontal = new Point(box.Width / n, 0);
            Point vertical = new Point(0, box.Height / n);

            double total = 0.0;
            // i runs 1 to 8, so lines sit at tenths 1 to 8 of width and height and the box edges
            // themselves are skipped.
            for (int i = 1; i < n - 1; i++)
            {
                LineSegment ls1 = new LineSegment(topLeft + i * horizontal, bottomLeft + i * horizontal);
                int intersections1 = LineSegmentsIntersections(ls1, strokes);

                LineSegment ls2 = new LineSegment(topLeft + i * vertical, topRight + i * vertical);
                int intersections2 = LineSegmentsIntersections(ls2, strokes);

                if (intersections1 == 2) total += 1;
                if (intersections2 == 2) total += 1;
            }

            // Divides by 16: a closed rectangle scores 16 of 16 and gives 1.0, while a U shape
            // scores only its eight horizontal lines and gives 0.5.
            return total / ((2 * (n - 2)));
        }

        /// <summary>
        /// Computes number of line segment and strokes intersections.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="strokes"></param>
        /// <returns></returns>
        private int LineSegmentsIntersections(LineSegment line, Strokes strokes)
        {
            // Counts stroke segments whose crossing with the given segment lies inside both
            // segments' bounding boxes, bounds included.
            int count = 0;
            for (int i = 0; i < strokes.LineSegments.Count; i++)
            {
                LineSegment current = strokes.LineSegments[i];

                // Intersects the infinite lines first; the two bounds checks then keep crossings
                // that fall on both segments.
                Point intersection = line.Line.Cross(current.Line, false).P;
                if (intersection.X >= Math.Min(line.A.X, line.B.X) &&
                    intersection.X <= Math.Max(line.A.X, line.B.X) &&
                    intersection.Y >= Math.Min(line.A.Y, line.B.Y) &&
                    intersection.Y <= Math.Max(line.A.Y, line.B.Y)
                    )
                {
                    // A crossing exactly at a point shared by two consecutive segments passes for
                    // both, so it is counted twice.
                    if (intersection.X >= Math.Min(current.A.X, current.B.X) &&
                        intersection.X <= Math.Max(current.A.X, current.B.X) &&
                        intersection.Y >= Math.Min(current.A.Y, current.B.Y) &&
                        intersection.Y <= Math.Max(current.A.Y, current.B.Y)
                        )
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Computes line segments intersection and returns the point.
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="C"></param>
        /// <param name="D"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        private bool LineSegmentsIntersection(Point A, Point B, Point C, Point D, ref Point intersection)
        {
            // Cross products of the two end points give the lines through A, B and C, D, and
            // crossing those lines gives their meeting point, in the manner of homogeneous
            // coordinates.
            Vector v1 = new Vector(A).Cross(new Vector(B), false);
            Vector v2 = new Vector(C).Cross(new Vector(D), false);
            Point p = v1.Cross(v2, false).P;
            if (p.X >= Math.Min(A.X, B.X) && p.X <= Math.Max(A.X, B.X) && p.Y >= Math.Min(A.Y, B.Y) &&
                p.Y <= Math.Max(A.Y, B.Y)
                && p.X >= Math.Min(C.X, D.X) && p.X <= Math.Max(C.X, D.X) && p.Y >= Math.Min(C.Y, D.Y) &&
                p.Y <= Math.Max(C.Y, D.Y)
                )
            {
                // The ref point is written only on success; on false it keeps its previous value.
                intersection.X = p.X; intersection.Y = p.Y;
                return true;
            }
            else return false;
        }


        /// <summary>
        /// Required for IXmlSerializable interface.
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            // No schema is supplied for this type.
            return null;
        }

        /// <summary>
        /// Reads class instance from XML file.
        /// </summary>
        /// <param name="reader">XML file</param>
        public void ReadXml(XmlReader reader)
        {
            // The three attributes must be read before ReadStartElement moves past the element;
            // Int32.Parse throws when an attribute is missing or not a number.
            id = Int32.Parse(reader.GetAttribute("Id"));
            int descriptorType = Int32.Parse(reader.GetAttribute("Descriptor"));
            int hasStrokes = Int32.Parse(reader.GetAttribute("Strokes"));

            // read element content
            reader.ReadStartElement("SymbolInstance");

            // read descriptor
            if (descriptorType >= 0)
            {
                // A descriptor code of -1, as WriteXml writes for a null descriptor, skips this
                // block; any code other than T or XYT reads as DescriptorXY.
                XmlSerializer descrSer;
                switch (descriptorType)
                {
                    case (int)DescriptorType.XY:
                        descrSer = new XmlSerializer(typeof(DescriptorXY));
                        break;
                    case (int)DescriptorType.T:
                        descrSer = new XmlSerializer(typeof(DescriptorT));
                        break;
                    case (int)DescriptorType.XYT:
                        descrSer = new XmlSerializer(typeof(DescriptorXYT));
                        break;
                    default: // DescriptorType.XY is default
                        descrSer = new XmlSerializer(typeof(DescriptorXY));
                        break;
                }
                descriptor = (IDescriptor)descrSer.Deserialize(reader);
                reader.ReadEndElement();
            }

            // read strokes
            if (hasStrokes == 1)
            {
                // Strokes follow the descriptor, matching the order in which WriteXml writes them.
                XmlSerializer strSer = new XmlSerializer(typeof(Strokes));
                strokes = (Strokes)strSer.Deserialize(reader);
                // Keeps saving enabled so a later WriteXml writes the strokes that were read.
                saveStrokes = true;
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Writes class instance to XML file.
        /// </summary>
        /// <param name="writer">XML file</param>
        public void WriteXml(XmlWriter writer)
        {
            // The Strokes attribute is 1 only when saving is enabled and strokes exist.
            int tempSaveStrokes = saveStrokes ? 1 : 0;
            if (strokes == null)
            {
                tempSaveStrokes = 0;
                // Also clears the flag on the instance, so writing changes its state.
                saveStrokes = false;
            }

            // Attributes are written before any child content, and the codes are what ReadXml
            // reads back: Descriptor holds the type code or -1, Strokes holds 1 or 0.
            writer.WriteAttributeString("Id", id.ToString());
            writer.WriteAttributeString("Descriptor", descriptor != null ? descriptor.Type.ToString() : "-1");
            writer.WriteAttributeString("Strokes", tempSaveStrokes.ToString());

            // Write descriptor according to the actual type
            if (descriptor != null)
            {
                XmlSerializer descrSer;
                switch (descriptor.Type)
                {
                    case (int)DescriptorType.XY:
                        descrSer = new XmlSerializer(typeof(DescriptorXY));
                        break;
                    case (int)DescriptorType.T:
                        descrSer = new XmlSerializer(typeof(DescriptorT));
                        break;
                    case (int)DescriptorType.XYT:
                        descrSer = new XmlSerializer(typeof(DescriptorXYT));
                        break;
                    default: // DescriptorType.XY is default
                        descrSer = new XmlSerializer(typeof(DescriptorXY));
                        break;
                }
                descrSer.Serialize(writer, descriptor);
            }

            // Written after the descriptor, in the same order ReadXml expects.
            if (strokes != null && saveStrokes)
            {
                XmlSerializer strSer = new XmlSerializer(typeof(Strokes));
                strSer.Serialize(writer, strokes);
            }
        }

        public override string ToString()
        {
            // Gives text such as arrow (0.875) + {...}, with confidence at three decimals followed
            // by the strokes' own text.
            return symbolName + " (" + confidence.ToString("0.000") + ") + {" + strokes.ToString() + "}";
        }

        /// <summary>
        /// Static delegate for comparing two symbol instances on basis of center y coordinates of bounding boxes.
        /// </summary>
        /// <param name="a">symbol one</param>
        /// <param name="b">symbol two</param>
        /// <returns>0 -> equal; 1 -> a>b; -1 ->a<b</returns>
        public static int CompareByYCoordinateOfBBCenter(SymbolInstance a, SymbolInstance b)
        {
            // Fits List.Sort as a Comparison: centres at y 10 and 20 return -1, so the upper
            // symbol on screen sorts first.
            if (Utils.CenterY(a.Strokes.Bounds) == Utils.CenterY(b.Strokes.Bounds)) return 0;
            else if (Utils.CenterY(a.Strokes.Bounds) > Utils.CenterY(b.Strokes.Bounds)) return 1;
            else return -1;
        }

        /// <summary>
        /// Static delegate for comparing two symbol instances on basis of center x coordinates of bounding boxes.
        /// </summary>
        /// <param name="a">symbol one</param>
        /// <param name="b">symbol two</param> 
        /// <returns>0 -> equal; 1 -> a>b; -1 ->a<b</returns>
        public static int CompareByXCoordinateOfBBCenter(SymbolInstance a, SymbolInstance b)
        {
            // Same rule on the x centre, so sorting orders symbols from left to right.
            if (Utils.CenterX(a.Strokes.Bounds) == Utils.CenterX(b.Strokes.Bounds)) return 0;
            else if (Utils.CenterX(a.Strokes.Bounds) > Utils.CenterX(b.Strokes.Bounds)) return 1;
            else return -1;
        }
    }
}
