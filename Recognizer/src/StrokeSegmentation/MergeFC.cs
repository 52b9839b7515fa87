using System;
using System.Collections.Generic;
using System.Linq;

namespace Recognizer.StrokeSegmentation
{
    /// <summary>
    /// Merging Feature-Context on-line segmentation
    /// </summary>
    public static class MergeFC
    {
        #region Points discontinuity

        /// <summary>
        /// Computes curvature of points on a stroke
        /// </summary>
        /// <param name="points">Points</param>
        /// <returns>The curvature</returns>
        private static double[] Curvature(IList<Point> points)
        {
            // Endpoints have no neighbour on one side and copy the value of their inner neighbour.
            double[] curv = new double[points.Count];
            for (int i = 1; i < curv.Length - 1; i++)
            {
                Point P = points[i];
                double xi = P.X - points[i-1].X;
                double yi = points[i].Y - points[i - 1].Y;

                double xip1 = points[i+1].X - points[i].X;
                double yip1 = points[i+1].Y - points[i].Y;

                double betat = System.Math.Atan2(yi, xi);
                double betatp1 = System.Math.Atan2(yip1, xip1);

                // Sum of the two segment headings divided by the path length around the point;
                // zero length gives NaN and is mapped to 0.
                double curvt = System.Math.Abs(betat + betatp1);

                double dist1 = System.Math.Sqrt((points[i].X - points[i - 1].X) * (points[i].X - points[i - 1].X) +
                    (points[i].Y - points[i - 1].Y) * (points[i].Y - points[i - 1].Y));
                double dist2 = System.Math.Sqrt((points[i + 1].X - points[i].X) * (points[i + 1].X - points[i].X) +
                    (points[i + 1].Y - points[i].Y) * (points[i + 1].Y - points[i].Y));
                double distT = dist1 + dist2;

                double curvat = curvt / distT;

                if (double.IsNaN(curvat))
                    curvat = 0;

                curv[i] = curvat;
            }
            // Needs at least two points, otherwise indexing fails.
            curv[0] = curv[1];
            curv[curv.Length - 1] = curv[curv.Length - 2];
            return curv;
        }

        /// <summary>
        /// Computes curvature of points on a stroke
        /// </summary>
        /// <param name="points">Points</param>
        /// <returns>The curvature</returns>
        private static double[] AccumulatedCurvature(IList<Point> points, int probe = 5)
        {
            double[] curv = new double[points.Count];
            for (int i = 1; i < curv.Length - 1; i++)
            {
                double acceptableAccumulatedCurvature = 0;
                int curvCount = 1;
                int accCurvCount = 0;
                List<double> curvList = new List<double>();

                Point P = points[i];
                // Compares neighbours at growing offsets up to probe, stopping at whichever stroke
                // end is nearer.
                while (i - curvCount >= 0 && i + curvCount < curv.Length && curvCount <= probe)
                {
                    Point prev = points[i - curvCount];
                    Point next = points[i + curvCount];

                    Point P1 = new Point(P.X - prev.X, P.Y - prev.Y);
                    Point P2 = new Point(next.X - P.X, next.Y - P.Y);

                    double angle = System.Math.Acos((P1.X * P2.X + P1.Y * P2.Y)
                /(System.Math.Sqrt(P1.X * P1.X + P1.Y * P1.Y) * System.Math.Sqrt(P2.X * P2.X + P2.Y * P2.Y)));
                    if (double.IsNaN(angle))
                        angle = 0;
                    // Turns the angle between steps into its supplement, so a straight run scores
                    // π and a sharp turn scores low.
                    angle = System.Math.PI - angle;
                    curvList.Add(angle);
                    accCurvCount++;
                    curvCount++;
                }

                // Averages the three smallest values, letting the sharpest turns in the window
                // dominate.
                curvList.Sort();
                accCurvCount = 0;
                for (int j = 0; j < curvList.Count && j<3; j++)
                {
                    acceptableAccumulatedCurvature += curvList[j];
                    accCurvCount++;
                }
                acceptableAccumulatedCurvature /= accCurvCount;
                curv[i] = acceptableAccumulatedCurvature;
            }
            // Endpoints are forced to zero, below the average, regardless of shape.
            curv[0] = 0;
            curv[curv.Length - 1] = 0;
            return curv;
        }


        /// <summary>
        /// Measures the speed of a stroke
        /// </summary>
        /// <param name="points">The stroke points</param>
        /// <returns>Speed</returns>
        private static double[] Speed(IList<Point> points)
        {
            double[] sp = new double[points.Count];
            for (int i = 1; i < sp.Length - 1; i++)
            {
                double dist1 = System.Math.Sqrt((points[i].X - points[i - 1].X) * (points[i].X - points[i - 1].X) +
                    (points[i].Y - points[i - 1].Y) * (points[i].Y - points[i - 1].Y));
                double dist2 = System.Math.Sqrt((points[i + 1].X - points[i].X) * (points[i + 1].X - points[i].X) +
                    (points[i + 1].Y - points[i].Y) * (points[i + 1].Y - points[i].Y));
                double distSum = dist1 + dist2;
                double timeDif = points[i+1].T - points[i-1].T;

                // Equal timestamps give a hugely negative divisor, so speed becomes a tiny
                // negative number instead of infinity.
                if (timeDif == 0)
                    timeDif = Double.MinValue;
                sp[i] = distSum / timeDif;
            }
            sp[0] = sp[1];
            sp[sp.Length - 1] = sp[sp.Length - 2];
            return sp;
        }

        /// <summary>
        /// Measure a length of the line part form p1 to p2
        /// </summary>
        /// <param name="points"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        private static double ArcLength(IList<Point> points, int p1, int p2)
        {
            double length = 0;

            // Sums consecutive point distances from index p1 up to p2 inclusive; requires p1 <=
            // p2.
            for (int i = p1; i < p2; i++)
                length += points[i].Distance(points[i + 1]);

            return length;
        }

        /// <summary>
        /// Computes indices of points, where a stroke can be discontinuous
        /// </summary>
        /// <param name="stroke">A stroke to operate with</param>
        /// <param name="distThres">A threshold for distance that constraints the first stage
        /// of algorithm - elimination points too close together</param>
        /// <param name="probe">A window size for accumulated curvature measurement</param>
        /// <returns>List of discontinuity positions (point indices within the points passed)</returns>
        public static List<int> GetSplitPoints(Stroke stroke, double distThres = 300, int probe = 5)
        {
            List<int> cutsAllowed = new List<int>(); // Feasible cut points

            double[] curv = AccumulatedCurvature(stroke.Points, probe);
            double avg = curv.Average();
            // The first and last point are always cuts, so consecutive pairs cover the whole
            // stroke.
            cutsAllowed.Add(0);
            for (int i = 1; i < stroke.Points.Count - 1; i++)
                if (curv[i] < curv[i-1] && curv[i] < curv[i+1] && curv[i] < avg*0.5) // LOCAL CURVATURE MINIMUM
                    cutsAllowed.Add(i);
            cutsAllowed.Add(stroke.Length - 1);

            if (cutsAllowed.Count > 2)
            {
                // Elimination of too close together points
                for (int i = 0; i < cutsAllowed.Count - 1; i++)
                {
                    double dist = ArcLength(stroke.Points, cutsAllowed[i], cutsAllowed[i + 1]);

                    if (dist < distThres)
                    {
                        // Never removes either end when only the two ends remain; otherwise drops
                        // the later cut, except the earlier is dropped when it scores not lower
                        // and is not the start. Either way it steps back so the new neighbour
                        // pair is checked again.
                        if (i != 0 || i + 1 != cutsAllowed.Count - 1)
                        {
                            if (i==0 || curv[cutsAllowed[i]] < curv[cutsAllowed[i+1]])
                                cutsAllowed.RemoveAt(i + 1);
                            else
                                cutsAllowed.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }



            return cutsAllowed;
        }

        /// <summary>
        /// Segments Strokes
        /// </summary>
        /// <param name="strokes"></param>
        /// <returns></returns>
        public static Strokes SegmentStrokes(Strokes strokes)
        {
            Strokes strokesSegmented = new Strokes();
            for (int i = 0; i < strokes.Count; i++)
            {
                Stroke s = strokes[i];
                List<int> cuts = GetSplitPoints(s);
                for (int j = 0; j < cuts.Count - 1; j++)
                {
                    List<Point> ps = new List<Point>();
                    // Segments share their boundary point, and times are rebased so each piece
                    // starts at 0 while TimeStamp carries the offset.
                    for (int k = cuts[j]; k <= cuts[j + 1]; k++)
                        ps.Add(new Point(s[k].X, s[k].Y, s[k].T - s[cuts[j]].T, s[k].P));
                    Stroke s1 = new Stroke(ps);
                    s1.Id = s.Id;
                    s1.split = true;
                    s1.ManagedId = s.ManagedId;
                    s1.mode = s.mode;
                    s1.TimeStamp = s.TimeStamp + s[cuts[j]].T;
                    strokesSegmented.AddStroke(s1);
                }
            }

            return strokesSegmented;
        }
        #endregion

        #region Point fitting
        /// <summary>
        /// 'Desctribes' a line segment
        /// </summary>
        private struct Segment
        {
            public int id, p1, p2;  // id of segment, the indices of start and end in the original set of points
            public List<Point> points;
            public double length;
            private double support;
            public Segment(int id, int p1, int p2, List<Point> points, double length)
            {
                this.id = id;
                this.p1 = p1;
                this.p2 = p2;
                this.points = points;
                this.length = length;
                this.support = -1;
            }

            public void Invalidate()
            {
                support = -1;
            }

            public override string ToString()
            {
                return String.Format("(p1={0}, p2={1}, length={2})", p1, p2, length);
            }
        }

        private static int CompareByLengthAsc(Segment a, Segment b)
        {
            if (a.length == b.length)
                return 0;
            if (a.length > b.length)
                return 1;

            return -1;
        }




        public static double LineRatio(List<Point> points)
        {           
            double start_end = points[0].Distance(points.Last());
            double path = 0;

            for (int i = 0; i < points.Count - 1; i++)
                path += points[i].Distance(points[i + 1]);

            // Straightness in 0..1: a straight line gives 1; a closed loop gives near 0, and zero
            // path length gives NaN.
            return start_end / path;
        }

        #endregion
    }
}
