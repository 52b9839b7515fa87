/*
 * Gives the straight-line distance between two points as the square root of the
 * EuclideanSquaredDistance result, through one shared instance.
 */
using System;

namespace Recognizer.Distance
{
    public class EuclideanDistance : IPointsDistance
    {
        private static EuclideanDistance instance = new EuclideanDistance();

        public static EuclideanDistance GetInstance()
        {
            return instance;
        }

        public double Distance(Point first, Point second)
        {
            var euclSq = EuclideanSquaredDistance.GetInstance().Distance(first, second);
            return Math.Sqrt(euclSq);
        }
    }
}
