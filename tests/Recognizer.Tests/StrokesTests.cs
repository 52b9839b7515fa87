using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Recognizer;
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
            Stroke line = new Stroke(1, new[] { new Point(130, 25), new Point(300, 25) });
            Strokes strokes = new Strokes(box, line);

            Assert.Equal(new System.Drawing.RectangleF(0, 0, 300, 50), strokes.Bounds);
            Assert.True(new Strokes(box).IsSpatialNeighbours(line, 0.2));
            Assert.False(new Strokes(box).IsSpatialNeighbours(line, 0.05));

            double d;
            Point[] pair = new Strokes(box).ClosestPoints(new Strokes(line), out d);
            Assert.Equal(new Point(100, 0), pair[0]);
            Assert.Equal(new Point(130, 25), pair[1]);
            Assert.Equal(Math.Sqrt(30 * 30 + 25 * 25), d, 6);

            Assert.Same(box, strokes.Largest(0.5).Single());
            Assert.True(new Strokes(box).IsCentroidInside(Box(2, 40, 20, 10, 10)));
        }

        [Fact]
        public void TransformationsMoveEveryStroke()
        {
            Strokes strokes = new Strokes(Box(0, 0, 0, 100, 50), Box(1, 200, 0, 20, 20));
            strokes.Translate(10, 5);
            Assert.Equal(new System.Drawing.RectangleF(10, 5, 220, 50), strokes.Bounds);

            strokes.Scale(2, 10, 5);
            Assert.Equal(new System.Drawing.RectangleF(10, 5, 440, 100), strokes.Bounds);

            strokes.FlipLR();
            Assert.Equal(new Point(890, 5), strokes[0][0]);
            strokes.FlipUD();
            Assert.Equal(new Point(890, 205), strokes[0][0]);

            Strokes square = new Strokes(Box(0, 0, 0, 100, 100));
            square.Rotate(Math.PI / 2);
            Assert.Equal(new Point(100, 0), square[0][0]);
            Assert.Equal(new Point(100, 100), square[0][1]);
        }

        [Fact]
        public void XmlRoundTripKeepsIdsPointsAndTimes()
        {
            Strokes strokes = new Strokes(Box(3, 0.5, 0, 100, 50), Box(7, 200, 0, 20, 20));
            strokes[0].TimeStamp = 1234;
            XmlSerializer serializer = new XmlSerializer(typeof(Strokes));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, strokes);

            Strokes read = (Strokes)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.True(strokes.Equals(read));
            Assert.Equal(strokes[0].Points.Select(p => new { p.X, p.Y, p.T }), read[0].Points.Select(p => new { p.X, p.Y, p.T }));
            Assert.Equal(1234, read[0].TimeStamp);
        }
    }
}
