namespace Recognizer.Distance
{
	/// <summary>
	/// Squared distance skips the square root; it keeps the order of distances but is not a metric
	/// and grows quadratically.
	/// </summary>
	public class EuclideanSquaredDistance : IPointsDistance, IDistance<Point>
	{
        //The static instance of the distance
        private static EuclideanSquaredDistance instance = new EuclideanSquaredDistance();

        /// <summary>
        /// Returns an instance of the distance
        /// </summary>
        /// <returns>The instance of the distance</returns>
        public static EuclideanSquaredDistance GetInstance()
        {
            // One shared instance; it holds no state, so sharing it across callers is harmless.
            return instance;
        }

        /// <summary>
        /// Returns the squared euclidean distance between two points
        /// </summary>
        /// <param name="first">First point</param>
        /// <param name="second">Second point</param>
        /// <returns>The squared distance between first and second points</returns>
        public double Distance(Point first, Point second)
        {
            double dx = first.X - second.X;
            double dy = first.Y - second.Y;
            // For (0,0) and (3,4) this returns 25, not 5.
            return dx * dx + dy * dy;
        }
	}
}
