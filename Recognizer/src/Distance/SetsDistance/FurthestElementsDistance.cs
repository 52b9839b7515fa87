using System.Collections.Generic;

namespace Recognizer.Distance.SetsDistance
{
    /// <summary>
    /// Considers the two furthest elements of the two sets to be the closest elements of the sets. 
    /// </summary>
    /// <typeparam name="T">The type of distance between set elements to be computed.</typeparam>
    public class FurthestElementsDistance<T> : SetsOfElementsDistance<T>
    {
        public FurthestElementsDistance(IDistance<T> elementsDistanceMethod) : base(elementsDistanceMethod)
        {
        }

        public override double Distance(IEnumerable<T> first, IEnumerable<T> second)
        {
            // Starts at MinValue, so this is returned if either set is empty.
            double furthest = double.MinValue;
            double distance;
            foreach (T p1 in first)
            {
                foreach (T p2 in second)
                {
                    distance = elementsDistanceMethod.Distance(p1, p2);
                    if (distance > furthest)
                    {
                        furthest = distance;
                    }
                }
            }
            return furthest;
        }
    }
}
