/*
 * Declares a typed feature vector that measures distance to another descriptor and converts
 * distances into probabilities.
 */
using System;

namespace Recognizer.HoP
{
    /// <summary>
    /// classification feature vector
    /// </summary>
    public interface IDescriptor
    {
        int Type { get; }
        double[] Values { get; }
        double Distance(IDescriptor descriptor);
        double Dist2Prob(double distance);
        double MaxDistance { get;  }
    }
}
