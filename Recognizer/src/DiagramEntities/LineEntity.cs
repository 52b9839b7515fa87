using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Recognizer.DiagramEntities
{
    /// <summary>
    /// Represents a line entity formed from continuous Bezier curves. 
    /// </summary>
    public class LineEntity : IDiagramEntity
    {
        /// <summary>
        /// Defines the constant for line entity type.
        /// </summary>
        public const int LINE_ENTITY = 1;

        /// <summary>
        /// Defines the constant for circle entity type.
        /// </summary>
        public const int CIRCLE_ENTITY = 2;

        /// <summary>
        /// Defines the constant for rectangle entity type.
        /// </summary>
        public const int RECTANGLE_ENTITY = 3;

        /// <summary>
        /// Defines the constant for arrow entity type.
        /// </summary>
        public const int ARROW_ENTITY = 4;

        /// <summary>
        /// Defines the constant for text entity type.
        /// </summary>
        public const int TEXT_ENTITY = 5;

        /// <summary>
        /// Defines the constant for diamond entity type.
        /// </summary>
        public const int DIAMOND_ENTITY = 6;

        /// <summary>
        /// Defines the constant for rhomboid entity type.
        /// </summary>
        public const int RHOMBOID_ENTITY = 7;

        /// <summary>
        /// Unique identifier of entity.
        /// </summary>
        int id;

        /// <summary>
        /// Type of the entity from the set of possible entities.
        /// </summary>
        int type;
    
        /// <summary>
        /// Strokes, that constitute the entity.
        /// </summary>
        Strokes strokes;

        /// <summary>
        /// Probability of the entity.
        /// </summary>
        double confidence;

        public Point A { get; set; }

        public Point B { get; set; }

        public List<Point> points;

        /// <summary>
        /// Creates new instance of the line entity from selected strokes and probability.
        /// </summary>
        /// <param name="strokes">Strokes constituting the line entity.</param>
        /// <param name="confidence">Probability.</param>
        public LineEntity(Strokes strokes, double confidence)
        {
            this.type = LINE_ENTITY;
            this.strokes = strokes;
            this.confidence = confidence;
            points = new List<Point>();
        }
        
        public void ComputePoints()
        {
        }

        /// <summary>
        /// Returns true if the point is included in the entity.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool DoesIncludePoint(Point p)
        {
            // Exact point equality against the points list, which the constructor leaves empty.
            return points.Contains(p);
        }

        public bool DoesIncludeAllPoints(LineEntity line)
        {
            for (int i = 0; i < line.points.Count; i++)
            {
                if (!points.Contains(line.points[i]))
                    return false;
            }
            return true;
        }
        public bool DoesIncludeSomePoints(LineEntity line)
        {
            for (int i = 0; i < line.points.Count; i++)
            {
                if (points.Contains(line.points[i]))
                    return true;
            }
            return false;
        }
        public Point Intersection(LineEntity line)
        {

            // The endpoints are lifted to homogeneous coordinates. The cross product of two points
            // is the line through them, and the cross product of two lines is their meet.
            Vector l1_1 = new Vector(A.X, A.Y, 1);
            Vector l1_2 = new Vector(B.X, B.Y, 1);
            Vector l2_1 = new Vector(line.A.X, line.A.Y, 1);
            Vector l2_2 = new Vector(line.B.X, line.B.Y, 1);

            Vector l1 = l1_1.Cross(l1_2, false);
            Vector l2 = l2_1.Cross(l2_2, false);

            Vector intersection = l1.Cross(l2, true);

            // Parallel lines have no finite meet, so the values rounded here come from whatever
            // Cross(…, true) returns for that case.
            return new Point((int)Math.Round(intersection.X), (int)Math.Round(intersection.Y));
        }

        #region IDiagramEntity Members

        /// <summary>
        /// Unique identifier of the entity
        /// </summary>
        public int ID
        {
            get { return id; }
        }

        /// <summary>
        /// Type of the entity from the set of possible entities.
        /// </summary>
		public int Type
        {
			get { return type; }
		}

        /// <summary>
        /// Strokes, that constitute the entity.
        /// </summary>
		public Strokes Representants
        {
			get { return strokes; }
		}

        /// <summary>
        /// Probability of the entity.
        /// </summary>
        public double Confidence
        {
            get { return confidence; }
            set { confidence = value; }
        }

        /// <summary>
        /// Positions of all the points linked to this entity that can be used to connect other entities to it.
        /// These points are gradually evaluated - center - middle - additional
        /// </summary>
        public ConnectionPoint CenterConnectionPoint { get { return null; } }
        public List<ConnectionPoint> ConnectionPoints { get { return null; } }
        public List<Point> ConnectionPointsSimple { get { return null; } }
 
        //only for arrow
        public double Angle
        {
            get
            {
                // The reference vector always points along +x with length at least 10. The result
                // is the unsigned angle of AB in [0, pi], and A equal to B gives NaN.
                Point k = new Point((int)Math.Max(Math.Abs(B.X - A.X),10), 0);
                Point l = B - A;
                return Math.Acos((l.X * k.X + l.Y * k.Y) / (Math.Sqrt(Math.Pow(l.X, 2) + Math.Pow(l.Y, 2)) * Math.Sqrt(Math.Pow(k.X, 2) + Math.Pow(k.Y, 2))));
            }
        }

        /// <summary>
        /// Returns true if the two objects are same.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(IDiagramEntity other)
        {
            // Identity only: two entities with equal fields are still different.
            return object.ReferenceEquals(this, other);
        }

        #endregion
    }
}
