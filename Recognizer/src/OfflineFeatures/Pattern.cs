/*
 * Holds a copy of a symbol's strokes as plain X/Y point lists and, on request, their bounding box.
 * The constructor copies coordinates only. SetPatternBounding must be called before Bounding holds
 * real extents, and IsSetBounding records that it has run.
 */
using System.Collections.Generic;
using Recognizer.HoP;

namespace Recognizer.OfflineFeatures
{
    public class Pattern
    {
        private List<List<Point>> strokes;
        private BoundingBox bounding;
        public List<List<Point>> Strokes { get { return strokes; } }
        public BoundingBox Bounding { get { return bounding; } set { bounding = value; } }

        /// <summary>
        /// False until SetPatternBounding runs; assigning Bounding directly does not set it.
        /// </summary>
        public bool IsSetBounding { get; set; }
        
        public Pattern(SymbolInstance symbol):this(symbol.Strokes)
        {}

        public Pattern(Strokes strks)
        {
            IsSetBounding = false;
            this.bounding = new BoundingBox();
            strokes = new List<List<Point>>();
            for (int i = 0; i < strks.Count; ++i)
            {
                strokes.Add(new List<Point>());
                for (int j = 0; j < strks[i].Length; ++j)
                    {
                        Point newPoint = new Point(strks[i][j].X,strks[i][j].Y);
                        strokes[i].Add(newPoint);
                    }
            }
        }

        public void SetPatternBounding()
        {
            // With no strokes the box keeps its default zero fields and IsSetBounding stays false.
            if (strokes.Count == 0) return;
            double bounding_left, bounding_right, bounding_top, bounding_bottom;
            // The first point seeds all four extents, so the scan only ever widens them.
            bounding_left = bounding_right = strokes[0][0].X;
            bounding_top = bounding_bottom = strokes[0][0].Y;

            for (int i = 0; i < strokes.Count; ++i)
            {
                for (int j = 0; j < strokes[i].Count; ++j)
                {
                    // An else-if is enough because a value below left cannot also exceed right,
                    // since left ≤ right holds throughout.
                    if (strokes[i][j].X < bounding_left)
                        bounding_left = strokes[i][j].X;
                    else if (strokes[i][j].X > bounding_right)
                        bounding_right = strokes[i][j].X;
                    // top ends as the smallest Y and bottom as the largest.
                    if (strokes[i][j].Y < bounding_top)
                        bounding_top = strokes[i][j].Y;
                    else if (strokes[i][j].Y > bounding_bottom)
                        bounding_bottom = strokes[i][j].Y;
                }
            }

            this.bounding.left = bounding_left;
            this.bounding.right = bounding_right;
            this.bounding.top = bounding_top;
            this.bounding.bottom = bounding_bottom;

            this.IsSetBounding = true;
        }
        /// <summary>
        /// Since this is a struct, Bounding returns a copy; fields changed on that copy do not
        /// reach the pattern, so a changed box must be assigned back through the setter.
        /// </summary>
        public struct BoundingBox
        {
            public double left, right, top, bottom;
        }

    }
}
