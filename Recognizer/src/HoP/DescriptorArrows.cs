/*
 * Turns a set of pen strokes into a 34-value arrow feature vector and compares such vectors. The
 * strokes are first split into a head and a shaft. Every head subset of one to three strokes is
 * assembled and scored, and the best one feeds ComputeDescription, which stores its ratios, a
 * shaft angle histogram and a head mass grid. A lone stroke is first cut in two by SplitHead.
 * avgDist, the mean step length of the strokes, must be set before scoring because every distance
 * term is measured in it. The public FindArrow follows the same flow with up to four head strokes
 * and a different score, and the XML methods store the vector as comma-separated invariant-culture
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Drawing;
using Microsoft.Ink;

namespace Recognizer.HoP
{
    [System.SerializableAttribute()]
    public class DescriptorArrows : IDescriptor, IXmlSerializable
    {
        // parameters order:
        // 0: bb ratio, 1: mass ratio, 2: distance ratio, 3: angle ratio, 4: diagonal ratio, 5: shaft connectivity
        // 6-13: angles 8 bins
        // 14-33: mass desc
        double[] description = null;
        public double[] Values
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// A candidate split into head and shaft. Its default value has null strokes, which
        /// GetConfidence, GetConfidence2 and ComputeDescription treat as no arrow.
        /// </summary>
        public struct Arrow
        {
            public double bbRatio;
            public double massRatio;
            public double distanceRatio;
            public double angleRatio;
            
            public Strokes headStrokes;
            public Strokes shaftStrokes;

            public Arrow(Strokes headStrokes, Strokes shaftStrokes, double bbRatio, double massRatio, 
                double distanceRatio, double angleRatio)
            {
                this.bbRatio = bbRatio;
                this.massRatio = massRatio;
                this.distanceRatio = distanceRatio;
                this.angleRatio = angleRatio;

                this.headStrokes = headStrokes;
                this.shaftStrokes = shaftStrokes;
            }
        }

        /// <summary>
        /// Assigned only by the stroke constructor, with the split chosen there.
        /// </summary>
        public Arrow ar;
        
        // parameters for Distance function to replicate the GasturePrints behaviour
        public double MaxDistance { get { return 4.0; } }

        char[] elementsSeparator = { ',' };

        /// <summary>
        /// Length unit for every endpoint distance. It is recomputed from the strokes before each
        /// search.
        /// </summary>
        double avgDist = 1.0; 

        /// <summary>
        /// Written to every entry when the strokes cannot form an arrow, so such inputs sit far
        /// from real descriptors.
        /// </summary>
        double outlier = -10.0;

        public DescriptorArrows()
        {
        }

        /// <summary>
        /// Fewer than two strokes are accepted only as a single stroke of at least four points,
        /// which is cut in two. Any remaining stroke with fewer than two points gives an
        /// all-outlier vector.
        /// </summary>
        public DescriptorArrows(Strokes strokes)
		{
			description = new double[34];
            
            //if minimum requirements not fulfilled - return outlier
            if (strokes.Count < 2)
            {
                if (strokes.Count == 0 || strokes[0].Points.Count < 4)
                {
                    for (int j = 0; j < description.Length; j++)
                        description[j] = outlier;
                    return;
                }
                else // try to split stroke
                    strokes = SplitHead(strokes);
            }

            for (int i = 0; i < strokes.Count; i++)
                if (strokes[i].Points.Count < 2)
                {
                    for (int j = 0; j < description.Length; j++)
                        description[j] = outlier;
                    return;
                }

            double dist = 0;
            double pointsCount = 0;
            for (int i = 0; i < strokes.Count; i++)
            {
                pointsCount += strokes[i].Length - 1;
                dist += strokes[i].ArcLength;
            }
            // avgDist is the summed arc length divided by the summed Length - 1 values. For
            // example, two strokes of Length 11 and arc length 50 give 100 / 20 = 5.
            avgDist = dist / pointsCount;
            
            Arrow ar = FindArrow(strokes);
            this.ar = ar;
            ComputeDescription(ar);

		}

        /// <summary>
        /// Returns false only for no strokes. Otherwise it returns true even when no split was
        /// found, and then headStrokes and shaftStrokes come back null, for example when a single
        /// stroke leaves the shaft empty.
        /// </summary>
        public bool FindArrow(Strokes strokes, ref Strokes headStrokes, ref Strokes shaftStrokes)
        {
            if (strokes.Count == 0)
                return false;
            // A stroke of one point cannot be split and leaves no shaft.
            if (strokes.Count == 1 && strokes[0].Points.Count > 1)
                    strokes = SplitHead(strokes);

            double dist = 0;
            double pointsCount = 0;
            for (int i = 0; i < strokes.Count; i++)
            {
                pointsCount += strokes[i].Length - 1;
                dist += strokes[i].ArcLength;
            }
            avgDist = dist / pointsCount;

            Arrow ar = FindArrow2(strokes);

            headStrokes = ar.headStrokes;
            shaftStrokes = ar.shaftStrokes;
            return true;
        }

        /// <summary>
        /// Only the first stroke is read. Each prefix, and then each suffix, of at least three
        /// points is scored as len / count * min(width, height) / len, where len is its
        /// bounding-box diagonal. A flat run scores 0, while a compact, roughly square cluster with
        /// few points scores high. For example, 10 points in a 30x40 box give 50 / 10 * 0.6 = 3.
        /// </summary>
        private Strokes SplitHead(Strokes strokes)
        {
            List<Point> points = strokes[0].Points.ToList();
            List<Point> points2 = new List<Point>();
 
            int splitMax = 0;
            double avDistMax = 0;

            // start from first point
            points2.Add(points[0]);
            points2.Add(points[1]);
            for (int i = 2; i < points.Count; i++)
            {
                // find the split point
                points2.Add(points[i]);
                Stroke st1 = new Stroke(points2);
                double len = Utils.Diagonal(st1.Bounds);

                double ratio = Math.Min(st1.Bounds.Width / len, st1.Bounds.Height / len);
                double avDist = len / points2.Count * ratio;
            
                if (avDist > avDistMax)
                {
                    avDistMax = avDist;
                    splitMax = i;
                }
            }
            points2.Clear();

            // start from last point
            points2.Add(points[points.Count - 1]);
            points2.Add(points[points.Count - 2]);
            bool wasFound = false;
            // A suffix is chosen only if it beats the best prefix score. Ties keep the prefix.
            for (int i = points.Count - 3; i >= 0; i--)
            {
                // find the split point
                points2.Add(points[i]);
                Stroke st1 = new Stroke(points2);
                double len = Utils.Diagonal(st1.Bounds);

                double ratio = Math.Min(st1.Bounds.Width / len, st1.Bounds.Height / len);
                double avDist = len / points2.Count * ratio;

                if (avDist > avDistMax)
                {
                    wasFound = true;
                    avDistMax = avDist;
                    splitMax = i;
                }
            }
           
            // In both branches the second stroke is the best-scoring window, including the split
            // index, and the first stroke is the remainder.
            if (wasFound)
            {
                points2.Clear();
                List<Point> points3 = new List<Point>();
                for (int i = 0; i < points.Count; i++)
                {
                    if (i < splitMax)
                        points3.Add(points[i]);
                    else
                        points2.Add(points[i]);
                }
                strokes = new Strokes();
                strokes.AddStroke(new Stroke(points3));
                strokes.AddStroke(new Stroke(points2));
            }
            else
            {
                //third mode - cut arrow head on the end beyond max curvature
                points2.Clear();
                List<Point> points3 = new List<Point>();
                for (int i = 0; i < points.Count; i++)
                {
                    if (i > splitMax)
                        points3.Add(points[i]);
                    else
                        points2.Add(points[i]);
                }
                strokes = new Strokes();
                strokes.AddStroke(new Stroke(points3));
                strokes.AddStroke(new Stroke(points2));

            }
            return strokes;
        }

        /// <summary>
        /// Recognizes a bezier curve for the arrow shaft and at most a point (triangle, diamond)
        /// for the arrow head. Assumes the arrow head consists of max. 3 strokes and the arrow
        /// having overall 1 to 4 strokes.
        /// </summary>
        /// <param name="strokes"></param>
        /// <returns></returns>
        private Arrow FindArrow(Strokes strokes)
        {
            Arrow ar = new Arrow();

            Arrow arrow;

            double maxConfidence = -1.0;
            double confidence;

            List<int> indices = new List<int>();

            // indices works as a stack of distinct ascending stroke indices. This tries every head
            // of one, two or three strokes; for example, 4 strokes give 4 + 6 + 4 = 14 candidates.
            // The rest of the strokes always forms the shaft.
            for (int k = 0; k < strokes.Count; k++)
            {
                indices.Add(k);
                arrow = AssembleArrow(strokes, indices);
                confidence = GetConfidence(arrow);
                // Starting from -1, the first scored candidate always wins over the default arrow.
                // Ties keep the earlier candidate, and NaN scores never win.
                if (confidence > maxConfidence)
                {
                    ar = arrow;
                    maxConfidence = confidence;
                }

                for (int i = k + 1; i < strokes.Count; i++)
                {
                    indices.Add(i);
                    arrow = AssembleArrow(strokes, indices);
                    confidence = GetConfidence(arrow);
                    if (confidence > maxConfidence)
                    {
                        ar = arrow;
                        maxConfidence = confidence;
                    }

                    for (int j = i + 1; j < strokes.Count; j++)
                    {
                        indices.Add(j);
                        arrow = AssembleArrow(strokes, indices);
                        confidence = GetConfidence(arrow);
                        if (confidence > maxConfidence)
                        {
                            ar = arrow;
                            maxConfidence = confidence;
                        }
                        indices.RemoveAt(indices.Count - 1);
                    }
                    indices.RemoveAt(indices.Count - 1);
                }
                indices.RemoveAt(indices.Count - 1);

            }
            return ar;
        }

        /// <summary>
        /// Same search as FindArrow, but it also tries heads of four strokes, scores with
        /// GetConfidence2, and takes ratios that AssembleArrow2 leaves at zero.
        /// </summary>
        private Arrow FindArrow2(Strokes strokes)
        {
            Arrow ar = new Arrow();

            Arrow arrow;

            double maxConfidence = -1.0;
            double confidence;

            List<int> indices = new List<int>();
            for (int k = 0; k < strokes.Count; k++)
            {
                    indices.Add(k);
                    arrow = AssembleArrow2(strokes, indices);
                    confidence = GetConfidence2(arrow);
                    if (confidence > maxConfidence)
                    {
                        ar = arrow;
                        maxConfidence = confidence;
                    }
                    
                    for (int i = k+1; i < strokes.Count; i++)
                    {
                        indices.Add(i);
                        arrow = AssembleArrow2(strokes, indices);
                        confidence = GetConfidence2(arrow);
                        if (confidence > maxConfidence)
                        {
                            ar = arrow;
                            maxConfidence = confidence;
                        }

                        for (int j = i + 1; j < strokes.Count; j++)
                        {
                            indices.Add(j);
                            arrow = AssembleArrow2(strokes, indices);
                            confidence = GetConfidence2(arrow);
                            if (confidence > maxConfidence)
                            {
                                ar = arrow;
                                maxConfidence = confidence;
                            }

                            for (int m = j+1; m < strokes.Count; m++)
                            {
                                indices.Add(m);
                                arrow = AssembleArrow2(strokes, indices);
                                confidence = GetConfidence2(arrow);
                                if (confidence > maxConfidence)
                                {
                                    ar = arrow;
                                    maxConfidence = confidence;
                                }
                                indices.RemoveAt(indices.Count - 1);
                            }

                            indices.RemoveAt(indices.Count - 1);
                        }
                        indices.RemoveAt(indices.Count - 1);
                    }
                    indices.RemoveAt(indices.Count - 1);
                
            }
            return ar;
        }

        /// <summary>
        /// Averages five terms that each aim at [0,1]: the aspect ratio of the head box, one minus
        /// the overlap of the head and shaft boxes relative to the larger box, the nearness of a
        /// shaft endpoint, the mean head turning angle, and the crossing ratio from
        /// DoubleIntersectionRatio.
        /// </summary>
        private double GetConfidence2(Arrow arrow)
        {
            const int coeff = 10;
 

            if (arrow.shaftStrokes == null || arrow.headStrokes == null)
            {
                return 0.0;
            }


            RectangleF headBB = arrow.headStrokes.Bounds;
            RectangleF shaftBB = arrow.shaftStrokes.Bounds;

            //bb ratio
            RectangleF intersect = new RectangleF(headBB.Location, headBB.Size);
            intersect.Intersect(shaftBB);
            double bbRatio = (double)Math.Min(headBB.Width, headBB.Height) / (double)Math.Max(headBB.Width, headBB.Height);

            //overlap of head and shaft
            double overlapRatio = 1 - (double)(intersect.Width * intersect.Height) / (double)Math.Max(headBB.Width * headBB.Height, shaftBB.Width * shaftBB.Height);


            //shaft connectivity
            double distanceRatio = -1.0;

            // Shaft endpoints are tested against the midpoints of the four sides of the head box
            // and against its center.
            List<Point> CenterPoints = new List<Point>();
            //center of bb
            CenterPoints.Add(new Point(Utils.CenterX(headBB), headBB.Top));
            CenterPoints.Add(new Point(headBB.Right, Utils.CenterY(headBB)));
            CenterPoints.Add(new Point(Utils.CenterX(headBB), headBB.Bottom));
            CenterPoints.Add(new Point(headBB.Left, Utils.CenterY(headBB)));
            CenterPoints.Add(new Point(Utils.CenterX(headBB), Utils.CenterY(headBB)));

            for (int i = 0; i < CenterPoints.Count; i++)
            {
                for (int j = 0; j < arrow.shaftStrokes.Count; j++)
                {
                    Stroke shaft = arrow.shaftStrokes[j];
                    double dist = Math.Min(CenterPoints[i].Distance(shaft[0]), CenterPoints[i].Distance(shaft[shaft.Length - 1])) / avgDist;
                    // A distance of d avgDist units maps to 1 - d/10, clamped at 0. For example, 3
                    // units give 0.7, and 10 or more give 0.
                    double normDist = 1 - dist / coeff;
                    if (normDist < 0) normDist = 0;
                    if (normDist > distanceRatio)
                        distanceRatio = normDist;
                }
            }

            //head curvature
            List<Point> headPoints = new List<Point>();
            for (int i = 0; i < arrow.headStrokes.Count; i++)
                headPoints.AddRange(arrow.headStrokes[i].Points);

            double angleSum = 0;
            double angleCount = 0;
            // Head strokes are concatenated, so the jump from one stroke's end to the next
            // stroke's start also counts as a segment. Zero-length segments make acos NaN, which
            // is treated as no turn.
            for (int i = 1; i < headPoints.Count - 1; i++)
            {
                Point p1 = headPoints[i] - headPoints[i-1];
                Point p2 = headPoints[i + 1] - headPoints[i];
                double angle = Math.Acos((p1.X * p2.X + p1.Y * p2.Y) / (Math.Sqrt(p1.X * p1.X + p1.Y * p1.Y) * Math.Sqrt(p2.X * p2.X + p2.Y * p2.Y)));
                if (double.IsNaN(angle))
                    angle = 0;
                if (angle > 0)
                {
                    angleSum += angle;
                    angleCount++;
                }
            }
            angleSum /= Math.PI;
            // Only positive turns are averaged, as a fraction of pi. If there are none the
            // division is 0/0 and the whole score becomes NaN, so this candidate is never chosen.
            angleSum /= angleCount;
            double angleRatio = Math.Pow(angleSum, 1);

            double hor = DoubleIntersectionRatio(arrow.headStrokes, false);
            double ver = DoubleIntersectionRatio(arrow.headStrokes, true);
            double areaRatio = Math.Max(hor, ver);


            double confidence = bbRatio + angleRatio + distanceRatio + overlapRatio + areaRatio;
            return confidence / 5;
        }

        /// <summary>
        /// Draws probe lines across the bounding box at 1/5, 2/5 and 3/5 of its width (vertical
        /// lines) or, when vertical is true, of its height (horizontal lines). It returns the share
        /// of probes that cross the strokes at least twice; for example, 2 of 3 gives 0.667.
        /// </summary>
        public double DoubleIntersectionRatio(Strokes strokes, bool vertical)
        {
            //the higher the ratio, the higher the percentage of area covered
            RectangleF bb = strokes.Bounds;
            Point p1 = new Point(bb.Left, bb.Top);
            Point p2 = new Point(bb.Right, bb.Top);
            Point p3 = new Point(bb.Right, bb.Bottom);
            Point p4 = new Point(bb.Left, bb.Bottom);
            int cuts = 5;

            if (!vertical)
            {   //horizontal intersect
                double countArea = 0;
                double width = bb.Width / cuts;
                // Boxes narrower than 15 along the probed axis return 0 without probing.
                if (width < 3)
                    return 0.0;
                Point offset = new Point(width, 0);


                for (int i = 1; i < cuts - 1; i++)
                {
                    LineSegment line1 = new LineSegment(p1 + i * offset, p4 + i * offset);
                    int count = LineSegmentsIntersections(line1, strokes);
                    if (count >= 2)
                        countArea++;
                }

                return countArea/(cuts-2);
            }
            else
            {   //vertical intersect
                double countArea = 0;
                double height = bb.Height / cuts;
                if (height < 3)
                    return 0.0;
                Point offset = new Point(0, height);

                for (int i = 1; i < cuts - 1; i++)
                {
                    LineSegment line1 = new LineSegment(p1 + i * offset, p2 + i * offset);
                    int count = LineSegmentsIntersections(line1, strokes);
                    if (count >= 2)
                        countArea++;
                }

                return countArea / (cuts-2);
            }
        }

        /// <summary>
        /// Counts the stroke segments that the given segment crosses. Each pair of infinite lines
        /// is intersected through a cross product, and the point is kept only when it lies inside
        /// the bounding ranges of both segments.
        /// </summary>
        private int LineSegmentsIntersections(LineSegment line, Strokes strokes)
        {
            int count = 0;
            for (int i = 0; i < strokes.LineSegments.Count; i++)
            {
                Point intersection;
                LineSegment line2 = strokes.LineSegments[i];
                Vector l1_1 = line.Line;
                intersection = l1_1.Cross(line2.Line, false).P;
                if (intersection.X >= Math.Min(line.A.X, line.B.X) && intersection.X <= Math.Max(line.A.X, line.B.X) &&
                    intersection.Y >= Math.Min(line.A.Y, line.B.Y) && intersection.Y <= Math.Max(line.A.Y, line.B.Y) &&
                    intersection.X >= Math.Min(line2.A.X, line2.B.X) && intersection.X <= Math.Max(line2.A.X, line2.B.X) &&
                    intersection.Y >= Math.Min(line2.A.Y, line2.B.Y) && intersection.Y <= Math.Max(line2.A.Y, line2.B.Y))
                {
                    count++;
                }
            }
            return count;
        }

        private double GetConfidence(Arrow arrow)
        {
            if (arrow.shaftStrokes == null || arrow.headStrokes == null)
                return 0.0;

            // Multiplies the aspect, distance and angle ratios, so any zero ratio gives 0. The
            // result is raised to 1/n for n head strokes; for example, a product of 0.125 with
            // three head strokes gives 0.5. massRatio is not part of this score.
            double confidence = arrow.bbRatio * arrow.distanceRatio * arrow.angleRatio;

            return Math.Pow(confidence, 1.0 / arrow.headStrokes.Count);
        }

        /// <summary>
        /// Only splits the strokes into head and shaft. GetConfidence2 computes all the measures
        /// itself, so the ratios stay zero.
        /// </summary>
        private Arrow AssembleArrow2(Strokes strokes, List<int> headStrokesInd)
        {
            Strokes headStrokes = new Strokes();
            Strokes shaftStrokes = new Strokes();

            for (int i = 0; i < strokes.Count; i++)
                if (headStrokesInd.Contains(i))
                    headStrokes.AddStroke(strokes[i]);
                else
                    shaftStrokes.AddStroke(strokes[i]);

            // An empty or pointless shaft yields the default arrow, which every scorer maps to 0
            // or outlier values.
            if(shaftStrokes.Count == 0 || shaftStrokes.PointsCount==0)
                return new Arrow();

            return new Arrow(headStrokes, shaftStrokes, 0.0, 0.0, 0.0, 0.0);
        }

        private Arrow AssembleArrow(Strokes strokes, List<int> headStrokesInd)
        {
            Strokes headStrokes = new Strokes();
            Strokes shaftStrokes = new Strokes();
            
            for (int i = 0; i < strokes.Count; i++)
                if (headStrokesInd.Contains(i))
                    headStrokes.AddStroke(strokes[i]);
                else
                    shaftStrokes.AddStroke(strokes[i]);

            if (shaftStrokes.Count == 0 || shaftStrokes.PointsCount == 0)
                return new Arrow();

            List<Point> headPoints = new List<Point>();
            for(int i=0;i<headStrokes.Count;i++)
                headPoints.AddRange(headStrokes[i].Points);

            // head - step 1
            RectangleF headBB = headStrokes.Bounds;

            double aspectRatio = (double)Math.Min(headBB.Width, headBB.Height) / (double)Math.Max(headBB.Width, headBB.Height);
            
            // massRatio is the share of zero values in the head mass descriptor built with
            // arguments 5 and 0.
            DescriptorMass massDesc = new DescriptorMass(headStrokes, 5, 0);

            int emptyCells=0;
            for (int i = 0; i < massDesc.Values.Length; i++)
            {
                if (massDesc.Values[i] == 0.0)
                    emptyCells++;
            }
            double massRatio = (double)emptyCells/(double)massDesc.Values.Length;

           

            // shaft - step 2
            
            Point headCenter = new Point(Utils.CenterX(headBB), Utils.CenterY(headBB));
            
            double distanceRatio = 0.0;

            for (int i = 0; i < shaftStrokes.Count; i++)
            {
                // Only the head box center is tested here, using the same 1 - d/10 scale clamped
                // at 0 as GetConfidence2.
                double dist = Math.Min(headCenter.Distance(shaftStrokes[i][0]), headCenter.Distance(shaftStrokes[i][shaftStrokes[i].Length - 1])) / avgDist;
                double normDist = 1 - dist / 10;
                if (normDist < 0) normDist = 0;
                if (normDist > distanceRatio)
                    distanceRatio = normDist;
            }

            // head - step 3

            double angleRatio = 0;

            // Unlike GetConfidence2, zero turns and NaN angles still count in the divisor of Count
            // - 2 interior points. For example, three points forming a right angle give (pi/2) /
            // pi / 1 = 0.5.
            for (int i = 1; i < headPoints.Count - 1; i++)
            {
                
                Point p1 = headPoints[i+1] - headPoints[i];
                Point p2 = headPoints[i] - headPoints[i-1];
                double angle = Math.Acos((p1.X * p2.X + p1.Y * p2.Y) / (Math.Sqrt(p1.X * p1.X + p1.Y * p1.Y) * Math.Sqrt(p2.X * p2.X + p2.Y * p2.Y)));
                if (!double.IsNaN(angle))
                    angleRatio += angle;
            }

            angleRatio /= Math.PI;
            angleRatio /= headPoints.Count - 2;

            return new Arrow(headStrokes, shaftStrokes, aspectRatio, massRatio, distanceRatio, angleRatio);
        }

        private void ComputeDescription(Arrow arrow)
        {
            if (arrow.shaftStrokes == null || arrow.headStrokes == null)
            {
                for (int i = 0; i < description.Length; i++)
                    description[i] = outlier;
                return;
            }

            //goodness of connection between shaftStrokes
            double connectivity = 0;

            // For each pair of consecutive shaft strokes, the smallest of the four
            // endpoint-to-endpoint distances, in avgDist units, is added up.
            for (int i = 0; i < arrow.shaftStrokes.Count - 1; i++)
            {
                Point p1 = arrow.shaftStrokes[i][0];
                double dist11 = Math.Min(p1.Distance(arrow.shaftStrokes[i + 1][0]), arrow.shaftStrokes[i][0].Distance(arrow.shaftStrokes[i + 1][arrow.shaftStrokes[i + 1].Length - 1])) / avgDist;
                Point p2 = arrow.shaftStrokes[i][arrow.shaftStrokes[i].Length - 1];
                double dist21 = Math.Min(p2.Distance(arrow.shaftStrokes[i + 1][0]), arrow.shaftStrokes[i][arrow.shaftStrokes[i].Length - 1].Distance(arrow.shaftStrokes[i + 1][arrow.shaftStrokes[i + 1].Length - 1])) / avgDist;
                double dist = Math.Min(dist11, dist21);
                connectivity += dist;

            }
            // A single shaft stroke gives 1. Gaps of 2 and 3 units give 1 - 5/10 = 0.5. There is
            // no clamp, so the value can go below 0.
            connectivity = 1 - connectivity/10;

            description[0] = arrow.bbRatio;
            description[1] = arrow.massRatio;
            description[2] = arrow.distanceRatio;
            description[3] = arrow.angleRatio;
            // Diagonal of the shaft box divided by the diagonal of the head box.
            description[4] = Utils.Diagonal(arrow.shaftStrokes.Bounds) / Utils.Diagonal(arrow.headStrokes.Bounds);
            description[5] = connectivity;

            DescriptorAngles anDesc = new DescriptorAngles(arrow.shaftStrokes, 8);
            for (int i = 0; i < 8; i++)
                description[6 + i] = anDesc.Values[i];

            // Only the first 20 values of the head mass descriptor are copied into slots 14 to 33.
            DescriptorMass msDesc = new DescriptorMass(arrow.headStrokes, 4, 4);
            for (int i = 0; i < 20; i++)
                description[14 + i] = msDesc.Values[i];
            
        }

		/// <summary>
		/// Returns -1 when desc is not a DescriptorArrows. Otherwise it returns the L1 distance
		/// over this descriptor's length, so other must hold at least as many values.
		/// </summary>
		public double Distance(IDescriptor desc)
		{
			DescriptorArrows other = null;

			try
			{
				other = (DescriptorArrows)desc;
			}
			catch (Exception)
			{
				return -1;
			}

			double dist = 0.0;

			for(int i = 0; i < description.Length; i++)
				dist += Math.Abs(description[i] - other.Values[i]);

            return dist;
		}

		public double Dist2Prob(double distance)
		{
            // A distance of 0 gives 1, and MaxDistance (4) gives 1/e, about 0.37. Because of the
            // absolute value it reaches 0 near 4 ln(1 + e), about 5.26, and rises again beyond
            // that.
            return Math.Abs((Math.Exp(distance / MaxDistance) - 1) / Math.E - 1);
		}

		public int Type
		{
			get
			{
				return SymbolsDatabase.DESCRIPTOR_ARROWS;
			}
		}

		public XmlSchema GetSchema()
		{
            return null;
		}

		public void ReadXml(XmlReader reader)
		{
            string coding = reader.ReadString();

            string[] coords = coding.Split(elementsSeparator, StringSplitOptions.RemoveEmptyEntries);

            // The array length follows the number of entries read, not a fixed 34. Empty entries
            // between commas are dropped.
            description = new double[coords.Length];

            for (int j = 0; j < coords.Length; j++)
                description[j] = double.Parse(coords[j], CultureInfo.InvariantCulture);      
		}

		/// <summary>
		/// Writes the inverse format of ReadXml: values in invariant culture, comma-separated, with
		/// no trailing comma.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
            string coding = "";

            for (int j = 0; j < description.Length; j++)
            {
                coding += description[j].ToString(CultureInfo.InvariantCulture);
                if (j < description.Length - 1)
                    coding += elementsSeparator[0];
            }
            writer.WriteString(coding);
		}

        public override string ToString()
        {
            string stringDescription = "Arrow Descriptor: (";
            for (int i = 0; i < description.Length; i++)
            {
                // Values are rounded to two decimals here, so this text is for display only.
                stringDescription += description[i].ToString("0.00");
                if (i != description.Length - 1)
                    stringDescription += ", ";
            }
            stringDescription += ")";

            return stringDescription;
        }
    }
}
