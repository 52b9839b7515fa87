using System;
using Recognizer.StrokesClassification;

namespace Recognizer.Distance
{
    /// <summary>
    /// Distance between different symbol sequences using dynamic time warping.
    /// </summary>
    class DTWDistance : IDistance<ModeDetectionFeatures.SymbolSequence>
    {
        /// <summary>
        /// This shared instance is built with no table, so Distance on it throws until a
        /// table-backed instance is used.
        /// </summary>
        private static DTWDistance instance = new DTWDistance();//static container for searching in distance threshold

        private double[,] distances;

        public DTWDistance() {}

        /// <summary>
        /// Creates new instance of DTW distance calculator for symbol sequences.
        /// </summary>
        /// <param name="distances">Precomputed distances. Array where the symbol indices are its arguments and the value is the distance.</param>
        public DTWDistance(double[,] distances)
        {
            this.distances = distances;
        }

        public static DTWDistance GetInstance()
        {
            return instance;
        }

        #region IDistance<SymbolSequence> Members

        public double Distance(ModeDetectionFeatures.SymbolSequence first, ModeDetectionFeatures.SymbolSequence second)
        {
            // Symbol ids index the precomputed table directly and must lie within its bounds.
            return distances[first.id, second.id];
        }

        #endregion
    }
}
