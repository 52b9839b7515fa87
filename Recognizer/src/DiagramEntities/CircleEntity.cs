/*
 * Holds a circle found in strokes, with center, radius and point indices set by callers, and
 * serves it as a diagram entity whose connection points are added one at a time.
 */
using System.Collections.Generic;

namespace Recognizer.DiagramEntities
{
    /// <summary>
    /// A circle found in a stroke: its center, radius and the points that define it.
    /// </summary>
    public class CircleEntity : IDiagramEntity
    {
        private Strokes strokes;
        private List<ConnectionPoint> connectionPoints = new List<ConnectionPoint>();

        public Point Center { get; set; }
        public double R { get; set; }
        public int[] PointIndices { get; set; }

        /// <summary>
        /// Center, R and PointIndices are not set here; callers fill them in after construction.
        /// </summary>
        public CircleEntity(Strokes strokes, double confidence)
        {
            this.strokes = strokes;
            Confidence = confidence;
        }

        public void AddConnectionPoint(Point p, int type)
        {
            // Points are kept in the order added, with no check for duplicates.
            connectionPoints.Add(new ConnectionPoint(this, p, type));
        }

        #region IDiagramEntity Members

        public int ID
        {
            // ID is the constant 0 for every instance.
            get { return 0; }
        }

        public int Type
        {
            get { return LineEntity.CIRCLE_ENTITY; }
        }

        public Strokes Representants
        {
            get { return strokes; }
        }

        public double Confidence { get; set; }

        public List<ConnectionPoint> ConnectionPoints
        {
            get { return connectionPoints; }
        }

        public ConnectionPoint CenterConnectionPoint
        {
            // Returns the first point added with the center type, or null when none was added.
            get { return connectionPoints.Find(cp => cp.type == ConnectionPoint.CONNECTION_TYPE_CENTER); }
        }

        public void ComputePoints()
        {
        }

        #endregion
    }
}
