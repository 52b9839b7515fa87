using System.Collections.Generic;
using Microsoft.Ink;
using System;
using Recognizer.StrokesClassification;
using Recognizer.HoP;

namespace Recognizer.TextRecognizer
{
   /// <summary>
   /// Groups residual text strokes into blocks, recognizes them as handwriting and ties each block
   /// to an enclosing label or the nearest arrow.
   /// </summary>
   public static class TextProcessor
    {
        /// <summary>
        /// Minimum average entropy a candidate group needs to be kept as text when entropy
        /// filtering is on.
        /// </summary>
        private const double ENTROPY_THRESH = 1.5;
        // Splits a bunch of strokes (strokes) that data points are guessed to be text, into different clusters
        // that belong to different text blocks
        public static List<Strokes> DetectTextBlocksSplitPoints(Strokes strokes, double medianDiagonal, bool useEntropy,
            double[] threshs = null)
        {
            // Null or empty input returns null, not an empty list; callers must tell the two
            // apart.
            if (strokes == null || strokes.Count == 0)
                return null;
            List<Strokes> res = new List<Strokes>();
            // A zero median diagonal would divide every feature by zero, so no split is attempted.
            if (medianDiagonal == 0) return res;
            // Each threshold yields its own partition, and all partitions are appended to the same
            // result list, so groups from different thresholds overlap.
            if (threshs == null)
                threshs = new double[] { 140, 160, 180 };
            // Iterate through all relevant threshold values, testing which is the best for the specific text blocks
            // given (SlideM + Median -> 140.....SlideP + Median -> 180)
            for (int thrInd = 0; thrInd < threshs.Length; thrInd++)
            {
                // Split indices for this threshold only; a stroke index here starts a new group.
                List<int> indices = new List<int>();
                double thresh = threshs[thrInd];
                // For each stroke, check every distance to its previous strokes. If the distance of "a" is bigger than the
                // threshold, that stroke to calculate the distance from is the closest stroke in the temporal line that does not
                // belong in any symbol, so we are sure that the symbol that the stroke belongs to is different from "a" 
                for (int i = 1; i < strokes.Count; i++)
                {
                    // Strokes already marked used never start a group and are never compared
                    // against.
                    if (!strokes[i].used)
                    {
                        // Walk back to the nearest earlier unused stroke; if none exists the
                        // stroke cannot start a split.
                        int blackIndex = i - 1;
                        while (blackIndex >= 0 && strokes[blackIndex].used)
                            blackIndex--;
                        if (blackIndex < 0) continue;
                        Stroke s1 = strokes[blackIndex];

                        Stroke s2 = strokes[i];
                        double distance = ComputeDifference(s1, s2, medianDiagonal);

                        // A larger threshold gives fewer split points and therefore larger groups.
                        if (distance > thresh)
                        {
                            indices.Add(i);
                        }
                    }
                }

                // Create a symbols and features list that will define the text blocks 
                Strokes sgnt = new Strokes();

                for (int i = 0; i < strokes.Count; i++)
                {
                    // List.Contains is a linear scan, so the grouping pass is quadratic in the
                    // stroke count.
                    if (indices.Contains(i))
                    {
                        // Used strokes are still added to groups; only the split points ignore
                        // them.
                        if (!res.Contains(sgnt))
                        {
                            // Classify only text blocks dialogues (text blocks check mode & AND mode !(mode))
                            if (useEntropy)
                            {
                                // Groups must beat ENTROPY_THRESH to survive; groups that fail are
                                // dropped silently, not merged into a neighbour.
                                double avgEntropy = EntropyClassifier.ClassifyGroup(sgnt, 8);
                                if (avgEntropy > ENTROPY_THRESH)
                                    res.Add(sgnt);
                            }
                            else
                                res.Add(sgnt);
                        }
                        // The split stroke begins the next group.
                        sgnt = new Strokes();
                    }
                    sgnt.AddStroke(strokes[i]);
                }
                // The trailing group has no split stroke after it, so it is flushed here under the
                // same entropy rule.
                if (sgnt.Count != 0 && !res.Contains(sgnt))
                {
                    // Classify only text blocks dialogues (text blocks check mode & AND mode !(mode))
                    if (!useEntropy || EntropyClassifier.ClassifyGroup(sgnt, 8) > ENTROPY_THRESH)
                    res.Add(sgnt);
                }
            }
            return res;
        }

        // Computes a difference between two strokes with a weighted feature vector, normalizing it
        // using the medianDiagonal of the data points
        private static double ComputeDifference(Stroke s1, Stroke s2, double medianDiagonal)
        {
            // Bounds order matters: s1 is the earlier stroke, so features 1 and 4 measure from its
            // right edge or end point to s2's left edge or start point.
            System.Drawing.RectangleF r1 = s1.Bounds;
            System.Drawing.RectangleF r2 = s2.Bounds;

            double[] features = new double[6];
            // One weight per feature, in the same order as the features array; all features are
            // divided by medianDiagonal so the sum stays scale free.
            double[] coefs = { 17.7374, 18.6608, 28.2801, 25.1822, 16.1447, 33.626 };


            features[0] = Math.Sqrt((Utils.CenterX(r1) - Utils.CenterX(r2)) * (Utils.CenterX(r1) - Utils.CenterX(r2)) + (Utils.CenterY(r1) - Utils.CenterY(r2)) * (Utils.CenterY(r1) - Utils.CenterY(r2))) / medianDiagonal;
            features[1] = Math.Abs(r1.Right - r2.Left) / medianDiagonal;
            features[2] = Math.Abs(r1.Top - r2.Top) / medianDiagonal;
            features[3] = Math.Abs(r1.Bottom - r2.Bottom) / medianDiagonal;
            // Pen lift gap: the distance from the last point of s1 to the first point of s2.
            features[4] = s1[s1.Length - 1].Distance(s2[0]) / medianDiagonal;
            // For example, diagonals of 30 and 10 with medianDiagonal 20 give 1.0, weighted by
            // 33.626.
            features[5] = Math.Abs(Utils.Diagonal(r1) - Utils.Diagonal(r2)) / medianDiagonal;

            double diffF = 0;
            for (int i = 0; i < features.Length; i++)
            {
                diffF += features[i] * coefs[i];
            }

            return diffF;
        }

        //Method that recognizes strokes that contain text using the Microsoft Tablet PC API
        public static string RecognizeText(Strokes strokes, out double confidence)
        {
            // Converts to Microsoft.Ink strokes before calling the Tablet PC recognizer.
            Microsoft.Ink.Strokes microsoftStrokes = StrokesConversion.StrokesToMicrosoftStrokes(strokes);
            return RecognizeText(microsoftStrokes, out confidence);
        }

        public static string RecognizeText(Microsoft.Ink.Strokes strokes, out double confidence)
        {
            Microsoft.Ink.RecognitionStatus resultStatus;
            Recognizers recognizers = null;
            RecognizerContext context = null;
            try
            {
                recognizers = new Recognizers();
                // 1033 is the US English locale ID, so the default recognizer for that language is
                // requested.
                Microsoft.Ink.Recognizer recognizer = recognizers.GetDefaultRecognizer(1033);
                context = recognizer.CreateRecognizerContext();
                context.Strokes = strokes;

                Microsoft.Ink.RecognitionResult recoResult = context.Recognize(out resultStatus);

                if (resultStatus == Microsoft.Ink.RecognitionStatus.NoError)
                {
                    String resultString = String.Empty;
                    // The alternates string is built but never returned; only TopString is
                    // returned.
                    foreach (Microsoft.Ink.RecognitionAlternate alternate in recoResult.GetAlternatesFromSelection())
                    {
                        resultString += alternate.ToString() + "   [" + alternate.Confidence.ToString() + "]" + "\r\n";
                    }

                    // The recognizer's three-level confidence maps to 1.0, 0.75 or 0.5.
                    if (recoResult.TopConfidence == Microsoft.Ink.RecognitionConfidence.Strong)
                        confidence = 1.0;
                    else if (recoResult.TopConfidence == Microsoft.Ink.RecognitionConfidence.Intermediate)
                        confidence = 0.75;
                    else
                        confidence = 0.5;
                    return recoResult.TopString;
                }
                else
                {
                    // A status other than NoError gives empty text with zero confidence.
                    confidence = 0;
                    return "";
                }
            }
            catch (Exception)
            {
                // Any exception gives a fixed error text with zero confidence, so callers cannot
                // tell it apart from recognized text by the string alone.
                confidence = 0;
                return "Recognizer error!";
            }
            finally
            {
                // The recognizers and the context hold native recognizer resources.
                if (context != null)
                    context.Dispose();
                if (recognizers != null)
                    recognizers.Dispose();
            }
        }

        /// <summary>
        /// Overwrites the used flag on every stroke; on return it marks strokes consumed by symbols
        /// or labels.
        /// </summary>
        public static List<SymbolInstance> RecognizeResidualTextBlocks(List<SymbolInstance> symbols, Strokes strokes, double medianDiagonalText,
            double[] threshs = null)
        {
            // Reset flags
            for (int i = 0; i < strokes.Count; i++)
                strokes[i].used = false;
            // Strokes belonging to recognized symbols are excluded from text.
            for (int i = 0; i < symbols.Count; i++)
                for (int j = 0; j < symbols[i].Strokes.Count; j++)
                    symbols[i].Strokes[j].used = true;
            List<SymbolInstance> textBlocks = new List<SymbolInstance>();
            // Collect labels and arrows (we assume the text blocks inside them are explicitly referring to them)
            List<SymbolInstance> labels = symbols.FindAll(item => item.Name.CompareTo("arrow") != 0);
            List<SymbolInstance> arrows = symbols.FindAll(item => item.Name.CompareTo("arrow") == 0 || item.Name.CompareTo("arrow_in") == 0);

            // Recognize text inside labels (some data may be interpreted as text if it's very close to labels)
            for (int i = 0; i < labels.Count; i++)
            {
                SymbolInstance label = labels[i];
                // A negative scale shrinks the label before the centroid test; "data" labels are
                // shrunk twice as much.
                double scaleValue = label.Name.CompareTo("data") == 0 ? -0.10 : -0.05;
                Strokes textStrokes = new Strokes();
                // If scale < 0 we are implicitly scanning a smaller version of the label (not the actual one) to find the text inside the label.
                // Po exemplo: // Scale = 0 indica o próprio label => testa se o seu ponto central está dentro de si própria
                // Scale negativo => deteta se o seu ponto central está dentro de uma sua versão mais pequena.
                for (int j = 0; j < strokes.Count; j++)
                    if (!strokes[j].used && label.Strokes.IsCentroidInside(strokes[j], scaleValue))
                    {
                        textStrokes.AddStroke(strokes[j]);
                        strokes[j].used = true;
                    }
                // Marks strokes which belong to an embedded symbol not to be classified as text, e.g. strokes
                // which belong to normal arrows 
            
                for (int j = 0; j < strokes.Count; j++)
                    if (!strokes[j].used && label.Strokes.IsCentroidInside(strokes[j], 0.05))
                        strokes[j].used = true;

                if (textStrokes.Count > 0)
                {
                    double confidence;
                    string text = RecognizeText(textStrokes, out confidence);
                    SymbolInstance textBlock = new SymbolInstance(textStrokes);

                    textBlock.Name = "text";
                    textBlock.text = text;
                    textBlock.toSymbol = label;
                    textBlock.textInside = true;
                    textBlock.confidence = confidence;
                    textBlocks.Add(textBlock);
                }
            }
            // Detect remaining residual text blocks (not assigned to labels)
            Strokes textResidualStrokes = new Strokes();
            for (int i = 0; i < strokes.Count; i++)
            {
                if (!strokes[i].used)
                    textResidualStrokes.AddStroke(strokes[i]);
            }
            // Returning here prevents calling the splitter with no strokes, which would return
            // null and break the Sort below.
            if (textResidualStrokes.Count == 0) return textBlocks;

            // A zero medianDiagonalText makes the splitter return an empty list, which yields no
            // residual blocks.
            List<Strokes> groups = DetectTextBlocksSplitPoints(textResidualStrokes, medianDiagonalText, false, threshs);

            // Sort the groups by StrokesCount
            groups.Sort(new Comparison<Strokes>(Strokes.CompareByCount));

            // Delete groups which are subsets of other bigger groups
            for (int i = 0; i < groups.Count; i++)
                for (int j = i + 1; j < groups.Count; j++)
                    if (groups[i].IsSharingStrokes(groups[j]))
                    {
                        // Any group sharing a stroke with an earlier group is removed, and j steps
                        // back so the shifted element is still checked.
                        groups.RemoveAt(j);
                        j--;
                    }
            // For each group, try to find the closest or (if exists) the enclosing arrow
            for (int i = 0; i < groups.Count; i++)
            {
                Strokes group = groups[i];
                Point groupCenter = new Point(Utils.CenterX(group.Bounds), Utils.CenterY(group.Bounds));
                const double MAXDIST = double.MaxValue;
                double closestDist = MAXDIST;
                SymbolInstance closestArrow = null;
                for (int j = 0; j < arrows.Count; j++)
                {
                    double dist;
                    arrows[j].Strokes.ClosestPoint(groupCenter, out dist);
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closestArrow = arrows[j];
                    }
                }


                // Groups with no arrow at all are dropped without being recognized.
                if (closestArrow != null)
                {
                    double confidence;
                    string text = RecognizeText(group, out confidence);
                    SymbolInstance textBlock = new SymbolInstance(group);

                    textBlock.Name = "text";
                    textBlock.text = text;
                    textBlock.toSymbol = closestArrow;
                    textBlock.textInside = false;
                    // Recognizer confidence is scaled down with distance to the arrow.
                    textBlock.confidence = SigmaFunction(closestDist, medianDiagonalText) * confidence;
                    textBlocks.Add(textBlock);
                }
            }

            return textBlocks;
        }

        /// <summary>
        /// Exponential decay equal to 1 at distance 0 and 0.5 at dist == thresh; for example,
        /// distance 2*thresh gives 0.25.
        /// </summary>
        private static double SigmaFunction(double dist, double thresh)
        {
            const double sigmaAt0 = 0.5;
            double a = -Math.Log(sigmaAt0) / thresh;
            return Math.Exp(-a * dist);

        }
    }
}
