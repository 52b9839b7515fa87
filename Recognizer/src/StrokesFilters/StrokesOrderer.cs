using System;
using System.Linq;

namespace Recognizer.StrokesFilters
{
    /// <summary>
    /// Reorders strokes by the angle from the drawing's top-left corner to each stroke's last
    /// point.
    /// </summary>
    public class StrokesOrderer : IStrokesFilter
    {
        #region IStrokesFilter Members

        public Strokes Filter(Strokes strokes)
        {
            //We want to place the strokes according to the angle of the stroke beginning with the top left corner.


            Point topLeft = new Point(strokes.Bounds.Left, strokes.Bounds.Top);

            StrokeAngle[] strokeAngles = new StrokeAngle[strokes.Count];

            for (int i = 0; i < strokeAngles.Length; i++)
            {
                //We need the angle between the last poin of the stroke and the top left corners.
                Point strokeEndingPoint = strokes[i].Points.Last();

                // Atan gives values only in (-π/2, π/2); a point straight below the corner gives
                // infinity, so its angle is π/2. A point at the corner itself gives 0/0, a NaN
                // angle, which sorts first.
                double angle = Math.Atan((strokeEndingPoint.Y - topLeft.Y) / (strokeEndingPoint.X - topLeft.X));
                strokeAngles[i].Set(strokes[i], angle);
            }

            // Array.Sort is not stable, so strokes with equal angles may come out in any order.
            Array.Sort(strokeAngles);

            var orderedStrokes = strokeAngles.Select(s => s.Stroke);

            return new Strokes(orderedStrokes);
        }

        #endregion

        /// <summary>
        /// Pairs each stroke with its angle so sorting can compare by angle alone.
        /// </summary>
        private struct StrokeAngle : IComparable<StrokeAngle>
        {
            public Stroke Stroke;
            public double Angle;

            public void Set(Stroke stroke, double angle)
            {
                this.Stroke = stroke;
                this.Angle = angle;
            }

            #region IComparable<StrokeAngle> Members

            /// <summary>
            /// double.CompareTo puts NaN before all other values, so the sort order stays
            /// consistent.
            /// </summary>
            public int CompareTo(StrokeAngle other) { return Angle.CompareTo(other.Angle); }

            #endregion
        }
    }
}
