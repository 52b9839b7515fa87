using System.Collections.Generic;

namespace Recognizer.Distance.SetsDistance
{
    /// <summary>
    /// Distance between two sets of elements.
    /// </summary>
    public interface ISetsDistance<T>
    {
        double Distance(IEnumerable<T> first, IEnumerable<T> second);
    }

    /// <summary>
    /// Set distance decided by the distances of the sets' elements.
    /// </summary>
    public abstract class SetsOfElementsDistance<T> : ISetsDistance<T>
    {
        protected IDistance<T> elementsDistanceMethod;

        protected SetsOfElementsDistance(IDistance<T> elementsDistanceMethod)
        {
            this.elementsDistanceMethod = elementsDistanceMethod;
        }

        public abstract double Distance(IEnumerable<T> first, IEnumerable<T> second);
    }

    /// <summary>
    /// Considers the two closest elements of the two sets.
    /// </summary>
    public class ClosestElementsDistance<T> : SetsOfElementsDistance<T>
    {
        public ClosestElementsDistance(IDistance<T> elementsDistanceMethod) : base(elementsDistanceMethod)
        {
        }

        public override double Distance(IEnumerable<T> first, IEnumerable<T> second)
        {
            double closest = double.MaxValue;
            foreach (T p1 in first)
                foreach (T p2 in second)
                    closest = System.Math.Min(closest, elementsDistanceMethod.Distance(p1, p2));
            return closest;
        }
    }
}
