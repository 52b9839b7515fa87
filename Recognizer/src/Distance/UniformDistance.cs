using System;

namespace Recognizer.Distance
{
    /// <summary>
    /// Distance of two integers, such as point indices.
    /// </summary>
    public class UniformDistance : IDistance<int>
    {
        public double Distance(int first, int second)
        {
            return Math.Abs(first - second);
        }
    }
}
