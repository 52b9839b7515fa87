using System;

namespace Recognizer.Distance
{
    /// <summary>
    /// Dynamic time warping of two sequences laid out [feature, time].
    /// </summary>
    public static class SimpleDTW
    {
        /// <summary>
        /// Smallest summed Euclidean distance of time columns over all warpings of the two
        /// sequences onto each other.
        /// </summary>
        public static double DistanceDTW(double[,] first, double[,] second)
        {
            int n = first.GetLength(1);
            int m = second.GetLength(1);
            double[,] cost = new double[n + 1, m + 1];
            for (int i = 0; i <= n; i++)
                for (int j = 0; j <= m; j++)
                    cost[i, j] = double.PositiveInfinity;
            cost[0, 0] = 0;

            for (int i = 1; i <= n; i++)
                for (int j = 1; j <= m; j++)
                {
                    double d = 0;
                    for (int f = 0; f < first.GetLength(0); f++)
                        d += Math.Pow(first[f, i - 1] - second[f, j - 1], 2);
                    cost[i, j] = Math.Sqrt(d) + Math.Min(cost[i - 1, j - 1], Math.Min(cost[i - 1, j], cost[i, j - 1]));
                }
            return cost[n, m];
        }
    }
}
