/*
 * Supplies the two-point line model used by RANSAC: a shared instance, the sample size, and a
 * check that scores every stroke point against the line through two sampled points.
 */
using System;
using System.Collections.Generic;

namespace Recognizer.RANSAC
{
    /// <summary>
    /// Line Estimation Model
    /// </summary>
    public class LineModel : IModel
    {
        private static LineModel instance = new LineModel();
        public static LineModel GetInstance()
        {
            return instance;
        }
        public LineModel() { }
        public int PointsNum()
        {
            return 2;
        }
        public List<int> VerifyModel(Stroke stroke, int[] pointIndices, double threshold, ref double err)
        {
            List<int> res = new List<int>();
            Point p = stroke.Points[pointIndices[0]];
            Point q = stroke.Points[pointIndices[1]];
            Point d = p - q;
            double a = d.Y;
            double b = -d.X;
            // a, b and c define a·x + b·y + c = 0 through p and q; for example p=(0,0) and q=(2,0)
            // give a=0, b=2, c=0, so point (1,3) lies 6/2 = 3 away. Identical p and q make a=b=0
            // and every distance NaN, so no point is an inlier.
            double c = -a * p.X - b * p.Y;
            double dis;
            double sumErr = 0;
            for (int i = 0; i < stroke.Points.Count; i++)
            {
                dis = Math.Abs(a * stroke.Points[i].X + b * stroke.Points[i].Y + c) / Math.Sqrt(Math.Pow(a, 2) + Math.Pow(b, 2));
                sumErr += dis;
                if (dis < threshold)
                    res.Add(i);
            }
            // err receives the summed distance, not the mean.
            err = sumErr;
            return res;
        }
    }
}
