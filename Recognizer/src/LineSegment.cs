using System.Linq;

namespace Recognizer
{
    public class LineSegment
    {
        private Point a;
        private Point b;
        /// <summary>
        /// Homogeneous line through both endpoints, as the cross product of the two points.
        /// </summary>
        private Vector line;

        /// <summary>
        /// First endpoint of the linesegment
        /// </summary>
        public Point A
        {
            get { return a; }
        }

        /// <summary>
        /// Second endpoint of the linesegment
        /// </summary>
        public Point B
        {
            get { return b; }
        }

        /// <summary>
        /// The representation of the linesegment in homogenousinfinite coordinates
        /// </summary>
        public Vector Line
        {
            get { return line; }
        }

        /// <summary>
        /// Constructs an empty LineSegment
        /// </summary>
        public LineSegment()
        { }

        /// <summary>
        /// Constructs a LineSegment from the points A and B
        /// </summary>
        public LineSegment(Point A, Point B)
        {
            a = A;
            b = B;
            // Swapping A and B flips the sign of the line vector but not the line it names.
            line = new Vector(A).Cross(new Vector(B), false);
        }
    }
}
