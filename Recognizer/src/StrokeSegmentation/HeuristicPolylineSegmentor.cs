using System;
using System.Collections.Generic;
using Recognizer.Distance;

namespace Recognizer.StrokeSegmentation
{
    public class HeuristicPolylineSegmentor : IStrokeSegmentor
    {
        private double threshold;

        public HeuristicPolylineSegmentor(double threshold)
        {
            this.threshold = threshold;
        }

        public System.Collections.Generic.IList<int> Segment(Stroke stroke)
        {
            IList<Point> points = stroke.Points;
            double[] values = new double[points.Count];

            EuclideanDistance d = EuclideanDistance.GetInstance();

            int p1 = 0;
            int peak = 0;
            List<int> result = new List<int>();
            //beginning of stroke
            result.Add(0);
            // Endpoints are skipped, so the first and last entries of values stay 0.
            for (int k = 1; k < points.Count-1; k++)
            {
                double EuclDist = 0.0;
                for (int i = p1 + 1; i <= k; i++)
                {
                    // Arc length of the stroke from p1 to k, summed again on each pass.
                    EuclDist += d.Distance(points[i-1], points[i]);
                }

                Point A = points[p1];
                Point B = points[k];
                Point BA = A - B;
                double a = BA.Y;
                double b = -BA.X;
                // Line ax + by + c = 0 through A and B; its normal is BA turned a quarter turn.
                double c = -a * A.X - b * A.Y;

                // Proximity
                double Prox = 0.0;
                for (int i = p1+1; i <= k-1; i++)
                {
                    // When A and B coincide the divisor is 0, giving NaN, which counts as 0.
                    double ltemp = Math.Abs(a * points[i].X + b * points[i].Y + c) / Math.Sqrt(Math.Pow(a, 2.0) + Math.Pow(b, 2.0));
                    Prox += (Double.IsNaN(ltemp) ? 0.0 : ltemp);
                }

                // Construct result vector
                values[k] = Math.Pow(EuclDist, 3) / Prox;
                // A perfectly straight run gives Prox 0 and an infinite score; it is clamped to 0.
                if (Double.IsInfinity(values[k]) || Double.IsNaN(values[k]))
                {
                    values[k] = 0.0;
                }

                // The score peaks at a corner, the last point up to which the run from p1 stays
                // close to its chord; a peak needs two points between p1 and k. Once the score has
                // stayed under threshold times the peak for two points, the peak is cut and starts
                // the next run, which is scored again from the point after it.
                if (k - p1 > 2 && values[k] > values[peak])
                {
                    peak = k;
                }
                else if (Math.Max(values[k - 1], values[k]) < threshold * values[peak])
                {
                    result.Add(peak);
                    p1 = peak;
                    values[peak] = 0.0;
                    k = p1;
                }
            }
            return result;
        }
    }
}
