namespace Recognizer.Distance
{
    /// <summary>
    /// retruns distance between input entities (trajectories)
    /// </summary>
    public interface IDistance<T>
    {
        /// <summary>
        /// Returns the distance between the two trajectories given.
        /// </summary>
        double Distance(T first,T second);
    }
}
