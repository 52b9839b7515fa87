using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Recognizer.RANSAC
{
    /// <summary>
    /// Model of a circle
    /// </summary>
    public class CircleModel : IModel
    {
        /// <summary>
        /// Stateless model, so a single shared instance serves all callers.
        /// </summary>
        private static CircleModel instance = new CircleModel();
        public static CircleModel GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Calculates the best circle that passes through the three points
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <returns></returns>
        public double[] GetCircle(Point p1, Point p2, Point p3)
        {
            double[] circle = new double[3];
            double[,] m = new double[3, 4];

            // Rows hold x²+y², x, y, 1 so the circle coefficients come out as ratios of 3x3 minors
            // of this matrix.
            m[0, 0] = Math.Pow(p1.X, 2) + Math.Pow(p1.Y, 2);
            m[0, 1] = p1.X;
            m[0, 2] = p1.Y;
            m[0, 3] = 1;

            m[1, 0] = Math.Pow(p2.X, 2) + Math.Pow(p2.Y, 2);
            m[1, 1] = p2.X;
            m[1, 2] = p2.Y;
            m[1, 3] = 1;

            m[2, 0] = Math.Pow(p3.X, 2) + Math.Pow(p3.Y, 2);
            m[2, 1] = p3.X;
            m[2, 2] = p3.Y;
            m[2, 3] = 1;

            Point dif1 = p2-p1;
            Point dif2 = p3-p2;
            // Rejects collinear triples, whose two step vectors have a zero cross product: no
            // circle passes through them.
            double det = Math.Abs(dif1.X*dif2.Y - dif1.Y*dif2.X);
            if(det < double.Epsilon)
                return null;
    
            // The minor over the x, y, 1 columns is twice the signed triangle area and divides
            // every coefficient.
            double m11 = Det(m, new []{1, 2, 3});
            circle[0] = Det(m, new[]{0, 2, 3}) / (2*m11);
            circle[1] = -Det(m, new[]{ 0, 1, 3 }) / (2*m11);
            // Radius squared is centre distance squared plus the constant term; a negative sum
            // yields NaN.
            circle[2] = Math.Sqrt(Math.Pow(circle[0], 2) + Math.Pow(circle[1], 2) + Det(m, new[]{0, 1, 2})/(m11));
            return circle;
        }
        
        /// <summary>
        /// Calculates determinant of a matrix, from m, using only the columns c
        /// </summary>
        /// <param name="m">Complete matrix</param>
        /// <param name="c">columns of m to use for the det</param>
        /// <returns></returns>
        private double Det(double[,] m, int[] c)
        {
            // Expansion of the 3x3 determinant by the rule of Sarrus over the chosen columns.
            return m[0, c[0]]*m[1, c[1]]*m[2, c[2]] + m[0, c[1]]*m[1, c[2]]*m[2, c[0]] + m[0, c[2]]*m[1, c[0]]*m[2, c[1]] -
                m[2, c[0]]*m[1, c[1]]*m[0, c[2]] - m[2, c[1]]*m[1, c[2]]*m[0, c[0]] - m[2, c[2]]*m[1, c[0]]*m[0, c[1]];
        }

        public int PointsNum()
        {
            return 3;
        }

        /// <summary>
        /// Returns indices of points whose distance from the circle is under threshold, and the
        /// summed absolute distance of all points through err; err is left unchanged when the
        /// sample is degenerate.
        /// </summary>
        public List<int> VerifyModel(Stroke stroke, int[] pointIndices, double threshold, ref double err)
        {
            List<int> inliers = new List<int>();
            Point p1 = stroke.Points[pointIndices[0]];
            Point p2 = stroke.Points[pointIndices[1]];
            Point p3 = stroke.Points[pointIndices[2]];

            double[] circle = GetCircle(p1, p2, p3);
            if (circle == null)
                return null;

            double s;
            double globalErr = 0;
            for (int i = 0; i < stroke.Points.Count; i++)
            {
                Point p = stroke.Points[i];
                s = Math.Abs(Math.Sqrt(Math.Pow(p.X - circle[0], 2) + Math.Pow(p.Y - circle[1], 2)) - circle[2]);
                globalErr += s;
                if (s < threshold)
                    inliers.Add(i);
            }
            err = globalErr;
            return inliers;
        }
    }
}
