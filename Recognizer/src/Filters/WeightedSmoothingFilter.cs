using System;
using System.Collections.Generic;
using System.Linq;

namespace Recognizer.Filters
{
    /// <summary>
    /// This filter simply performs weighted averaging on any given stroke
    /// (it uses neighbourhood of given index and corresponding weights).
    /// No smoothing is performed on the border of given stroke, since
    /// some of the neighbour point values would be invalid for such case.
    /// </summary>
    public class WeightedSmoothingFilter : IPointsFilter, IValuesFilter
    {
        private readonly double[] weights;
        /// <summary>
        /// The number of neighbours before the centre that the window reaches.
        /// </summary>
        private readonly int precedingNeighborsCount;

        /// <summary>
        /// Creates a new basic smoothing filter. Be careful if you provide an even size in combination
        /// with controlPointIndex (if you opt for median filter), since it may shift your points
        /// to unwanted direction.
        /// </summary>
        /// <param name="neighborhoodSize">The desired neighbourhood size. All elements will have the same weights of 1.</param>
        public WeightedSmoothingFilter(int neighborhoodSize)
            : this(Enumerable.Repeat(1.0, neighborhoodSize).ToArray())
        {
        }

        /// <summary>
        /// Creates a new basic smoothing filter. The neighbourhood is assumed to be centered around weights.Count/2. Be careful if you
        /// provide an even size of the weights, since it may shift your points to unwanted direction.
        /// </summary>
        /// <param name="weights">The weights of the neighbours. The size of the array must be odd.</param>
        public WeightedSmoothingFilter(IList<double> weights)
            : this(weights, weights.Count / 2)
        {
        }

        /// <summary>
        /// Creates a new basic smoothing filter.
        /// </summary>
        /// <param name="weights">The weights of the neighbours. They do not have to sum to 1.</param>
        /// <param name="controlPointIndex">Since the points may have an even number of neighbours, it would not be clear which neighbour to pick as the control one.
        /// With this parameter, this decision is left to you.</param>
        public WeightedSmoothingFilter(IList<double> weights, int controlPointIndex)
        {
            if (controlPointIndex < 0 || controlPointIndex >= weights.Count)
            {
                throw new ArgumentException("Central index must lie inside the range given by weights list.");
            }
            this.weights = weights.ToArray();
            this.precedingNeighborsCount = controlPointIndex;
        }

        public IList<Point> Filter(IList<Point> points)
        {
            int pointsCount = points.Count;
            Point[] result = new Point[pointsCount];

            for (int i = 0; i < pointsCount; i++)
            {
                double averageX = 0, averageY = 0, sumWeights = 0;
                for (int j = 0; j < weights.Length; j++)
                {
                    // The window covers i - controlPointIndex up to i + (weights.Length - 1 -
                    // controlPointIndex).
                    int index = i + j - precedingNeighborsCount;
                    // Near the ends, missing neighbours are skipped and the remaining weights are
                    // renormalised, so border points are smoothed too.
                    if (index >= 0 && index < pointsCount)
                    {
                        averageX += weights[j] * points[index].X;
                        averageY += weights[j] * points[index].Y;
                        sumWeights += weights[j];
                    }
                }
                // If the weights in range sum to zero, this divides by zero. The int cast
                // truncates toward zero.
                result[i].Set((int)(averageX / sumWeights), (int)(averageY / sumWeights));
            }
            return result;
        }

        public double[] Filter(IList<double> values)
        {
            int count = values.Count;
            double[] result = new double[count];
            for (int i = 0; i < count; i++)
            {
                double averageWeightedValue = 0, sumWeights = 0;
                for (int j = 0; j < weights.Length; j++)
                {
                    int index = i + j - precedingNeighborsCount;
                    if (index >= 0 && index < count)
                    {
                        averageWeightedValue += weights[j] * values[index];
                        sumWeights += weights[j];
                    }
                }
                result[i] = averageWeightedValue / sumWeights;
            }
            return result;
        }
    }
}
