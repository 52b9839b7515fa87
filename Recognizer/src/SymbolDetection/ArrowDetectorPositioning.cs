/*
 * Finds arrows that link pairs of already recognised symbols among a set of ink strokes. The list
 * overload of DetectArrows walks over symbol pairs and calls the pair overload for each pair. Both
 * overloads share one distance threshold and one endpoint-distance matrix, which are computed once
 * up front. For a pair, free strokes are chained breadth-first from strokes touching the first
 * symbol toward the second, and chains that overlap are dropped, shortest first. Each end of a
 * surviving chain is split at corners, and the strokes near its tip are rotated about that tip and
 * scored by the arrow-head classifier chosen in the constructor. The end with the higher total
 * head score sets the arrow's direction, and the arrow's confidence decays exponentially with its
 * total gap length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Recognizer.HoP;

using arrowclassifier;

using arrowclassifierFC;

using arrowclassifierFCinkML;
using Recognizer.StrokeSegmentation;
using Microsoft.Ink;

using Recognizer;
using System.Drawing;

namespace Recognizer.SymbolDetection
{
    /// <summary>
    /// One instance holds exactly one loaded arrow-head classifier, chosen by the database name,
    /// plus running totals of classifier calls; the detection methods add to that state but never
    /// reset it.
    /// </summary>
    public class ArrowDetectorPositioning {
        /// <summary>
        /// FC and FA differ in how pairs are enumerated (FA also pairs a symbol with itself), in
        /// the neighbourhood and shrink factors, in the maximum strokes per path (4 versus 2), and
        /// in an extra confidence rescaling that applies only to FA.
        /// </summary>
        public enum DOMAIN { FC = 0, FA = 1 };
    
        public delegate void InputEventHandler(Strokes strokes, SymbolInstance symbol1, SymbolInstance symbol2);
        public event InputEventHandler Input;

        public delegate void ResultEventHandler(SymbolInstance arrow);
        public event ResultEventHandler Result;

        public delegate void ShowEventHandler();
        public event ShowEventHandler Show;

        /// <summary>
        /// Compared with "FCinkML" and "FC" both in the constructor and in
        /// ClassifyArrowHeadCandidates, and any other value falls to the default classifier; the
        /// two places use the same tests, so the classifier that is called is always the one that
        /// was created.
        /// </summary>
        private string database = ""; 

        private arrowclassifier.ArrowClassifier arrowClassifier;
        private arrowclassifierFC.ArrowClassifier arrowClassifierFC;
        private arrowclassifierFCinkML.ArrowClassifier arrowClassifierFCinkML;
			
        /// <summary>
        /// Total milliseconds spent in classifier calls and the number of strokes classified, both
        /// added to by ClassifyArrowHeadCandidates; dividing the first by the second gives the mean
        /// time per call.
        /// </summary>
        public double miliTime;
        public int classifications;

        /// <summary>
        /// Creates and loads only the classifier matching the database name; the other two fields
        /// stay null and are never used, because classification selects by the same name.
        /// </summary>
        public ArrowDetectorPositioning(string database)
        {
            this.database = database;
            if (database.CompareTo("FCinkML") == 0)
            {
                this.arrowClassifierFCinkML = new arrowclassifierFCinkML.ArrowClassifier();
                this.arrowClassifierFCinkML.LoadNet(4);
            }
            else if (database.CompareTo("FC") == 0)
            {
                this.arrowClassifierFC = new arrowclassifierFC.ArrowClassifier();
                this.arrowClassifierFC.LoadNet(8);
            }
            else
            {
                this.arrowClassifier = new arrowclassifier.ArrowClassifier();
                this.arrowClassifier.LoadNet(8);
            }
        }

        /// <summary>
        /// Runs the pair detector over every eligible pair of symbols and concatenates the results.
        /// A distThresh of -1 and a null matrix mean they are computed here once, so every pair is
        /// judged with the same threshold and the same endpoint distances; a matrix supplied by the
        /// caller must be indexed by stroke ManagedId.
        /// </summary>
        public List<SymbolInstance> DetectArrows(Strokes strokes, List<SymbolInstance> symbols, double distThresh = -1, DOMAIN domain = DOMAIN.FC, float[,] strokeDistances = null) {
            List<SymbolInstance> arrows = new List<SymbolInstance>();
            // The default gap threshold is 35% of the median stroke bounding-box diagonal, so a
            // median of 200 gives 70; with no strokes, GetMedianDiagonal returns -1 and this
            // becomes -0.35.
            if (distThresh == -1) { 
                distThresh = GetMedianDiagonal(strokes)*0.35; 
            }
            if (strokeDistances == null) { 
                strokeDistances = ComputeDistancesEndpoints(strokes); 
            }
            
            for (int i = 0; i < symbols.Count; i++) { 
                // In FC each unordered pair is visited once because j starts after i; in FA, j
                // starts at i, so a symbol is also paired with itself and self-loops can be found.
                int indSym1 = i+1; 
                if (domain == DOMAIN.FA) { indSym1 = i; }
                for (int j = indSym1; j < symbols.Count; j++) {
                    // In FC this skips a pair that is the same symbol or has the same Strokes
                    // object; in FA the test always passes.
                    if (domain == DOMAIN.FA || (symbols[i] != symbols[j] && symbols[i].Strokes != symbols[j].Strokes)) {
                        // A symbol paired with itself passes; otherwise, pairs whose stroke sets
                        // overlap are skipped.
                        if (symbols[i] == symbols[j] || !symbols[i].Strokes.IsSharingStrokes(symbols[j].Strokes)) {
                            // Symbols named arrow, text, label or arrow_in never serve as arrow
                            // endpoints.
                            if (symbols[i].Name.CompareTo("arrow") != 0 && symbols[j].Name.CompareTo("arrow") != 0 && symbols[i].Name.CompareTo("text") != 0 && symbols[j].Name.CompareTo("text") != 0 && symbols[i].Name.CompareTo("label") != 0 && symbols[j].Name.CompareTo("label") != 0 && symbols[i].Name.CompareTo("arrow_in") != 0 && symbols[j].Name.CompareTo("arrow_in") != 0) {
                                List<SymbolInstance> detectedArrows = DetectArrows(strokes, symbols[i], symbols[j], distThresh, domain, strokeDistances);
                                // The pair overload returns null when its guard fails, which can
                                // happen only outside FA.
                                if (detectedArrows != null) {
                                    if (domain == DOMAIN.FA) {
                                        for (int k = 0; k < detectedArrows.Count; k++) {
                                            double dist = detectedArrows[k].fPoint.Distance(detectedArrows[k].tPoint);
                                            // FA multiplies confidence by
                                            // 0.5^((distThresh/2)/dist), where dist is the
                                            // distance between the arrow's two symbol attachment
                                            // points; with distThresh 100, a dist of 50 keeps
                                            // half, a dist of 10 keeps about 3%, and a dist of 0
                                            // gives 0. Arrows that fall below 0.001 are dropped.
                                            double confADD = SigmaFunctionInverse(dist, distThresh/2.0);
                                            detectedArrows[k].confidence *= confADD;
                                            if (detectedArrows[k].confidence >= 0.001) {
                                                arrows.Add(detectedArrows[k]); 
                                            }
                                        }
                                    }
                                    else { 
                                        arrows.AddRange(detectedArrows); 
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return arrows;
        }

        /// <summary>
        /// Finds arrows between one pair of symbols in five steps: filter the free strokes, grow
        /// stroke paths breadth-first from symbol1 to symbol2, keep the shortest paths that do not
        /// overlap, classify head strokes at both ends of each path, and return the best arrow for
        /// each distinct stroke set. The list returned can be empty; null comes only from the
        /// guard.
        /// </summary>
        public List<SymbolInstance> DetectArrows(Strokes strokes, SymbolInstance symbol1, SymbolInstance symbol2, double distThresh = -1, DOMAIN domain = DOMAIN.FC, float[,] strokeDistances = null) {
            // The guard applies only outside FA; in FA, symbol1 may equal symbol2 so that
            // self-loops can be found.
            if (domain != DOMAIN.FA && (symbol1 == null || symbol2 == null || symbol1 == symbol2 || strokes == null || strokes.Count == 0)) { return null; }
            // Stroke centroids are tested against a shrunken symbol region: -0.1 for data, state
            // and final_state, -0.05 for other symbols, and FC later multiplies these by 4 to get
            // -0.4 and -0.2.
            double shrinkFactorSym1 = (symbol1.Name.CompareTo("data") == 0 || symbol1.Name.CompareTo("state") == 0 || symbol1.Name.CompareTo("final_state") == 0) ? -0.1 : -0.05;
            double shrinkFactorSym2 = (symbol2.Name.CompareTo("data") == 0 || symbol2.Name.CompareTo("state") == 0 || symbol2.Name.CompareTo("final_state") == 0) ? -0.1 : -0.05;
            double distMultiplier = (domain == DOMAIN.FC)? 1.0 : 1.0;
            // Sets the tolerance for a stroke touching a symbol: 0.2 for connection, state and
            // final_state and 0.1 otherwise, which FC scales by 1.5 to 0.3 or 0.15.
            double neighborhoodThresholdSym1 = (symbol1.Name.CompareTo("connection") == 0 || symbol1.Name.CompareTo("state") == 0 || symbol1.Name.CompareTo("final_state") == 0) ? 0.2*distMultiplier : 0.1*distMultiplier;
            double neighborhoodThresholdSym2 = (symbol2.Name.CompareTo("connection") == 0 || symbol2.Name.CompareTo("state") == 0 || symbol2.Name.CompareTo("final_state") == 0) ? 0.2*distMultiplier : 0.1*distMultiplier;
            
            if (domain == DOMAIN.FC) {
                neighborhoodThresholdSym1 *= 1.5;
                neighborhoodThresholdSym2 *= 1.5;
                shrinkFactorSym1 *= 4;
                shrinkFactorSym2 *= 4;
            }
      
            List<SymbolInstance> arrows = new List<SymbolInstance>();
            Strokes remainingStrokes = new Strokes();
            int i;
            // A stroke can become part of an arrow only if it belongs to neither symbol, its
            // centroid lies outside both shrunken symbols, and it is not flagged used.
            for (i = 0; i < strokes.Count; i++) {
                if (!symbol1.Strokes.Contains(strokes[i]) && !symbol2.Strokes.Contains(strokes[i]) && //they are not symbol parts
                    !symbol1.Strokes.IsCentroidInside(strokes[i], shrinkFactorSym1) && //their centroid is not in the symbol
                    !symbol2.Strokes.IsCentroidInside(strokes[i], shrinkFactorSym2) &&
                    !strokes[i].used) {
                        remainingStrokes.AddStroke(strokes[i]);
                }
            }
   
            // Holds partial paths for the breadth-first search; finalCandidates collects every
            // path, of any length, whose last stroke touches symbol2.
            Queue<ArrowCandidate> pathsQueue = new Queue<ArrowCandidate>();
            List<ArrowCandidate> finalCandidates = new List<ArrowCandidate>();
            //initialize candidates
            for (i = 0; i < remainingStrokes.Count; i++) {
                // Each free stroke touching symbol1 seeds a one-stroke path. The stroke end
                // nearest symbol1 becomes fromA, the matching symbol point becomes fromS, and the
                // other end becomes toA, the end the path grows from.
                if (symbol1.Strokes.IsSpatialNeighbours(remainingStrokes[i], neighborhoodThresholdSym1)) {
                    //check from which end point it starts
                    double dist;
                    Point[] closestPair;
                    Point otherPoint;
                    int cpt = -1;
                    // With connection points, the nearest connection point is used and its index
                    // is kept in cpt1; otherwise the nearest point on the symbol's strokes is used
                    // and cpt1 stays -1.
                    if(symbol1.GetConnectionPoints() != null) {
                        closestPair = symbol1.ClosestConnectionPointEndPoint(remainingStrokes[i], out dist, out cpt);
                        otherPoint = closestPair[1] == remainingStrokes[i][0] ? remainingStrokes[i].Last() : remainingStrokes[i][0];
                    }
                    else {
                        closestPair = symbol1.Strokes.ClosestPointEndPoint(remainingStrokes[i], out dist);
                        otherPoint = closestPair[1] == remainingStrokes[i][0] ? remainingStrokes[i].Last() : remainingStrokes[i][0];
                    }
                    // create candidate
                    Strokes candidateStrokes = new Strokes();
                    candidateStrokes.AddStroke(remainingStrokes[i]);
                    ArrowCandidate candidate = new ArrowCandidate(candidateStrokes);
                    // dist1 is the gap between symbol1 and the arrow's start, dist accumulates the
                    // gaps between chained strokes, and dist2 is the gap to symbol2; their sum
                    // ranks and scores the candidate.
                    candidate.dist1 = (float)dist;
                    candidate.fromS = closestPair[0];
                    candidate.fromA = closestPair[1];
                    candidate.toA = otherPoint;
                    // toAprev starts at fromA so that the end-side corner walk has an entry point
                    // even for a one-stroke path.
                    candidate.toAprev = candidate.fromA;
                    candidate.cpt1 = cpt;
                    pathsQueue.Enqueue(candidate);
                }
            }

            // Bounds the search by extending paths only until they hold 4 strokes in FC or 2 in
            // FA.
            int limitStrokes = (domain == DOMAIN.FC) ? 4 : 2;
            //get final candidates
            while (pathsQueue.Count > 0) {          
                ArrowCandidate candidate = pathsQueue.Dequeue();
                //if connects with second symbol, add candidate
                if (symbol2.Strokes.IsSpatialNeighbours(candidate.strokes.Last(), neighborhoodThresholdSym2)) {
                    double dist;
                    Point[] closestPair;
                    int cpt = -1;
                    if (symbol2.GetConnectionPoints() != null) {
                        // toS is the symbol2 point nearest the current far end toA, taken either
                        // as a connection point (with its index in cpt2) or as a point on the
                        // symbol's strokes.
                        closestPair = new Point[] { symbol2.ClosestConnectionPoint(candidate.toA, out dist, out cpt), candidate.toA };
                    }
                    else {
                        closestPair = new Point[] { symbol2.Strokes.ClosestPoint(candidate.toA, out dist), candidate.toA };
                    }
                    candidate.dist2 = (float)dist;
                    candidate.toS = closestPair[0];                  
                    candidate.cpt2 = cpt;
                    finalCandidates.Add(candidate);
                    if (candidate.reached) {
                        continue;
                    }
                    candidate.reached = true;
                }

                //expand candidate if we haven't reached max depth
                if (candidate.strokes.Count < limitStrokes) {
                    // Extends the path with every free stroke not already in it whose endpoint gap
                    // to the path's last stroke is under distThresh, so one path can fork into
                    // several.
                    for (int j = 0; j < remainingStrokes.Count; j++) {
                        if (candidate.strokes.Contains(remainingStrokes[j])) { continue; }
                        // The matrix is read by ManagedId, but ComputeDistancesEndpoints fills it
                        // by position, so each stroke's ManagedId must equal its index in the
                        // collection the matrix was built from.
                        float dist = strokeDistances[candidate.strokes.Last().ManagedId, remainingStrokes[j].ManagedId];
                        if (dist < distThresh) {
                            //create paths by concatenating with all strokes within threshold
                            Point closestEndPoint = remainingStrokes[j].ClosestEndPoint(candidate.toA);
                            Point otherEndPoint = closestEndPoint == remainingStrokes[j][0] ? remainingStrokes[j].Last() : remainingStrokes[j][0];
                            // Each extension clones the stroke collection before appending and
                            // copies the endpoints, gaps and connection indices; dist grows by the
                            // gap just bridged, while reached is not copied and starts false.
                            ArrowCandidate pathCopy = new ArrowCandidate(candidate.strokes.Clone(false));
                            pathCopy.dist = candidate.dist + dist;
                            pathCopy.fromS = candidate.fromS;
                            pathCopy.fromA = candidate.fromA;
                            pathCopy.toA = otherEndPoint; 
                            pathCopy.dist1 = candidate.dist1;
                            pathCopy.cpt1 = candidate.cpt1;
                            pathCopy.cpt2 = candidate.cpt2;
                            pathCopy.toAprev = candidate.toA;
                            pathCopy.strokes.AddStroke(remainingStrokes[j]);                            
                            pathsQueue.Enqueue(pathCopy);
                        }
                    }
                }
            }

            //sort final candidatesc
            finalCandidates.Sort(CompareByDistanceAscend);
            //remove conficting candidates
            for (int p = 0; p < finalCandidates.Count; p++) {
                // After sorting by total gap (dist1+dist+dist2) ascending, each kept candidate
                // removes every later candidate that shares a stroke with it, so shorter paths win
                // and no two survivors share a stroke; for example, a 30-unit path {a,b} removes a
                // 45-unit path {b}.
                for (int pp = p+1; pp < finalCandidates.Count; pp++) {
                    if (finalCandidates[p].strokes.IsSharingStrokes(finalCandidates[pp].strokes)) {
                        finalCandidates.RemoveAt(pp);
                        pp--;
                    }
                }
            }
 
          
            // segment last arrow and classify
            for (int p = 0; p < finalCandidates.Count; p++) {
                // ArrowCandidate is a struct, so this is a copy: changes below to toA, fromA,
                // dist1 and dist2 stay local, but its strokes collection is the same object as the
                // one in the list.
                ArrowCandidate candidate = finalCandidates[p];
                //we only segment the last stroke in the candidate
                Stroke unsegmentedStrokeEnd = candidate.strokes.Last();
                Strokes toSegment = new Strokes(new Stroke[] { unsegmentedStrokeEnd });
                // Only the path's last stroke is split here, and any pieces left over after the
                // walk below are offered to the head classifier.
                Strokes segmentationEnd = MergeFC.SegmentStrokes(toSegment);
                //there's a corner; go along the segmentation until reaching sym2
                Stroke lastSegStrokeNotShared = null;
                // With several pieces, walks along the chain starting from toAprev. Each step
                // takes the piece whose nearer end is closest to the current entry point, moves
                // toA to that piece's far end, recomputes dist2 from there to toS, and removes the
                // piece; the walk ends when the piece taken touches symbol2 or no pieces remain.
                if (segmentationEnd.Count > 1) {
                    int iteration = 0;
                    while (lastSegStrokeNotShared == null || !symbol2.Strokes.IsSpatialNeighbours(lastSegStrokeNotShared, neighborhoodThresholdSym2)) {
                        if (segmentationEnd.Count <= 0) { break; }
                        // From the second step on, the entry point is the far end reached on the
                        // previous step.
                        if (iteration != 0) {
                            candidate.toAprev = candidate.toA;
                        }
                        double minDist = double.MaxValue; 
                        Point point = new Point(); 
                        int minInd = -1;
                        for (int j = 0; j < segmentationEnd.Count; j++) {
                            Point end1 = segmentationEnd[j].First();
                            Point end2 = segmentationEnd[j].Last();
                            double d1 = candidate.toAprev.Distance(end1);
                            double d2 = candidate.toAprev.Distance(end2);
                            double d;
                            if (d1 < d2) {
                                d = d1;
                            }
                            else {
                                d = d2;
                                Point swap = end1;
                                end1 = end2;
                                end2 = swap;                                
                            }
                            if (d < minDist) {
                                minDist = d;
                                minInd = j;
                                point = end2;
                            }
                        }
                        // Walked pieces are removed from segmentationEnd, so only unwalked pieces
                        // remain to be tested as head strokes.
                        lastSegStrokeNotShared = segmentationEnd[minInd];
                        segmentationEnd.RemoveStrokeAt(minInd);
                        candidate.toA = point;
                        candidate.dist2 = (float)point.Distance(candidate.toS);
                        iteration++;
                    }
                }

                Stroke arrowHeadStrokeEnd;
                // The last walked piece is the shaft end. With no walk, DefineLastShaftStroke
                // picks the piece whose bounding-box centre is closest to both given points, which
                // for a single piece is that piece.
                if (lastSegStrokeNotShared != null) {
                    arrowHeadStrokeEnd = lastSegStrokeNotShared;
                }
                else {
                    arrowHeadStrokeEnd = DefineLastShaftStroke(segmentationEnd, candidate.toAprev, candidate.toA);
                }
                //classify last end of the arrow candidate
                //check which end point of the head stroke is sharing with other strokes in the candidate
                Point arrowHeadSharingEndEnd = arrowHeadStrokeEnd.ClosestEndPoint(candidate.toA);
                // The shaft piece's end nearest toA is taken as the tip, and beginningEnd tells
                // GetArrowAngle which end of the piece to measure the direction from.
                bool beginningEnd = arrowHeadSharingEndEnd == arrowHeadStrokeEnd[0] ? true : false;
                double angleEnd = GetArrowAngle(arrowHeadStrokeEnd, beginningEnd); 
                Strokes checkShaftEnd = new Strokes(); 
                // Head candidates are the remaining pieces other than the shaft piece, plus any
                // free stroke outside the path whose nearest endpoint or bounding-box centre lies
                // within distThresh of the tip.
                for (int j = 0; j < segmentationEnd.Count; j++) {
                    if (segmentationEnd[j] != arrowHeadStrokeEnd) {
                        checkShaftEnd.AddStroke(segmentationEnd[j]);
                    }
                }
                for (int j = 0; j < remainingStrokes.Count; j++) {
                    double d;
                    remainingStrokes[j].ClosestEndPoint(arrowHeadSharingEndEnd, out d);
                    // dabs is the distance from the stroke's bounding-box centre to the tip, and
                    // the smaller of it and the endpoint distance is compared with distThresh.
                    double dabs = Math.Sqrt((Utils.CenterX(remainingStrokes[j].Bounds) - arrowHeadSharingEndEnd.X) * (Utils.CenterX(remainingStrokes[j].Bounds) - arrowHeadSharingEndEnd.X) + (Utils.CenterY(remainingStrokes[j].Bounds) - arrowHeadSharingEndEnd.Y) * (Utils.CenterY(remainingStrokes[j].Bounds) - arrowHeadSharingEndEnd.Y));
                    if (dabs < d) {
                        d = dabs;
                    }
                    if (!candidate.strokes.Contains(remainingStrokes[j]) && d < distThresh) {
                        checkShaftEnd.AddStroke(remainingStrokes[j]);
                    }
                }
                Strokes classificationInputEnd = checkShaftEnd.Clone(true);
                // Rotation by the shaft angle is applied to the clone, not to checkShaftEnd. The
                // tip is the centre of rotation, so its coordinates remain a valid reference point
                // for the classifier's features.
                classificationInputEnd.Rotate(angleEnd, arrowHeadSharingEndEnd.X, arrowHeadSharingEndEnd.Y);
            

                //segment first arrow candidate
                Stroke unsegmentedStrokeBeg = candidate.strokes[0];
                // Repeats the segmentation, walk, tip and angle steps for the path's first stroke
                // toward symbol1, using fromA and fromAprev.
                Strokes toSegment2 = new Strokes(new Stroke[] { unsegmentedStrokeBeg });
                Strokes segmentationBeg = MergeFC.SegmentStrokes(toSegment2);
                //there's a corner; go along the segmentation until reaching sym1
                Stroke lastSegStrokeNotShared2 = null;
                if (segmentationBeg.Count > 1) {
                    // The first step of this walk is measured from toA as it stands after the
                    // end-side walk; later steps are measured from the previous fromA.
                    candidate.fromAprev = candidate.toA;
                    int iteration = 0;
                    while (lastSegStrokeNotShared2 == null || !symbol1.Strokes.IsSpatialNeighbours(lastSegStrokeNotShared2, neighborhoodThresholdSym1)) {
                        if (segmentationBeg.Count <= 0) { break; }
                        if (iteration != 0) {
                            candidate.fromAprev = candidate.fromA;
                        }
                        double minDist = double.MaxValue;
                        Point point = new Point();
                        int minInd = -1;
                        for (int j = 0; j < segmentationBeg.Count; j++) {
                            Point end1 = segmentationBeg[j].First();
                            Point end2 = segmentationBeg[j].Last();
                            double d1 = candidate.fromAprev.Distance(end1);
                            double d2 = candidate.fromAprev.Distance(end2);
                            double d;
                            if (d1 < d2) {
                                d = d1;
                            }
                            else {
                                d = d2;
                                Point swap = end1;
                                end1 = end2;
                                end2 = swap;
                            }
                            if (d < minDist) {
                                minDist = d;
                                minInd = j;
                                point = end2;
                            }
                        }
                        lastSegStrokeNotShared2 = segmentationBeg[minInd];
                        segmentationBeg.RemoveStrokeAt(minInd);
                        candidate.fromA = point;
                        // dist1 is recomputed as the gap from the new start point to fromS.
                        candidate.dist1 = (float)point.Distance(candidate.fromS);                        
                        iteration++;
                    }
                }

                Stroke arrowHeadStrokeBeg;
                if (lastSegStrokeNotShared2 != null) {
                    arrowHeadStrokeBeg = lastSegStrokeNotShared2;
                }
                else {
                    arrowHeadStrokeBeg = DefineLastShaftStroke(segmentationBeg, candidate.toAprev, candidate.toA);
                }
              
                //classify first end of the arrow candidate
                //check which end point of the head stroke is sharing with other strokes in the candidate
                Point arrowHeadSharingEndBeg = arrowHeadStrokeBeg.ClosestEndPoint(candidate.fromA);
                // beginning selects which end of the start-side shaft piece GetArrowAngle walks
                // from.
                bool beginning = arrowHeadSharingEndBeg == arrowHeadStrokeBeg[0] ? true : false;
                double angleBeg = GetArrowAngle(arrowHeadStrokeBeg, beginning);
                Strokes checkShaft = new Strokes();
                for (int j = 0; j < segmentationBeg.Count; j++) {
                    if (segmentationBeg[j] != arrowHeadStrokeBeg) {
                        checkShaft.AddStroke(segmentationBeg[j]);
                    }
                }
                for (int j = 0; j < remainingStrokes.Count; j++) {
                    double d;
                    remainingStrokes[j].ClosestEndPoint(arrowHeadSharingEndBeg, out d);
                    double dabs = Math.Sqrt((Utils.CenterX(remainingStrokes[j].Bounds) - arrowHeadSharingEndBeg.X) * (Utils.CenterX(remainingStrokes[j].Bounds) - arrowHeadSharingEndBeg.X) + (Utils.CenterY(remainingStrokes[j].Bounds) - arrowHeadSharingEndBeg.Y) * (Utils.CenterY(remainingStrokes[j].Bounds) - arrowHeadSharingEndBeg.Y));
                    if (dabs < d) {
                        d = dabs;
                    }
                    if (!candidate.strokes.Contains(remainingStrokes[j]) && d < distThresh) {
                        checkShaft.AddStroke(remainingStrokes[j]);
                    }
                }
                Strokes classificationInputBeg = checkShaft.Clone(true);
                classificationInputBeg.Rotate(angleBeg, arrowHeadSharingEndBeg.X, arrowHeadSharingEndBeg.Y);


                double potEnd = 0.0;
                // classificationEnd[j] and potend[j] refer to checkShaftEnd[j], so the clone must
                // keep stroke order; potEnd sums the scores of the strokes accepted as head.
                bool[] classificationEnd = ClassifyArrowHeadCandidates(arrowHeadSharingEndEnd, classificationInputEnd, out double[] potend);
                Strokes candEnd = new Strokes();
                for (int j = 0; j < classificationEnd.Length; j++) {
                    if (classificationEnd[j] == true) {
                        candEnd.AddStroke(checkShaftEnd[j]);
                        potEnd += potend[j];
                    }
                }

                //classify end candidates at the beginning of the arrow
                double potBeg = 0.0;
                // Classifies the start side the same way, mapping results onto checkShaft by
                // index.
                bool[] classificationBeg = ClassifyArrowHeadCandidates(arrowHeadSharingEndBeg, classificationInputBeg, out double[] potbeg);
                Strokes candBeg = new Strokes();
                for (int j = 0; j < classificationBeg.Length; j++) {
                    if (classificationBeg[j] == true) {
                        candBeg.AddStroke(checkShaft[j]);
                        potBeg += potbeg[j];
                    }
                }

                //if we found head candidate, create arrow symbol
                if (candEnd.Count == 0 && candBeg.Count == 0) { continue; }

                SymbolInstance.ConnectionPoint fromPoint = new SymbolInstance.ConnectionPoint();
                SymbolInstance.ConnectionPoint toPoint = new SymbolInstance.ConnectionPoint();
                // The side with the larger summed head score is treated as the head. If potEnd
                // wins, symbol1 is the source; ties go to the start-side branch, which reverses
                // the direction.
                if (potEnd > potBeg) {
                    for (int j = 0; j < candEnd.Count; j++) {
                        // Head strokes with the split flag set stay in head but are not added to
                        // the arrow's strokes.
                        if (!candEnd[j].split) {
                            candidate.strokes.AddStroke(candEnd[j]);
                        }
                    }
                    SymbolInstance instance = new SymbolInstance(candidate.strokes);
                    instance.head = candEnd;
                    instance.fromSymbol = symbol1;
                    instance.toSymbol = symbol2;
                    // fromPoint records the index of fromA within the path's first stroke.
                    fromPoint.strokeId = candidate.strokes[0].Id;
                    fromPoint.pointId = candidate.strokes[0].Points.IndexOf(candidate.fromA);
                    int toCpt = -1;
                    double dist;
                    Point[] shortPath;
                    // With connection points, the arrow's end point stays toA. Otherwise it is the
                    // head-stroke point nearest the symbol2 point closest to the tip, and dist2
                    // becomes the gap between them.
                    if (symbol2.GetConnectionPoints() != null) {
                        shortPath = new Point[] { symbol2.ClosestConnectionPoint(candidate.toA, out dist, out toCpt), candidate.toA };
                    }
                    else {
                        double dist1;
                        shortPath = new Point[2];
                        shortPath[0] = symbol2.Strokes.ClosestPoint(arrowHeadSharingEndEnd, out dist1);
                        shortPath[1] = candEnd.ClosestPoint(shortPath[0], out dist);
                        candidate.dist2 = (float)dist;
                    }
 
                    // Finds that end point among the arrow's strokes by value: the last match
                    // wins, and if nothing matches, toPoint keeps its initial values.
                    for (int j = 0; j < candidate.strokes.Count; j++) {
                        for (int k = 0; k < candidate.strokes[j].Length; k++) {
                            if (candidate.strokes[j][k] == shortPath[1]) {
                                toPoint.strokeId = candidate.strokes[j].Id;
                                toPoint.pointId = k;
                            }
                        }
                    }
                    Point fPoint = candidate.fromS;
                    Point tPoint = candidate.toS;
                    int s1cpt = candidate.cpt1;
                    int s2cpt = candidate.cpt2;                    
                    // Confidence is 0.5^(total/distThresh): a total of 0 gives 1 and a total equal
                    // to distThresh gives 0.5. Candidates beyond about 6.6 times distThresh fall
                    // under 0.01 and are dropped.
                    instance.confidence = SigmaFunction(candidate.dist1 + candidate.dist + candidate.dist2, distThresh);
                    if (instance.confidence < 0.01) { continue; }
                    instance.Name = "arrow";
                    instance.fromPoint = fromPoint;
                    instance.toPoint = toPoint;
                    instance.fPoint = fPoint;
                    instance.tPoint = tPoint;
                    instance.s1cpt = s1cpt;
                    instance.s2cpt = s2cpt;
                    arrows.Add(instance);
                }
                else {
                    for (int j = 0; j < candBeg.Count; j++) {
                        if (!candBeg[j].split) {
                            candidate.strokes.AddStroke(candBeg[j]);
                        }
                    }
                    SymbolInstance instance = new SymbolInstance(candidate.strokes);
                    instance.head = candBeg;
                    // With the head on the start side, the arrow runs from symbol2 to symbol1; its
                    // from-point is toA in the unsplit last stroke, and the symbol points and
                    // connection indices are swapped.
                    instance.fromSymbol = symbol2;
                    instance.toSymbol = symbol1;
                    fromPoint.strokeId = unsegmentedStrokeEnd.Id;
                    fromPoint.pointId = unsegmentedStrokeEnd.Points.IndexOf(candidate.toA);
                    int toCpt = -1;
                    double dist;
                    Point[] shortpath;
                    if (symbol1.GetConnectionPoints() != null) {
                        shortpath = new Point[] { symbol1.ClosestConnectionPoint(candidate.fromA, out dist, out toCpt), candidate.fromA };
                    }
                    else {
                        double dist1;
                        shortpath = new Point[2];
                        shortpath[0] = symbol1.Strokes.ClosestPoint(arrowHeadSharingEndBeg, out dist1);
                        shortpath[1] = candBeg.ClosestPoint(shortpath[0], out dist);
                        candidate.dist1 = (float)dist;
                    }

                    for (int j = 0; j < candidate.strokes.Count; j++) {
                        for (int k = 0; k < candidate.strokes[j].Length; k++) {
                            if (candidate.strokes[j][k] == shortpath[1]) {
                                toPoint.strokeId = candidate.strokes[j].Id;
                                toPoint.pointId = k;
                            }
                        }
                    }
                    // These read the list entry; its toS, fromS, cpt1 and cpt2 equal the local
                    // copy's, because the loop does not change those fields.
                    Point fPoint = finalCandidates[p].toS;
                    Point tPoint = finalCandidates[p].fromS;
                    int s1cpt = finalCandidates[p].cpt2;
                    int s2cpt = finalCandidates[p].cpt1;                  
                    instance.confidence = SigmaFunction(candidate.dist1 + candidate.dist + candidate.dist2, distThresh);
                    if (instance.confidence < 0.01) { continue; }
                    instance.Name = "arrow";
                    instance.fromPoint = fromPoint;
                    instance.toPoint = toPoint;
                    instance.fPoint = fPoint;
                    instance.tPoint = tPoint;
                    instance.s1cpt = s1cpt;
                    instance.s2cpt = s2cpt;
                    arrows.Add(instance);
                }
            }

           

            List<SymbolInstance> refinedArrows = new List<SymbolInstance>();
         
            //remove repeats
            while (arrows.Count > 0) {
                // Groups arrows whose stroke sets compare equal and keeps the highest-confidence
                // arrow of each group. Each pass removes arrows[0] itself, provided Equals matches
                // an arrow with itself, so the loop ends.
                SymbolInstance instance = arrows[0];
                List<SymbolInstance> repeated = arrows.FindAll(item => item.Strokes.Equals(instance.Strokes));
                repeated.Sort(CompareByConfidenceDescend);
                refinedArrows.Add(repeated[0]);
                arrows.RemoveAll(item => item.Strokes.Equals(instance.Strokes));
            }


            return refinedArrows;
        }



        /// <summary>
        /// Returns the piece whose bounding-box centre minimises the larger of its distances to
        /// from and to. For example, centres at distances 3 and 6, and 8 and 4, score 6 and 8, so
        /// the first piece wins. Returns null for an empty segmentation.
        /// </summary>
        private Stroke DefineLastShaftStroke(Strokes segmentation, Point from, Point to) {
            Stroke ret = null;
            double min = double.MaxValue;
            for (int i = 0; i < segmentation.Count; i++) {

                Point p = new Point(Utils.CenterX(segmentation[i].Bounds), Utils.CenterY(segmentation[i].Bounds));
                double distfrom = p.Distance(from);
                double distTo = p.Distance(to);
                double min1 = Math.Max(distfrom, distTo);
                if (min1 < min) {
                    min = min1;
                    ret = segmentation[i];
                }
            }
            return ret;
        }

        /// <summary>
        /// Scores each candidate stroke separately: pot[i] receives output[1], and
        /// classification[i] is true only when output[0] is exactly 1. Both arrays follow the order
        /// of candidates.
        /// </summary>
        public bool[] ClassifyArrowHeadCandidates(Point tip, Strokes candidates, out double[] pot) {
            //use classifier to get true/false for candidate strokes
            bool[] classification = new bool[candidates.Count];
            pot = new double[candidates.Count];
            for (int i = 0; i < candidates.Count; i++) {
                List<double> features = new List<double>();
                // Features are an (angle, distance) pair for each point relative to the tip, so
                // the vector length is twice the stroke's point count.
                for (int j = 0; j < candidates[i].Length; j++) {
                    //angle
                    double distTip = candidates[i][j].Distance(tip);
                    double angle;
                    double x = candidates[i][j].X - tip.X;
                    // y is negated so that angles grow counter-clockwise with screen y pointing
                    // down; a point exactly on the tip gives Atan2(0,0) = 0.
                    double y = tip.Y - candidates[i][j].Y;
                    angle = Math.Atan2(y, x);
                    if (double.IsNaN(angle)) {
                        angle = 0;
                    }
                    features.Add(angle);
                    features.Add(distTip);
                }
                // Adds the wall-clock time of the classifier call to miliTime.
                DateTime t1 = DateTime.Now;
                double[] output;
                if (database.CompareTo("FCinkML") == 0)
                {
                    output = arrowClassifierFCinkML.Classify(features.ToArray());
                }
                else if (database.CompareTo("FC") == 0)
                {
                    output = arrowClassifierFC.Classify(features.ToArray());
                }
                else 
                {
                    output = arrowClassifier.Classify(features.ToArray());
                }
                DateTime t2 = DateTime.Now;
                miliTime += (t2 - t1).TotalMilliseconds;
                classifications++;
                pot[i] = output[1];
                classification[i] = output[0] == 1 ? true : false; 
            }
            return classification;
        }

        /// <summary>
        /// Returns the direction, in radians via Atan2 with y negated, from a point inside the
        /// stroke to the chosen end. Walking from that end, it stops at the first point where the
        /// straight-line distance is at most 95% of the path length travelled and that path is at
        /// least 500 units; otherwise it uses the far end. For example, a straight stroke from
        /// (0,0) to (1000,0) gives x = -1000, y = 0 and an angle of π.
        /// </summary>
        private double GetArrowAngle(Stroke endStroke, bool beginning) {
            //we compute the angle from the beginnning to the first point of the stroke that is beyond a threshold 
            //in percentage of the distance from the start
            //if the shaft is short, we will get noisy angles
            // to prevent this, we make sure to do at least a minimum of 500 units of translation from the beginning
            int firstInd, ind;
            //get angle beginning
            int length = endStroke.Length;

            firstInd = 0;
            if (beginning) {
                ind = 0;
                double dist = 0;
                double totalDist = 0;
                double percentage = 1;
                while (true) {
                    int nextInd = ind + 1;

                    if (nextInd >= length) {
                        break;
                    }
                    totalDist += endStroke[ind].Distance(endStroke[nextInd]);
                    dist = endStroke[firstInd].Distance(endStroke[nextInd]);	

                    // Repeated identical points give 0/0 = NaN; because NaN <= 0.95 is false, the
                    // walk simply continues.
                    percentage = dist / totalDist;

                    ind = nextInd;
                    if (percentage <= 0.95 && totalDist >= 500) {
                        break;
                    }
                }
            }
            else {
                firstInd = length - 1;
                ind = length - 1;
                double dist = 0;
                double totalDist = 0;
                double percentage = 1;
                while (true) {
                    int nextInd = ind - 1;

                    if (nextInd < 0) {
                        break;
                    }
                    totalDist += endStroke[ind].Distance(endStroke[nextInd]);
                    dist = endStroke[firstInd].Distance(endStroke[nextInd]);

                    percentage = dist / totalDist;
                    ind = nextInd;
                    if (percentage <= 0.95 && totalDist >= 500) {
                        break;
                    }
                }
            }
            // For a one-point stroke, ind equals firstInd, giving Atan2(0,0) = 0.
            double x = endStroke[firstInd].X - endStroke[ind].X;
            double y = endStroke[ind].Y - endStroke[firstInd].Y;
            double angle = Math.Atan2(y, x);
            if (double.IsNaN(angle)) {
                angle = 0;
            }
            return angle;
        }

        //compute median diagonal of bounding boxes of strokes
        public static double GetMedianDiagonal(Strokes strokes) {
            // Returns -1 when there are no strokes; for an even count it takes the upper middle
            // value, so diagonals 10, 20, 30 and 40 give 30.
            if (strokes.Count == 0) { return -1; }
            List<double> diagonals = new List<double>();
            for (int i = 0; i < strokes.Count; i++) {
                diagonals.Add(Utils.Diagonal(strokes[i].Bounds));
            }
            diagonals.Sort();
            return diagonals[diagonals.Count / 2];
        }

        /// <summary>
        /// Builds a symmetric matrix, indexed by position in strokes, holding for each pair the
        /// smallest of the four endpoint-to-endpoint distances; the diagonal stays 0.
        /// </summary>
        public static float[,] ComputeDistancesEndpoints(Strokes strokes) {
            float[,] distances = new float[strokes.Count, strokes.Count];
            for (int i = 0; i < strokes.Count; i++) {
                for (int j = i + 1; j < strokes.Count; j++) {
                    float dist = float.MaxValue;
                    Point[] pts1 = new Point[] { strokes[i][0], strokes[i][strokes[i].Length - 1] };
                    Point[] pts2 = new Point[] { strokes[j][0], strokes[j][strokes[j].Length - 1] };
                    for (int k = 0; k < pts1.Length; k++) {
                        for (int l = 0; l < pts2.Length; l++) {
                            Point p1 = pts1[k];
                            Point p2 = pts2[l];
                            float d = (float)p1.Distance(p2);
                            if (d < dist) {
                                dist = d;
                            }
                        }
                    }
                    distances[i, j] = dist;
                    distances[j, i] = dist;
                }
            }
            return distances;
        }

        /// <summary>
        /// Orders higher confidence first, so repeat removal keeps the best arrow.
        /// </summary>
        private static int CompareByConfidenceDescend(SymbolInstance a, SymbolInstance b) {
            if (a.confidence == b.confidence) {
                return 0;
            }
            else if (a.confidence < b.confidence) {
                return 1;
            }
            else {
                return -1;
            }
        }

        /// <summary>
        /// Holds a path's state during the search; as a struct it is copied on assignment and on
        /// list access, but copies share the strokes collection.
        /// </summary>
        struct ArrowCandidate {
            public Strokes strokes;
            /// <summary>
            /// Arrow start point on the first stroke near symbol1; fromS is the matching point on
            /// symbol1.
            /// </summary>
            public Point fromA;
            public Point fromAprev;                       
            /// <summary>
            /// Current far end of the path, from which it grows and which is matched against
            /// symbol2.
            /// </summary>
            public Point toA;    
            /// <summary>
            /// The end from which toA was reached; it is the entry point for the end-side corner
            /// walk.
            /// </summary>
            public Point toAprev;         
            public Point fromS;
            public Point toS;
            /// <summary>
            /// Gaps from the arrow to symbol1 and to symbol2.
            /// </summary>
            public float dist1, dist2;
            /// <summary>
            /// Sum of the gaps bridged between chained strokes.
            /// </summary>
            public float dist;
            /// <summary>
            /// Connection point indices on symbol1 and symbol2, or -1 when none was used.
            /// </summary>
            public int cpt1, cpt2;
            public bool reached;

            public ArrowCandidate(Strokes strokes) {
                fromS = new Point();
                fromA = new Point();
                toA = new Point();
                toS = new Point();
                fromAprev = new Point();
                toAprev = new Point();
                this.strokes = strokes;
                this.dist = 0; this.dist1 = 0; this.dist2 = 0;
                this.cpt1 = -1; this.cpt2 = -1;
                this.reached = false;
            }
        }

        /// <summary>
        /// Orders candidates by total gap (dist1+dist+dist2), shortest first.
        /// </summary>
        private static int CompareByDistanceAscend(ArrowCandidate a, ArrowCandidate b) {
            float da = a.dist1 + a.dist + a.dist2;
            float db = b.dist1 + b.dist + b.dist2;
            if (da == db) {
                return 0;
            }
            else if (da > db) {
                return 1;
            }
            else {
                return -1;
            }
            
        }

        /// <summary>
        /// Computes exp(-ln2·dist/thresh), which is 0.5^(dist/thresh), so thresh is the distance at
        /// which confidence halves.
        /// </summary>
        private static double SigmaFunction(double dist, double thresh) {
            double fc = -Math.Log(0.5) / thresh;
            return Math.Exp(-fc * dist);
        }

        /// <summary>
        /// Computes 0.5^(thresh/dist), which rises toward 1 as dist grows; a dist of 0 returns 0
        /// directly rather than dividing by zero.
        /// </summary>
        private static double SigmaFunctionInverse(double dist, double thresh) {
            if (dist == 0) {
                return 0;
            }
            double fc = -Math.Log(0.5) / (dist);
            return Math.Exp(-fc * thresh);
        }
    }
}
