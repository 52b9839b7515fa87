/*
 * Finds hand-drawn arrows that link pairs of recognized symbols in a set of pen strokes, and
 * returns each one as an "arrow" SymbolInstance with a source, a target, anchor points and a
 * confidence. DetectArrows over a symbol list walks symbol pairs and calls the pair overload. The
 * pair overload grows chains of free strokes from one symbol toward the other through a
 * breadth-first queue, keeps the cheapest chains that share no strokes, and then settles
 * direction: first by looking for separate head strokes, and otherwise from the shape of the shaft
 * ends in FindArrowHead2. DetectArrowsFromAnnotation instead takes one given arrow and tests it
 * against every symbol pair. Costs are gap distances that SigmaFunction turns into confidences
 * against a threshold, which defaults to 0.35 times the median stroke diagonal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Recognizer.StrokesClassification;
using Recognizer.DiagramEntities;
using Recognizer.HoP;

namespace Recognizer.SymbolDetection
{
    /// <summary>
    /// Holds only static methods and private helper types, so no state carries over between calls;
    /// the threshold and the endpoint distance matrix are passed explicitly from the public methods
    /// down to the helpers.
    /// </summary>
    class UniversalArrowDetector
    {
        /// <summary>
        /// Selects which thresholds and search rules the detectors apply. In FA a symbol may also
        /// be paired with itself, and symbols sharing a stroke set are not skipped.
        /// </summary>
        public enum DOMAIN{FC,FA}
        /// <summary>
        /// One candidate arrow under construction: an ordered stroke chain that starts at the
        /// symbol1 side, with its running gap cost. It is a struct, so a copy taken from a list
        /// must be written back after its value fields change.
        /// </summary>
        private struct ArrowCandidate 
        {
            /// <summary>
            /// Shaft strokes in chain order: strokes[0] touches symbol1, and the last stroke is the
            /// open end that extends toward symbol2.
            /// </summary>
            public Strokes strokes;
            /// <summary>
            /// Total cost: the symbol1 gap, plus the gaps between chained strokes, plus the symbol2
            /// gap once one is found.
            /// </summary>
            public float dist;

         
            /// <summary>
            /// fromA and toA are the shaft's own endpoints, at the symbol1 end and at the far
            /// (open) end; fromS and toS are the matching points on symbol1 and symbol2.
            /// </summary>
            public Point fromA;
            public Point toA;
            public Point fromS; // source anchor
            public Point toS;
            /// <summary>
            /// Gap costs at the symbol1 end (dist1) and the symbol2 end (dist2), kept apart so
            /// either can be swapped for a head distance once the direction is known.
            /// </summary>
            public float dist1;
            public float dist2;
            /// <summary>
            /// Connection point indices on symbol1 and symbol2; -1 when the symbol has none or none
            /// has been matched yet.
            /// </summary>
            public int cpt1;
            public int cpt2;

            /// <summary>
            /// Starts with dist1 equal to the whole distance and no target side (dist2 0, toS
            /// default, cpt2 -1). Callers that pass an accumulated distance overwrite dist1
            /// afterwards.
            /// </summary>
            public ArrowCandidate(Strokes strokes, float distance, Point fromS, Point fromA, Point toA)
            {
                this.strokes = strokes;
                this.dist = distance;
                this.fromA = fromA;
                this.toA = toA;
                this.fromS = fromS;
                this.dist1 = this.dist;
                this.dist2 = 0;
                this.toS = new Point();
                this.cpt1 = -1;
                this.cpt2 = -1;
            }
        }

        /// <summary>
        /// Takes one arrow that is already known and finds every pair of non-arrow, non-text,
        /// non-label symbols that both lie near its strokes. For each pair it builds a candidate,
        /// picks the head end with FindArrowHead2, and emits an "arrow" symbol unless its
        /// confidence falls below 0.001. Since SigmaFunction halves per threshold of distance, that
        /// cut drops candidates whose cost is roughly ten times distThresh or more.
        /// </summary>
        public static List<SymbolInstance> DetectArrowsFromAnnotation(List<SymbolInstance> symbols, SymbolInstance arrow, double distThresh, DOMAIN domain = DOMAIN.FC)
        {
            List<SymbolInstance> detectedArrows = new List<SymbolInstance>();


            for (int i = 0; i < symbols.Count; i++)
            {
                // Symbols that are themselves arrows, text or labels cannot be endpoints of an
                // arrow.
                if (symbols[i].Name.CompareTo("arrow") == 0 || symbols[i].Name.CompareTo("text") == 0 || symbols[i].Name.CompareTo("label") == 0 || symbols[i].Name.CompareTo("arrow_in") == 0)
                    continue;
                for (int ii = i + 1; ii < symbols.Count; ii++)
                {
                    if (symbols[ii].Name.CompareTo("arrow") == 0 || symbols[ii].Name.CompareTo("text") == 0 || symbols[ii].Name.CompareTo("label") == 0 || symbols[ii].Name.CompareTo("arrow_in") == 0)
                        continue;
                    // Outside FA, two entries with the same object or the same stroke set are not
                    // treated as a distinct pair.
                    if (domain != DOMAIN.FA)
                        if (symbols[i] == symbols[ii] || symbols[i].Strokes == symbols[ii].Strokes)
                            continue;

                    SymbolInstance symbol1 = symbols[i];
                    SymbolInstance symbol2 = symbols[ii];

                    // These relative thresholds go to AreSpatialNeighbours; "connection" symbols
                    // are allowed twice the margin (0.2 against 0.1).
                    double distThresh1 = (symbol1.Name.CompareTo("connection") == 0) ? 0.2 : 0.1;
                    double distThresh2 = (symbol2.Name.CompareTo("connection") == 0) ? 0.2 : 0.1;

                    if (symbol1.Strokes.AreSpatialNeighbours(arrow.Strokes, distThresh1) && symbol2.Strokes.AreSpatialNeighbours(arrow.Strokes, distThresh2))
                    {
                        // Over all strokes of the arrow, keeps the endpoint nearest to symbol1 (or
                        // to one of its connection points, when it has them). Element 0 of the
                        // returned pair is the symbol side and element 1 the arrow side, as the
                        // constructor call below uses them.
                        Point[] arrowLine1 = null;
                        double minDist1 = double.MaxValue;
                        int cpt1 = -1;
                        for (int j = 0; j < arrow.Strokes.Count; j++)
                        {
                            int temp_cpt1 = -1;
                            double temp_minDist1;
                            Point[] temp_arrowLine1;

                            if (symbol1.GetConnectionPoints() != null)
                                temp_arrowLine1 = symbol1.ClosestConnectionPointEndPoint(arrow.Strokes[j], out temp_minDist1, out temp_cpt1);
                            else
                                temp_arrowLine1 = symbol1.Strokes.ClosestPointEndPoint(arrow.Strokes[j], out temp_minDist1);

                            if (temp_minDist1 < minDist1)
                            {
                                arrowLine1 = temp_arrowLine1;
                                minDist1 = temp_minDist1;
                                cpt1 = temp_cpt1;
                            }
                        }

                        // Same search for symbol2; its best index ends up in cpt2.
                        Point[] arrowLine2 = null;
                        double minDist2 = double.MaxValue;
                        int cpt2 = 1;
                        for (int j = 0; j < arrow.Strokes.Count; j++)
                        {
                            int temp_cpt2 = -1;
                            double temp_minDist2;
                            Point[] temp_arrowLine2;

                            if (symbol2.GetConnectionPoints() != null)
                                temp_arrowLine2 = symbol2.ClosestConnectionPointEndPoint(arrow.Strokes[j], out temp_minDist2, out temp_cpt2);
                            else
                                temp_arrowLine2 = symbol2.Strokes.ClosestPointEndPoint(arrow.Strokes[j], out temp_minDist2);

                            if (temp_minDist2 < minDist2)
                            {
                                arrowLine2 = temp_arrowLine2;
                                minDist2 = temp_minDist2;
                                cpt2 = temp_cpt2;
                            }
                        }

                        // The starting cost is the sum of both end gaps. fromA and toA are the
                        // arrow endpoints nearest each symbol.
                        ArrowCandidate arrowInstance = new ArrowCandidate(arrow.Strokes, (float)(minDist1 + minDist2), arrowLine1[0], arrowLine1[1], arrowLine2[1]);
                        arrowInstance.toS = arrowLine2[0];
                        arrowInstance.dist1 = (float)minDist1;
                        arrowInstance.dist2 = (float)minDist2;

                        Point head;
                        double distHead;
                        double headConfidence;
                        
                        // A true result means the head sits at the toA end, so the arrow points
                        // from symbol1 to symbol2.
                        bool dirCorrect = FindArrowHead2(arrowInstance, distThresh, out head, out distHead, out headConfidence);

                        SymbolInstance symbolTemp = new SymbolInstance(arrow.Strokes);
                        SymbolInstance symbolSource, symbolTarget;
                        Point pointSource, pointTarget;
                        int sourceCpt, targetCpt;
                        if (dirCorrect)
                        {
                            symbolSource = symbol1;
                            symbolTarget = symbol2;
                            pointSource = arrowInstance.fromS;
                            pointTarget = arrowInstance.toS;
                            sourceCpt = cpt1;
                            targetCpt = cpt2;
                        }
                        else
                        {
                            symbolSource = symbol2;
                            symbolTarget = symbol1;
                            pointSource = arrowInstance.toS;
                            pointTarget = arrowInstance.fromS;
                            sourceCpt = cpt2;
                            targetCpt = cpt1;
                        }

                        // Swaps the gap at the head end for the head-to-symbol distance from
                        // FindArrowHead2. For example, with dist1 = 4, dist2 = 6 and distHead = 2
                        // in the true case, the cost becomes 10 - 6 + 2 = 6.
                        if (dirCorrect)
                        {
                            arrowInstance.dist = arrowInstance.dist - arrowInstance.dist2 + (float)distHead;
                        }
                        else
                        {
                            arrowInstance.dist = arrowInstance.dist - arrowInstance.dist1 + (float)distHead;
                        }


                        symbolTemp.confidence = SigmaFunction(arrowInstance.dist, distThresh);

                        if (symbolTemp.confidence < 0.001)
                            continue;


                        symbolTemp.Name = "arrow";
                        symbolTemp.fromSymbol = symbolSource;
                        symbolTemp.toSymbol = symbolTarget;
                        symbolTemp.fPoint = pointSource;
                        symbolTemp.tPoint = pointTarget;
                        symbolTemp.s1cpt = sourceCpt;
                        symbolTemp.s2cpt = targetCpt;
                        detectedArrows.Add(symbolTemp);
                    }
                }
            }

            return detectedArrows;
        }

        /// <summary>
        /// Runs the pair overload on every unordered symbol pair and gathers the results. The
        /// threshold and the endpoint distance matrix are computed once here, so the pairs do not
        /// each rebuild them.
        /// </summary>
        public static List<SymbolInstance> DetectArrows(Strokes strokes, List<SymbolInstance> symbols, double distThresh = -1, DOMAIN domain = DOMAIN.FC, float[,] strokeDistances = null)
        {
            List<SymbolInstance> detectedArrows = new List<SymbolInstance>();
            // -1 is the sentinel for "derive from the data": 0.35 times the median bounding-box
            // diagonal, for example 0.35 × 40 = 14.
            if (distThresh == -1)
            {
                distThresh = GetMedianDiagonal(strokes) * 0.35;
            }
            if (strokeDistances == null)
            {
                strokeDistances = ComputeDistancesEndpoints(strokes);
            }
            for (int i = 0; i < symbols.Count; i++)
            {
                // In FA the inner loop starts at i itself, so each symbol is also paired with
                // itself to allow self-loop arrows.
                int ii = i + 1;
                if (domain == DOMAIN.FA)
                    ii = i;
                for (int j = ii; j < symbols.Count; j++)
                {
                    if (domain == DOMAIN.FA || (symbols[i] != symbols[j] && symbols[i].Strokes != symbols[j].Strokes))
                    {
                        if (symbols[i].Name.CompareTo("arrow") == 0 || symbols[j].Name.CompareTo("arrow") == 0 || symbols[i].Name.CompareTo("text") == 0 || symbols[j].Name.CompareTo("text") == 0 || symbols[i].Name.CompareTo("label") == 0 || symbols[j].Name.CompareTo("label") == 0 || symbols[i].Name.CompareTo("arrow_in") == 0 || symbols[j].Name.CompareTo("arrow_in") == 0)
                            continue;

                        List<SymbolInstance> foundArrows = DetectArrows(strokes, symbols[i], symbols[j], distThresh, domain, strokeDistances);

                        if (foundArrows != null)
                        {
                            if (domain == DOMAIN.FA)
                            {
                                // In FA, arrows whose two symbol anchor points are closer than
                                // half the threshold are dropped; with distThresh 14, anchors 6
                                // apart are rejected and 8 apart kept.
                                for (int l = 0; l < foundArrows.Count; l++)
                                    if (foundArrows[l].fPoint.Distance(foundArrows[l].tPoint) > distThresh / 2)
                                        detectedArrows.Add(foundArrows[l]);
                            }
                            else
                                detectedArrows.AddRange(foundArrows);
                        }

                    }
                }
            }

            return detectedArrows;
        }
        
        /// <summary>
        /// Searches the free strokes for arrows between symbol1 and symbol2 in four stages. Stage
        /// one grows stroke chains from symbol1 until they reach symbol2. Stage two keeps the
        /// cheapest chains that share no strokes. Stage three lets a stroke near symbol2 extend a
        /// chain when that lowers its cost. Stage four decides the direction and the confidence.
        /// Outside FA it returns null on missing or identical symbols or on no strokes; otherwise
        /// it returns a list, possibly empty, with one arrow per distinct stroke set.
        /// </summary>
        public static List<SymbolInstance> DetectArrows(Strokes strokes, SymbolInstance symbol1, SymbolInstance symbol2, double distThresh = -1, DOMAIN domain = DOMAIN.FC, float[,] strokeDistances = null)
        {
            if (domain != DOMAIN.FA)
                if (symbol1 == null || symbol2 == null || symbol1 == symbol2 || strokes == null || strokes.Count == 0)
                    return null;

            if (distThresh == -1)
            {
                distThresh = GetMedianDiagonal(strokes) * 0.35;
            }
            if (strokeDistances == null)
            {
                strokeDistances = ComputeDistancesEndpoints(strokes);
            }

            // Per-symbol values passed to IsCentroidInside below: -0.1 for data, state and
            // final_state symbols, -0.05 for all others.
            double expandMeasure1 = symbol1.Name.CompareTo("data") == 0 || symbol1.Name.CompareTo("state") == 0 || symbol1.Name.CompareTo("final_state") == 0 ? -0.1 : -0.05;
            double expandMeasure2 = symbol2.Name.CompareTo("data") == 0 || symbol2.Name.CompareTo("state") == 0 || symbol2.Name.CompareTo("final_state") == 0 ? -0.1 : -0.05;

            // The factor is 1.0 in both domains, so the relative neighbour thresholds stay at 0.2
            // for connection, state and final_state symbols and 0.1 for the rest.
            double inscaleFactor = domain == DOMAIN.FC ? 1.0 : 1.0;
            double distThresh1 = symbol1.Name.CompareTo("connection") == 0 || symbol1.Name.CompareTo("state") == 0 || symbol1.Name.CompareTo("final_state") == 0 ? 0.2 * inscaleFactor : 0.1 * inscaleFactor;
            double distThresh2 = symbol2.Name.CompareTo("connection") == 0 || symbol2.Name.CompareTo("state") == 0 || symbol2.Name.CompareTo("final_state") == 0 ? 0.2 * inscaleFactor : 0.1 * inscaleFactor;

            List<SymbolInstance> foundArrows = new List<SymbolInstance>();
            Strokes useableStrokes = new Strokes();
            for (int i = 0; i < strokes.Count; i++)
            {
                // A stroke can belong to the arrow only if it is not part of either symbol, its
                // centroid is not inside either symbol, and it is not flagged as used.
                if (!symbol1.Strokes.Contains(strokes[i]) && !symbol2.Strokes.Contains(strokes[i]) && !symbol1.Strokes.IsCentroidInside(strokes[i], expandMeasure1) && !symbol2.Strokes.IsCentroidInside(strokes[i], expandMeasure2) && !strokes[i].used)
                {
                    useableStrokes.AddStroke(strokes[i]);
                }
            }

            Queue<ArrowCandidate> queue = new Queue<ArrowCandidate>();
            List<ArrowCandidate> detectedArrows = new List<ArrowCandidate>();

            // Seeds the queue with each free stroke near symbol1. fromA is its endpoint nearest
            // symbol1, and toA, its other endpoint, becomes the open end of the chain.
            for (int i = 0; i < useableStrokes.Count; i++)
            {
                if (symbol1.Strokes.IsSpatialNeighbours(useableStrokes[i], distThresh1))
                {
                    double temp_distance = 0;
                    Point[] temp_point1;
                    Point test_pt2;
                    int cpt1 = -1;
                    if (symbol1.GetConnectionPoints() != null)
                    {
                        temp_point1 = symbol1.ClosestConnectionPointEndPoint(useableStrokes[i], out temp_distance, out cpt1);
                        // Picks the stroke's opposite end by comparing against its first point;
                        // when the near end is point 0, the far end is the last point.
                        test_pt2 = temp_point1[1] == useableStrokes[i][0] ? useableStrokes[i].Last() : useableStrokes[i][0];
                    }
                    else
                    {
                        temp_point1 = symbol1.Strokes.ClosestPointEndPoint(useableStrokes[i], out temp_distance);
                        test_pt2 = temp_point1[1] == useableStrokes[i][0] ? useableStrokes[i].Last() : useableStrokes[i][0];
                    }

                    Strokes strokeTemp = new Strokes();
                    strokeTemp.AddStroke(useableStrokes[i]);

                    ArrowCandidate arrowInstance = new ArrowCandidate(strokeTemp, (float)temp_distance, temp_point1[0], temp_point1[1], test_pt2);
                    arrowInstance.cpt1 = cpt1;

                    queue.Enqueue(arrowInstance);
                }
            }

            // Caps chain length at 4 strokes in FC and 2 in FA. A chain that reaches the cap
            // without reaching symbol2 is dropped.
            int maxStrokeThresh = domain == DOMAIN.FC ? 4 : 2;

            while (queue.Count > 0)
            {
                ArrowCandidate temp = queue.Dequeue();
                double dd = 0;
                // In FA, reaching symbol2 is judged by the distance from the open end toA to
                // symbol2's strokes, not by IsSpatialNeighbours.
                if (domain == DOMAIN.FA)
                    symbol2.Strokes.ClosestPoint(temp.toA, out dd);
                // If toA is too far, the trailing points of the last stroke are tried instead. The
                // loop collects at most nine points and never index 0: for a 5-point stroke it
                // takes indices 4, 3, 2 and 1. This retry is skipped when both symbols share a
                // stroke set (a self-loop).
                if (domain == DOMAIN.FA && dd >= distThresh * 1.5)
                {
                    List<Point> pts = new List<Point>();
                    Stroke s = temp.strokes[temp.strokes.Count - 1];
                    for (int n = s.Length - 1; n > Math.Max(0, s.Length - 10); n--)
                        pts.Add(s[n]);
                    if (symbol1.Strokes != symbol2.Strokes)
                        symbol2.Strokes.ClosestPoints(pts, out dd);
                }
                // A chain that reaches symbol2 is finished and is not extended further, even if it
                // is below the stroke cap.
                if ((domain == DOMAIN.FC && symbol2.Strokes.IsSpatialNeighbours(temp.strokes.Last(), distThresh2)) || (domain == DOMAIN.FA && dd < distThresh * 1.5))
                {
                    Point[] temp_point2;
                    double distance;
                    int cpt2 = -1;

                    if (symbol2.GetConnectionPoints() != null)
                        temp_point2 = symbol2.ClosestConnectionPointEndPoint(temp.strokes.Last(), out distance, out cpt2);
                    else
                    {
                        // Without connection points, symbol2's anchor is its point closest to the
                        // open end, and the open end stays as the arrow-side point.
                        temp_point2 = new Point[2];
                        temp_point2[0] = symbol2.Strokes.ClosestPoint(temp.toA, out distance);
                        temp_point2[1] = temp.toA;
                    }

                    // Adds the symbol2 gap to the running cost and records it separately in dist2
                    // so later stages can swap it out.
                    temp.dist += (float)distance;
                    temp.dist2 = (float)distance;
                    temp.toS = temp_point2[0];
                    temp.cpt2 = cpt2;

                    detectedArrows.Add(temp);
                }
                else if (temp.strokes.Count < maxStrokeThresh)
                {
                    // Extends the chain with every unused free stroke whose nearest endpoint lies
                    // within distThresh of the last stroke's endpoints. Each extension is queued
                    // as its own copy, so the search branches. The Contains check stops a stroke
                    // from appearing twice in one chain.
                    for (int i = 0; i < useableStrokes.Count; i++)
                    {
                        // The matrix is indexed by ManagedId, so each stroke's ManagedId must be a
                        // valid index into the matrix built from the same stroke set.
                        if (!temp.strokes.Contains(useableStrokes[i]) && strokeDistances[temp.strokes.Last().ManagedId, useableStrokes[i].ManagedId] < distThresh)
                        {
                            Point temp_pt = useableStrokes[i].ClosestEndPoint(temp.toA);
                            Point test_pt2 = temp_pt == useableStrokes[i][0] ? useableStrokes[i].Last() : useableStrokes[i][0];
                            // The new open end is the far end of the added stroke, measured from
                            // the current toA. The cost grows by the endpoint gap from the matrix.
                            // Clone gives each branch its own stroke list.
                            ArrowCandidate instance = new ArrowCandidate(temp.strokes.Clone(false), temp.dist + strokeDistances[temp.strokes.Last().ManagedId, useableStrokes[i].ManagedId], temp.fromS, temp.fromA, test_pt2);
                            // Restores the symbol1 gap and connection indices, which the
                            // constructor would otherwise reset from the accumulated distance.
                            instance.dist1 = temp.dist1;
                            instance.cpt1 = temp.cpt1;
                            instance.cpt2 = temp.cpt2;
                            instance.strokes.AddStroke(useableStrokes[i]);
                            queue.Enqueue(instance);
                        }
                    }
                }
            }

            // The comparer puts smaller costs first, so the greedy pass below keeps the cheapest
            // chain among those sharing strokes.
            detectedArrows.Sort(CompareByDistanceDescend);

            // Each surviving chain removes every later, costlier chain that shares any stroke with
            // it; the j-- re-checks the element that shifts into slot j.
            for (int i = 0; i < detectedArrows.Count; i++)
            {
                for (int j = i + 1; j < detectedArrows.Count; j++)
                {
                    if (detectedArrows[i].strokes.IsSharingStrokes(detectedArrows[j].strokes))
                    {
                        detectedArrows.RemoveAt(j);
                        j--;
                    }
                }
            }

            // Lets a free stroke near symbol2 become a final segment of an existing chain. Its
            // cost is its gap to symbol2 plus the gap from the chain's open end to the stroke's
            // far end, and it replaces the old symbol2 gap only when the total drops. For example,
            // dist 20 with dist2 8 and d1 5 gives 17, which is accepted.
            for (int i = 0; i < useableStrokes.Count; i++)
            {
                if (symbol2.Strokes.IsSpatialNeighbours(useableStrokes[i], distThresh2))
                {
                    int cpt2 = -1;
                    Point[] temp_point2;
                    double distance;
                    Point test_pt1;
                    if (symbol2.GetConnectionPoints() != null)
                    {
                        temp_point2 = symbol2.ClosestConnectionPointEndPoint(useableStrokes[i], out distance, out cpt2);
                        test_pt1 = temp_point2[1] == useableStrokes[i][0] ? useableStrokes[i].Last() : useableStrokes[i][0];
                    }
                    else
                    {
                        temp_point2 = symbol2.Strokes.ClosestPointEndPoint(useableStrokes[i], out distance);
                        test_pt1 = temp_point2[1] == useableStrokes[i][0] ? useableStrokes[i].Last() : useableStrokes[i][0];
                    }

                    for (int j = 0; j < detectedArrows.Count; j++)
                    {
                        if (!detectedArrows[j].strokes.Contains(useableStrokes[i]))
                        {
                            // Copies the struct out of the list. The field changes below only take
                            // effect through the write-back at the end. The stroke list, however,
                            // is shared with the stored element and is modified in place.
                            ArrowCandidate instance = detectedArrows[j];
                            double d1 = distance + instance.toA.Distance(test_pt1);
                            double temp = (double)instance.dist - (double)instance.dist2 + d1;
                            if (temp < instance.dist)
                            {
                                instance.strokes.AddStroke(useableStrokes[i]);
                                instance.toA = temp_point2[1];
                                instance.toS = temp_point2[0];
                                instance.dist = (float)temp;
                                instance.dist2 = (float)distance;
                                instance.cpt2 = cpt2;
                                detectedArrows[j] = instance;
                            }
                        }
                    }
                }
            }

            // For each kept chain, first looks for separate head strokes near either shaft end. FC
            // uses the distance-only test and FA the size-filtered subset search. If no head
            // strokes exist, it falls back to judging the shaft ends themselves.
            for (int i = 0; i < detectedArrows.Count; i++)
            {
                Strokes head;
                SymbolInstance.ConnectionPoint pointFrom = new SymbolInstance.ConnectionPoint(), pointTo = new SymbolInstance.ConnectionPoint();
                SymbolInstance symbol;
                SymbolInstance symbolSource, symbolTarget;
                Point pointSource, pointTarget;
                int sourceCpt, targetCpt;

                double headConfidence;
                double headDist;
                bool dirCorrect;

                if (domain == DOMAIN.FC)
                {
                    head = FindArrowHead(detectedArrows[i], useableStrokes, distThresh, out dirCorrect, out headConfidence);
                }
                else
                {
                    head = FindArrowHeadNew(detectedArrows[i], useableStrokes, distThresh, out dirCorrect, out headConfidence);
                }
                if (head != null)
                {
                    Strokes newArrowStrokes = new Strokes(detectedArrows[i].strokes);
                    newArrowStrokes.AddStrokes(head);
                    symbol = new SymbolInstance(newArrowStrokes);

                    // Head at the toA end: the arrow runs from symbol1 to symbol2. fromPoint
                    // refers to fromA's index in the first shaft stroke, and toPoint to the head
                    // point nearest toS. When several points match, the last match wins because
                    // the loops do not break.
                    if (dirCorrect)
                    {
                        pointFrom.strokeId = detectedArrows[i].strokes[0].Id;
                        pointFrom.pointId = detectedArrows[i].strokes[0].Points.IndexOf(detectedArrows[i].fromA);
                        Point temp1 = head.ClosestPoint(detectedArrows[i].toS, out headDist);
                        for (int j = 0; j < head.Count; j++)
                            for (int k = 0; k < head[j].Length; k++)
                                if (head[j][k] == temp1)
                                {
                                    pointTo.strokeId = head[j].Id;
                                    pointTo.pointId = k;
                                }

                        symbolSource = symbol1;
                        symbolTarget = symbol2;
                        pointSource = detectedArrows[i].fromS;
                        pointTarget = detectedArrows[i].toS;
                        sourceCpt = detectedArrows[i].cpt1;
                        targetCpt = detectedArrows[i].cpt2;
                    }
                    else
                    {
                        pointFrom.strokeId = detectedArrows[i].strokes.Last().Id;
                        pointFrom.pointId = detectedArrows[i].strokes.Last().Points.IndexOf(detectedArrows[i].toA);
                        Point temp2 = head.ClosestPoint(detectedArrows[i].fromS, out headDist);
                        for (int j = 0; j < head.Count; j++)
                            for (int k = 0; k < head[j].Length; k++)
                                if (head[j][k] == temp2)
                                {
                                    pointTo.strokeId = head[j].Id;
                                    pointTo.pointId = k;
                                }

                        symbolSource = symbol2;
                        symbolTarget = symbol1;
                        pointSource = detectedArrows[i].toS;
                        pointTarget = detectedArrows[i].fromS;
                        sourceCpt = detectedArrows[i].cpt2;
                        targetCpt = detectedArrows[i].cpt1;


                    }
                }
                else
                {
                    // No head strokes: the arrow consists of the shaft alone, and FindArrowHead2
                    // returns the shaft point nearest the chosen symbol as temp, which is looked
                    // up in the first or last stroke.
                    Point temp;
                    symbol = new SymbolInstance(detectedArrows[i].strokes);
                    dirCorrect = FindArrowHead2(detectedArrows[i], distThresh, out temp, out headDist, out headConfidence);
                    if (dirCorrect)
                    {
                        pointFrom.strokeId = detectedArrows[i].strokes[0].Id;
                        pointFrom.pointId = detectedArrows[i].strokes[0].Points.IndexOf(detectedArrows[i].fromA);

                        for (int k = 0; k < detectedArrows[i].strokes.Last().Length; k++)
                            if (detectedArrows[i].strokes.Last()[k] == temp)
                            {
                                pointTo.strokeId = detectedArrows[i].strokes.Last().Id;
                                pointTo.pointId = k;
                            }

                        symbolSource = symbol1;
                        symbolTarget = symbol2;
                        pointSource = detectedArrows[i].fromS;
                        pointTarget = detectedArrows[i].toS;
                        sourceCpt = detectedArrows[i].cpt1;
                        targetCpt = detectedArrows[i].cpt2;
                    }
                    else
                    {
                        pointFrom.strokeId = detectedArrows[i].strokes.Last().Id;
                        pointFrom.pointId = detectedArrows[i].strokes.Last().Points.IndexOf(detectedArrows[i].toA);
                        for (int k = 0; k < detectedArrows[i].strokes[0].Length; k++)
                            if (detectedArrows[i].strokes[0][k] == temp)
                            {
                                pointTo.strokeId = detectedArrows[i].strokes[0].Id;
                                pointTo.pointId = k;
                            }

                        symbolSource = symbol2;
                        symbolTarget = symbol1;
                        pointSource = detectedArrows[i].toS;
                        pointTarget = detectedArrows[i].fromS;
                        sourceCpt = detectedArrows[i].cpt2;
                        targetCpt = detectedArrows[i].cpt1;
                    }
                }
                // Replaces the gap at the head end with the head-to-symbol distance, as in
                // DetectArrowsFromAnnotation.
                double arrowDist;
                if (dirCorrect)
                {
                    arrowDist = detectedArrows[i].dist - detectedArrows[i].dist2 + headDist;
                }
                else
                {
                    arrowDist = detectedArrows[i].dist - detectedArrows[i].dist1 + headDist;
                }
                // Combines the distance score with the head score. A zero product drops the arrow,
                // and a nonzero one is softened by a square root; for example, 0.5 × 0.5 = 0.25
                // becomes 0.5.
                symbol.confidence = SigmaFunction(arrowDist, distThresh) * headConfidence;

                if (symbol.confidence != 0)
                {
                    symbol.confidence = Math.Sqrt(symbol.confidence);
                    symbol.Name = "arrow";
                    symbol.fromPoint = pointFrom;
                    symbol.toPoint = pointTo;
                    symbol.fromSymbol = symbolSource;
                    symbol.toSymbol = symbolTarget;
                    symbol.fPoint = pointSource;
                    symbol.tPoint = pointTarget;
                    symbol.s1cpt = sourceCpt;
                    symbol.s2cpt = targetCpt;
                    foundArrows.Add(symbol);
                }
            }

            List<SymbolInstance> newFoundArrows = new List<SymbolInstance>();

            // Collapses candidates that have the same stroke set. Each group keeps its most
            // confident entry, first after sorting the group with CompareByConfidence.
            while (foundArrows.Count > 0)
            {
                SymbolInstance instance = foundArrows[0];
                List<SymbolInstance> temp = foundArrows.FindAll(delegate (SymbolInstance item) { return item.Strokes.Equals(instance.Strokes); });
                temp.Sort(CompareByConfidence);
                newFoundArrows.Add(temp[0]);
                foundArrows.RemoveAll(delegate (SymbolInstance item) { return item.Strokes.Equals(instance.Strokes); });
            }

            return newFoundArrows;
        }

        /// <summary>
        /// Collects free strokes within distThresh/1.5 of each shaft end into two head groups (a
        /// stroke may join both) and scores each group. The score is how square its bounds are
        /// times how close its nearest stroke is. The higher-scoring end is the head; a true
        /// dirCorrect means the head is at toA. It returns null, with confidence 0, when neither
        /// group has strokes.
        /// </summary>
        private static Strokes FindArrowHead(ArrowCandidate a, Strokes usableStrokes, double distThresh, out bool dirCorrect, out double headConfidence)
        {
            Strokes head1 = new Strokes();
            Strokes head2 = new Strokes();

            double thresh = 0;
            double thresh1 = double.MaxValue;
            double thresh2 = double.MaxValue;
            for (int i = 0; i < usableStrokes.Count; i++)
            {
                if (!a.strokes.Contains(usableStrokes[i]))
                {
                    usableStrokes[i].ClosestPoint(a.fromA, out thresh);
                    if (thresh < distThresh / 1.5)
                    {
                        head1.AddStroke(usableStrokes[i]);
                        if (thresh < thresh1)
                            thresh1 = thresh;
                    }

                    usableStrokes[i].ClosestPoint(a.toA, out thresh);
                    if (thresh < distThresh / 1.5)
                    {
                        head2.AddStroke(usableStrokes[i]);
                        if (thresh < thresh2)
                            thresh2 = thresh;
                    }
                }
            }

            dirCorrect = false;
            headConfidence = 0;

            if (head1.Count == 0 && head2.Count == 0)
                return null;

            // Equals 1 for square bounds and falls toward e^-1 ≈ 0.37 for a flat line; a zero-size
            // box gives 0/0, which is NaN.
            double circleConf1 = Math.Exp(-Math.Abs(head1.Bounds.Width - head1.Bounds.Height) / (head1.Bounds.Height + head1.Bounds.Width));
            double circleConf2 = Math.Exp(-Math.Abs(head2.Bounds.Width - head2.Bounds.Height) / (head2.Bounds.Height + head2.Bounds.Width));

            double thNom1, thNom2;
            // 1 - exp(1 - distThresh/thresh) rises toward 1 as the head gets closer. For example,
            // distThresh 30 and thresh 10 give 1 - e^-2 ≈ 0.86, and distance 0 is pinned to 1. A
            // group with no strokes keeps thresh at MaxValue and gets about 1 - e ≈ -1.72, a
            // negative score.
            if (thresh1 == 0)
                thNom1 = 1;
            else
                thNom1 = 1 - Math.Exp(1 - distThresh / thresh1);

            if (thresh2 == 0)
                thNom2 = 1;
            else
                thNom2 = 1 - Math.Exp(1 - distThresh / thresh2);

            double cf1 = circleConf1 * thNom1;
            double cf2 = circleConf2 * thNom2;

            // NaN scores count as 0 so the comparison below stays defined.
            if (double.IsNaN(cf1))
                cf1 = 0;
            if (double.IsNaN(cf2))
                cf2 = 0;

            // Strict comparison: equal scores choose the toA end and report dirCorrect true.
            if (cf1 > cf2)
            {
                dirCorrect = false;
                headConfidence = cf1;
                return head1;
            }
            else
            {
                dirCorrect = true;
                headConfidence = cf2;
                return head2;
            }
        }
        /// <summary>
        /// Same two-ended search as FindArrowHead with a tighter radius of distThresh/2. A stroke
        /// counts only if its diagonal is under 80% of the whole shaft's diagonal. Each end then
        /// keeps its best-scoring stroke subset from BestHeadSubset. An end with no strokes scores
        /// double.MinValue, so any nonempty end beats it.
        /// </summary>
        private static Strokes FindArrowHeadNew(ArrowCandidate a, Strokes usableStrokes, double distThresh, out bool dirCorrect, out double headConfidence)
        {
            Strokes head1 = new Strokes();
            Strokes head2 = new Strokes();

            double thresh = 0;
            double thresh1 = double.MaxValue;
            double thresh2 = double.MaxValue;
            for (int i = 0; i < usableStrokes.Count; i++)
            {
                if (!a.strokes.Contains(usableStrokes[i]))
                {
                    usableStrokes[i].ClosestPoint(a.fromA, out thresh);
                    if (thresh < distThresh / 2 && Utils.Diagonal(usableStrokes[i].Bounds) < Utils.Diagonal(a.strokes.Bounds) * 0.8)
                    {
                        head1.AddStroke(usableStrokes[i]);
                        if (thresh < thresh1)
                            thresh1 = thresh;
                    }

                    usableStrokes[i].ClosestPoint(a.toA, out thresh);
                    if (thresh < distThresh / 2 && Utils.Diagonal(usableStrokes[i].Bounds) < Utils.Diagonal(a.strokes.Bounds) * 0.8)
                    {
                        head2.AddStroke(usableStrokes[i]);
                        if (thresh < thresh2)
                            thresh2 = thresh;
                    }
                }
            }

            dirCorrect = false;
            headConfidence = 0;

            if (head1.Count == 0 && head2.Count == 0)
                return null;

            double cf1;
            head1 = BestHeadSubset(a.fromA, head1, distThresh, out cf1);

            double cf2;
            head2 = BestHeadSubset(a.toA, head2, distThresh, out cf2);

            if (cf1 > cf2)
            {
                dirCorrect = false;
                headConfidence = cf1;
                return head1;
            }
            else
            {
                dirCorrect = true;
                headConfidence = cf2;
                return head2;
            }
        }

        /// <summary>
        /// Scores every nonempty subset of the given strokes as a head at arrowTip and returns the
        /// best one along with its score. It returns null with double.MinValue when given no
        /// strokes. Work grows as 2^n with the stroke count, for example 8 subsets for 3 strokes.
        /// </summary>
        private static Strokes BestHeadSubset(Point arrowTip, Strokes usableStrokes, double distThresh, out double headConfidence)
        {
            Strokes SelectedSubset = null;
            headConfidence = double.MinValue;
            if (usableStrokes.Count == 0)
                return SelectedSubset;

            List<Stroke> SelectStrokeList = new List<Stroke>();
            for (int i = 0; i < usableStrokes.Count; i++)
            {
                SelectStrokeList.Add(usableStrokes[i]);
            }

            var pset = GetPowerSet(SelectStrokeList).ToList();
            for (int i = 0; i < pset.Count; i++)
            {
                List<Stroke> temp = pset[i].ToList();
                if (temp.Count == 0) continue;

                Strokes strokes = new Strokes(temp);
                // The centroid is the centre of the subset's bounding box, not an average of its
                // points.
                Point Centroid = new Point(Utils.CenterX(strokes.Bounds), Utils.CenterY(strokes.Bounds));

                double dist = arrowTip.Distance(Centroid);
                double circleConf1 = Math.Exp(-Math.Abs(strokes.Bounds.Width - strokes.Bounds.Height) / (strokes.Bounds.Height + strokes.Bounds.Width));

                double thNom1;
                // 1 - exp(1 - 2·distThresh/dist), clamped at 0, is positive only while the
                // centroid is nearer than 2·distThresh. For example, distThresh 20 and dist 10
                // give 1 - e^-3 ≈ 0.95, and dist 40 gives 0.
                if (dist == 0)
                    thNom1 = 1;
                else
                    thNom1 = 1 - Math.Exp(1 - distThresh * 2 / dist);

                if (thNom1 < 0)
                    thNom1 = 0;

                double cf1 = circleConf1 * thNom1;

                if (double.IsNaN(cf1))
                    cf1 = 0;

                // Strictly greater wins, so earlier subsets keep ties. If every score is 0, the
                // first nonempty subset (the first stroke alone) is still chosen, because 0
                // exceeds the initial MinValue.
                if (cf1 > headConfidence)
                {
                    headConfidence = cf1;
                    SelectedSubset = strokes;
                }
            }

            return SelectedSubset;
        }

        /// <summary>
        /// Enumerates subsets as bitmasks m from 0 to 2^n - 1, where bit i includes list[i]. For
        /// [a, b, c], m = 5 (binary 101) yields {a, c}, and m = 0 yields the empty set. Evaluation
        /// is lazy, so the list is read when the result is enumerated.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GetPowerSet<T>(List<T> list)
        {
            return from m in Enumerable.Range(0, 1 << list.Count)
                   select
                       from i in Enumerable.Range(0, list.Count)
                       where (m & (1 << i)) != 0
                       select list[i];
        }

        /// <summary>
        /// A point paired with its distance from a shaft end, used to sort and keep the points
        /// nearest that end.
        /// </summary>
        private struct PointWithDistance
        {
            public Point point;
            public double distance;

            public PointWithDistance(Point point, double distance)
            {
                this.point = point;
                this.distance = distance;
            }
        }

        /// <summary>
        /// Decides the head end from the shaft's own ends when there are no separate head strokes.
        /// For each end it takes up to the 20 points of the end stroke nearest that end and within
        /// distThresh/2 of it, then scores the compactness and size of their bounds, lowered by
        /// line-likeness and scaled by circle-likeness. It returns true when the toA end wins,
        /// along with the shaft point nearest that symbol, its distance and the square root of the
        /// winning score.
        /// </summary>
        private static bool FindArrowHead2(ArrowCandidate a, double distThresh, out Point head, out double dist, out double headConfidence)
        {
            List<PointWithDistance> pointsFrom = new List<PointWithDistance>();
            List<PointWithDistance> pointsTo = new List<PointWithDistance>();
            RectangleF r1, r2;

            for (int i = 0; i < a.strokes[0].Length; i++)
            {
                double d = a.fromA.Distance(a.strokes[0][i]);
                if (d < distThresh / 2)
                    pointsFrom.Add(new PointWithDistance(a.strokes[0][i], d));
            }

            for (int i = 0; i < a.strokes.Last().Length; i++)
            {
                double d = a.toA.Distance(a.strokes.Last()[i]);
                if (d < distThresh / 2)
                    pointsTo.Add(new PointWithDistance(a.strokes.Last()[i], d));
            }

            // The comparer sorts ascending, so the loops below keep the points closest to each
            // end.
            pointsFrom.Sort(ComparePointsByDistanceDescend);
            pointsTo.Sort(ComparePointsByDistanceDescend);

            int embededPoints = 20;
            List<Point> decisionPoint1 = new List<Point>();
            List<Point> decisionPoint2 = new List<Point>();
            for (int i = 0; i < pointsFrom.Count && i < embededPoints; i++)
                decisionPoint1.Add(pointsFrom[i].point);

            for (int i = 0; i < pointsTo.Count && i < embededPoints; i++)
                decisionPoint2.Add(pointsTo[i].point);

            r1 = new Stroke(decisionPoint1).Bounds;
            r2 = new Stroke(decisionPoint2).Bounds;

            double Area1 = r1.Width * r1.Height;
            double Area2 = r2.Width * r2.Height;

            double WidthHeightRatioTh = distThresh / 10.0;

            double circleConf1 = Math.Exp(-Math.Abs(r1.Width - r1.Height) / (r1.Height + r1.Width));
            double circleConf2 = Math.Exp(-Math.Abs(r2.Width - r2.Height) / (r2.Height + r2.Width));

            // Tiny boxes are penalized against a scale of distThresh/10. For example, distThresh
            // 30 gives 3² = 9, so an area of 90 gives e^-0.1 ≈ 0.90 and an area of 9 gives e^-1 ≈
            // 0.37. A zero area drives the factor to 0.
            double WidthHeightRatioConf1 = Math.Exp(-Math.Pow(WidthHeightRatioTh, 2) / (Area1));
            double WidthHeightRatioConf2 = Math.Exp(-Math.Pow(WidthHeightRatioTh, 2) / (Area2));

            double cf1 = circleConf1 * WidthHeightRatioConf1;
            double cf2 = circleConf2 * WidthHeightRatioConf2;

            if (double.IsNaN(cf1))
                cf1 = 0;
            if (double.IsNaN(cf2))
                cf2 = 0;

            LineClassifier liner1 = new LineClassifier(0.95, distThresh * 0.2, 50, 2);
            IDiagramEntity result = liner1.Classify(new Stroke(decisionPoint1));

            IDiagramEntity result2 = liner1.Classify(new Stroke(decisionPoint2));

            // A straight run of end points looks less like a head, so the score is scaled by one
            // minus the line confidence. A null classification leaves the score unchanged.
            if (result != null)
                cf1 *= (1.0 - result.Confidence);
            if (result2 != null)
                cf2 *= (1.0 - result2.Confidence);

            CircleClassifier circler1 = new CircleClassifier(0.95, distThresh * 0.2, 100, 2);
            result = circler1.Classify(new Stroke(decisionPoint1));

            result2 = circler1.Classify(new Stroke(decisionPoint2));

            // A curved or closed cluster looks more like a head, so the score is scaled by the
            // circle confidence.
            if (result != null)
                cf1 *= (result.Confidence);
            if (result2 != null)
                cf2 *= (result2.Confidence);


            // Ties pick the toA end and return true, as in the other head finders.
            if (cf1 > cf2)
            {
                head = a.strokes[0].ClosestPoint(a.fromS, out dist);
                headConfidence = Math.Sqrt(cf1);
                return false;
            }
            else
            {
                head = a.strokes.Last().ClosestPoint(a.toS, out dist);
                headConfidence = Math.Sqrt(cf2);
                return true;
            }
        }

        /// <summary>
        /// Builds a symmetric matrix of the smallest distance between any endpoint of stroke i and
        /// any endpoint of stroke j, the minimum of four pairs. Rows and columns follow stroke
        /// position, and the diagonal stays 0.
        /// </summary>
        public static float[,] ComputeDistancesEndpoints(Strokes strokes)
        {
            float[,] array = new float[strokes.Count, strokes.Count];
            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = i + 1; j < strokes.Count; j++)
                {
                    float temp = Single.MaxValue;
                    Point[] endpoints_stroke1 = new Point[] { strokes[i][0], strokes[i][strokes[i].Length - 1] };
                    Point[] endpoints_stroke2 = new Point[] { strokes[j][0], strokes[j][strokes[j].Length - 1] };

                    for (int m = 0; m < endpoints_stroke1.Length; m++)
                    {
                        for (int n = 0; n < endpoints_stroke2.Length; n++)
                        {
                            Point ep1 = endpoints_stroke1[m];
                            Point ep2 = endpoints_stroke2[n];

                            float d = (float)ep1.Distance(ep2);
                            if (d < temp)
                                temp = d;
                        }
                    }

                    array[i, j] = temp;
                    array[j, i] = temp;
                }
            }
            return array;
        }

        /// <summary>
        /// Returns the bounding-box diagonal at index Count/2 after sorting, which is the upper
        /// middle value for even counts; for example, [10, 20, 30, 40] gives 30. An empty set
        /// returns -1.
        /// </summary>
        public static double GetMedianDiagonal(Strokes strokes)
        {
            if (strokes.Count == 0)
                return -1;

            List<double> Diagonals = new List<double>();
            for (int i = 0; i < strokes.Count; i++)
            {
                Diagonals.Add(Utils.Diagonal(strokes[i].Bounds));
            }

            Diagonals.Sort();

            return Diagonals[Diagonals.Count / 2];
        }

        /// <summary>
        /// Returns 1 when a costs more, so List.Sort orders candidates from smallest to largest
        /// dist.
        /// </summary>
        private static int CompareByDistanceDescend(ArrowCandidate a, ArrowCandidate b)
        {
            if (a.dist == b.dist)
                return 0;
            else if (a.dist > b.dist)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// Returns 1 when a is less confident, so sorting puts the most confident instance first.
        /// </summary>
        private static int CompareByConfidence(SymbolInstance a, SymbolInstance b)
        {
            if (a.confidence == b.confidence)
                return 0;
            else if (a.confidence < b.confidence)
                return 1;
            else
                return -1;
        }

        /// <summary>
        /// Computes 2^(-dist/thresh), because C = ln 2 / thresh. Distance 0 gives 1, distance equal
        /// to thresh gives 0.5, and twice thresh gives 0.25.
        /// </summary>
        private static double SigmaFunction(double dist, double thresh)
        {
            double C = -Math.Log(0.5) / thresh;
            return Math.Exp(-C * dist);
        }

        /// <summary>
        /// Returns 1 when a is farther, so sorting puts the nearest points first.
        /// </summary>
        private static int ComparePointsByDistanceDescend(PointWithDistance a, PointWithDistance b)
        {
            if (a.distance == b.distance)
                return 0;
            else if (a.distance > b.distance)
                return 1;
            else
                return -1;
        }
    }
}
