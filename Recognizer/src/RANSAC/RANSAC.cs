using System;
using System.Collections.Generic;
using System.Linq;

namespace Recognizer.RANSAC
{
    /// <summary>
    /// Random sample consensus over the points of a stroke.
    /// </summary>
    public static class RANSAC
    {
        /// <summary>
        /// Fits the model to random samples of the stroke's points and keeps the sample with the
        /// most inliers (the smaller error on a tie). The rounds adapt to the inlier share found so
        /// far, so that a sample of inliers only is drawn with the given confidence, and stop at
        /// maxIter. Returns the sorted indices of the best sample, or null when no sample fits any
        /// point besides its own; error is the best model's fitting error.
        /// </summary>
        public static int[] Run(IModel model, Stroke stroke, double confidence, double threshold, int maxIter, out double error)
        {
            error = 0;
            int n = model.PointsNum();
            if (stroke.Length < n)
                return null;

            Random random = new Random(stroke.Length);
            int[] best = null;
            int bestCount = n + 1;
            double bestError = double.MaxValue;
            double rounds = maxIter;
            for (int iter = 0; iter < Math.Min(rounds, maxIter); iter++)
            {
                int[] sample = Enumerable.Range(0, stroke.Length).OrderBy(i => random.Next()).Take(n).OrderBy(i => i).ToArray();
                double err = 0;
                List<int> inliers = model.VerifyModel(stroke, sample, threshold, ref err);
                if (inliers == null || inliers.Count < bestCount || (inliers.Count == bestCount && !(err < bestError)))
                    continue;

                best = sample;
                bestCount = inliers.Count;
                bestError = err;
                double w = (double)bestCount / stroke.Length;
                rounds = w >= 1 ? 0 : Math.Log(1 - confidence) / Math.Log(1 - Math.Pow(w, n));
            }
            if (best != null)
                error = bestError;
            return best;
        }

        public static int[] Run(CircleModel model, Stroke stroke, double confidence, double threshold, int maxIter, ref double error)
        {
            return Run((IModel)model, stroke, confidence, threshold, maxIter, out error);
        }
    }
}
