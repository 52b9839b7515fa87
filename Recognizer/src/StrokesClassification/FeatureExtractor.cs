/*
 * Turns strokes into numeric features. ExtractUnaryFeatures builds one 17-value vector per stroke
 * from its convex hull, the hull's longest chord and its width across that chord, the point
 * centroid, the turning angles between segments and the timing, and it divides several values by
 * means taken over all strokes of the input. ConvexHull walks the hull by gift wrapping from the
 * lowest point. GetMajorAxisLength hands the chord ends to GetMinorAxisLength through ref, and
 * GetCurvature fills the angle array that GetPerpendicularity then reads, so each of those pairs
 * runs in that order. ComputeDistances and IsIntersect are standalone helpers for distances
 * between strokes and for segment crossing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Recognizer.StrokesClassification
{
    public static class FeatureExtractor
    {
        private const double FEAT_ENLARGE = 100.0;
        private const int SPATIAL_THRESH = 4;

        /// <summary>
        /// Extracts unary stroke features
        /// </summary>
        /// <param name="strokes">Input strokes</param>
        public static List<double[]> ExtractUnaryFeatures(Strokes strokes)
        {
            // One 17-slot feature vector is reused and overwritten for every stroke; a copy of it
            // is kept per stroke.
            double[] meanFeat = new double[17];
            List<double[]> features = new List<double[]>();
            // These are the means over all strokes of arc length, bounding-box diagonal and
            // last-point time, used as divisors so that features relate each stroke to the whole
            // drawing; an empty input produces no vectors.
            double gtl = 0, gtb = 0, gte = 0;

            for (int j = 0; j < strokes.Count; j++)
            {
                gtl += strokes[j].ArcLength;
                gtb += strokes[j].Bounds.Diagonal();
                gte += strokes[j].Last().T;
            }

            gtl /= strokes.Count;
            gtb /= strokes.Count;
            gte /= strokes.Count;

            for (int j = 0; j < strokes.Count; j++)
            {
                Stroke si = strokes[j];
                // The hull list is closed, ending with its first point again, so GetStrokeLength
                // over it measures the perimeter.
                List<Point> simplePoints = ConvexHull(si.Points); // convexHull

                double polyArea = GetPolygonArea(simplePoints); // Area of the convexhull

                Point ptMaj1;
                Point ptMaj2;
                // a is the longest hull chord plus 1, and ptMaj1 and ptMaj2 are its ends.
                double a = GetMajorAxisLength(simplePoints, out ptMaj1, out ptMaj2); // A

                Point ptMin1 = ptMaj1;
                Point ptMin2 = ptMaj2;
                // These start as the major axis ends, which define the line to measure across; on
                // return they hold the farthest hull points on each side of that line.
                double b = GetMinorAxisLength(simplePoints, ref ptMin1, ref ptMin2); // B

                // Keeping a at least as large as b makes 1 minus b squared over a squared
                // non-negative for the square root of feature 7.
                if (b > a)
                {
                    double ar = b;
                    b = a;
                    a = ar;
                }

                // L is the sum of hull edge lengths plus 1, which is the hull perimeter since the
                // list is closed.
                double L = GetStrokeLength(simplePoints); // L

                #region Construir el vector de parámetros por trazo
                // Feature 0. Stroke relative length: L/gtl
                meanFeat[0] = L / gtl;

                // Feature 1. Stroke length related to stroke pixels: L/l
                meanFeat[1] = si.ArcLength / gtl;

                // Feature 2. Width related to maximum stroke width
                meanFeat[2] = si.Bounds.Width / gtb;

                // Feature 3. Feature 2. Height related to maximum stroke height
                meanFeat[3] = si.Bounds.Height / gtb;

                // Feature 4. Convex polygon area related to bounding box area
                meanFeat[4] = polyArea / (si.Bounds.Width * si.Bounds.Height);

                // Feature 5: Time start related to max.time
                meanFeat[5] = si.Points.Last().T / gte;

                // Feature 6: a = L^2/P
                meanFeat[6] = (L * L) / polyArea;

                // Feature 7: Calculo de la excentrecidad del grado de circularidad
                meanFeat[7] = 1.0 - b * b / (a * a);
                // With a = 10 and b = 6 this gives the square root of 0.64, which is 0.8; a round
                // hull gives 0 and a thin one nears 1.
                meanFeat[7] = Math.Sqrt(meanFeat[7]);

                // Feature 8: Eccentrecity b/a
                meanFeat[8] = b / a;

                // Feature 9: Circularity degree. Area of circumf. over rectang. circumf.
                meanFeat[9] = polyArea / (a * b);

                // Feature 10: Circular variance: average error of real distances from the mean center
                Point u = GetCentroid(si.Points);
                // The centroid is the plain mean of the stroke's points, not of the hull.
                meanFeat[10] = GetCircularVariance(si.Points, ref u);

                ////////////////////////////////////////////

                // Feature 11. P-center: Calculo de la maxima distancia de alcanzar el centroide.
                double x1 = ptMaj1.X, y1 = ptMaj1.Y;
                double x2 = ptMaj2.X, y2 = ptMaj2.Y;
                double x3 = ptMin1.X, y3 = ptMin1.Y;
                double x4 = ptMin2.X, y4 = ptMin2.Y;
                // a1 is the determinant of the major axis line and the line through ptMin1 and
                // ptMin2; after division by it, a2 and a3 are the point where the two lines cross.
                double a1 = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
                double a2 = (x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4);
                double a3 = (x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4);
                double distMax;
                // Parallel lines give a zero determinant and no crossing point, so the feature is
                // set to 0.
                if (a1 == 0 || a == 0) distMax = 0.0;
                else
                {
                    a2 /= a1; a3 /= a1;
                    // This is the dot product of the offset from the crossing point to the
                    // centroid with the major axis vector; dividing by a, which is that vector's
                    // length plus 1, gives roughly the centroid's distance from the crossing along
                    // the axis.
                    a1 = (u.X - a2) * (ptMaj2.X - ptMaj1.X) + (u.Y - a3) * (ptMaj2.Y - ptMaj1.Y); // Proyección del centroide sobre la recta
                    distMax = Math.Abs(a1) / a;
                }

                meanFeat[11] = distMax;

                ////////////////////////////////////////////

                // Feature 12. Ending locus: distance from end point to its starting point.
                meanFeat[12] = GetDistance(si.Points.Last(), si.Points[0]) / si.ArcLength;

                //Calculo de la curvatura y la perpendiculariedad. Se realizan aqui para que no se tengan que
                // repetir los cálculos si están los dos.
                if (si.Length <= 2)
                {
                    // With two points or fewer there is no interior angle, so curvature is 0 and
                    // features 14 and 15 use the axis lengths over the mean arc length.
                    meanFeat[13] = 0;
                    meanFeat[14] = a / gtl;
                    meanFeat[15] = b / gtl;
                }
                else
                {
                    // pusai holds one turning angle per interior point; GetCurvature fills it and
                    // GetPerpendicularity then reads it.
                    double[] pusai = new double[si.Points.Count - 2];
                    // Feature 13. Curvature degree: degree of an internal angle described by adjotin points
                    meanFeat[13] = GetCurvature(si.Points, pusai);

                    // Feature 14. Perpendicularity degree: area between pusai and 90 degrees
                    meanFeat[14] = GetPerpendicularity(pusai, out meanFeat[15]);

                }

                ////////////////////////////////////////////
                Point pc = new Point(si.Bounds.CenterX(), si.Bounds.CenterY());

                // Feature 16. CoM_BB Culo de la distancia del centroide de mass al BB.
                meanFeat[16] = u.Distance(pc) / si.Bounds.Diagonal();
                #endregion
                features.Add((double[])meanFeat.Clone());
            }

            return features;
        }

        #region Convex Hull algorithm
        public static List<Point> ConvexHull(IList<Point> points)
        {
            // An empty list yields null rather than an empty hull.
            if (points.Count == 0)
                return null;

            List<Point> simplePoints = new List<Point>();

            // One or two points are returned as they are, closed with the first point again: [p,
            // q] becomes [p, q, p].
            if (points.Count <= 2)
            {
                simplePoints.AddRange(points);
                simplePoints.Add(points[0]);
                return simplePoints;
            }

            int ip = 0;
            int j = 0;

            // The starting point has the lowest Y, with ties going to the lowest X, and such a
            // point always lies on the hull.
            for (int i = 0; i < points.Count; i++)
            {
                Point pi = points[i];
                if (pi.Y < points[ip].Y)
                {
                    ip = i;
                }
                else if (points[i].Y == points[ip].Y)
                {
                    if (points[i].X < points[ip].X)
                        ip = i;
                }
            }

            simplePoints.Add(points[ip]);

            double first_angle = 0.0;
            bool[] frontera = new bool[points.Count];

            for (int i = 0; i < points.Count; i++) //todos los puntos se consideran no frontera
                frontera[i] = false;

            // Each pass starts from the last hull point and picks the candidate whose direction
            // turns least from the previous edge direction, measured from first_angle and wrapped
            // into 0 to 2π. Chosen points are marked so they are not picked again. The start point
            // stays unmarked until the walk comes back to it, which ends the loop and closes the
            // list.
            do
            {
                double td = 2 * Math.PI;

                // encontrar el siguiente punto que forma el angulo minimo desde el actual
                for (int i = 0; i < points.Count; i++)
                {
                    if (!frontera[i])
                    {
                        double angle = GetAngle(simplePoints.Last(), points[i]);
                        // A point equal to the current one has no direction, so it is skipped.
                        if (angle == -1) continue;

                        double diff = angle - first_angle;
                        if (diff < 0) diff += 2 * Math.PI;

                        double diff2 = td - first_angle;
                        if (diff2 < 0) diff2 += 2 * Math.PI;

                        // Comprobamos si pasa por este punto o cual de los dos puntos es
                        // mas lejano.
                        if (diff < diff2)
                        {
                            j = i;
                            td = angle;
                        }
                        else if (diff == diff2 && GetDistance(simplePoints.Last(), points[i]) > GetDistance(simplePoints.Last(), points[j]))
                        {
                            // On an equal angle the farther point wins, so collinear points in
                            // between are left off the hull.
                            j = i;
                            td = angle;
                        }
                    }
                }

                // The direction of the chosen edge becomes the reference for the next step.
                first_angle = td;
                frontera[j] = true;

                simplePoints.Add(points[j]);
            } while (j != ip);

            return simplePoints;
        }

        /// <summary>
        /// Returns the direction of the step from p1 to p2 in radians, between 0 and 2π, or -1 when
        /// the points coincide: a step of (1, -1) gives 7π/4 and a step of (-1, -1) gives 5π/4.
        /// </summary>
        public static double GetAngle(Point p1, Point p2)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            if ((dx == 0.0) && (dy == 0.0)) return -1;
            if ((dx == 0.0) && (dy > 0.0)) return Math.PI / 2;
            if ((dx == 0.0) && (dy < 0.0)) return 3 * Math.PI / 2;

            if ((dx > 0.0) && (dy >= 0.0)) return Math.Atan(dy / dx);
            if ((dx > 0.0) && (dy < 0.0)) return 2 * Math.PI + Math.Atan(dy / dx);
            if ((dx < 0.0) && (dy >= 0.0)) return Math.PI + Math.Atan(dy / dx);
            if ((dx < 0.0) && (dy < 0.0)) return Math.PI + Math.Atan(dy / dx);

            return -1;
        }

        public static double GetDistance(Point p1, Point p2)
        {
            double dx = p1.X - p2.X;
            double dy = p1.Y - p2.Y;
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// Computes the shoelace area of the polygon: for the closed square (0,0), (2,0), (2,2),
        /// (0,2), (0,0) the terms sum to 8, giving 4, and a closing point equal to the first adds
        /// nothing.
        /// </summary>
        public static double GetPolygonArea(List<Point> points)
        {
            if (points.Count == 0) return 0.0;
            // With fewer than three entries, one point counts as area 1 and two points as their
            // distance plus 1, so the result stays positive.
            if (points.Count == 1) return 1.0;
            if (points.Count == 2) return GetDistance(points[0], points[1]) + 1;

            double sum = 0.0;
            for (int i = 0; i < points.Count - 1; i++)
            {
                sum += (points[i].X * points[i + 1].Y) - (points[i + 1].X * points[i].Y);
            }
            sum += (points[points.Count - 1].X * points[0].Y) - (points[0].X * points[points.Count - 1].Y);
            return Math.Abs(sum) / 2.0;
        }
        #endregion

        #region Feature computing

        /// <summary>
        /// Checks every pair of hull points; a single point returns 0 with both ends set to that
        /// point.
        /// </summary>
        public static double GetMajorAxisLength(List<Point> points, out Point ptMaj1, out Point ptMaj2)
        {
            double max = 0.0d;
            ptMaj1 = points[0];
            ptMaj2 = points[0];

            for (int i = 0; i < points.Count; i++)
                for (int j = i + 1; j < points.Count; j++)
                {
                    double d = GetDistance(points[i], points[j]) + 1;
                    if (d > max)
                    {
                        max = d;
                        ptMaj1 = points[i];
                        ptMaj2 = points[j];
                    }
                }

            return max;
        }

        public static double GetMinorAxisLength(List<Point> points, ref Point ptMin1, ref Point ptMin2)
        {
            double max, min;
            double[] abc = new double[3];

            max = 0;
            min = 0;

            // Writes the line through the two points as ax + by + c = 0, using the slope form when
            // the line is not vertical and x = constant when it is.
            if (ptMin1.X != ptMin2.X)
            {
                abc[0] = (ptMin1.Y - ptMin2.Y) / (ptMin1.X - ptMin2.X);
                abc[1] = -1;
                abc[2] = ptMin1.Y - abc[0] * ptMin1.X;
            }
            else
            {
                abc[0] = 1;
                abc[1] = 0;
                abc[2] = -ptMin1.X;
            }

            double denominator = Math.Sqrt(abc[0] * abc[0] + abc[1] * abc[1]);

            for (int i = 0; i < points.Count; i++)
            {
                // d is a signed distance. The largest positive and the most negative values mark
                // the farthest points on each side, and a side with no point keeps its input end.
                // For the line y = 0, the points (1, -2) and (2, 3) give d = 2 and d = -3, so the
                // width is 2 + 3 + 1 = 6.
                double d = (abc[0] * points[i].X + abc[1] * points[i].Y + abc[2]) / denominator;
                if (d > max)
                {
                    max = d;
                    ptMin1 = points[i];
                }
                else if (d < min)
                {
                    min = d;
                    ptMin2 = points[i];
                }
            }

            return max - min + 1;
        }

        public static double GetStrokeLength(List<Point> points)
        {
            double L = 0.0f;

            for (int i = 0; i < points.Count - 1; i++)
            {
                L += GetDistance(points[i], points[i + 1]);
            }

            return (L + 1);
        }

        public static Point GetCentroid(IList<Point> points)
        {
            Point u = new Point();
            for (int i = 0; i < points.Count; i++)
            {
                u.X += points[i].X;
                u.Y += points[i].Y;
            }

            u.X /= points.Count;
            u.Y /= points.Count;

            return u;
        }

        public static double GetCircularVariance(IList<Point> points, ref Point u)
        {
            // Distances and their mean are truncated to whole numbers. Distances 3, 4 and 5 give a
            // mean of 4 and squared deviations summing to 2, so the result is 2 / (3 × 16), about
            // 0.042.
            int distMean = 0;
            int[] dist = new int[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                dist[i] = (int)GetDistance(points[i], u);
                distMean += dist[i];
            }

            distMean /= points.Count;
            // A mean distance below 1 truncates to 0 and returns 0, which also avoids dividing by
            // zero below.
            if (distMean == 0)
                return 0.0;


            double diffToMean = 0.0f; // final feature to compute
            for (int i = 0; i < points.Count; i++)
            {
                int d = dist[i] - distMean;
                diffToMean += (d * d);
            }

            diffToMean /= points.Count * distMean * distMean;
            return diffToMean;
        }

        public static double GetCurvature(IList<Point> points, double[] pusai)
        {
            double rt = 0.0d;

            for (int j = 1; j < points.Count - 1; j++)
            {
                //Vector of first and second point
                Point va = new Point();
                va.X = points[j].X - points[j - 1].X;
                va.Y = points[j].Y - points[j - 1].Y;

                //Vector of second and third point
                Point vm = new Point();
                vm.X = points[j + 1].X - points[j].X;
                vm.Y = points[j + 1].Y - points[j].Y;

                double rmod = Math.Sqrt(va.X * va.X + va.Y * va.Y);
                double amod = Math.Sqrt(vm.X * vm.X + vm.Y * vm.Y);

                // Two coincident neighbours end the whole computation with -1, and the later pusai
                // entries stay at 0.
                if (rmod == 0 || amod == 0) // if 0 it returns with error
                {
                    pusai[j - 1] = 0;
                    return -1;
                }

                // The turning angle comes from the cosine between successive segments: 0 for going
                // straight on, π/2 for a right-angle turn such as (0,0), (1,0), (1,1), and π for a
                // reversal.
                double phi = (va.X * vm.X + va.Y * vm.Y) / (rmod * amod);

                // The cosine is clamped to -1..1 because rounding can push it slightly outside
                // that range, where Acos returns NaN.
                if (phi < -1)
                    phi = -1;
                else if (phi > 1)
                    phi = 1;

                pusai[j - 1] = Math.Acos(phi); // angle that forms both vectors before
                rt += pusai[j - 1];
            }

            return rt;
        }

        public static double GetPerpendicularity(double[] pusai, out double psc)
        {
            double pend = 0;
            psc = 0;

            // Each squared sine is 1 for a right-angle turn and 0 for straight or reversed motion;
            // psc sums the cubes of the same sines.
            for (int j = 0; j < pusai.Length; j++)
            {
                double sin = Math.Sin(pusai[j]);
                double si2 = sin * sin;

                pend += si2;
                psc += si2 * sin;
            }

            return pend;
        }
        #endregion

        #region Spatial features
        public static double[,] ComputeDistances(Strokes strokes)
        {
            // Builds a symmetric matrix of the closest point-to-point distance between each pair
            // of strokes, comparing every point pair; the diagonal stays 0.
            double[,] distances = new double[strokes.Count, strokes.Count];

            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = i + 1; j < strokes.Count; j++)
                {
                    // A stroke with no points leaves its entries at int.MaxValue.
                    double d = int.MaxValue;

                    for (int k = 0; k < strokes[i].Length; k++)
                    {
                        for (int l = 0; l < strokes[j].Length; l++)
                        {
                            Point p1 = strokes[i][k];
                            Point p2 = strokes[j][l];

                            double distance = p1.Distance(p2);

                            if (distance < d)
                                d = distance;
                        }
                    }

                    distances[i, j] = d;
                    distances[j, i] = d;
                }
            }

            return distances;
        }


        /// <summary>
        /// Checks whether exists intersect between segments specified.
        /// </summary>
        /// <param name="point1">First point of segment 1</param>
        /// <param name="point2">Second point of segment 1</param>
        /// <param name="point3">First point of segment 2</param>
        /// <param name="point4">Second point of segment 2</param>
        /// <returns>True if segments intersect. False if not.</returns>
        public static bool IsIntersect(Point point1, Point point2, Point point3, Point point4)
        {
            // Calculo del sentido de las area (Determinante)
            double  d1 = (point1.Y - point3.Y) * (point3.X - point4.X) - (point1.X - point3.X) * (point3.Y - point4.Y);
            double d2 = (point2.Y - point3.Y) * (point3.X - point4.X) - (point2.X - point3.X) * (point3.Y - point4.Y);
            double d3 = (point3.Y - point1.Y) * (point1.X - point2.X) - (point3.X - point1.X) * (point1.Y - point2.Y);
            double d4 = (point4.Y - point1.Y) * (point1.X - point2.X) - (point4.X - point1.X) * (point1.Y - point2.Y);

            // d1 and d2 tell on which side of the line through points 3 and 4 the points 1 and 2
            // lie, and d3 and d4 do the same for points 3 and 4 against the line through 1 and 2.
            // Only strictly opposite signs in both pairs count, so touching or collinear segments
            // return false.
            if ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0))
                if ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))
                    return true;

            return false;
        }
        #endregion
    }
}
