/*
 * Turns the ink strokes of one Diagram into recognized symbols and relations, in stages that all
 * read and rewrite that same Diagram object. The detection methods first renumber each stroke's Id
 * and ManagedId to its list position. They then split text strokes from shape strokes, estimate
 * median stroke diagonals, group shape strokes into candidates by distance enumeration or
 * clustering, classify each group and attach arrow hypotheses, which leaves a confidence-sorted
 * list in diagram.Symbols. Filtering methods prune that list per stroke, by conflict or by
 * dangling arrow ends, and FindRelationsOffline builds diagram.Relations from the surviving
 * symbols and the stored median diagonals. The MaxSum methods encode symbols, arrow ends and
 * negative-confidence relations as a weighted constraint problem, run the external toulbar2 solver
 * in a given directory and keep only the symbols it selects, so Symbols and Relations must be
 * filled before they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using Recognizer.DiagramEntities;
using Recognizer.StrokesClassification;
using Recognizer.ModeDetetion;
using Recognizer.Clustering;
using Recognizer.OfflineFeatures;
using Recognizer.SymbolDetection;

namespace Recognizer
{
    /// <summary>
    /// Besides the diagram, an instance keeps only solver statistics and the median diagonal from
    /// the last descriptor run, so these fields describe whichever method ran most recently.
    /// </summary>
    public class DiagramRecognizer
    {
        /// <summary>
        /// The one Diagram every method works on; the methods replace or edit its Symbols,
        /// Relations and median diagonals in place instead of returning results.
        /// </summary>
        private Diagram diagram;
        public Diagram Diagram { get { return diagram; } }

        /// <summary>
        /// Written only by DetectEntitiesWithDescriptorsNoEntity through ComputeDistances, which
        /// leaves it at the 0 set just before the call when there are fewer than two strokes.
        /// </summary>
        private double medianDiagonal;

        /// <summary>
        /// Set only after a solver run succeeds: the number of symbol variables, the number of
        /// binary cost functions written (soft relations, duplicate-arrow negations and two per
        /// arrow), and the whole method's duration in truncated seconds.
        /// </summary>
        public int maxsum_nodes;
        public int maxsum_relations;
        public int maxsum_time;

        public event DisplayMessageEventHandler DisplayMessage;
        /// <summary>
        /// Wall time of the solver process alone, from start to exit; the file writing before it
        /// and the wait for the solution file after it are not included.
        /// </summary>
        public TimeSpan maxsumTime = new TimeSpan(0);
        /// <summary>
        /// Offset added by Conf2Int to every finite cost, so with FACTOR 1000 a confidence of 1
        /// costs 20000 and a confidence of 0 costs 21000.
        /// </summary>
        private int K = 20000;
        /// <summary>
        /// Cost of a forbidden value combination in the constraint problem; it is also written into
        /// the header as the global bound, so any assignment that uses such a tuple is rejected by
        /// the solver.
        /// </summary>
        private int UB = 214748364;

        /// <summary>
        /// Used only in DetectSymbolCandidatesOffline, to compute offline features of a single
        /// stroke for the optional small-arrow check.
        /// </summary>
        OfflineFeatureExtractor featureExtractor = new OfflineFeatureExtractor();

        /// <summary>
        /// Stores the reference, so every later stage edits the caller's Diagram object directly.
        /// </summary>
        public DiagramRecognizer(Diagram diagram)
        {
            this.diagram = diagram;
        }

        /// <summary>
        /// Adds every stroke of the Diagram as a text candidate whose confidence depends on the stroke size.
        /// </summary>
        public void DetectSingleTextStrokes()
        {
            // Each stroke yields one single-stroke text candidate; the candidates are appended to
            // the existing Symbols, so diagram.Symbols must already be a list.
            for (int i = 0; i < diagram.Strokes.Count; i++)
            {
                Strokes strokes = new Strokes();
                strokes.AddStroke(diagram.Strokes[i]);

                HoP.SymbolInstance newSi = new HoP.SymbolInstance(strokes);
                newSi.Name = "text";
                // The threshold passed is three text median diagonals, and SigmaFunction halves at
                // 0.35 of its threshold. With medianDiagonalText 20 the threshold is 60, so a
                // stroke with diagonal 21 scores 0.5, one with diagonal 42 scores 0.25, and a
                // point-sized stroke scores 1. If medianDiagonalText is 0, every stroke with a
                // nonzero diagonal scores 0.
                newSi.confidence = SigmaFunction(Utils.Diagonal(diagram.Strokes[i].Bounds), 3 * diagram.medianDiagonalText);

                diagram.Symbols.Add(newSi);
            }

            // CompareByConfidence returns -1 when the first symbol is more confident, so the list
            // ends up in descending confidence order.
            diagram.Symbols.Sort(CompareByConfidence);
        }

        /// <summary>
        /// Scores how unlikely two consecutive strokes are to belong to the same text block, as a
        /// weighted sum of six gaps, each divided by medianDiagonal: center distance, gap from the
        /// right edge of s1 to the left edge of s2, top difference, bottom difference, pen gap from
        /// the end of s1 to the start of s2, and diagonal difference. When every feature equals 1,
        /// the sum is the weight total, about 139.63.
        /// </summary>
        private double ComputeDifference(Stroke s1, Stroke s2, double medianDiagonal)
        {
            RectangleF rA = s1.Bounds;
            RectangleF rB = s2.Bounds;
            double[] f = new double[6];
            // One weight per feature, in the same order as f; the sum is compared against the
            // thresholds 120, 140 and 160 in DetectTextBlocksSplitPoints.
            double[] w = new double[] { 17.7374, 18.6608, 28.2801, 25.1822, 16.1447, 33.6260 };
            //distance
            f[0] = Math.Sqrt((Utils.CenterX(rA) - Utils.CenterX(rB)) * (Utils.CenterX(rA) - Utils.CenterX(rB)) + (Utils.CenterY(rA) - Utils.CenterY(rB)) * (Utils.CenterY(rA) - Utils.CenterY(rB))) / medianDiagonal;
            // Only the right edge of s1 against the left edge of s2 is measured, so the gap term
            // assumes s2 continues to the right of s1.
            f[1] = Math.Abs(rA.Right - rB.Left) / medianDiagonal;
            f[2] = Math.Abs(rA.Top - rB.Top) / medianDiagonal;
            f[3] = Math.Abs(rA.Bottom - rB.Bottom) / medianDiagonal;
            // Uses drawing order: the last point of the earlier stroke and the first point of the
            // later one, so both strokes must contain at least one point.
            f[4] = s1[s1.Length - 1].Distance(s2[0]) / medianDiagonal;
            f[5] = Math.Abs(Utils.Diagonal(rA) - Utils.Diagonal(rB)) / medianDiagonal;

            double sum = 0;
            for (int i = 0; i < f.Length; i++)
            {
                sum += f[i] * w[i];
            }

            return sum;
        }

        /// <summary>
        /// Cuts the strokes, in list order, into runs of consecutive strokes at every place where
        /// ComputeDifference exceeds a threshold. This is done once for each of three thresholds,
        /// so a stricter cut gives more, shorter blocks and a looser cut gives fewer, longer ones.
        /// Each block that passes the entropy test becomes a text symbol.
        /// </summary>
        public void DetectTextBlocksSplitPoints()
        {
            // Fixed to true, so every block has to pass the entropy test below before it is kept.
            bool doTextClassification = true;
            Strokes strokes = diagram.Strokes;

            // No strokes means no blocks and no change to Symbols.
            if (strokes == null || strokes.Count == 0)
                return;

            List<Strokes> textBlocks = new List<Strokes>();
            // Blocks from all three thresholds are collected in one list, so one stroke can end up
            // in several overlapping text candidates.
            double[] thresholds = new double[] { 120, 140, 160 };

            for (int t = 0; t < thresholds.Length; t++)
            {
                List<int> splitPoints = new List<int>();
                double thresh = thresholds[t];

                // A split point i means stroke i starts a new block. With five strokes and one
                // split at 3, the blocks are {0,1,2} and {3,4}.
                for (int i = 1; i < strokes.Count; i++)
                {
                    Stroke s1 = strokes[i - 1];
                    Stroke s2 = strokes[i];
                    double diff = ComputeDifference(s1, s2, diagram.medianDiagonalText);

                    // The comparison is strict, so a difference exactly equal to the threshold
                    // keeps the two strokes together.
                    if (diff > thresh)
                        splitPoints.Add(i);
                }

                // The first block always starts with stroke 0, because split points start at index
                // 1.
                Strokes textBlock = new Strokes();
                for (int i = 0; i < strokes.Count; i++)
                {
                    // At a split point the current block is closed, tested and either stored or
                    // discarded, and a fresh block is then started with stroke i.
                    if (splitPoints.Contains(i))
                    {
                        // A block already collected under an earlier threshold is not added a
                        // second time; whether two blocks match is decided by the Strokes equality
                        // that Contains uses.
                        if (!textBlocks.Contains(textBlock))
                        {
                            if (doTextClassification)
                            {
                                // Only a block whose ClassifyGroup value exceeds 1.5 is kept; a
                                // block that fails is dropped, and its strokes do not carry over
                                // into the next block.
                                double entropy = EntropyClassifier.ClassifyGroup(textBlock, 8);
                                if (entropy > 1.5)
                                    textBlocks.Add(textBlock);
                            }
                            else
                                textBlocks.Add(textBlock);
                        }
                        // A new object is created here instead of clearing the old one, because a
                        // stored block must not change.
                        textBlock = new Strokes();
                    }

                    textBlock.AddStroke(strokes[i]);
                }

                // The last run has no split point after it, so it is tested here with the same
                // duplicate and entropy rules.
                if (textBlock.Count != 0 && !textBlocks.Contains(textBlock))
                {
                    if (!doTextClassification || EntropyClassifier.ClassifyGroup(textBlock, 8) > 1.5)
                        textBlocks.Add(textBlock);
                }
            }

            // Every kept block gets confidence 1, so after sorting the text blocks are ahead of
            // any candidate with a lower confidence.
            for (int i = 0; i < textBlocks.Count; i++)
            {
                HoP.SymbolInstance newSi = new HoP.SymbolInstance(textBlocks[i]);
                newSi.Name = "text";
                newSi.confidence = 1;

                diagram.Symbols.Add(newSi);
            }

            diagram.Symbols.Sort(CompareByConfidence);
        }

        /// <summary>
        /// For every shape symbol, each other stroke whose bounding-box center lies inside the
        /// symbol's box becomes a single-stroke text candidate. Its confidence is the share of the
        /// stroke's box area that lies inside the symbol's box.
        /// </summary>
        public void DetectTextBlocksInside()
        {
            // Count is read on each pass, so text symbols appended inside the loop are visited as
            // well, but the name check skips them.
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                // Arrows and text have no inner area to hold labels, so only other symbols are
                // scanned.
                if (diagram.Symbols[i].Name.CompareTo("arrow") == 0 || diagram.Symbols[i].Name.CompareTo("text") == 0)
                    continue;

                RectangleF rSi = diagram.Symbols[i].Strokes.Bounds;
                Strokes textBlock = new Strokes();
                double confidence = 1;

                for (int k = 0; k < diagram.Strokes.Count; k++)
                {
                    RectangleF rText = diagram.Strokes[k].Bounds;

                    // Strokes that already belong to the symbol cannot be its label.
                    if (diagram.Symbols[i].Strokes.Contains(diagram.Strokes[k]))
                        continue;

                    // Only the center is tested, so a stroke that sticks partly out of the symbol
                    // is still taken, at lower confidence.
                    if (!rSi.Contains(new PointF((float)Utils.CenterX(rText), (float)Utils.CenterY(rText))))
                        continue;

                    // Copies the text box before Intersect, which changes its target in place, so
                    // rText stays intact for the area ratio.
                    RectangleF rIntersection = new RectangleF(rText.Location, rText.Size);
                    rIntersection.Intersect(rSi);

                    // A zero extent is replaced by 1, so horizontal or vertical line strokes give
                    // a finite ratio instead of zero or 0/0.
                    double width = rIntersection.Width == 0 ? 1 : rIntersection.Width;
                    double height = rIntersection.Height == 0 ? 1 : rIntersection.Height;
                    double wText = rText.Width == 0 ? 1 : rText.Width;
                    double hText = rText.Height == 0 ? 1 : rText.Height;

                    // The ratio of intersection area to stroke area. A 10×10 stroke box that
                    // overlaps the symbol box over 10×5 gives 0.5; a stroke box fully inside gives
                    // 1.
                    double thisConf = (width * height) / (wText * hText);
                    confidence *= thisConf;

                    // Each accepted stroke is emitted at once as its own candidate.
                    textBlock.AddStroke(diagram.Strokes[k]);

                    HoP.SymbolInstance newSi = new HoP.SymbolInstance(textBlock);
                    newSi.Name = "text";
                    newSi.confidence = confidence;

                    diagram.Symbols.Add(newSi);
                    // Resetting both values makes the next stroke start from confidence 1 and an
                    // empty block, so no confidences multiply across strokes.
                    confidence = 1;
                    textBlock = new Strokes();
                }

                if (textBlock.Count != 0)
                {
                    HoP.SymbolInstance newSi = new HoP.SymbolInstance(textBlock);
                    newSi.Name = "text";
                    newSi.confidence = confidence;

                    diagram.Symbols.Add(newSi);
                }
            }
        }

        /// <summary>
        /// Builds candidate groups of one to five unused strokes that are close in space and mostly
        /// continuous in drawing order, sends each group to symbolClassifier.Classify, and replaces
        /// diagram.Symbols with every result that is not a nothing class.
        /// </summary>
        public void DetectEntitiesWithDescriptorsNoEntity(MSVMRegressionClassifier symbolClassifier)
        {
            int[] ids = new int[diagram.Strokes.Count];

            for (int i = 0; i < diagram.Strokes.Count; i++)
            {
                Stroke stroke = diagram.Strokes[i];
                ids[i] = stroke.Id;
                // Id and ManagedId are both set to the list index. IsContinuous reads Id as
                // drawing order, and IsClose indexes the distance matrix by ManagedId, so both
                // must equal the matrix rows built next.
                stroke.Id = i;
                stroke.ManagedId = i;
            }

            // Reset before the call because ComputeDistances changes it only when there are at
            // least two strokes.
            medianDiagonal = 0;
            // The median shape diagonal is stored on the diagram so that later relation detection
            // uses the same scale.
            double[,] distances = ComputeDistances(diagram.Strokes, ref medianDiagonal);
            diagram.medianDiagonalShapes = medianDiagonal;
            // Arguments: groups of 1 to 5 strokes, a stroke must lie within 0.35 median diagonals
            // of some member, and at most one break in drawing order is allowed per group. Strokes
            // whose used flag is set are left out.
            List<Strokes> symbolCandidates = FindSymbolCandidatesContinuous(diagram.Strokes, 1, 5, 0.35, 1, distances, medianDiagonal);

            List<HoP.SymbolInstance> foundSymbols = new List<HoP.SymbolInstance>();

            for (int i = 0; i < symbolCandidates.Count; i++)
            {
                Strokes candidate = symbolCandidates[i];
                // One candidate can yield several results, and each non-nothing result becomes its
                // own symbol instance sharing the same strokes.
                List<MSVMRegressionClassifier.RegressionResult> result = symbolClassifier.Classify(candidate);

                for (int j = 0; j < result.Count; j++)
                {
                    // Classes whose name begins with nothing mark groups that are not symbols and
                    // are never added.
                    if (result[j].symbolName.StartsWith("nothing"))
                        continue;

                    HoP.SymbolInstance newSi = new HoP.SymbolInstance(candidate);

                    newSi.Name = result[j].symbolName;
                    newSi.confidence = result[j].confidence;
                    // Connection points are computed for each new symbol here, before the list is
                    // stored.
                    newSi.ComputeConnectionPoints(false);
                    foundSymbols.Add(newSi);
                }
            }

            // Symbols are stored in descending confidence order.
            foundSymbols.Sort(CompareByConfidence);

            // Replaces rather than extends, so symbols from any earlier detection step are
            // discarded.
            diagram.Symbols = foundSymbols;
        }

        /// <summary>
        /// Flowchart pipeline. It renumbers strokes, splits text from shapes with the mode detector
        /// (or the betterModes array when given), sets both median diagonals, clusters the shape
        /// strokes into candidates and classifies them with size-based confidence scaling,
        /// optionally blends in the simple classifier, adds annotated symbols and arrow hypotheses,
        /// and stores the sorted result together with copies kept for error analysis.
        /// </summary>
        public void DetectSymbolCandidatesOffline(MSVMRegressionClassifier symbolClassifier, MSVMRegressionClassifier symbolClassifierSimple, ModeDetectionTNT textSeparator, ArrowDetectorPositioning arrowDetector, bool exploitAnnotation = false, SVMClassifier smallArrowsSVM = null, int[] betterModes = null)
        {
            // Holds the ids from before renumbering; nothing after this method reads it back.
            int[] ids = new int[diagram.Strokes.Count];

            // remember the IDs and change them to indices for internal use
            for (int i = 0; i < diagram.Strokes.Count; i++)
            {
                Stroke stroke = diagram.Strokes[i];
                ids[i] = stroke.Id;
                stroke.Id = i;
                stroke.ManagedId = i;
                // The used flag is cleared for every stroke, so in this call only the annotation
                // step below can set it again.
                stroke.used = false;
            }

            // With annotations, AnnotatedSymbols is created empty when missing, because it is read
            // unconditionally further down.
            if (exploitAnnotation)
            {
                if (diagram.AnnotatedSymbols == null)
                    diagram.AnnotatedSymbols = new List<HoP.SymbolInstance>();
                diagram.MarkUsed();
            }

            Strokes textStrokes = new Strokes();
            Strokes shapeStrokes = new Strokes();
            List<int> textStrokesOriginal = new List<int>();
            List<HoP.SymbolInstance> foundSymbols = new List<HoP.SymbolInstance>();

            // The detector runs even when betterModes is supplied, and its result is then thrown
            // away. Here a detector value of 0 puts a stroke into the text set.
            int[] modes = textSeparator.ModeDetection(diagram.Strokes, false);
            // betterModes replaces the detected modes and must have at least one entry per stroke
            // in diagram.Strokes.
            if (betterModes != null)
                modes = betterModes;

            for (int i = 0; i < diagram.Strokes.Count; i++)
            {
                // A stroke marked used takes its decision from its own mode field, where 1 means
                // text, and the detector's value for it is ignored.
                if (diagram.Strokes[i].used)
                {
                    if (diagram.Strokes[i].mode == 1)
                    {
                        textStrokes.AddStroke(diagram.Strokes[i]);
                        textStrokesOriginal.Add(i);
                    }
                }
                else
                {
                    if (modes[i] == 0)
                    {
                        // With the extra classifier, a stroke the detector calls text is
                        // classified once more on its own; class 0 keeps it out of the text set,
                        // so it stays among the shape strokes.
                        if (smallArrowsSVM != null)
                        {
                            Strokes ss = new Strokes();
                            ss.AddStroke(diagram.Strokes[i]);
                            Pattern p = new Pattern(ss);
                            short[] features = featureExtractor.ExtractOfflineFeatures(p);
                            int c = smallArrowsSVM.Classify2(features);
                            if (c == 0)
                                continue;
                        }

                        // textStrokesOriginal records the diagram index of each text stroke in the
                        // same order as textStrokes.
                        textStrokes.AddStroke(diagram.Strokes[i]);
                        textStrokesOriginal.Add(i);
                    }
                }
            }

            //compute median diagonal
            if (textStrokes.Count >= 3)
            {
                // With at least three text strokes, text and shape median diagonals are estimated
                // from the split. Otherwise every stroke is treated as a shape and the text median
                // is set to 0 at the end of the else branch.
                bool useEstimatedMedianDiagonals = true;
                diagram.medianDiagonalText = GetMedianDiagonal(textStrokes);
                if (diagram.medianDiagonalText == -1 || textStrokes.Count < 3)
                {
                    useEstimatedMedianDiagonals = false;
                    ComputeMedianDiagonals();
                }

                // shapeStrokes is the complement of textStrokes and keeps diagram order.
                for (int i = 0; i < diagram.Strokes.Count; i++)
                {
                    if (!textStrokes.Contains(diagram.Strokes[i]))
                        shapeStrokes.AddStroke(diagram.Strokes[i]);
                }

                // ManagedId is renumbered to the position inside shapeStrokes, while Id still
                // holds the index in diagram.Strokes.
                for (int i = 0; i < shapeStrokes.Count; i++)
                {
                    Stroke stroke = shapeStrokes[i];
                    stroke.ManagedId = i;
                }

                if (useEstimatedMedianDiagonals)
                    diagram.medianDiagonalShapes = GetMedianDiagonal(shapeStrokes);
            }
            else
            {
                // Assigns the same collection rather than a copy, so here ManagedId stays equal to
                // the diagram index.
                shapeStrokes = diagram.Strokes;
                diagram.medianDiagonalShapes = GetMedianDiagonal(shapeStrokes);
                diagram.medianDiagonalText = 0;
            }
            //end compute median diagonal
            List<string> f = new List<string>() { "F2", "F3", "F4", "F5", "F7", "F9", "F12", "F14" };
            // Both the weights file and the CLS folder are resolved against the process's working
            // directory. The ratio range 0.4 to 1.4 sets which multiples of the first weight are
            // used as cut levels.
            FileInfo weights = new FileInfo(Path.Combine("CLS", "slacWeightsFC.txt"));
            FileInfo weights2 = null;
            // weights2 is null, so only the primary clustering contributes candidates.
            List<Strokes> symbolCandidates = FindSymbolCandidatesClustering(shapeStrokes, f, weights, 0.4, 1.4, weights2);

            for (int i = 0; i < symbolCandidates.Count; i++)
            {
                Strokes candidate = symbolCandidates[i];
                double[] featureVector;
                // ClassifyFC also returns the feature vector, which is reused below for the simple
                // classifier so the features are not computed twice.
                List<MSVMRegressionClassifier.RegressionResult> result = symbolClassifier.ClassifyFC(candidate, out featureVector);

                for (int j = 0; j < result.Count; j++)
                {
                    if (result[j].symbolName.StartsWith("nothing"))
                        continue;

                    HoP.SymbolInstance newSi = new HoP.SymbolInstance(candidate);

                    newSi.Name = result[j].symbolName;
                    newSi.confidence = result[j].confidence;

                    // For the four closed shapes, candidates smaller than 0.4 median diagonals are
                    // dropped, and the confidence is multiplied by exp(-median/diagonal), which
                    // grows with the candidate's size. With median 100: diagonal 40 gives about
                    // 0.082, 100 gives about 0.368 and 200 gives about 0.607.
                    if (newSi.Name.CompareTo("data") == 0 || newSi.Name.CompareTo("decision") == 0 || newSi.Name.CompareTo("process") == 0 || newSi.Name.CompareTo("terminator") == 0)
                    {
                        // Let's give 40 percent cut-off criteria to avoid eliminating too many symbols; medianDiagonalShapes are too small inside symbols.
                        if (Utils.Diagonal(candidate.Bounds) < 0.4 * diagram.medianDiagonalShapes)
                            continue;
                        // The confidence value for data, decision process and terminator is equal for all candidates of a specific diagram. medianDiagonalShapes is valid only for one diagram.
                        // In case of a tie, we need to favor smaller symbols.
                        double c = Math.Exp(-diagram.medianDiagonalShapes / Utils.Diagonal(candidate.Bounds));
                        newSi.confidence *= c;
                    }

                    // Connections use the same factor with a 0.2 cutoff. With median 100, a
                    // 20-wide candidate is kept because the test is strict, and it is scaled by
                    // e^-5, about 0.0067.
                    if (newSi.Name.CompareTo("connection") == 0)
                    {
                        // Let's give 20 percent cut-off criteria to avoid eliminating too many symbols; medianDiagonalShapes are too small inside symbols.
                        if (Utils.Diagonal(candidate.Bounds) < 0.2 * diagram.medianDiagonalShapes)
                            continue;
                        // The confidence value for connections is equal for all candidates of a specific diagram. medianDiagonalShapes is valid only for one diagram.
                        // In case of a tie, we need to favor smaller symbols.
                        double c = Math.Exp(-diagram.medianDiagonalShapes / Utils.Diagonal(candidate.Bounds));
                        newSi.confidence *= c;
                    }

                    // When a second classifier is supplied, the result is 0.4 times the scaled
                    // confidence plus 0.6 times that classifier's score. The class indices are 0
                    // connection, 1 data, 2 decision, 3 process and 4 terminator. Example: scaled
                    // 0.5 and simple score 0.9 give 0.2 + 0.54 = 0.74.
                    if (symbolClassifierSimple != null)
                    {
                        // Names outside these five, such as arrows produced by the classifier,
                        // keep their confidence unchanged.
                        switch (newSi.Name)
                        {
                            case "connection":
                                newSi.confidence = newSi.confidence * 0.4 + symbolClassifierSimple.ClassifyOfflineSimple(featureVector, 0) * 0.6;
                                break;
                            case "data":
                                newSi.confidence = newSi.confidence * 0.4 + symbolClassifierSimple.ClassifyOfflineSimple(featureVector, 1) * 0.6;
                                break;
                            case "decision":
                                newSi.confidence = newSi.confidence * 0.4 + symbolClassifierSimple.ClassifyOfflineSimple(featureVector, 2) * 0.6;
                                break;
                            case "process":
                                newSi.confidence = newSi.confidence * 0.4 + symbolClassifierSimple.ClassifyOfflineSimple(featureVector, 3) * 0.6;
                                break;
                            case "terminator":
                                newSi.confidence = newSi.confidence * 0.4 + symbolClassifierSimple.ClassifyOfflineSimple(featureVector, 4) * 0.6;
                                break;
                        }
                    }

                    // Connection points are set on every kept shape before foundSymbols is handed
                    // to the arrow detectors below.
                    newSi.ComputeConnectionPoints(false);
                    foundSymbols.Add(newSi);
                }
            }

            if (exploitAnnotation)
            {
                // Annotated non-arrow symbols join the list unchanged, with their own confidences.
                // FindAll returns the same instances, so later changes to them also show in
                // AnnotatedSymbols.
                foundSymbols.AddRange(diagram.AnnotatedSymbols.FindAll(item => !(item.Name.CompareTo("arrow") == 0)));

                for (int i = 0; i < diagram.AnnotatedSymbols.Count; i++)
                {
                    if (diagram.AnnotatedSymbols[i].Name.CompareTo("arrow") == 0)
                    {
                        // Each annotated arrow is matched to end symbols among the found symbols,
                        // with 0.35 median diagonals as the reach.
                        List<HoP.SymbolInstance> potentialArrows = UniversalArrowDetector.DetectArrowsFromAnnotation(foundSymbols, diagram.AnnotatedSymbols[i], diagram.medianDiagonalShapes * 0.35, UniversalArrowDetector.DOMAIN.FC);
                        foundSymbols.AddRange(potentialArrows);
                    }
                }
            }

            List<HoP.SymbolInstance> potentialArrows2;

            // The positioning detector is used when one is given, and the universal one otherwise;
            // both search the shape strokes with the same 0.35 median reach.
            if (arrowDetector == null)
                potentialArrows2 = UniversalArrowDetector.DetectArrows(shapeStrokes, foundSymbols, diagram.medianDiagonalShapes * 0.35, UniversalArrowDetector.DOMAIN.FC, null);
            else
                potentialArrows2 = arrowDetector.DetectArrows(shapeStrokes, foundSymbols, diagram.medianDiagonalShapes * 0.35, ArrowDetectorPositioning.DOMAIN.FC, null);

            // Drops arrow hypotheses smaller than 0.1 median diagonals, and incoming arrows that
            // found no target.
            potentialArrows2.RemoveAll(item => Utils.Diagonal(item.Strokes.Bounds) < 0.1 * diagram.medianDiagonalShapes || (item.Name.CompareTo("arrow_in") == 0 && item.toSymbol == null));
            List<HoP.SymbolInstance> goodPotentialArrows = new List<HoP.SymbolInstance>();
            // Groups the hypotheses that share an identical stroke set and keeps at most the ten
            // best per group, ranked by the product of arrow, source and target confidence; a
            // group of 14 keeps 10. Each pass takes the first remaining hypothesis and removes its
            // whole group, so the loop shrinks the list until it is empty.
            while (potentialArrows2.Count > 0)
            {
                HoP.SymbolInstance first = potentialArrows2[0];
                // Grouping relies on Strokes.Equals; the comparer then reads fromSymbol and
                // toSymbol of each hypothesis, so compared hypotheses need both ends set.
                List<HoP.SymbolInstance> sameStrokesArrows = potentialArrows2.FindAll(item => item.Strokes.Equals(first.Strokes));
                sameStrokesArrows.Sort(CompareByConfidenceOfConnections);
                // GetRange with Math.Min keeps groups of fewer than ten whole.
                goodPotentialArrows.AddRange(sameStrokesArrows.GetRange(0, Math.Min(10, sameStrokesArrows.Count)));
                potentialArrows2.RemoveAll(item => item.Strokes.Equals(first.Strokes));
            }
            foundSymbols.AddRange(goodPotentialArrows);

            // Shapes and arrows are sorted together, so later steps see a single confidence
            // ranking.
            foundSymbols.Sort(CompareByConfidence);

            diagram.Symbols = foundSymbols;
            // These three fields keep the intermediate stroke sets, candidates and symbols for
            // error analysis; the last is a new list, so later filtering of diagram.Symbols does
            // not shrink it.
            diagram.shapeStrokesErrorAnalysis = shapeStrokes;
            diagram.symbolCandidatesErrorAnalysis = symbolCandidates;
            diagram.foundSymbolsErrorAnalysis = new List<HoP.SymbolInstance>(foundSymbols);
        }

        /// <summary>
        /// Automaton pipeline with the same flow as the flowchart one, but with the automaton
        /// weights file and cut range 0.5 to 1.2, ClassifyFA, size cutoffs for states and incoming
        /// arrows, no betterModes, small-arrow check or simple classifier, and an extra step that
        /// attaches every incoming arrow to nearby states before general arrow detection.
        /// </summary>
        public void DetectSymbolCandidatesOfflineAutomata(MSVMRegressionClassifier symbolClassifier, ModeDetectionTNT textSeparator, ArrowDetectorPositioning arrowDetector, bool exploitAnnotation = false)
        {
            int[] ids = new int[diagram.Strokes.Count];

            // remember the IDs and change them to indices for internal use
            for (int i = 0; i < diagram.Strokes.Count; i++)
            {
                Stroke stroke = diagram.Strokes[i];
                ids[i] = stroke.Id;
                stroke.Id = i;
                stroke.ManagedId = i;
                stroke.used = false;
            }

            if (exploitAnnotation)
            {
                if (diagram.AnnotatedSymbols == null)
                    diagram.AnnotatedSymbols = new List<HoP.SymbolInstance>();
                diagram.MarkUsed();
            }

            Strokes textStrokes = new Strokes();
            Strokes shapeStrokes = new Strokes();
            List<int> textStrokesOriginal = new List<int>();
            List<HoP.SymbolInstance> foundSymbols = new List<HoP.SymbolInstance>();

            // As in the flowchart pipeline, detector value 0 means text for strokes not marked
            // used.
            int[] modes = textSeparator.ModeDetection(diagram.Strokes, false);

            for (int i = 0; i < diagram.Strokes.Count; i++)
            {
                if (diagram.Strokes[i].used)
                {
                    if (diagram.Strokes[i].mode == 1)
                    {
                        textStrokes.AddStroke(diagram.Strokes[i]);
                        textStrokesOriginal.Add(i);
                    }
                }
                else
                {
                    if (modes[i] == 0)
                    {
                        textStrokes.AddStroke(diagram.Strokes[i]);
                        textStrokesOriginal.Add(i);
                    }
                }
            }

            //compute median diagonal
            if (textStrokes.Count >= 3)
            {
                bool useEstimatedMedianDiagonals = true;
                diagram.medianDiagonalText = GetMedianDiagonal(textStrokes);
                if (diagram.medianDiagonalText == -1 || textStrokes.Count < 3)
                {
                    useEstimatedMedianDiagonals = false;
                    ComputeMedianDiagonals();
                }

                for (int i = 0; i < diagram.Strokes.Count; i++)
                {
                    if (!textStrokes.Contains(diagram.Strokes[i]))
                        shapeStrokes.AddStroke(diagram.Strokes[i]);
                }

                for (int i = 0; i < shapeStrokes.Count; i++)
                {
                    Stroke stroke = shapeStrokes[i];
                    stroke.ManagedId = i;
                }

                if (useEstimatedMedianDiagonals)
                    diagram.medianDiagonalShapes = GetMedianDiagonal(shapeStrokes);
            }
            else
            {
                shapeStrokes = diagram.Strokes;
                diagram.medianDiagonalShapes = GetMedianDiagonal(shapeStrokes);
                diagram.medianDiagonalText = 0;
            }
            //end compute median diagonal
            List<string> f = new List<string>() { "F2", "F3", "F4", "F5", "F7", "F9", "F12", "F14" };
            // Loads the automaton weights and clusters over the ratio range 0.5 to 1.2 times the
            // first weight.
            FileInfo weights = new FileInfo(Path.Combine("CLS", "slacWeightsFA.txt"));
            FileInfo weights2 = null;
            List<Strokes> symbolCandidates = FindSymbolCandidatesClustering(shapeStrokes, f, weights, 0.5, 1.2, weights2);

            for (int i = 0; i < symbolCandidates.Count; i++)
            {
                Strokes candidate = symbolCandidates[i];
                double[] featureVector;
                // Only the results are used here; the returned feature vector is not read again.
                List<MSVMRegressionClassifier.RegressionResult> result = symbolClassifier.ClassifyFA(candidate, out featureVector);

                for (int j = 0; j < result.Count; j++)
                {
                    if (result[j].symbolName.StartsWith("nothing"))
                        continue;

                    HoP.SymbolInstance newSi = new HoP.SymbolInstance(candidate);

                    newSi.Name = result[j].symbolName;
                    newSi.confidence = result[j].confidence;

                    // States and final states below half a median diagonal are dropped, and the
                    // rest are scaled by exp(-median/diagonal). With median 80, a 40-wide state is
                    // kept because the test is strict, and it scales by e^-2, about 0.135.
                    if (newSi.Name.CompareTo("state") == 0 || newSi.Name.CompareTo("final_state") == 0)
                    {
                        // Let's give 50 percent cut-off criteria to avoid eliminating too many symbols; medianDiagonalShapes are too small inside symbols.
                        if (Utils.Diagonal(candidate.Bounds) < 0.5 * diagram.medianDiagonalShapes)
                            continue;
                        // The confidence value for states is equal for all candidates of a specific diagram. medianDiagonalShapes is valid only for one diagram
                        // In case of a tie, we need to favor smaller symbols.
                        double c = Math.Exp(-diagram.medianDiagonalShapes / Utils.Diagonal(candidate.Bounds));
                        newSi.confidence *= c;
                    }

                    // Incoming arrows use a 0.4 cutoff and the same scaling; with median 80 the
                    // limit is 32.
                    if (newSi.Name.CompareTo("arrow_in") == 0)
                    {
                        // Let's give 40 percent cut-off criteria to avoid eliminating too many symbols; medianDiagonalShapes are too small inside symbols.
                        // arrow may be smaller than 0.5, since it is a composition of two strokes even for some acceptable shapes.
                        if (Utils.Diagonal(candidate.Bounds) < 0.4 * diagram.medianDiagonalShapes)
                            continue;
                        // The confidence value for incoming arrows is equal for all candidates of a specific diagram. medianDiagonalShapes is valid only for one diagram
                        // In case of a tie, we need to favor smaller symbols.
                        double c = Math.Exp(-diagram.medianDiagonalShapes / Utils.Diagonal(candidate.Bounds));
                        newSi.confidence *= c;
                    }

                    foundSymbols.Add(newSi);
                }
            }

            // Make all arrow_in single, i.e. connected at most to one shape
            for (int i = 0; i < foundSymbols.Count; i++)
            {
                // Each untargeted incoming arrow is linked to the states near it. Clones appended
                // inside this loop already have toSymbol set, so the loop skips them when it
                // reaches them.
                if (foundSymbols[i].Name.CompareTo("arrow_in") == 0 && foundSymbols[i].toSymbol == null)
                {
                    List<Point> connPts = new List<Point>();
                    List<HoP.SymbolInstance> shapesInRange = new List<HoP.SymbolInstance>();
                    List<double> distances = new List<double>();
                    // Only state and final_state symbols can be targets; a state must be a spatial
                    // neighbour with factor 0.1, and its closest distance must be below 0.35
                    // median diagonals.
                    for (int j = 0; j < foundSymbols.Count; j++)
                    {
                        if (foundSymbols[j].Name.CompareTo("state") == 0 || foundSymbols[j].Name.CompareTo("final_state") == 0)
                        {
                            // if each symbol can be isolated by its boundaries (not necessaeily the strokes, because arrow_in may intersect a symbol and its closest point is inside it)
                            if (foundSymbols[j].Strokes.AreSpatialNeighbours(foundSymbols[i].Strokes, 0.1))
                            {
                                double distance;
                                // The first of the returned closest points is kept as this state's
                                // connection point for the spread test below.
                                Point[] closestPoints = foundSymbols[i].Strokes.ClosestPoints(foundSymbols[j].Strokes, out distance);
                                if (distance < diagram.medianDiagonalShapes * 0.35)
                                {
                                    connPts.Add(closestPoints[0]);
                                    shapesInRange.Add(foundSymbols[j]);
                                    distances.Add(distance);
                                }
                            }
                        }
                    }

                    // if there are no suitable symbols, or the connection points lie far apart, skip this arrow_in
                    bool feasible = false;
                    // The flag becomes true as soon as any two connection points lie at least 0.35
                    // median diagonals apart. With median 100, points 50 apart set it, and the
                    // arrow is dropped below, so an arrow survives only when all its contact
                    // points lie within 35 of each other.
                    for (int j = 0; j < connPts.Count; j++)
                    {
                        for (int k = j + 1; k < connPts.Count; k++)
                        {
                            if (connPts[j].Distance(connPts[k]) >= diagram.medianDiagonalShapes * 0.35)
                            {
                                feasible = true;
                                break;
                            }
                        }
                        if (feasible)
                            break;
                    }

                    // Removes arrows with no state in reach or with spread contact points; i is
                    // stepped back so the element that moved into slot i is not skipped.
                    if (shapesInRange.Count == 0 || feasible)
                    {
                        foundSymbols.RemoveAt(i);
                        i--;
                        continue;
                    }

                    // The base confidence is read once, so the arrow and each clone are scaled
                    // from the same value. The original arrow takes the first state, and each
                    // further state gets a clone. With median 100 the reach is 35, so a distance
                    // of 0 keeps the full confidence and a distance of 35 halves it.
                    double confidence = foundSymbols[i].confidence;
                    for (int j = 0; j < shapesInRange.Count; j++)
                    {
                        if (j == 0)
                        {
                            double dist = SigmaFunctionArrow(distances[j], diagram.medianDiagonalShapes * 0.35);
                            foundSymbols[i].confidence = confidence * dist;
                            foundSymbols[i].toSymbol = shapesInRange[j];
                        }
                        else
                        {
                            // Clones are appended at the end of foundSymbols, after all current
                            // entries.
                            HoP.SymbolInstance newArrow = foundSymbols[i].Clone(diagram.Strokes);
                            newArrow.toSymbol = shapesInRange[j];
                            double dist = SigmaFunctionArrow(distances[j], diagram.medianDiagonalShapes * 0.35);
                            newArrow.confidence = confidence * dist;
                            foundSymbols.Add(newArrow);
                        }
                    }
                }
            }

            if (exploitAnnotation)
            {
                // Annotated non-arrow symbols are added first, so the annotated incoming arrows
                // that are then attached are the same instances that are already in foundSymbols.
                foundSymbols.AddRange(diagram.AnnotatedSymbols.FindAll(item => !(item.Name.CompareTo("arrow") == 0)));

                for (int i = 0; i < diagram.AnnotatedSymbols.Count; i++)
                {
                    if (diagram.AnnotatedSymbols[i].Name.CompareTo("arrow") == 0)
                    {
                        List<HoP.SymbolInstance> potentialArrows = UniversalArrowDetector.DetectArrowsFromAnnotation(foundSymbols, diagram.AnnotatedSymbols[i], diagram.medianDiagonalShapes * 0.35, UniversalArrowDetector.DOMAIN.FC);
                        foundSymbols.AddRange(potentialArrows);
                    }
                    // Top level arrow_in has to be transformed into arrow candidates using the same function as above, otherwise the primitive annotated symbol does not satisfy isSingle
                    else if (diagram.AnnotatedSymbols[i].Name.CompareTo("arrow_in") == 0)
                    {
                        // The first state in reach becomes the annotated arrow's own target, and
                        // every further one gets a clone. The clones are named arrow_in, so the
                        // growing loop never treats them as states.
                        int matchCount = 0;
                        for (int j = 0; j < foundSymbols.Count; j++)
                        {
                            if (foundSymbols[j].Name.CompareTo("state") == 0 || foundSymbols[j].Name.CompareTo("final_state") == 0)
                            {
                                // if each symbol can be isolated by its boundaries (not necessaeily the strokes, because arrow_in may intersect a symbol and its closest point is inside it)
                                if (foundSymbols[j].Strokes.AreSpatialNeighbours(diagram.AnnotatedSymbols[i].Strokes, 0.1))
                                {
                                    double distance;
                                    Point[] closestPoints = diagram.AnnotatedSymbols[i].Strokes.ClosestPoints(foundSymbols[j].Strokes, out distance);
                                    if (distance < diagram.medianDiagonalShapes * 0.35)
                                    {
                                        matchCount++;
                                        if (matchCount > 1)
                                        {
                                            HoP.SymbolInstance split = diagram.AnnotatedSymbols[i].Clone(diagram.Strokes);
                                            split.toSymbol = foundSymbols[j];
                                            foundSymbols.Add(split);
                                        }
                                        else
                                        {
                                            diagram.AnnotatedSymbols[i].toSymbol = foundSymbols[j];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            List<HoP.SymbolInstance> potentialArrows2;

            if (arrowDetector == null)
                potentialArrows2 = UniversalArrowDetector.DetectArrows(shapeStrokes, foundSymbols, diagram.medianDiagonalShapes * 0.35, UniversalArrowDetector.DOMAIN.FA, null);
            else
                potentialArrows2 = arrowDetector.DetectArrows(shapeStrokes, foundSymbols, diagram.medianDiagonalShapes * 0.35, ArrowDetectorPositioning.DOMAIN.FA, null);

            // In this domain arrows are cut below 0.2 median diagonals, twice the flowchart limit.
            potentialArrows2.RemoveAll(item => Utils.Diagonal(item.Strokes.Bounds) < 0.2 * diagram.medianDiagonalShapes || (item.Name.CompareTo("arrow_in") == 0 && item.toSymbol == null));
            List<HoP.SymbolInstance> goodPotentialArrows = new List<HoP.SymbolInstance>();
            while (potentialArrows2.Count > 0)
            {
                HoP.SymbolInstance first = potentialArrows2[0];
                List<HoP.SymbolInstance> sameStrokesArrows = potentialArrows2.FindAll(item => item.Strokes.Equals(first.Strokes));
                sameStrokesArrows.Sort(CompareByConfidenceOfConnections);
                goodPotentialArrows.AddRange(sameStrokesArrows.GetRange(0, Math.Min(10, sameStrokesArrows.Count)));
                potentialArrows2.RemoveAll(item => item.Strokes.Equals(first.Strokes));
            }
            foundSymbols.AddRange(goodPotentialArrows);

            foundSymbols.Sort(CompareByConfidence);

            // Same storage as the flowchart pipeline, including a separate copy of the symbol list
            // for error analysis.
            diagram.Symbols = foundSymbols;
            diagram.shapeStrokesErrorAnalysis = shapeStrokes;
            diagram.symbolCandidatesErrorAnalysis = symbolCandidates;
            diagram.foundSymbolsErrorAnalysis = new List<HoP.SymbolInstance>(foundSymbols);
        }

        /// <summary>
        /// Greedy pruning: after a descending sort, each surviving symbol removes every
        /// lower-ranked symbol it conflicts with, and a removed symbol can no longer remove others.
        /// Example: A 0.9 conflicts with B 0.8, B conflicts with C 0.7, A not with C; B is removed
        /// while A is checked, so C survives.
        /// </summary>
        public void RemoveConflicts()
        {
            //sort by confidence, so we can traverse through all symbols from top to bottom
            diagram.Symbols.Sort(CompareByConfidence);

            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                for (int j = i + 1; j < diagram.Symbols.Count; j++)
                {
                    // Only the higher-ranked symbol's IsInConflict is called, and j is stepped
                    // back after each removal so no element is skipped.
                    if (diagram.Symbols[i].IsInConflict(diagram.Symbols[j]))
                    {
                        diagram.Symbols.RemoveAt(j);
                        j--;
                    }
                }
            }
        }

        private struct Arrow
        {
            public HoP.SymbolInstance symbol;
            public int A, B;
            public BinaryRelation2 r1, r2;
            public double confidence;
            public List<int> conflicts;
        }

        private struct Overlap
        {
            public int A, B;
            public double confidence;
        }

        /// <summary>
        /// Classifies the mode of every stroke and returns the strokes of the desired mode.
        /// </summary>
        /// <param name="strokes">The strokes to be checked.</param>
        /// <param name="findText">Selects the text classifier instead of the symbol classifier.</param>
        /// <param name="desiredText">If true, text strokes are returned, otherwise shape strokes.</param>
        /// <returns>Stroke group.</returns>
        private static Strokes ModeDetection(Strokes strokes, bool findText, bool desiredText)
        {
            // Features are computed for the whole set at once, and row i belongs to strokes[i].
            double[][] features = ModeDetectionFeatures.GetFeaturesSuperultra(strokes);
            SVMClassifier svmClassifier = null;

            if (!findText)
            {
                // The SVM model is loaded from the CLS folder on every call; findText chooses
                // between the mode_symbols and mode_text models.
                svmClassifier = new SVMClassifier(new DirectoryInfo(@"CLS"), "mode_symbols");
            }
            else
            {
                svmClassifier = new SVMClassifier(new DirectoryInfo(@"CLS"), "mode_text");
            }

            // Overwrites each stroke's mode field. That field is shared state, so a second call
            // replaces the first call's labels, and the used-stroke checks in the detection
            // pipelines read the latest value.
            for (int i = 0; i < strokes.Count; i++)
            {
                strokes[i].mode = svmClassifier.Classify(features[i]);
            }

            Strokes textStrokes = new Strokes();

            // desiredText chooses which label is returned: 1 for text and 0 for shapes.
            for (int i = 0; i < strokes.Count; i++)
            {
                if (desiredText)
                {
                    if (strokes[i].mode == 1)
                        textStrokes.AddStroke(strokes[i]);
                }
                else
                {
                    if (strokes[i].mode == 0)
                        textStrokes.AddStroke(strokes[i]);
                }
            }

            return textStrokes;
        }

        /// <summary>
        /// Text strokes are taken as label 1 from the mode_symbols model and shape strokes as label
        /// 0 from the mode_text model. A set that comes out empty gives -1 from GetMedianDiagonal,
        /// and then the other median is used with a factor of 4. Text median 15 with no shapes
        /// gives a shape median of 60; with no strokes at all, shapes become -4 and text becomes
        /// -1.
        /// </summary>
        public void ComputeMedianDiagonals()
        {
            Strokes textStrokes = ModeDetection(diagram.Strokes, false, true);
            Strokes shapeStrokes = ModeDetection(diagram.Strokes, true, false);

            diagram.medianDiagonalText = GetMedianDiagonal(textStrokes);
            diagram.medianDiagonalShapes = GetMedianDiagonal(shapeStrokes);

            if (diagram.medianDiagonalShapes < 0)
                diagram.medianDiagonalShapes = diagram.medianDiagonalText * 4;

            if (diagram.medianDiagonalText < 0)
                diagram.medianDiagonalText = diagram.medianDiagonalShapes / 4;
        }

        /// <summary>
        /// True when every non-empty stroke has both endpoints within thresh of an endpoint of some
        /// other stroke in the group. A single stroke has no partner, so its minimum stays at
        /// MaxValue and the result is false unless thresh is MaxValue.
        /// </summary>
        private bool IsLoopy(Strokes strokes, double thresh)
        {
            for (int i = 0; i < strokes.Count; i++)
            {
                if (strokes[i].Length != 0)
                {
                    Point firstPoint = strokes[i][0];
                    Point lastPoint = strokes[i][strokes[i].Length - 1];
                    double minDistanceBegin = double.MaxValue;
                    double minDistanceEnd = double.MaxValue;

                    for (int j = 0; j < strokes.Count; j++)
                    {
                        if (i != j)
                        {
                            Point jfirstPoint = strokes[j][0];
                            Point jlastPoint = strokes[j][strokes[j].Length - 1];
                            double candidateBegin = Math.Min(firstPoint.Distance(jfirstPoint), firstPoint.Distance(jlastPoint));
                            double candidateEnd = Math.Min(lastPoint.Distance(jfirstPoint), lastPoint.Distance(jlastPoint));

                            if (candidateBegin < minDistanceBegin)
                                minDistanceBegin = candidateBegin;
                            if (candidateEnd < minDistanceEnd)
                                minDistanceEnd = candidateEnd;
                        }
                    }

                    // One stroke with an open end is enough to return false.
                    if (minDistanceBegin > thresh || minDistanceEnd > thresh)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tests whether a group closes on itself. For each stroke, the larger of its two endpoint
        /// gaps to the nearest other stroke is taken, using nearest stroke points rather than
        /// endpoints. The group is closed when the largest such gap over all strokes is at most
        /// thresh. Example: gaps of 3 and 7 with thresh 5 give max 7, so false.
        /// </summary>
        private bool IsLoopy2(Strokes strokes, double thresh)
        {
            // A single stroke is measured against itself with ClosestPoint from each of its own
            // endpoints.
            if (strokes.Count == 1)
            {
                // traverse the only stroke we have, with stroke-stroke distance
                Point firstPoint = strokes[0][0];
                Point lastPoint = strokes[0][strokes[0].Length - 1];
                double distance;
                strokes[0].ClosestPoint(firstPoint, out distance);
                double candidateBegin = distance;
                strokes[0].ClosestPoint(lastPoint, out distance);
                double candidateEnd = distance;
                double dist = Math.Max(candidateBegin, candidateEnd);
                return dist <= thresh;
            }

            // Starts at MinValue, so a group of only empty strokes ends at MinValue and returns
            // true.
            double max = double.MinValue;
            for (int i = 0; i < strokes.Count; i++)
            {
                if (strokes[i].Length != 0)
                {
                    Point firstPoint = strokes[i][0];
                    Point lastPoint = strokes[i][strokes[i].Length - 1];
                    double candidateBegin = double.MaxValue;
                    double candidateEnd = double.MaxValue;

                    for (int j = 0; j < strokes.Count; j++)
                    {
                        double distance;
                        if (i != j)
                        {
                            strokes[j].ClosestPoint(firstPoint, out distance);
                            candidateBegin = Math.Min(candidateBegin, distance);

                            strokes[j].ClosestPoint(lastPoint, out distance);
                            candidateEnd = Math.Min(candidateEnd, distance);
                        }
                    }

                    double dist = Math.Max(candidateBegin, candidateEnd);

                    if (dist > max)
                        max = dist;
                }
            }

            // The comparison is inclusive, so a gap exactly equal to thresh still counts as
            // closed.
            return max <= thresh;
        }

        /// <summary>
        /// Computes how well the endpoints of the strokes meet the endpoints of the other strokes in the group.
        /// </summary>
        /// <param name="strokes">The stroke group to check.</param>
        /// <returns>Returns a confidence derived from the largest endpoint gap in the group.</returns>
        private double EndpointConfidence2(Strokes strokes)
        {
            // For a single stroke the gap is the distance between its own start and end, so a
            // drawn closed loop scores near 1. With median 100, a gap of 35 gives 0.5 and a gap of
            // 70 gives 0.25.
            if (strokes.Count == 1)
            {
                //traverse the only stroke we have, with point-point distance
                Point firstPoint = strokes[0][0];
                Point lastPoint = strokes[0][strokes[0].Length - 1];
                double dist = firstPoint.Distance(lastPoint);
                return SigmaFunction(dist, diagram.medianDiagonalShapes);
            }

            double max = double.MinValue;
            for (int i = 0; i < strokes.Count; i++)
            {
                if (strokes[i].Length != 0)
                {
                    Point firstPointSi = strokes[i][0];
                    Point lastPointSi = strokes[i][strokes[i].Length - 1];
                    double candidateBegin = double.MaxValue;
                    double candidateEnd = double.MaxValue;
                    // id1 tracks the stroke that is currently the best partner for this stroke's
                    // start.
                    int id1 = -1;


                    for (int j = 0; j < strokes.Count; j++)
                    {
                        if (i != j)
                        {
                            Point firstPointSymbol = strokes[j][0];
                            Point lastPointSymbol = strokes[j][strokes[j].Length - 1];

                            double eb = Math.Min(firstPointSi.Distance(firstPointSymbol), firstPointSi.Distance(lastPointSymbol));
                            double ee = Math.Min(lastPointSi.Distance(firstPointSymbol), lastPointSi.Distance(lastPointSymbol));

                            if (eb < candidateBegin)
                            {
                                candidateBegin = eb;
                                id1 = j;
                            }
                            if (ee < candidateEnd)
                            {
                                // With more than two strokes, the end may not use the stroke that
                                // at that moment is the start's best partner. This keeps one
                                // neighbour from closing both ends; a pair of strokes is exempt
                                // because each has only one possible partner.
                                if (strokes.Count == 2 || j != id1)
                                    candidateEnd = ee;
                            }
                        }
                    }

                    double dist = Math.Max(candidateBegin, candidateEnd);

                    if (dist > max)
                        max = dist;
                }
            }

            // Converts the worst endpoint gap in the group through SigmaFunction on the shape
            // median, giving 1 for a gap of 0 and 0.5 for a gap of 0.35 median diagonals.
            return SigmaFunction(max, diagram.medianDiagonalShapes);
        }

        /// <summary>
        /// Like EndpointConfidence2 but measures each endpoint to the nearest point anywhere on
        /// other strokes, so T-junctions count as joined; a single stroke always scores 1.
        /// </summary>
        private double EndpointConfidence(Strokes strokes)
        {
            if (strokes.Count == 1)
                return 1;

            double max = double.MinValue;
            for (int i = 0; i < strokes.Count; i++)
            {
                if (strokes[i].Length != 0)
                {
                    Point firstPointSi = strokes[i][0];
                    Point lastPointSi = strokes[i][strokes[i].Length - 1];
                    double candidateBegin = double.MaxValue;
                    double candidateEnd = double.MaxValue;

                    for (int j = 0; j < strokes.Count; j++)
                    {
                        if (i != j)
                        {
                            double distance;

                            strokes[j].ClosestPoint(firstPointSi, out distance);
                            if (distance < candidateBegin)
                                candidateBegin = distance;

                            strokes[j].ClosestPoint(lastPointSi, out distance);
                            if (distance < candidateEnd)
                                candidateEnd = distance;
                        }
                    }

                    // A stroke's score is its worse end, and the group's score is its worst
                    // stroke.
                    double dist = Math.Max(candidateBegin, candidateEnd);

                    if (dist > max)
                        max = dist;
                }
            }

            return SigmaFunction(max, diagram.medianDiagonalShapes);
        }

        /// <summary>
        /// Exponential decay of the distance relative to thresh, with k = ln 2 / 0.35, about 1.98.
        /// It returns 1 at distance 0, 0.5 at 0.35·thresh and 0.25 at 0.7·thresh, and stays in
        /// (0,1] for non-negative input.
        /// </summary>
        private double SigmaFunction(double dist, double thresh)
        {
            double ratio = dist / thresh;
            double k = -Math.Log(0.5) / 0.35;

            return Math.Exp(-k * ratio);
        }

        /// <summary>
        /// Halves at exactly dist = thresh. With thresh 35, distance 0 gives 1, distance 35 gives
        /// 0.5 and distance 70 gives 0.25.
        /// </summary>
        private static double SigmaFunctionArrow(double dist, double thresh)
        {
            double k = -Math.Log(0.5) / thresh;

            return Math.Exp(-k * dist);
        }

        /// <summary>
        /// Shannon entropy, in bits, of the turning angles along all points of the group. Strokes
        /// are concatenated in order, so the jump from one stroke's end to the next stroke's start
        /// also counts as a step.
        /// </summary>
        private double ComputeEntropy(Strokes strokes)
        {
            int ANGLE_BINS = 6;
            int[] angles = new int[ANGLE_BINS];
            // Six bins of 30 degrees each over the range 0 to π that Acos can return.
            double angleWidth = Math.PI / ANGLE_BINS;

            Point ux = new Point();
            Point uy = new Point();
            List<Point> list = new List<Point>();

            for (int i = 0; i < strokes.Count; i++)
            {
                list.AddRange(strokes[i].Points);
            }

            // With fewer than three points no angle exists, and 1 is returned.
            if (list.Count < 3)
                return 1;

            for (int i = 1; i < list.Count - 1; i++)
            {
                ux.X = list[i].X - list[i - 1].X;
                ux.Y = list[i].Y - list[i - 1].Y;
                uy.X = list[i + 1].X - list[i].X;
                uy.Y = list[i + 1].Y - list[i].Y;

                // The angle between consecutive step vectors; a zero-length step divides by zero
                // and gives NaN, which is mapped to 0 below.
                double angle = Math.Acos((ux.X * uy.X + ux.Y * uy.Y) / (Math.Sqrt(ux.X * ux.X + ux.Y * ux.Y) * Math.Sqrt(uy.X * uy.X + uy.Y * uy.Y)));

                if (double.IsNaN(angle))
                    angle = 0;

                // An angle of exactly π gives index 6, which is folded into bin 0 so the array
                // index stays in range.
                int index = (int)Math.Floor(angle / angleWidth);

                if (index == ANGLE_BINS)
                    index = 0;

                angles[index]++;
            }

            double entropy = 0;

            for (int i = 0; i < ANGLE_BINS; i++)
            {
                if (angles[i] != 0)
                {
                    // Each bin's share of the list.Count - 2 angles; the entropy is at most
                    // log2(6), about 2.585.
                    double p = (double)angles[i] / (double)(list.Count - 2);
                    entropy -= p * Math.Log(p, 2);
                }
            }

            // A zero entropy means all turns fell into one bin, as for a straight line; it is
            // reported as 1, the same value as the too-short case.
            if (entropy == 0)
                entropy = 1;

            return entropy;
        }

        /// <summary>
        /// Breadth-first growth of stroke groups: level one is every single stroke, and each
        /// further level adds one spatially neighbouring stroke (factor 0.01) to every group of the
        /// level before. With maxCount 3 the result holds the singles, pairs and triples.
        /// </summary>
        private List<Strokes> FindSymbolCandidates(int maxCount)
        {
            List<Strokes> finalCandidates = new List<Strokes>();
            List<Strokes> candidates = new List<Strokes>();
            List<Strokes> currentCandidates = new List<Strokes>();

            for (int i = 0; i < diagram.Strokes.Count; i++)
            {
                currentCandidates.Add(new Strokes(new Stroke[] { diagram.Strokes[i] }));
            }

            //output all single strokes
            finalCandidates.AddRange(currentCandidates);

            for (int i = 1; currentCandidates.Count > 0 && i < maxCount; i++)
            {
                for (int j = 0; j < currentCandidates.Count; j++)
                {
                    for (int k = 0; k < diagram.Strokes.Count; k++)
                    {
                        // Any stroke not yet in the group may join if IsSpatialNeighbours accepts
                        // it; drawing order plays no part here.
                        if (!currentCandidates[j].Contains(diagram.Strokes[k]) && currentCandidates[j].IsSpatialNeighbours(diagram.Strokes[k], 0.01))
                        {
                            Strokes newCandidate = new Strokes(currentCandidates[j]);
                            newCandidate.AddStroke(diagram.Strokes[k]);

                            // Growing {a} by b and {b} by a gives the same pair, and Contains
                            // keeps only one copy as long as Strokes equality compares members.
                            if (!candidates.Contains(newCandidate))
                                candidates.Add(newCandidate);
                        }
                    }
                }

                finalCandidates.AddRange(candidates);
                currentCandidates.Clear();
                currentCandidates.AddRange(candidates);
                candidates.Clear();
            }

            return finalCandidates;
        }

        /// <summary>
        /// Fills a symmetric matrix with the smallest Manhattan distance between any point of one
        /// stroke and any point of another, comparing every point pair of every stroke pair. The
        /// diagonal stays 0, and a pair with an empty stroke keeps MaxValue.
        /// </summary>
        public static double[,] ComputeDistances(Strokes strokes, ref double medianDiagonal)
        {
            double[,] distances = new double[strokes.Count, strokes.Count];
            List<double> diagonals = new List<double>();

            for (int i = 0; i < strokes.Count; i++)
            {
                Stroke a = strokes[i];

                for (int j = i + 1; j < strokes.Count; j++)
                {
                    Stroke b = strokes[j];
                    double minDist = double.MaxValue;
                    for (int k = 0; k < a.Length; k++)
                    {
                        Point ap = a[k];
                        for (int l = 0; l < b.Length; l++)
                        {
                            Point bp = b[l];
                            // Manhattan rather than Euclidean distance, so a diagonal offset of
                            // (3,4) counts as 7, not 5.
                            double d = Math.Abs(ap.X - bp.X) + Math.Abs(ap.Y - bp.Y);

                            if (d < minDist)
                                minDist = d;
                        }
                    }

                    distances[i, j] = minDist;
                    distances[j, i] = minDist;
                }

                // Each stroke contributes its bounding-box diagonal once, for the median below.
                diagonals.Add(Utils.Diagonal(a.Bounds));
            }

            diagonals.Sort();

            // With zero or one stroke, the ref argument is left as the caller set it.
            if (diagonals.Count <= 1)
                return distances;

            // Takes the element at Count/2 of the sorted list, which is the upper median for an
            // even count: diagonals 10, 20, 30, 40 give 30.
            medianDiagonal = diagonals[diagonals.Count / 2];

            return distances;
        }

        /// <summary>
        /// Same matrix as ComputeDistances but only over the four endpoint pairings of each stroke
        /// pair, so every stroke needs at least one point.
        /// </summary>
        public static double[,] ComputeDistancesEndpoints(Strokes strokes)
        {
            double[,] distances = new double[strokes.Count, strokes.Count];

            for (int i = 0; i < strokes.Count; i++)
            {
                Point[] ap = new Point[2] { strokes[i][0], strokes[i][strokes[i].Length - 1] };

                for (int j = i + 1; j < strokes.Count; j++)
                {
                    double minDist = double.MaxValue;
                    Point[] bp = new Point[2] { strokes[j][0], strokes[j][strokes[j].Length - 1] };

                    for (int k = 0; k < ap.Length; k++)
                    {
                        Point a = ap[k];
                        for (int l = 0; l < bp.Length; l++)
                        {
                            Point b = bp[l];
                            // Manhattan distance again, so the values are on the same scale as
                            // ComputeDistances.
                            double d = Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);

                            if (d < minDist)
                                minDist = d;
                        }
                    }

                    distances[i, j] = minDist;
                    distances[j, i] = minDist;
                }
            }

            return distances;
        }

        public static int GetSrokesCountSmallerThan(Strokes strokes, double diagonal)
        {
            int count = 0;

            for (int i = 0; i < strokes.Count; i++)
            {
                // Strict comparison: a stroke whose diagonal equals the limit is not counted.
                if (Utils.Diagonal(strokes[i].Bounds) < diagonal)
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Returns -1 for an empty set, the same marker that GetMedianDiagonal uses.
        /// </summary>
        public static double GetMeanDiagonal(Strokes strokes)
        {
            if (strokes.Count == 0)
                return -1;

            double diagonal = 0;

            for (int i = 0; i < strokes.Count; i++)
            {
                diagonal = diagonal + Utils.Diagonal(strokes[i].Bounds);
            }

            diagonal /= strokes.Count;

            return diagonal;
        }

        public static double GetMedianDiagonal(Strokes strokes)
        {
            // -1 marks an empty set; callers such as ComputeMedianDiagonals check for a negative
            // value to fall back.
            if (strokes.Count == 0)
                return -1;

            List<double> diagonals = new List<double>();

            for (int i = 0; i < strokes.Count; i++)
            {
                diagonals.Add(Utils.Diagonal(strokes[i].Bounds));
            }

            diagonals.Sort();

            // The upper median: diagonals 5, 9, 12 give 9, and 5, 9 also give 9.
            return diagonals[diagonals.Count / 2];
        }

        /// <summary>Checks whether the minimum distance between stroke and the elements of entity is less than ratio * medianDiagonal.</summary>
        /// <param name="entity">Group of strokes.</param>
        /// <param name="stroke">Candidate stroke to be added to group.</param>
        /// <param name="ratio">Distance threshold factor.</param>
        /// <returns>True if candidate stroke is close enough to be added to group.</returns>
        private static bool IsClose(Strokes entity, Stroke stroke, double ratio, double[,] distances, double medianDiagonal)
        {
            // The distance to a group is the smallest distance to any of its members, which is
            // single linkage.
            double minDist = double.MaxValue;

            for (int i = 0; i < entity.Count; i++)
            {
                // Looks up the matrix by ManagedId, so every stroke involved must carry the row
                // index it had when the matrix was built.
                int id1 = entity[i].ManagedId;
                int id2 = stroke.ManagedId;
                if (distances[id1, id2] < minDist)
                    minDist = distances[id1, id2];
            }

            // The limit is strict; with ratio 0.35 and median 100, a stroke must be closer than
            // 35.
            return minDist < ratio * medianDiagonal;
        }

        /// <summary>
        /// Checks the <see cref="Recognizer.Stroke.Id"/> of the strokes from entity for continuation with the Id of stroke.
        /// </summary>
        /// <param name="entity">Tested <see cref="Recognizer.Strokes"/>.</param>
        /// <param name="stroke">Tested <see cref="Recognizer.Stroke"/>.</param>
        /// <returns>True if entity and stroke were drawn with the stylus continuous. Returns false otherwise.</returns>
        private static bool IsContinuous(Strokes entity, Stroke stroke)
        {
            for (int i = 0; i < entity.Count; i++)
            {
                // After renumbering, Id is the drawing position, so a difference of at most 1
                // means the stroke was drawn right before or after some member; an equal Id also
                // counts.
                if (Math.Abs(entity[i].Id - stroke.Id) <= 1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Renumbers strokes and then merges the closest strokes until desiredCount groups remain.
        /// Every group becomes a symbol named candidate with no confidence set, replacing
        /// diagram.Symbols.
        /// </summary>
        public void FindSymbolCandidates2(int desiredCount)
        {
            int[] ids = new int[diagram.Strokes.Count];

            for (int i = 0; i < diagram.Strokes.Count; i++)
            {
                Stroke stroke = diagram.Strokes[i];
                ids[i] = stroke.Id;
                stroke.Id = i;
                stroke.ManagedId = i;
            }

            double medianDiagonal = 0;
            // A local median is used here, so the recognizer field and the diagram's median
            // diagonals stay unchanged.
            double[,] distances = ComputeDistances(diagram.Strokes, ref medianDiagonal);
            // The distance matrix is changed in place by the clustering, which fills merged pairs
            // with large values.
            List<Strokes> symbolCandidates = FindSymbolCandidatesClustering(diagram.Strokes, desiredCount, distances);

            List<HoP.SymbolInstance> finalCandidates = new List<HoP.SymbolInstance>();

            for (int i = 0; i < symbolCandidates.Count; i++)
            {
                HoP.SymbolInstance sym = new HoP.SymbolInstance(symbolCandidates[i]);
                sym.Name = "candidate";
                finalCandidates.Add(sym);
            }

            diagram.Symbols = finalCandidates;
        }

        /// <summary>
        /// Returns the position of the group containing the stroke with this Id, or -1 when no
        /// group holds it.
        /// </summary>
        private static int FindStrokesId(List<Strokes> strokes, int id)
        {
            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Count; j++)
                {
                    if (strokes[i][j].Id == id)
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Greedy agglomeration. Each round finds the smallest entry in the upper triangle of
        /// distances, merges the two groups that hold those strokes, and marks every pair inside
        /// the merged group with int.MaxValue so it is not picked again. Four strokes with
        /// desiredCount 2 take two rounds. Stroke Id must equal the matrix index.
        /// </summary>
        private static List<Strokes> FindSymbolCandidatesClustering(Strokes strokes, int desiredCount, double[,] distances)
        {
            List<Strokes> finalCandidates = new List<Strokes>();
            List<Strokes> candidates = new List<Strokes>();

            for (int i = 0; i < strokes.Count; i++)
            {
                Strokes temp = new Strokes();
                temp.AddStroke(strokes[i]);
                candidates.Add(temp);
            }

            // With no more strokes than desiredCount, no merge happens and each stroke stays a
            // group of its own.
            while (candidates.Count > desiredCount)
            {
                double minDist = double.MaxValue;
                int min1 = -1;
                int min2 = -1;

                // Scans the whole matrix each round, not just pairs between different groups; the
                // marked intra-group pairs keep merged groups from being chosen.
                for (int i = 0; i < distances.GetLength(0); i++)
                {
                    for (int j = i+1; j < distances.GetLength(1); j++)
                    {
                        if (distances[i, j] < minDist)
                        {
                            minDist = distances[i, j];
                            min1 = i;
                            min2 = j;
                        }
                    }
                }

                int id1 = FindStrokesId(candidates, min1);
                int id2 = FindStrokesId(candidates, min2);

                // Stroke indices are looked up through Id, and group id2's strokes move into group
                // id1.
                candidates[id1].AddStrokes(candidates[id2]);

                for (int i = 0; i < candidates[id1].Count; i++)
                {
                    for (int j = i + 1; j < candidates[id1].Count; j++)
                    {
                        // All pairs of the merged group are blocked, including the ones that were
                        // already blocked.
                        distances[candidates[id1][i].Id, candidates[id1][j].Id] = int.MaxValue;
                        distances[candidates[id1][j].Id, candidates[id1][i].Id] = int.MaxValue;
                    }
                }
                // id2 is removed only after the blocking loop has used id1, whose position it
                // could shift.
                candidates.RemoveAt(id2);
            }

            finalCandidates.AddRange(candidates);
            return finalCandidates;
        }

        //continuous version
        /// <summary>
        ///Builds up a list of <see cref="Recognizer.Strokes"/> groups, where every group is spatially and temporary close to a specific <see cref="Recognizer.Stroke"/> inside the group.
        /// </summary>
        /// <remarks>
        ///null is returned if maxCount is less than 1.
        /// </remarks>
        /// <param name="strokes">Set of strokes.</param>
        /// <param name="minCount">Smallest group size.</param>
        /// <param name="maxCount">Biggest group size.</param>
        /// <param name="ratio">Upper distance threshold factor.</param>
        /// <param name="maxSplit">Maximum number of different sequences of strokes.</param>
        /// <returns>Returns a list of stroke groups that are spatially and temporary close to a specific stroke.</returns>
        public static List<Strokes> FindSymbolCandidatesContinuous(Strokes strokes, int minCount, int maxCount, double ratio, int maxSplit, double[,] distances, double medianDiagonal)
        {
            // maxCount below 1 yields null, not an empty list, so callers must check for null.
            if (maxCount < 1)
                return null;

            List<Strokes> finalCandidates = new List<Strokes>();
            List<Strokes> candidates = new List<Strokes>();
            List<Strokes> currentCandidates = new List<Strokes>();

            // Strokes marked used are never seeds or additions.
            for (int i = 0; i < strokes.Count; i++)
            {
                if (!strokes[i].used)
                    currentCandidates.Add(new Strokes(new Stroke[] { strokes[i] }));
            }

            //output all single strokes
            finalCandidates.AddRange(currentCandidates);

            // Level i turns groups of i strokes into groups of i+1, so with maxCount 5 the largest
            // groups have five strokes.
            for (int i = 1; currentCandidates.Count > 0 && i < maxCount; i++)
            {
                for (int j = 0; j < currentCandidates.Count; j++)
                {
                    for (int k = 0; k < strokes.Count; k++)
                    {
                        if (!strokes[k].used)
                        {
                            // A stroke that is not next in drawing order to any member counts as a
                            // split.
                            bool isContinuous = IsContinuous(currentCandidates[j], strokes[k]);
                            // A split is allowed only while the group's split count is below
                            // maxSplit. With maxSplit 1, {3,4} may take 9, after which {3,4,9} may
                            // take only strokes adjacent in order to a member, such as 2, 5, 8 or
                            // 10.
                            bool split = isContinuous || currentCandidates[j].continuous < maxSplit;

                            if (!currentCandidates[j].Contains(strokes[k]) && IsClose(currentCandidates[j], strokes[k], ratio, distances, medianDiagonal) && split)
                            {
                                Strokes newCandidate = new Strokes(currentCandidates[j]);
                                // The new group inherits the split count and adds one only when
                                // this addition was not continuous.
                                newCandidate.continuous = currentCandidates[j].continuous;
                                if (!isContinuous)
                                    ++newCandidate.continuous;
                                newCandidate.AddStroke(strokes[k]);

                                // Duplicates reached by different orders are kept once, through
                                // Strokes equality.
                                if (!candidates.Contains(newCandidate))
                                    candidates.Add(newCandidate);
                            }
                        }
                    }
                }

                // The groups built here have i+1 strokes, so minCount 1 outputs every level.
                // Single strokes are always output above, whatever minCount is.
                if (i >= minCount)
                    finalCandidates.AddRange(candidates);

                currentCandidates.Clear();
                currentCandidates.AddRange(candidates);
                candidates.Clear();
            }

            return finalCandidates;
        }

        /// <summary>
        /// Reads clustering weights from a file, builds a composed inter-stroke distance over the
        /// named feature sets, and cuts a single-linkage tree at every ratio from minRatio to
        /// maxRatio in steps of 0.01 times the first weight. All distinct clusters found at any cut
        /// are returned as candidates. A second weights file, when given, adds clusters from a
        /// second distance.
        /// </summary>
        public static List<Strokes> FindSymbolCandidatesClustering(Strokes strokes, List<string> featureSets, FileInfo weightsFile, double minRatio, double maxRatio, FileInfo weightsFile2)
        {
            Recognizer.Clustering.ClusterComparer clusterComparer = new Recognizer.Clustering.ClusterComparer();

            // The file is read on every call; only the first record before a ';' is used, and its
            // values are separated by commas.
            string content = File.ReadAllText(weightsFile.FullName);
            String[] weightLines = content.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            String[] weightStrings = weightLines[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            double[] weights = new double[weightStrings.Length];

            for (int i = 0; i < weightStrings.Length; i++)
            {
                // double.Parse uses the current culture, so the decimal separator in the file must
                // match it.
                weights[i] = double.Parse(weightStrings[i]);
            }

            double[] weights2 = null;

            if (weightsFile2 != null)
            {
                string content2 = File.ReadAllText(weightsFile2.FullName);
                String[] weightLines2 = content2.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                String[] weightStrings2 = weightLines2[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                weights2 = new double[weightStrings2.Length];

                for (int i = 0; i < weightStrings2.Length; i++)
                {
                    weights2[i] = double.Parse(weightStrings2[i]);
                }
            }

            // The parsed weights are passed to the distance as they are, including the first
            // value, which also serves as the cut scale below.
            ComposedInterelementDistance dist = new ComposedInterelementDistance(strokes, featureSets);
            dist.UpdateWeights(weights, dist.features);

            ComposedInterelementDistance dist2 = null;
            if (weightsFile2 != null)
            {
                dist2 = new ComposedInterelementDistance(strokes, featureSets);
                dist2.UpdateWeights(weights2, dist2.features);
            }

            // The first weight is the base cut height; with tau 2.0 and the flowchart range 0.4 to
            // 1.4, the cuts run from 0.8 to about 2.8.
            double tau = weights[0];
            List<List<Stroke>> candidates = new List<List<Stroke>>();

            Recognizer.Clustering.SingleLinkageClustering<Stroke> clustList = new Recognizer.Clustering.SingleLinkageClustering<Stroke>(strokes, dist);
            List<List<Stroke>> candidatesList = new List<List<Stroke>>();

            Recognizer.Clustering.SingleLinkageClustering<Stroke> clustList2 = null;
            if (weightsFile2 != null)
            {
                clustList2 = new Recognizer.Clustering.SingleLinkageClustering<Stroke>(strokes, dist2);
            }

            // The ratio is advanced by repeated addition of 0.01, so cut heights carry
            // floating-point rounding.
            for (double ratio = minRatio; ratio <= maxRatio; ratio += 0.01)
            {
                // Each cut yields a partition of all strokes, so low cuts produce small clusters
                // and high cuts produce merged ones.
                List<List<Stroke>> candidatesThisWeight = clustList.GetClusters(ratio * tau);
                foreach (List<Stroke> testItem in candidatesThisWeight)
                {
                    // A cluster is appended only when Contains does not already find it in
                    // candidates.
                    if (!candidates.Contains(testItem))
                        candidates.Add(testItem);
                }

                if (weightsFile2 != null)
                {
                    // Clusters from the second distance are cut with its own first weight and
                    // compared through ClusterComparer.
                    List<List<Stroke>> candidatesThisWeight2 = clustList2.GetClusters(ratio * weights2[0]);
                    foreach (List<Stroke> testItem in candidatesThisWeight2)
                        if (!candidates.Contains(testItem, clusterComparer))
                            candidates.Add(testItem);
                }
            }

            // Each cluster is wrapped in a new Strokes object so the classifiers receive their
            // usual type.
            List<Strokes> convertedCandidates = new List<Strokes>();
            foreach (List<Stroke> candidate in candidates)
            {
                Strokes convertedItem = new Strokes(candidate);
                convertedCandidates.Add(convertedItem);
            }

            return convertedCandidates;
        }

        private List<HoP.SymbolInstance> GetSymbols(int s)
        {
            List<HoP.SymbolInstance> candidates = new List<HoP.SymbolInstance>();

            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                // Matches by SortedStrokesID, so it returns the symbols using stroke Id s; callers
                // pass list indices, which relies on Ids having been renumbered.
                if (diagram.Symbols[i].Strokes.SortedStrokesID.Contains(s))
                    candidates.Add(diagram.Symbols[i]);
            }

            return candidates;
        }

        /// <summary>
        /// For each stroke in turn, keeps only the maxCount most confident symbols that use it and
        /// removes the rest from diagram.Symbols. Symbols removed for an earlier stroke no longer
        /// count against later strokes.
        /// </summary>
        public void FilterSymbolsOnStrokes(int maxCount)
        {
            Strokes strokes = diagram.Strokes;

            for (int i = 0; i < strokes.Count; i++)
            {
                // Candidates are sorted in descending confidence so the first maxCount entries are
                // the ones kept.
                List<HoP.SymbolInstance> candidates = GetSymbols(i);
                candidates.Sort(CompareByConfidence);

                // With maxCount 2 and four symbols on a stroke, the two least confident are
                // removed.
                for (int j = maxCount; j < candidates.Count; j++)
                {
                    diagram.Symbols.Remove(candidates[j]);
                }
            }
        }

        /// <summary>
        /// Same per-stroke pruning, after which arrows whose end symbols were removed are dropped
        /// too. IDs are set to positions first, so an end is matched by ID number, not by
        /// reference.
        /// </summary>
        public void FilterSymbolsOnStrokesAdvanced(int maxCount)
        {
            //store properly the IDs of the symbols
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                // The IDs must be set before any removal, while positions still count every
                // symbol.
                diagram.Symbols[i].ID = i;
            }

            Strokes strokes = diagram.Strokes;

            for (int i = 0; i < strokes.Count; i++)
            {
                // Same per-stroke selection as FilterSymbolsOnStrokes.
                List<HoP.SymbolInstance> candidates = GetSymbols(i);
                candidates.Sort(CompareByConfidence);

                for (int j = maxCount; j < candidates.Count; j++)
                {
                    diagram.Symbols.Remove(candidates[j]);
                }
            }

            // Every arrow is assumed to have both ends set, and every incoming arrow a target,
            // because their IDs are read without checks.
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                if (diagram.Symbols[i].Name.CompareTo("arrow") == 0)
                {
                    bool ok1 = false;
                    bool ok2 = false;
                    for (int j = 0; j < diagram.Symbols.Count; j++)
                    {
                        // The loop stops as soon as both ends have been found among the remaining
                        // symbols.
                        if (diagram.Symbols[i].fromSymbol.ID == diagram.Symbols[j].ID)
                            ok1 = true;
                        if (diagram.Symbols[i].toSymbol.ID == diagram.Symbols[j].ID)
                            ok2 = true;

                        if (ok1 == true && ok2 == true)
                            break;
                    }

                    // An arrow missing either end is removed, and i is stepped back so the next
                    // element is not skipped.
                    if (ok1 == false || ok2 == false)
                    {
                        diagram.Symbols.RemoveAt(i);
                        i--;
                    }
                }
                else if (diagram.Symbols[i].Name.CompareTo("arrow_in") == 0)
                {
                    // An incoming arrow needs only its target to remain.
                    bool ok = false;
                    for (int j = 0; j < diagram.Symbols.Count; j++)
                    {
                        if (diagram.Symbols[i].toSymbol.ID == diagram.Symbols[j].ID)
                            ok = true;

                        if (ok == true)
                            break;
                    }

                    // Removed the same way as an arrow with a missing end.
                    if (ok == false)
                    {
                        diagram.Symbols.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Drops every relation in which any participating symbol is no longer in diagram.Symbols;
        /// a missing Relations list is left as it is.
        /// </summary>
        public void FilterRelationsWithNonExistentSymbols()
        {
            List<IRelation> rels = diagram.Relations;
            if (rels == null)
            {
                return;
            }

            for (int i = 0; i < rels.Count; i++)
            {
                for (int j = 0; j < rels[i].SymbolParticipants.Count; j++)
                {
                    // Contains on the symbol list decides membership.
                    if(!diagram.Symbols.Contains(rels[i].SymbolParticipants[j]))
                    {
                        // After a removal, i is stepped back and the participant loop is left, so
                        // the next relation is checked from its first participant.
                        rels.RemoveAt(i);
                        i--;

                        break;
                    }
                }
            }
        }

        public void MergeTextSymbols()
        {
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                HoP.SymbolInstance item = diagram.Symbols[i];
                if (item.Name.CompareTo("text") == 0)
                {
                    List<IRelation> rels = FindRelationsOfSymbol(item, 3);

                    for (int j = 2; j < diagram.Symbols.Count; j++)
                    {
                        HoP.SymbolInstance other = diagram.Symbols[j];

                        if (other.Name.CompareTo("text") == 0)
                        {
                            List<IRelation> otherRels = FindRelationsOfSymbol(other, 3);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shares each shape's or arrow's relations among the symbols on their A side. For each
        /// relation, both the relation's and A's confidence are multiplied by A's stroke count
        /// divided by the number of distinct strokes across all those A symbols. Example: two
        /// relations whose A symbols have 2 and 3 disjoint strokes are scaled by 0.4 and 0.6.
        /// </summary>
        public void RefineTextSymbolsConfidences()
        {
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                List<IRelation> rels;
                HoP.SymbolInstance item = diagram.Symbols[i];

                // Shapes look at relations of type 3 and arrows at type 2; every other symbol is
                // skipped.
                if (item.Name.CompareTo("connection") == 0 || item.Name.CompareTo("data") == 0 ||
                    item.Name.CompareTo("decision") == 0 || item.Name.CompareTo("process") == 0 || item.Name.CompareTo("terminator") == 0)
                {
                        rels = FindRelationsOfSymbol(item, 3);
                }
                else if (item.Name.CompareTo("arrow") == 0)
                {
                        rels = FindRelationsOfSymbol(item, 2);
                }
                else
                {
                    continue;
                }

                // cardA[j] is the stroke count of relation j's A symbol.
                int[] cardA = new int[rels.Count];
                // Strokes shared by several A symbols are counted once in the denominator.
                List<Stroke> rel = new List<Stroke>();

                for (int j = 0; j < rels.Count; j++)
                {
                    BinaryRelation2 binRel = (BinaryRelation2)rels[j];
                    HoP.SymbolInstance A = binRel.A;

                    cardA[j] = A.Strokes.Count;
                    for (int k = 0; k < A.Strokes.Count; k++)
                    {
                        if (!rel.Contains(A.Strokes[k]))
                        {
                            rel.Add(A.Strokes[k]);
                        }
                    }
                }

                // No scaling happens when a symbol has no such relations, and the denominator is
                // never zero once the loop runs, as long as A has strokes.
                for (int j = 0; j < rels.Count; j++)
                {
                    BinaryRelation2 binRel = (BinaryRelation2)rels[j];
                    // Every relation of the selected types must be a BinaryRelation2, because the
                    // cast has no check.
                    binRel.Confidence *= (double)cardA[j] / (double)(rel.Count);

                    // An A symbol related to several shapes is scaled once per relation, once for
                    // each shape processed.
                    binRel.A.confidence *= (double)cardA[j] / (double)rel.Count;

                    rels[j] = binRel;
                }
            }
        }

        /// <summary>
        /// Rescales automaton symbol confidences by type, removes weak states, and then removes
        /// arrows whose ends are gone. The square roots raise values between 0 and 1, so the types
        /// move against each other in the ranking.
        /// </summary>
        public void RefineTextSymbolsConfidencesFA()
        {
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                HoP.SymbolInstance item = diagram.Symbols[i];

                // final_state gets a square root: 0.25 becomes 0.5.
                if (item.Name.CompareTo("final_state") == 0)
                {
                    item.confidence = Math.Sqrt(item.confidence);
                }
                else if (item.Name.CompareTo("arrow") == 0)
                {
                }
                else if (item.Name.CompareTo("arrow_in") == 0)
                {
                    // Three square roots give the eighth root: 0.0256 becomes 0.16, then 0.4, then
                    // about 0.632.
                    item.confidence = Math.Sqrt(item.confidence);
                    item.confidence = Math.Sqrt(item.confidence);
                    item.confidence = Math.Sqrt(item.confidence);
                }
                else if (item.Name.CompareTo("state") == 0)
                {
                    // States are halved and removed below 0.01, which means any state that came in
                    // below 0.02 is dropped.
                    item.confidence /= 2;

                    if (item.confidence < 0.01)
                    {
                        diagram.Symbols.RemoveAt(i);
                        i--;
                    }
                }
            }

            // look for arrows that are not connected at least once
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                // Runs after the state removal, so arrows pointing at a removed state are dropped
                // here.
                if (diagram.Symbols[i].Name.CompareTo("arrow") == 0)
                {
                    bool ok1 = false;
                    bool ok2 = false;
                    for (int j = 0; j < diagram.Symbols.Count; j++)
                    {
                        // Ends are matched by reference, so an arrow must point to the very
                        // instances in the list, not to copies.
                        if (object.ReferenceEquals(diagram.Symbols[i].fromSymbol, diagram.Symbols[j]))
                            ok1 = true;
                        if (object.ReferenceEquals(diagram.Symbols[i].toSymbol, diagram.Symbols[j]))
                            ok2 = true;

                        if (ok1 == true && ok2 == true)
                            break;
                    }

                    if (ok1 == false || ok2 == false)
                    {
                        diagram.Symbols.RemoveAt(i);
                        i--;
                    }
                }
                else if (diagram.Symbols[i].Name.CompareTo("arrow_in") == 0)
                {
                    bool ok = false;
                    for (int j = 0; j < diagram.Symbols.Count; j++)
                    {
                        // An incoming arrow survives when its target instance is still present.
                        if (object.ReferenceEquals(diagram.Symbols[i].toSymbol, diagram.Symbols[j]))
                            ok = true;

                        if (ok == true)
                            break;
                    }

                    if (ok == false)
                    {
                        diagram.Symbols.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Searches the relations of the diagram for all relations in which symbol participates.
        /// </summary>
        /// <remarks>If type is minus one, all relations of any type are added to the result.</remarks>
        /// <param name="symbol">The desired symbol.</param>
        /// <param name="type">The requested relation type.</param>
        /// <returns>Returns a list of associated with symbol relations of type "type".</returns>
        private List<IRelation> FindRelationsOfSymbol(HoP.SymbolInstance symbol, int type = -1)
        {
            // Reads diagram.Relations, so FindRelationsOffline must have run first.
            return FindRelationsOfSymbol(diagram.Relations, symbol, type);
        }

        private List<IRelation> FindRelationsOfSymbol(List<IRelation> allRelations, HoP.SymbolInstance symbol, int type = -1)
        {
            List<IRelation> rels = new List<IRelation>();
            for (int i = 0; i < allRelations.Count; i++)
            {
                // A relation matches when the symbol is among its participants and its type equals
                // type; -1 matches every type.
                if (allRelations[i].SymbolParticipants.Contains(symbol))
                    if (allRelations[i].Type == type || type == -1)
                        rels.Add(allRelations[i]);
            }

            return rels;
        }

        private List<BinaryRelation2> GetRelations(HoP.SymbolInstance symbol)
        {
            List<BinaryRelation2> rels = new List<BinaryRelation2>();
            for (int i = 0; i < diagram.Relations.Count; i++)
            {
                // Every relation of the symbol is cast to BinaryRelation2, so all must be binary.
                if (diagram.Relations[i].SymbolParticipants.Contains(symbol))
                    rels.Add((BinaryRelation2)diagram.Relations[i]);
            }

            return rels;
        }

        public void FindRelationsOffline()
        {
            // Relations are reset before the guard, so a diagram without symbols ends with an
            // empty list instead of keeping old relations.
            diagram.Relations = new List<IRelation>();
            if (diagram.Symbols == null || diagram.Symbols.Count == 0)
                return;

            // Uses the median diagonals from the detection step as distance scales.
            RelationDetector3 relDetector = new RelationDetector3(diagram.medianDiagonalShapes, diagram.medianDiagonalText, 0.35, 1.0);
            List<IRelation> rels = relDetector.FindRelations(diagram.Symbols);
            // Relations of type NONE are dropped before they reach the solver.
            rels.RemoveAll(item => item.Type == (int)Alphabet.Relation.NONE);
            // The filtered list replaces any earlier relations.
            diagram.Relations = rels;
        }

        /// <summary>
        /// Writes a two-value variable (reject or keep) for every symbol, unary costs that favour
        /// keeping confident symbols, hard constraints that an arrow needs both ends and that
        /// duplicate arrows exclude each other, and soft penalties for negative-confidence
        /// relations. It then runs toulbar2 on the file and keeps the symbols assigned 1. It
        /// returns false on a solver timeout, an IOException or a missing solution.
        /// </summary>
        public bool MaxSumToulbarOffline(string dir)
        {
            DateTime time = DateTime.Now;

            string filename = "diagram_problem.wcsp";
            string prefix = dir + Path.DirectorySeparatorChar;
            string wcspPath = prefix + filename;
            FileInfo solution = new FileInfo(prefix + "sol");
            // A leftover solution from an earlier run is deleted so the polling loop below cannot
            // read it.
            if (solution.Exists)
                solution.Delete();

            List<IRelation> currentRelations = diagram.Relations.FindAll(item => item.Confidence >= 0);

            // Only relations with negative confidence enter the problem, as penalties on choosing
            // both symbols.
            List<IRelation> softRelations = diagram.Relations.FindAll(item => item.Confidence < 0);

            // select arrows and texts

            List<HoP.SymbolInstance> arrows = diagram.Symbols.FindAll(item => item.Name.CompareTo("arrow") == 0);
            List<HoP.SymbolInstance> labels = diagram.Symbols.FindAll(item => item.Name.CompareTo("text") == 0);

            int numberOfNegations = 0;

            // The body is built first, because the header needs the final count of cost functions.
            string s = "";

            // The domain-size line: one "2" per symbol, with the newline written after the last
            // one.
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                s += "2 ";

                if (i + 1 != 0 && i != diagram.Symbols.Count - 1)
                    continue;

                s += "\n";
            }

            // Unary cost on symbol i: rejecting costs Conf2Int(0) = 21000 and keeping costs
            // Conf2Int(confidence), so a symbol at 0.8 costs 20200 when kept and keeping it is
            // cheaper.
            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                s += "1 " + i + " 0 2 \n" + "0 " + Conf2Int(0) + "\n" + "1 " + Conf2Int(diagram.Symbols[i].confidence) + "\n";
            }

            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                if (string.Compare(diagram.Symbols[i].Name, "arrow") == 0)
                {
                    // Both ends must be in Symbols so that their indices name real variables.
                    int A = diagram.Symbols.IndexOf(diagram.Symbols[i].fromSymbol);
                    int B = diagram.Symbols.IndexOf(diagram.Symbols[i].toSymbol);

                    // Binary cost on arrow and source: the pair (arrow kept, source rejected)
                    // costs UB and is forbidden, while the other three pairs cost 21000, so a kept
                    // arrow forces its source to be kept. The next line does the same for the
                    // target.
                    s += "2 " + i + " " + A + " " + Conf2Int(0) + " 4 \n" + "1 1 " + Conf2Int(0) + "\n" + "0 0 " + Conf2Int(0) + "\n" + "1 0 " + UB + "\n" + "0 1 " + Conf2Int(0) + "\n";
                    s += "2 " + i + " " + B + " " + Conf2Int(0) + " 4 \n" + "1 1 " + Conf2Int(0) + "\n" + "0 0 " + Conf2Int(0) + "\n" + "1 0 " + UB + "\n" + "0 1 " + Conf2Int(0) + "\n";

                    // Only later arrows are compared, so each pair of arrows is considered once.
                    for (int j = i + 1; j < diagram.Symbols.Count; j++)
                    {
                        if (string.Compare(diagram.Symbols[j].Name, "arrow") == 0)
                        {
                            // Two arrows count as duplicates when they join the same ends in the
                            // same direction, or opposite ends with swapped connection points.
                            if ((object.ReferenceEquals(diagram.Symbols[j].fromSymbol, diagram.Symbols[i].fromSymbol)
                                && object.ReferenceEquals(diagram.Symbols[j].toSymbol, diagram.Symbols[i].toSymbol)) ||
                                    (object.ReferenceEquals(diagram.Symbols[j].fromSymbol, diagram.Symbols[i].toSymbol)
                                && object.ReferenceEquals(diagram.Symbols[j].toSymbol, diagram.Symbols[i].fromSymbol) &&
                                diagram.Symbols[j].fPoint == diagram.Symbols[i].tPoint && diagram.Symbols[j].tPoint == diagram.Symbols[i].fPoint))
                            {
                                // Here keeping both arrows costs UB, so at most one of the
                                // duplicates is kept.
                                s += "2 " + i + " " + j + " " + Conf2Int(0) + " 4 \n" + "1 1 " + UB + "\n" + "0 0 " + Conf2Int(0) + "\n" + "1 0 " + Conf2Int(0) + "\n" + "0 1 " + Conf2Int(0) + "\n";
                                numberOfNegations++;
                            }
                        }
                    }
                }
            }

            // Each soft relation adds one binary function whose (1,1) cost is Conf2Int of the
            // negative confidence. Confidence -0.5 gives 21500, against 21000 for the other pairs,
            // so keeping both symbols is penalized; negative infinity gives UB and forbids it.
            for (int i = 0; i < softRelations.Count; i++)
            {
                int[] symbolsIndices = SymbolIndicesInRelation(diagram.Symbols, softRelations[i]);
                s += "2 " + symbolsIndices[0] + " " + symbolsIndices[1] + " " + Conf2Int(0) + " 4 \n" + "1 1 " + Conf2Int(softRelations[i].Confidence) +
                    "\n" + "0 0 " + Conf2Int(0) + "\n" + "1 0 " + Conf2Int(0) + "\n" + "0 1 " + Conf2Int(0) + "\n";
            }

            // Header: problem name, variable count, maximum domain size 2, number of cost
            // functions and the global bound. The count is one unary per symbol, plus soft
            // relations, plus negations, plus two per arrow, and must match exactly what was
            // written above.
            s = "FLOWCHART " + diagram.Symbols.Count + " 2 " + (diagram.Symbols.Count + softRelations.Count + numberOfNegations + arrows.Count * 2) + " " + UB + "\n" + s;
            File.WriteAllText(wcspPath, s);

            ProcessStartInfo processStart;

            DateTime start;
            DateTime end;
            try
            {
                processStart = new ProcessStartInfo();

                processStart.CreateNoWindow = true;
                processStart.WindowStyle = ProcessWindowStyle.Hidden;
                processStart.UseShellExecute = false;
                processStart.RedirectStandardError = true;
                processStart.RedirectStandardOutput = true;
                processStart.WorkingDirectory = prefix;
                // The solver executable is looked up by name, with the problem directory as the
                // working directory; the code expects the solution in a file named sol there.
                processStart.FileName = "toulbar2.exe";
                processStart.Arguments = filename + " -w";

                start = DateTime.Now;
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(processStart))
                {
                    // Both pipes are read while the solver runs, so a large output cannot fill
                    // one and stall it.
                    var outputRead = process.StandardOutput.ReadToEndAsync();
                    var errorsRead = process.StandardError.ReadToEndAsync();
                    // Waits up to 60 minutes; on timeout the process is killed and the method
                    // gives up.
                    bool res = process.WaitForExit((int)TimeSpan.FromMinutes(60).TotalMilliseconds);
                    if (!res)
                    {
                        process.Kill();
                        return false;
                    }
                    end = DateTime.Now;
                    // Timed only from process start to exit.
                    maxsumTime = end - start;

                    var output = new StringReader(outputRead.Result);
                    List<string> lines1 = new List<string>();
                    while (output.Peek() >= 0)
                    {
                        lines1.Add(output.ReadLine());
                    }
                    // Solver output is saved to output.txt only when there is any, and the same
                    // applies to errors.txt below.
                    if (lines1.Count > 0)
                        File.WriteAllLines(prefix + "output.txt", lines1.ToArray());

                    var errors = new StringReader(errorsRead.Result);
                    List<string> lines2 = new List<string>();
                    while (errors.Peek() >= 0)
                    {
                        lines2.Add(errors.ReadLine());
                    }
                    if (lines2.Count > 0)
                        File.WriteAllLines(prefix + "errors.txt", lines2.ToArray());
                }
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is caught and written to exception.txt; other exceptions reach
                // the caller.
                string exc = prefix + "exception.txt";
                File.WriteAllLines(exc, new string[] { ex.Message });
                return false;
            }

            // After the solver exits, the method waits in 100 ms steps for the solution file for
            // about 60 seconds and returns false when it does not appear.
            int interval = 100;
            int spent = 0;
            int timeout = 60000;

            do
            {
                Thread.Sleep(interval);
                solution = new FileInfo(prefix + "sol");
                spent += interval;
                if (spent > timeout)
                    return false;
            } while (!solution.Exists);

            TimeSpan elapsed = DateTime.Now - time;
            maxsum_time = (int)elapsed.TotalSeconds;
            maxsum_nodes = diagram.Symbols.Count;
            // The same relation count as in the header, minus the unary functions.
            maxsum_relations = softRelations.Count + numberOfNegations + arrows.Count * 2;
            StreamReader sr = solution.OpenText();
            string line = sr.ReadToEnd();
            char[] separators = new char[] { ' ', '\n' };
            // Splitting on spaces and newlines turns the solution into one value per variable, in
            // symbol order.
            string[] words = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            sr.Close();
            sr.Dispose();

            List<HoP.SymbolInstance> resultSymbols = new List<HoP.SymbolInstance>();
            for (int i = 0; i < words.Length; i++)
            {
                // Only the first Symbols.Count values are read, and a 1 keeps the symbol at the
                // same index; a non-numeric value makes Int32.Parse throw.
                if (i < diagram.Symbols.Count && Int32.Parse(words[i]) == 1)
                {
                    resultSymbols.Add(diagram.Symbols[i]);
                }
            }

            // The selected symbols replace the list in their original order; Relations is not
            // changed.
            diagram.Symbols = resultSymbols;
            return true;
        }

        /// <summary>
        /// The same encoding, solver run and solution reading as MaxSumToulbarOffline; only the
        /// problem name in the header is different.
        /// </summary>
        public bool MaxSumToulbarOfflineFA(string dir)
        {
            DateTime time = DateTime.Now;

            string filename = "diagram_problem.wcsp";
            string prefix = dir + Path.DirectorySeparatorChar;
            string wcspPath = prefix + filename;
            FileInfo solution = new FileInfo(prefix + "sol");
            if (solution.Exists)
                solution.Delete();

            List<IRelation> currentRelations = diagram.Relations.FindAll(item => item.Confidence >= 0);

            List<IRelation> softRelations = diagram.Relations.FindAll(item => item.Confidence < 0);

            // select arrows and texts

            List<HoP.SymbolInstance> arrows = diagram.Symbols.FindAll(item => item.Name.CompareTo("arrow") == 0);
            List<HoP.SymbolInstance> labels = diagram.Symbols.FindAll(item => item.Name.CompareTo("label") == 0);

            int numberOfNegations = 0;

            string s = "";

            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                s += "2 ";

                if (i + 1 != 0 && i != diagram.Symbols.Count - 1)
                    continue;

                s += "\n";
            }

            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                s += "1 " + i + " 0 2 \n" + "0 " + Conf2Int(0) + "\n" + "1 " + Conf2Int(diagram.Symbols[i].confidence) + "\n";
            }

            for (int i = 0; i < diagram.Symbols.Count; i++)
            {
                if (string.Compare(diagram.Symbols[i].Name, "arrow") == 0)
                {
                    int A = diagram.Symbols.IndexOf(diagram.Symbols[i].fromSymbol);
                    int B = diagram.Symbols.IndexOf(diagram.Symbols[i].toSymbol);

                    s += "2 " + i + " " + A + " " + Conf2Int(0) + " 4 \n" + "1 1 " + Conf2Int(0) + "\n" + "0 0 " + Conf2Int(0) + "\n" + "1 0 " + UB + "\n" + "0 1 " + Conf2Int(0) + "\n";
                    s += "2 " + i + " " + B + " " + Conf2Int(0) + " 4 \n" + "1 1 " + Conf2Int(0) + "\n" + "0 0 " + Conf2Int(0) + "\n" + "1 0 " + UB + "\n" + "0 1 " + Conf2Int(0) + "\n";

                    for (int j = i + 1; j < diagram.Symbols.Count; j++)
                    {
                        if (string.Compare(diagram.Symbols[j].Name, "arrow") == 0)
                        {
                            if ((object.ReferenceEquals(diagram.Symbols[j].fromSymbol, diagram.Symbols[i].fromSymbol)
                                && object.ReferenceEquals(diagram.Symbols[j].toSymbol, diagram.Symbols[i].toSymbol)) ||
                                    (object.ReferenceEquals(diagram.Symbols[j].fromSymbol, diagram.Symbols[i].toSymbol)
                                && object.ReferenceEquals(diagram.Symbols[j].toSymbol, diagram.Symbols[i].fromSymbol) &&
                                diagram.Symbols[j].fPoint == diagram.Symbols[i].tPoint && diagram.Symbols[j].tPoint == diagram.Symbols[i].fPoint))
                            {
                                s += "2 " + i + " " + j + " " + Conf2Int(0) + " 4 \n" + "1 1 " + UB + "\n" + "0 0 " + Conf2Int(0) + "\n" + "1 0 " + Conf2Int(0) + "\n" + "0 1 " + Conf2Int(0) + "\n";
                                numberOfNegations++;
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < softRelations.Count; i++)
            {
                int[] symbolsIndices = SymbolIndicesInRelation(diagram.Symbols, softRelations[i]);
                s += "2 " + symbolsIndices[0] + " " + symbolsIndices[1] + " " + Conf2Int(0) + " 4 \n" + "1 1 " + Conf2Int(softRelations[i].Confidence) +
                    "\n" + "0 0 " + Conf2Int(0) + "\n" + "1 0 " + Conf2Int(0) + "\n" + "0 1 " + Conf2Int(0) + "\n";
            }

            // The header follows the same counting rule as the flowchart version.
            s = "FA " + diagram.Symbols.Count + " 2 " + (diagram.Symbols.Count + softRelations.Count + numberOfNegations + arrows.Count * 2) + " " + UB + "\n" + s;
            File.WriteAllText(wcspPath, s);

            ProcessStartInfo processStart;

            DateTime start;
            DateTime end;
            try
            {
                processStart = new ProcessStartInfo();

                processStart.CreateNoWindow = true;
                processStart.WindowStyle = ProcessWindowStyle.Hidden;
                processStart.UseShellExecute = false;
                processStart.RedirectStandardError = true;
                processStart.RedirectStandardOutput = true;
                processStart.WorkingDirectory = prefix;
                processStart.FileName = "toulbar2.exe";
                processStart.Arguments = filename + " -w";

                start = DateTime.Now;
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(processStart))
                {
                    // Both pipes are read while the solver runs, so a large output cannot fill
                    // one and stall it.
                    var outputRead = process.StandardOutput.ReadToEndAsync();
                    var errorsRead = process.StandardError.ReadToEndAsync();
                    bool res = process.WaitForExit((int)TimeSpan.FromMinutes(60).TotalMilliseconds);
                    if (!res)
                    {
                        process.Kill();
                        return false;
                    }
                    end = DateTime.Now;
                    maxsumTime = end - start;

                    var output = new StringReader(outputRead.Result);
                    List<string> lines1 = new List<string>();
                    while (output.Peek() >= 0)
                    {
                        lines1.Add(output.ReadLine());
                    }
                    if (lines1.Count > 0)
                        File.WriteAllLines(prefix + "output.txt", lines1.ToArray());

                    var errors = new StringReader(errorsRead.Result);
                    List<string> lines2 = new List<string>();
                    while (errors.Peek() >= 0)
                    {
                        lines2.Add(errors.ReadLine());
                    }
                    if (lines2.Count > 0)
                        File.WriteAllLines(prefix + "errors.txt", lines2.ToArray());
                }
            }
            catch (System.IO.IOException ex)
            {
                string exc = prefix + "exception.txt";
                File.WriteAllLines(exc, new string[] { ex.Message });
                return false;
            }

            int interval = 100;
            int spent = 0;
            int timeout = 60000;

            do
            {
                Thread.Sleep(interval);
                solution = new FileInfo(prefix + "sol");
                spent += interval;
                if (spent > timeout)
                    return false;
            } while (!solution.Exists);

            TimeSpan elapsed = DateTime.Now - time;
            maxsum_time = (int)elapsed.TotalSeconds;
            maxsum_nodes = diagram.Symbols.Count;
            maxsum_relations = softRelations.Count + numberOfNegations + arrows.Count * 2;
            StreamReader sr = solution.OpenText();
            string line = sr.ReadToEnd();
            char[] separators = new char[] { ' ', '\n' };
            string[] words = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            sr.Close();
            sr.Dispose();

            List<HoP.SymbolInstance> resultSymbols = new List<HoP.SymbolInstance>();
            for (int i = 0; i < words.Length; i++)
            {
                if (i < diagram.Symbols.Count && Int32.Parse(words[i]) == 1)
                {
                    resultSymbols.Add(diagram.Symbols[i]);
                }
            }

            diagram.Symbols = resultSymbols;
            return true;
        }

        /// <summary>
        /// Log-scales a confidence. A negative case maps 1 - |conf| to its log, with 0.001 used
        /// when that value drops below 0.01. A positive case returns log(conf) + 1, and exactly 0
        /// returns 0.
        /// </summary>
        private double Confidence(double conf, bool negative)
        {
            if (negative)
            {
                double newConf = 1 - Math.Abs(conf);

                // Example: conf 0.995 gives 0.005, which is replaced by 0.001, giving a log of
                // about -6.91.
                if (newConf < 0.01)
                    newConf = 0.001;

                return Math.Log(newConf);
            }

            if (conf == 0)
                return 0;
            // conf 1 gives 1, and conf e^-1 (about 0.368) gives 0.
            return Math.Log(conf) + 1;
        }

        private double Confidence2(double conf, bool negative)
        {
            return conf;
        }

        /// <summary>
        /// Converts a confidence value into an integer cost for the constraint problem; negative infinity maps to the upper bound.
        /// </summary>
        /// <param name="conf">The confidence that should be converted.</param>
        /// <returns>Returns the integer cost.</returns>
        private int Conf2Int(double conf)
        {
            // One confidence unit corresponds to 1000 cost units.
            int FACTOR = 1000;

            if (double.IsNegativeInfinity(conf))
                return UB;

            // Only positive infinity reaches this branch, and it costs 21000, the same as a
            // confidence of 0.
            if (double.IsInfinity(conf))
                return FACTOR + K;

            // Lower confidence means higher cost: 1 gives 20000, 0 gives 21000 and -0.5 gives
            // 21500. Math.Round rounds to even, so an exact .5 goes to the even integer.
            return (int)Math.Round((-conf + 1) * FACTOR) + K;
        }

        /// <summary>
        /// Enumerates the ID of the symbols for an relation from a list of symbols.
        /// </summary>
        /// <param name="symbols">The list of symbols.</param>
        /// <param name="relation">The relation for which the symbols must be determined.</param>
        /// <returns>An array of size two containing two integers pointing to the positions within the given symbols list.</returns>
        private int[] SymbolIndicesInRelation(List<HoP.SymbolInstance> symbols, IRelation relation)
        {
            // Index 0 is A and index 1 is B, matching the scope order in the written cost
            // function.
            int[] temp = new int[2];
            BinaryRelation2 binRel = (BinaryRelation2)relation;
            // IndexOf gives -1 for a symbol that is not in the list.
            temp[0] = symbols.IndexOf(binRel.A);
            temp[1] = symbols.IndexOf(binRel.B);

            return temp;
        }

        /// <summary>
        /// Checks whether the two given binary relations are in a structural conflict.
        /// </summary>
        /// <param name="r1">The first binary relation.</param>
        /// <param name="r2">The second binary relation.</param>
        /// <returns>True, if both relations form a conflict, else false</returns>
        private bool RelationsInConflict(BinaryRelation2 r1, BinaryRelation2 r2)
        {
            // relation of type 1 to the same entity with the same cardinality is a conflict
            if (r1.Type == 1 && r1.Type == r2.Type && r1.A == r2.A && r1.CA.type == r2.CA.type)
                return true;

            // if both relations share the same text A symbol and both B symbols are not texts, then there is a conflict
            if (r1.A == r2.A && r1.A.Name.CompareTo("text") == 0 && r1.B.Name.CompareTo("text") != 0 && r2.B.Name.CompareTo("text") != 0)
                return true;

            return false;
        }

        /// <summary>
        /// Compares objects by confidence
        /// </summary>
        /// <param name="a">Object A</param>
        /// <param name="b">Object B</param>
        public static int CompareByConfidence(HoP.SymbolInstance a, HoP.SymbolInstance b)
        {
            // Ordering is descending: a at 0.9 against b at 0.5 returns -1, so a comes first.
            if (a.confidence == b.confidence)
                return 0;
            if (a.confidence < b.confidence)
                return 1;
            return -1;
        }

        /// <summary>
        /// Ranks arrows by the product of source, arrow and target confidence, highest first; both
        /// end symbols must be set.
        /// </summary>
        public static int CompareByConfidenceOfConnections(HoP.SymbolInstance a, HoP.SymbolInstance b)
        {
            // Example: source 0.9, target 0.8 and arrow 0.5 give 0.36.
            double ca = a.fromSymbol.confidence * a.toSymbol.confidence * a.confidence;
            double cb = b.fromSymbol.confidence * b.toSymbol.confidence * b.confidence;

            if (ca == cb)
                return 0;
            if (ca < cb)
                return 1;
            return -1;
        }

        public delegate void DisplayMessageEventHandler(string message);
    }
}
