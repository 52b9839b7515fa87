namespace Recognizer
{
    /// <summary>
    /// Homogeneous 3-vector: a point (X, Y, 1) or the line through two points.
    /// </summary>
    public class Vector
    {
        public double X;
        public double Y;
        public double Z;

        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector(Point p)
            : this(p.X, p.Y, 1)
        {
        }

        /// <summary>
        /// Point in cartesian coordinates.
        /// </summary>
        public Point P
        {
            get { return new Point(X / Z, Y / Z); }
        }

        /// <summary>
        /// Cross product: the line through two points or the meet of two lines. With normalize
        /// the result is divided by its Z, so X and Y read as a point.
        /// </summary>
        public Vector Cross(Vector other, bool normalize)
        {
            Vector v = new Vector(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);
            if (normalize)
            {
                v.X /= v.Z;
                v.Y /= v.Z;
                v.Z = 1;
            }
            return v;
        }
    }
}
