/*
 * Accumulates a weighted sum together with its total weight, so Value divided by Weight gives a
 * weighted mean.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Ink;


namespace Recognizer
{
    /// <summary>
    /// Represents a weighted value used by classifiers. 
    /// </summary>
    [Serializable]
    public struct WeightedValue
    {
        public double Value;
        public double Weight;

        public WeightedValue(double value, double weight)
        {
            Value = value; Weight = weight;
        }

        /// <summary>
        /// Adds both fields as they are, so value.Value must already be weighted.
        /// </summary>
        public void Add(WeightedValue value)
        {
            Value += value.Value;
            Weight += value.Weight;
        }

        public void Add(double value, double weight)
        {
            // From zero, Add(2, 3) then Add(4, 1) gives Value 10 and Weight 4, a mean of 2.5.
            Value += value * weight;
            Weight += weight;
        }

        public override string ToString()
        {
            return String.Format(new DebugFormatter(), "({0:f3}, {1:f3})", Value, Weight);
        }
    }
}
