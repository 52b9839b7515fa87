/*
 * Checks the geometry and serialization of Stroke and Strokes: bounds, neighbour and closest-point
 * queries, transforms, and XML round trips. It also checks a classification result, one feature
 * row and a segmentation rule. Box builds a rectangle from just its five corners, with times 0 to
 * 40, so every expected coordinate can be traced by hand. Each test builds its own strokes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Recognizer;
using Recognizer.HoP;
using Recognizer.StrokeSegmentation;
using Recognizer.StrokesClassification;
using Xunit;

namespace Recognizer.Tests
{
    public class StrokesTests
    {
        static Stroke Box(int id, double x, double y, double w, double h)
        {
            return new Stroke(id, new[] { new Point(x, y, 0), new Point(x + w, y, 10), new Point(x + w, y + h, 20), new Point(x, y + h, 30), new Point(x, y, 40) });
        }

        [Fact]
        public void BoundsNeighboursClosestPointsAndLargest()
        {
            Stroke box = Box(0, 0, 0, 100, 50);
            // A horizontal line starting 30 units right of the box, at the box's mid height.
            Stroke line = new Stroke(1, new[] { new Point(130, 25), new Point(300, 25) });
            Strokes strokes = new Strokes(box, line);

            Assert.Equal(new System.Drawing.RectangleF(0, 0, 300, 50), strokes.Bounds);
            // The 30-unit gap counts as near under threshold 0.2 but not under 0.05.
            Assert.True(new Strokes(box).IsSpatialNeighbours(line, 0.2));
            Assert.False(new Strokes(box).IsSpatialNeighbours(line, 0.05));

            double d;
            Point[] pair = new Strokes(box).ClosestPoints(new Strokes(line), out d);
            // The box has points only at its corners. Its two right corners are equally far from
            // (130, 25), and (100, 0) is the one returned. Their distance is √(30² + 25²) = √1525
            // ≈ 39.05.
            Assert.Equal(new Point(100, 0), pair[0]);
            Assert.Equal(new Point(130, 25), pair[1]);
            Assert.Equal(Math.Sqrt(30 * 30 + 25 * 25), d, 6);

            Assert.Same(box, strokes.Largest(0.5).Single());
            strokes.RemoveStroke(line);
            Assert.Equal(new System.Drawing.RectangleF(0, 0, 100, 50), strokes.Bounds);
            // The 10 by 10 box at (40, 20) has its centroid at (45, 25), inside the 100 by 50 box.
            Assert.True(new Strokes(box).IsCentroidInside(Box(2, 40, 20, 10, 10)));
        }

        [Fact]
        public void TransformationsMoveEveryStroke()
        {
            Strokes strokes = new Strokes(Box(0, 0, 0, 100, 50), Box(1, 200, 0, 20, 20));
            strokes.Translate(10, 5);
            Assert.Equal(new System.Drawing.RectangleF(10, 5, 220, 50), strokes.Bounds);

            // Scaling by 2 about (10, 5) keeps that corner fixed and doubles the 220 by 50 extent
            // to 440 by 100.
            strokes.Scale(2, 10, 5);
            Assert.Equal(new System.Drawing.RectangleF(10, 5, 440, 100), strokes.Bounds);

            // The first point, (10, 5), becomes x 890 = 2 × 450 − 10: a mirror across the right
            // edge of the bounds. The up-down flip then gives y 205 = 2 × 105 − 5, a mirror across
            // the bottom edge.
            strokes.FlipLR();
            Assert.Equal(new Point(890, 5), strokes[0][0]);
            strokes.FlipUD();
            Assert.Equal(new Point(890, 205), strokes[0][0]);

            Strokes square = new Strokes(Box(0, 0, 0, 100, 100));
            // With no centre given, (0, 0) goes to (100, 0) and (100, 0) to (100, 100). That is a
            // quarter turn about the square's centre (50, 50).
            square.Rotate(Math.PI / 2);
            Assert.Equal(new Point(100, 0), square[0][0]);
            Assert.Equal(new Point(100, 100), square[0][1]);
        }

        [Fact]
        public void ClassificationFeaturesAndSegmentationRules()
        {
            // the text probability returned is the one the stroke keeps
            Stroke scribble = new Stroke(Enumerable.Range(0, 60).Select(i => new Point(100 * Math.Cos(i * 0.9) + i * 15, 100 * Math.Sin(i * 0.9), i * 8)));
            Assert.Equal(new EntropyClassifier(8, 2).Classify(scribble), scribble.textProbability);

            // points are centred on the pooled mean and divided by the pooled variance: x runs
            // 0, 20, .., 80 in both symbols, mean 40 and variance 800
            List<SymbolInstance> symbols = new[] { 0, 50 }.Select(x => new SymbolInstance(new Strokes(new Stroke(Enumerable.Range(0, 5).Select(i => new Point(x + i * 20, i * 40))))) { Name = "process" }).ToList();
            List<string> rows = new List<string>();
            ModeDetectionFeatures.GetSymbolFeaturesString(symbols, rows);
            // The first value of the first row is its first x after normalizing: (0 − 40) / 800 =
            // −0.05.
            Assert.StartsWith("-0.05,", rows[0]);

            // a group's centroid is taken from its current bounds
            Assert.True(new Strokes(Box(0, 1000, 1000, 1000, 1000)).IsCentroidInside(new Strokes(Box(1, 1400, 1400, 200, 200))));

            // no piece between cuts is left shorter than the distance threshold
            Point[] corners = { new Point(0, 0), new Point(1000, 0), new Point(900, 50), new Point(1000, 100), new Point(0, 100) };
            List<Point> polyline = new List<Point>();
            for (int c = 0; c < 4; c++)
                for (double t = 0; t < corners[c].Distance(corners[c + 1]); t += 25)
                    polyline.Add(corners[c] + t / corners[c].Distance(corners[c + 1]) * (corners[c + 1] - corners[c]));
            polyline.Add(corners[4]);
            // The legs of the notch, from (1000, 0) to (900, 50) and back, measure √(100² + 50²) ≈
            // 112 each. Both are shorter than 300.
            List<int> cuts = MergeFC.GetSplitPoints(new Stroke(polyline));
            // The path length between two cuts is the sum of the point-to-point steps they
            // enclose.
            for (int i = 1; i < cuts.Count; i++)
                Assert.True(Enumerable.Range(cuts[i - 1], cuts[i] - cuts[i - 1]).Sum(k => polyline[k].Distance(polyline[k + 1])) >= 300);
        }

        [Fact]
        public void XmlRoundTripKeepsIdsPointsAndTimes()
        {
            // The x of 0.5 checks that fractional coordinates survive, and ids 3 and 7 check that
            // ids are kept rather than renumbered.
            Strokes strokes = new Strokes(Box(3, 0.5, 0, 100, 50), Box(7, 200, 0, 20, 20));
            strokes[0].TimeStamp = 1234;
            XmlSerializer serializer = new XmlSerializer(typeof(Strokes));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, strokes);

            Strokes read = (Strokes)serializer.Deserialize(new StringReader(writer.ToString()));

            // Equals compares the collections. Points are then compared on X, Y and T, and the
            // stroke's own TimeStamp separately.
            Assert.True(strokes.Equals(read));
            Assert.Equal(strokes[0].Points.Select(p => new { p.X, p.Y, p.T }), read[0].Points.Select(p => new { p.X, p.Y, p.T }));
            Assert.Equal(1234, read[0].TimeStamp);

            writer = new StringWriter();
            serializer.Serialize(writer, new Strokes());
            Assert.Equal(0, ((Strokes)serializer.Deserialize(new StringReader(writer.ToString()))).Count);
        }
    }
}
