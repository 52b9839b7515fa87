/*
 * A mutable value type for one sampled ink point: a 2D coordinate with a time and a pressure. The
 * arithmetic operators work on coordinates only and carry the left operand's T and P. Equality and
 * hashing also look only at X and Y. Because it is a struct, Set and field writes change a copy,
 * so a caller holding a list element must store the changed copy back, as Stroke does.
 */
using System;

namespace Recognizer
{
    /// <summary>
    /// Point of a stroke: coordinates, time relative to the stroke's TimeStamp and pressure (0..255).
    /// </summary>
    [Serializable]
    public struct Point
    {
        public double X;
        public double Y;
        public long T;
        public double P;

        public Point(double x, double y)
            : this(x, y, 0, 0)
        {
        }

        public Point(double x, double y, long t)
            : this(x, y, t, 0)
        {
        }

        public Point(double x, double y, long t, double p)
        {
            X = x;
            Y = y;
            T = t;
            P = p;
        }

        public void Set(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Euclidean distance of the coordinates.
        /// </summary>
        public double Distance(Point p)
        {
            double dx = X - p.X;
            double dy = Y - p.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static int CompareByX(Point a, Point b)
        {
            return a.X.CompareTo(b.X);
        }

        public static int CompareByY(Point a, Point b)
        {
            return a.Y.CompareTo(b.Y);
        }

        public static Point operator +(Point a, Point b)
        {
            // The result keeps a's T and P and drops b's; e.g. (1,2,t=5) + (3,4,t=9) gives
            // (4,6,t=5).
            return new Point(a.X + b.X, a.Y + b.Y, a.T, a.P);
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y, a.T, a.P);
        }

        public static Point operator *(double s, Point a)
        {
            return new Point(s * a.X, s * a.Y, a.T, a.P);
        }

        /// <summary>
        /// Points are equal when their coordinates are.
        /// </summary>
        public static bool operator ==(Point a, Point b)
        {
            // T and P are ignored, so two points at the same place but taken at different times
            // compare equal.
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Point && this == (Point)obj;
        }

        public override int GetHashCode()
        {
            // Multiplying Y's hash by 31 makes swapped coordinates such as (1,2) and (2,1)
            // unlikely to share a hash, which a plain XOR would always give them.
            return X.GetHashCode() ^ (Y.GetHashCode() * 31);
        }
    }
}
