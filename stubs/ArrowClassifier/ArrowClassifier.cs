// Stand-in for the trained arrow-head networks that ArrowDetectorPositioning loads. Instead of a
// network it decides from the geometry that the features describe.
using System;

namespace arrowclassifier
{
    /// <summary>
    /// Tells whether a stroke is an arrow head. The features are (angle, distance) pairs of the
    /// stroke's points seen from the arrow's tip, with the arrow turned to point along angle 0, so
    /// its shaft lies around angle pi. A head stroke comes close to the tip, stays behind it and
    /// leaves the shaft's line at a clear angle; a stroke of the shaft or one away from the tip
    /// does not.
    /// </summary>
    public class ArrowClassifier
    {
        // smallest mean |sin| of the angles, i.e. about 15 degrees off the shaft line
        private const double MIN_SPREAD = 0.25;

        public int Net { get; private set; }

        public void LoadNet(int net)
        {
            Net = net;
        }

        /// <summary>
        /// output[0] is 1 for a head stroke and 0 otherwise; output[1] is the share of the
        /// stroke's points that lie behind the tip and off the shaft's line.
        /// </summary>
        public double[] Classify(double[] features)
        {
            int n = features.Length / 2;
            if (n == 0)
                return new double[] { 0, 0 };
            double nearest = double.MaxValue, furthest = 0, spread = 0;
            int behindOff = 0;
            for (int i = 0; i < n; i++)
            {
                double angle = features[2 * i], distance = features[2 * i + 1];
                nearest = Math.Min(nearest, distance);
                furthest = Math.Max(furthest, distance);
                if (distance == 0)
                    continue;
                spread += Math.Abs(Math.Sin(angle));
                if (Math.Cos(angle) < 0 && Math.Abs(Math.Sin(angle)) >= MIN_SPREAD)
                    behindOff++;
            }
            double score = (double)behindOff / n;
            bool head = nearest <= 0.5 * furthest && spread / n >= MIN_SPREAD && score >= 0.5;
            return new double[] { head ? 1 : 0, score };
        }
    }
}

namespace arrowclassifierFC
{
    public class ArrowClassifier : arrowclassifier.ArrowClassifier
    {
    }
}

namespace arrowclassifierFCinkML
{
    public class ArrowClassifier : arrowclassifier.ArrowClassifier
    {
    }
}
