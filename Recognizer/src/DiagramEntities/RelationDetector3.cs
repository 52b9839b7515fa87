/*
 * Builds a list of pairwise relations between recognized symbols, one per unordered pair, and
 * returns it ordered from highest to lowest confidence. FindRelations picks the case for each
 * pair. Shared strokes give INCLUSION, and symbols that are not spatial neighbours give NONE. The
 * rest go through FindRelation, which filters out arrows, labels and text before
 * FindOverlayRelation scores bounding-box overlap. Overlap confidences are negative, so stronger
 * overlap sorts later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Recognizer.HoP;

namespace Recognizer.DiagramEntities
{
    class RelationDetector3
    {
        private List<SymbolInstance> symbols;

        private double medianDiagonalText = 500;
        private double medianDiagonalShapes = 1000;

        private double koefHalf = 0.35;
        private double koefZero = 1;

        /// <summary>
        /// Ratio passed to AreSpatialNeighbours; pairs that fail that test never reach the overlap
        /// scoring.
        /// </summary>
        private double snRatio = 0.5;

        public RelationDetector3(double medianDiagonalShapes, double medianDiagonalText, double koefHalf = 0.35, double koefZero = 1)
        {
            this.medianDiagonalText = medianDiagonalText;
            this.medianDiagonalShapes = medianDiagonalShapes;
            this.koefHalf = koefHalf;
            this.koefZero = koefZero;
        }

        public List<IRelation> FindRelations(List<SymbolInstance> symbols)
        {
            this.symbols = symbols;

            List<IRelation> relations = new List<IRelation>();

            // Each pair is visited once with i < j, so the earlier symbol is always the first
            // argument. Every branch adds exactly one relation, so n symbols give n·(n-1)/2
            // relations.
            for (int i = 0; i < symbols.Count; i++)
            {
                for (int j = i + 1; j < symbols.Count; j++)
                {
                    IRelation rel = null;
                    // Sharing a stroke means inclusion
                    if (symbols[i].Strokes.IsSharingStrokes(symbols[j].Strokes))
                    {
                        rel = new BinaryRelation2(symbols[i], symbols[j], (int)Alphabet.Relation.INCLUSION, double.NegativeInfinity);
                        relations.Add(rel);
                        continue;
                    }
                    else if(!symbols[i].Strokes.AreSpatialNeighbours(symbols[j].Strokes, snRatio))
                    {
                        rel = new BinaryRelation2(symbols[i], symbols[j], (int)Alphabet.Relation.NONE, 0);
                        relations.Add(rel);
                        continue;
                    }
                    else
                    {
                        // A null result, from a filtered symbol name or from zero overlap, is
                        // recorded as NONE with confidence 0.
                        rel = FindRelation(symbols[i], symbols[j]);
                        if (rel == null)
                        {
                            rel = new BinaryRelation2(symbols[i], symbols[j], (int)Alphabet.Relation.NONE, 0);
                            relations.Add(rel);
                        }
                        else
                        {
                            relations.Add(rel);
                        }
                    }
                }
            } 

            relations.RemoveAll(item => item == null);
            // Descending by confidence: NONE at 0 comes before partial overlaps such as -0.5, then
            // -1. Containment and INCLUSION at negative infinity come last.
            relations.Sort(CompareByConfidence);

            return relations;
        }

        private IRelation FindRelation(SymbolInstance A, SymbolInstance B)
        {
            // Pairs where either symbol is named arrow, label or text get no overlap relation
            // here.
            if (A.Name.CompareTo("arrow")==0 || B.Name.CompareTo("arrow")==0 ||
                A.Name.CompareTo("label")==0 || B.Name.CompareTo("label")==0 ||
                A.Name.CompareTo("text") == 0 || B.Name.CompareTo("text") == 0)
            {
                return null;
            }


            return FindOverlayRelation(A, B);
        }


        private IRelation FindOverlayRelation(SymbolInstance A, SymbolInstance B)
        {
            RectangleF b1 = A.Strokes.Bounds;
            RectangleF b2 = B.Strokes.Bounds;


            RectangleF rect = new RectangleF(b1.Location, b1.Size);

            // The smaller of the two bounding-box areas.
            double areaMin = Math.Min(b1.Width * b1.Height, b2.Width * b2.Height);
            // After Intersect, rect holds the area common to both boxes; when they do not meet,
            // its area is 0.
            rect.Intersect(b2);
            double interArea = rect.Width * rect.Height;


            // Overlap is measured against the smaller box. Example: two 10×10 boxes offset by 5 in
            // x share a 5×10 area, so overlap is 50/100 = 0.5, stored as -0.5. Zero area on both
            // sides gives NaN, which is treated as full overlap.
            double overlap = interArea / areaMin;
            if (Double.IsNaN(overlap))
            {
                overlap = 1;
            }

            overlap = -1 * overlap;

            // Ties in area pick b2. If the intersection equals this smaller box, the box lies
            // wholly inside the other and the score becomes negative infinity.
            RectangleF inner =  (b1.Width*b1.Height < b2.Width*b2.Height)?b1:b2;


            if (inner.Location == rect.Location && inner.Size == rect.Size)
            {
                overlap = double.NegativeInfinity;
            }

            // Disjoint boxes return null, which the caller turns into NONE.
            if (overlap == 0)
            {
                return null;
            }

            

            // Two overlapping symbols, each named state or final_state, get a fixed confidence of
            // -1. This replaces both partial scores and negative infinity.
            if (A.Name.CompareTo("state")==0 || A.Name.CompareTo("final_state")==0)
            {
                if (B.Name.CompareTo("state") == 0 || B.Name.CompareTo("final_state") == 0)
                {
                    return new BinaryRelation2(A, B, (int)Alphabet.Relation.OVERLAP, -1);
                }
            }

            return new BinaryRelation2(A, B, (int)Alphabet.Relation.OVERLAP, overlap);
        }


        /// <summary>
        /// Higher confidence sorts first; equal values compare as 0.
        /// </summary>
        private static int CompareByConfidence(IRelation a, IRelation b)
        {
            if (a.Confidence == b.Confidence)
            {
                return 0;
            }
            if (a.Confidence < b.Confidence)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

       
    }
}
