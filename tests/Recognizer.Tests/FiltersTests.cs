/*
 * Runs the point filters on a fixed five-point line and small hand-made point sets, comparing each
 * result with values worked out from its bounding box or its neighbours. The filters covered are
 * normalization into a target rectangle and back, per-axis stretching, distance thinning, weighted
 * smoothing, chaining of filters, and direction-based reversal.
 */
using System.Drawing;
using System.Linq;
using Recognizer.Distance;
using Recognizer.Filters;
using Xunit;

namespace Recognizer.Tests
{
    public class FiltersTests
    {
        /// <summary>
        /// The bounding box spans x 10 to 50 and y 10 to 30, and the second point lies only 0.5
        /// from the first, which the distance filters depend on.
        /// </summary>
        static readonly Point[] Line = { new Point(10, 10), new Point(10.5, 10), new Point(20, 10), new Point(30, 20), new Point(50, 30) };

        [Fact]
        public void NormalizationAndItsInverse()
        {
            NormalizationFilter filter = new NormalizationFilter(new RectangleF(10, 10, 40, 20), new RectangleF(0, 0, 100, 100));
            var normalized = filter.Filter(Line);
            Assert.Equal(new Point(0, 0), normalized[0]);
            Assert.Equal(new Point(100, 100), normalized[4]);
            Assert.Equal(Line, filter.CreateInverseFilter().Filter(normalized));

            // With the third argument true the aspect ratio is kept. The scale min(100/40, 100/20)
            // = 2.5 makes the box 100 by 50, centred vertically, so y runs from 25 to 75.
            var kept = new NormalizationFilter(new RectangleF(10, 10, 40, 20), new RectangleF(0, 0, 100, 100), true).Filter(Line);
            Assert.Equal(new Point(0, 25), kept[0]);
            Assert.Equal(new Point(100, 75), kept[4]);
        }

        [Fact]
        public void AdaptiveNormalizationStretchesEachAxis()
        {
            var normalized = new AdaptiveNormalizationFilter(new Rectangle(0, 0, 100, 100)).Filter(Line);
            Assert.Equal(new Point(0, 0), normalized[0]);
            Assert.Equal(new Point(100, 100), normalized[4]);
            // (30,20) sits halfway along both ranges, 20 of 40 in x and 10 of 20 in y, hence
            // (50,50).
            Assert.Equal(new Point(50, 50), normalized[3]);
        }

        [Fact]
        public void DistanceSmoothingAndCompound()
        {
            var sparse = new DistanceFilter(5, EuclideanDistance.GetInstance()).Filter(Line);
            // Only Line[1], 0.5 from Line[0], falls under the minimum distance of 5.
            Assert.Equal(new[] { Line[0], Line[2], Line[3], Line[4] }, sparse);

            var smoothed = new WeightedSmoothingFilter(3).Filter(new[] { new Point(0, 0), new Point(3, 3), new Point(6, 0) });
            // The middle point is the mean of the three points, (0+3+6)/3 = 3 and (0+3+0)/3 = 1.
            // The first point's (1,1) equals (0,0) counted twice with (3,3).
            Assert.Equal(new Point(3, 1), smoothed[1]);
            Assert.Equal(new Point(1, 1), smoothed[0]);

            var both = new CompoundFilter(new DistanceFilter(5, ManhattanDistance.GetInstance()), new WeightedSmoothingFilter(3)).Filter(Line);
            // Under the Manhattan measure the 0.5 step is dropped as well, and smoothing keeps the
            // count at 4.
            Assert.Equal(4, both.Count);
        }

        [Fact]
        public void OrientationReversesOnlyDecreasingStrokes()
        {
            OrientationFilter filter = new OrientationFilter(0.5, 1);
            // A stroke already running the kept way comes back as the same array, while a reversed
            // one comes back as a new array equal to the original.
            Assert.Same(Line, filter.Filter(Line));
            Assert.Equal(Line, filter.Filter(Line.Reverse().ToArray()));

            // a closed loop drawn counter-clockwise on screen is reversed, a clockwise one is kept
            Point[] clockwise = { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10), new Point(0, 1) };
            Assert.Same(clockwise, filter.Filter(clockwise));
            Point[] counterClockwise = clockwise.Reverse().ToArray();
            Assert.Equal(clockwise, filter.Filter(counterClockwise));
        }
    }
}
