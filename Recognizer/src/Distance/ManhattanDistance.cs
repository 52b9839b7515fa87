/*
 * Measures distance as the absolute difference for single numbers, and for points as the sum of
 * the absolute x and y differences, so (1,2) to (4,6) gives 3 + 4 = 7.
 */
using System;

namespace Recognizer.Distance
{
    public class ManhattanDistance : IDistance<Double>, IDistance<int>, IPointsDistance, IDistance<Point>
    {
        /// <summary>
        /// One shared instance, handed out by GetInstance.
        /// </summary>
        private static ManhattanDistance instance = new ManhattanDistance();

        public static ManhattanDistance GetInstance()
        {
            return instance;
        }

        public double Distance(int first, int second)
        {
            return Math.Abs(first - second);
        }

        public double Distance(double first, double second)
        {
            return Math.Abs(first - second);
        }

        public double Distance(Point first, Point second)
        {
            return Math.Abs(first.X-second.X)+Math.Abs(first.Y-second.Y);
        }
    }
}
