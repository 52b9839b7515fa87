namespace Recognizer.Distance
{
    /// <summary>
    /// Distance between two points.
    /// </summary>
    public interface IPointsDistance
    {
        double Distance(Point first, Point second);
    }
}
