using System.Collections.Generic;
using System.IO;
using System.Linq;
using Recognizer.HoP;
using Recognizer.OfflineFeatures;

namespace Recognizer.StrokesClassification
{
    /// <summary>
    /// Symbol classifier: the linear support vector machine of SVMClassifier over symbol names,
    /// answering every class with its confidence.
    /// </summary>
    public class MSVMRegressionClassifier : SVMClassifier
    {
        public class RegressionResult
        {
            public string symbolName;
            public double confidence;
        }

        private OfflineFeatureExtractor featureExtractor = new OfflineFeatureExtractor();

        public MSVMRegressionClassifier(DirectoryInfo folder, string name)
            : base(folder, name)
        {
        }

        /// <summary>
        /// Classifies the DescriptorComposed2 values of the strokes (ExportSymbolFeaturesOffline).
        /// </summary>
        public List<RegressionResult> Classify(Strokes strokes)
        {
            return Results(new DescriptorComposed2(strokes).Values);
        }

        /// <summary>
        /// Classifies the offline features of a flowchart symbol (ExportSymbolFeaturesOfflineFC_Norm)
        /// and hands them out.
        /// </summary>
        public List<RegressionResult> ClassifyFC(Strokes strokes, out double[] featureVector)
        {
            featureVector = featureExtractor.ExtractOfflineFeatures(new Pattern(strokes)).Select(f => (double)f).ToArray();
            return Results(featureVector);
        }

        /// <summary>
        /// Classifies the offline features of an automaton symbol (ExportSymbolFeaturesOfflineFA_Norm).
        /// </summary>
        public List<RegressionResult> ClassifyFA(Strokes strokes, out double[] featureVector)
        {
            return ClassifyFC(strokes, out featureVector);
        }

        /// <summary>
        /// Confidence of the class at classIndex, counting the classes in sorted order but those
        /// named "nothing...", for offline features.
        /// </summary>
        public double ClassifyOfflineSimple(double[] featureVector, int classIndex)
        {
            double[] confidences = Confidences(featureVector);
            return confidences.Where((c, i) => !classes[i].StartsWith("nothing")).ElementAt(classIndex);
        }

        /// <summary>
        /// The classes voted for (all the most confident one when none is), the most confident
        /// first.
        /// </summary>
        private List<RegressionResult> Results(double[] features)
        {
            double[] decisions = Decisions(features);
            double[] confidences = Confidences(features);
            return classes.Select((c, i) => new RegressionResult() { symbolName = c, confidence = confidences[i] })
                .Where((r, i) => decisions[i] > 0 || confidences[i] == confidences.Max())
                .OrderByDescending(r => r.confidence).ToList();
        }
    }
}
