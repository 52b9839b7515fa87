/*
 * Checks the recognizer's feature exports and classifiers against the sample diagrams in the
 * repository. The export test loads every listed flowchart and automaton, counts their annotated
 * symbols, strokes and points, and compares those counts with the rows each SymbolsDatabase export
 * writes. The other tests build a fresh temp folder from some samples with Training, export
 * features into it, and fit MSVMRegressionClassifier or SVMClassifier from that folder and an
 * export prefix. They then check the fitted classifier on a sample left out of training. Because
 * the classifiers read the files written under their prefix, each export has to run before its
 * classifier is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Recognizer.HoP;
using Recognizer.OfflineFeatures;
using Recognizer.StrokesClassification;
using Xunit;

namespace Recognizer.Tests
{
    public class ClassifiersTests
    {
        /// <summary>
        /// A folder holding copies of the named samples and a list of them.
        /// </summary>
        static string Training(string folder, params string[] names)
        {
            // The temp folder path is used as a plain string prefix for file names, so it has to
            // end with a separator for the copies and list.txt to land inside it. list.txt holds
            // bare file names in the order given, and the exports read them relative to the
            // folder.
            string training = Repo.NewTempFolder();
            foreach (string name in names)
                File.Copy(Repo.Sample(folder, name + ".inkml"), training + name + ".inkml");
            File.WriteAllLines(training + "list.txt", names.Select(n => n + ".inkml"));
            return training;
        }

        /// <summary>
        /// Lines that are empty or hold only whitespace are skipped, so a trailing newline does not
        /// change the row count.
        /// </summary>
        static int Lines(string file)
        {
            return File.ReadAllLines(file).Count(l => l.Trim().Length > 0);
        }

        [Fact]
        public void ExportsWriteOneRowPerSample()
        {
            string fc = Repo.Folder("flowchart"), fa = Repo.Folder("automata"), o = Repo.NewTempFolder();
            List<Diagram> flowcharts = File.ReadAllLines(fc + "list.txt").Select(f => Diagram.Load(fc + f)).ToList();
            List<SymbolInstance> annotated = flowcharts.SelectMany(d => d.AnnotatedSymbols).ToList();
            // The offline shape export is expected to skip text and arrow symbols, so its row
            // count is the annotated symbols minus those two labels.
            int shapes = annotated.Count(s => s.Name != "text" && s.Name != "arrow");
            int strokes = flowcharts.Sum(d => d.Strokes.Count);

            SymbolsDatabase.ExportSymbolFeaturesOffline(fc, "list.txt", o + "offline");
            Assert.Equal(shapes, Lines(o + "offline_Features.txt"));
            // Each offline feature row has 90 space-separated values.
            Assert.Equal(90, File.ReadAllLines(o + "offline_Features.txt")[0].Split(' ').Length);

            // FC_Norm writes features and labels as parallel files and adds rows labelled nothing.
            // The labels other than nothing must still number exactly as many as the shapes.
            SymbolsDatabase.ExportSymbolFeaturesOfflineFC_Norm(fc, "list.txt", o + "fc");
            string[] labels = File.ReadAllLines(o + "fc_Labels.txt");
            Assert.Equal(labels.Length, Lines(o + "fc_Features.txt"));
            Assert.Equal(shapes, labels.Count(l => l != "nothing"));
            Assert.Contains("nothing", labels);

            // The plain and the normalized automaton exports are held to the same label counts:
            // six arrow_in and eleven arrow_connection over the automaton list.
            foreach (string name in new[] { "fa", "fan" })
            {
                if (name == "fa")
                    SymbolsDatabase.ExportSymbolFeaturesOfflineFA(fa, "list.txt", o + name);
                else
                    SymbolsDatabase.ExportSymbolFeaturesOfflineFA_Norm(fa, "list.txt", o + name);
                labels = File.ReadAllLines(o + name + "_Labels.txt");
                Assert.Equal(labels.Length, Lines(o + name + "_Features.txt"));
                Assert.Equal(6, labels.Count(l => l == "arrow_in"));
                Assert.Equal(11, labels.Count(l => l == "arrow_connection"));
            }

            // The mode export writes one row per stroke and labels text strokes with 1. Its count
            // of 1 labels must therefore equal the strokes inside text symbols.
            SymbolsDatabase.ExportStrokesFeaturesSuperultra(fc, "list.txt", o + "modes");
            Assert.Equal(strokes, Lines(o + "modes.txt"));
            Assert.Equal(annotated.Where(s => s.Name == "text").Sum(s => s.Strokes.Count), File.ReadAllLines(o + "modes_labels.txt").Count(l => l == "1"));
            SymbolsDatabase.ExportStrokesFeatures(fc, "list.txt", o + "strokes.txt");
            SymbolsDatabase.ExportStrokesFeatures2(fc, "list.txt", o + "strokes2.txt");
            Assert.Equal(strokes, Lines(o + "strokes.txt"));
            Assert.Equal(strokes, Lines(o + "strokes2.txt"));

            // Artificial symbols come from the synth*.csv files anywhere under the symbols folder,
            // one feature row per file. The FA variant must produce the identical label list.
            SymbolsDatabase.ExportArtificialSymbols_Norm(Repo.Folder("symbols"), o + "artificial");
            SymbolsDatabase.ExportArtificialSymbolsFA_Norm(Repo.Folder("symbols"), o + "artificialFA");
            int synthetic = Directory.GetFiles(Repo.Folder("symbols"), "synth*.csv", SearchOption.AllDirectories).Length;
            Assert.Equal(synthetic, Lines(o + "artificial_Features.txt"));
            Assert.Equal(File.ReadAllLines(o + "artificial_Labels.txt"), File.ReadAllLines(o + "artificialFA_Labels.txt"));

            new SymbolsDatabase(o + "db", SymbolsDatabase.DESCRIPTOR_SIMPLE_XY, false).ExportArrowFeatures(fc, "list.txt", o + "arrows.txt");
            int heads = annotated.Where(s => s.Name == "arrow").Sum(s => s.head.Count);
            // Rows ending in |1 must number as many as the head entries of all arrow symbols
            // together.
            Assert.Equal(heads, File.ReadAllLines(o + "arrows.txt").Count(l => l.EndsWith("|1")));

            // The trailing separator makes the prefix a folder. Within it, the file [3].txt must
            // hold one line reading [3] per decision symbol.
            SymbolsDatabase.ExportSymbolFeaturesMRF(fc, "list.txt", o + "mrf" + Path.DirectorySeparatorChar);
            Assert.Equal(annotated.Count(s => s.Name == "decision"), File.ReadAllLines(o + "mrf/[3].txt").Count(l => l == "[3]"));

            SymbolsDatabase.ExportSymbolFeaturesLSTM(fc, "list.txt", o + "lstm.txt");
            SymbolsDatabase.ExportSymbolFeaturesLSTMClustered(fc, "list.txt", o + "lstmClustered.txt");
            // The LSTM exports, clustered or not, drop only text symbols and write one row per
            // remaining symbol.
            int nonText = annotated.Count(s => s.Name != "text");
            Assert.Equal(nonText, Lines(o + "lstm.txt"));
            Assert.Equal(nonText, Lines(o + "lstmClustered.txt"));

            // ExportPoints takes no output path, so the test makes the output folder the working
            // directory before calling it. It then expects counts.txt to hold one line per
            // flowchart with that diagram's non-text symbol count, and 0001.txt to hold one line
            // per point of the first flowchart.
            Environment.CurrentDirectory = o;
            new SymbolsDatabase(o + "db", SymbolsDatabase.DESCRIPTOR_SIMPLE_XY, false).ExportPoints(fc, "list.txt");
            Assert.Equal(flowcharts.Select(d => d.AnnotatedSymbols.Count(s => s.Name != "text").ToString()), File.ReadAllLines(o + "counts.txt"));
            Assert.Equal(flowcharts[0].Strokes.PointsCount, Lines(o + "0001.txt"));
        }

        [Fact]
        public void OfflineFeaturesOfABoxAndADiamondDiffer()
        {
            List<SymbolInstance> symbols = Diagram.Load(Repo.Sample("flowchart", "flowchart1.inkml")).AnnotatedSymbols;
            OfflineFeatureExtractor extractor = new OfflineFeatureExtractor();
            short[] box = extractor.ExtractOfflineFeatures(new Pattern(symbols.First(s => s.Name == "process")));
            short[] diamond = extractor.ExtractOfflineFeatures(new Pattern(symbols.First(s => s.Name == "decision")));
            // The offline extractor gives 530 values for any non-empty symbol and null for an
            // empty stroke set.
            Assert.Equal(530, box.Length);
            Assert.Equal(530, diamond.Length);
            Assert.NotEqual(box, diamond);
            Assert.Null(extractor.ExtractOfflineFeatures(new Pattern(new Strokes())));

            // turned over its diagonal, a shape swaps the x and y values of each sector
            Func<bool, Strokes> ell = turned => new Strokes(new Stroke(Enumerable.Range(0, 30).Select(i => i < 20 ? new Point(i * 30, 0) : new Point(570, (i - 19) * 60)).Select(p => turned ? new Point(p.Y, p.X) : p)));
            short[] upright = new Normalizer().Normalize(new Pattern(ell(false)), 64), across = new Normalizer().Normalize(new Pattern(ell(true)), 64);
            // Only the first 18 values are checked. Within each group of six, the first three and
            // the last three trade places under the swap, so across[0] is compared with upright[3]
            // and across[4] with upright[1]. A difference of one unit either way is allowed.
            for (int i = 0; i < 18; i++)
                Assert.InRange(across[i] - upright[i % 6 < 3 ? i + 3 : i - 3], -1, 1);
        }

        [Fact]
        public void SymbolClassifiersFittedFromExportsRecognizeHeldOutSymbols()
        {
            // flowchart1 to flowchart3 are used for training, and flowchart4 is held out for the
            // checks below.
            string flowcharts = Training("flowchart", "flowchart1", "flowchart2", "flowchart3");
            SymbolsDatabase.ExportSymbolFeaturesOfflineFC_Norm(flowcharts, "list.txt", flowcharts + "fc");
            SymbolsDatabase.ExportSymbolFeaturesOffline(flowcharts, "list.txt", flowcharts + "composed");
            SymbolsDatabase.ExportArtificialSymbols_Norm(Repo.Folder("symbols"), flowcharts + "simple");
            // Each classifier is built from the files written under its prefix, so the three
            // exports above must already have run.
            MSVMRegressionClassifier fc = new MSVMRegressionClassifier(new DirectoryInfo(flowcharts), "fc");
            MSVMRegressionClassifier composed = new MSVMRegressionClassifier(new DirectoryInfo(flowcharts), "composed");
            MSVMRegressionClassifier simple = new MSVMRegressionClassifier(new DirectoryInfo(flowcharts), "simple");

            List<SymbolInstance> heldOut = Diagram.Load(Repo.Sample("flowchart", "flowchart4.inkml")).AnnotatedSymbols;
            foreach (string name in new[] { "process", "decision" })
            {
                Strokes strokes = heldOut.First(s => s.Name == name).Strokes;
                double[] features;
                List<MSVMRegressionClassifier.RegressionResult> results = fc.ClassifyFC(strokes, out features);
                Assert.Equal(name, results[0].symbolName);
                // ClassifyFC must return its results sorted by falling confidence, each within 0
                // to 1, and hand back through features the 530 offline values it used.
                Assert.Equal(results.OrderByDescending(r => r.confidence).Select(r => r.confidence), results.Select(r => r.confidence));
                Assert.All(results, r => Assert.InRange(r.confidence, 0, 1));
                Assert.Equal(530, features.Length);
                Assert.Equal(name, composed.Classify(strokes)[0].symbolName);
                // ClassifyOfflineSimple scores one class index at a time. The true name's position
                // in this five-label order must reach the top score; a tie passes, because only
                // the maximum is compared.
                int index = Array.IndexOf(new[] { "connection", "data", "decision", "process", "terminator" }, name);
                Assert.Equal(Enumerable.Range(0, 5).Max(i => simple.ClassifyOfflineSimple(features, i)), simple.ClassifyOfflineSimple(features, index));
            }

            // Automata 2 to 6 are used for training, and automaton1 is held out. Every held-out
            // symbol whose name contains state must come back as its own name.
            string automata = Training("automata", "automaton2", "automaton3", "automaton4", "automaton5", "automaton6");
            SymbolsDatabase.ExportSymbolFeaturesOfflineFA_Norm(automata, "list.txt", automata + "fa");
            MSVMRegressionClassifier fa = new MSVMRegressionClassifier(new DirectoryInfo(automata), "fa");
            foreach (SymbolInstance symbol in Diagram.Load(Repo.Sample("automata", "automaton1.inkml")).AnnotatedSymbols.Where(s => s.Name.Contains("state")))
            {
                double[] features;
                Assert.Equal(symbol.Name, fa.ClassifyFA(symbol.Strokes, out features)[0].symbolName);
            }
        }

        [Fact]
        public void ModeClassifierSeparatesTextFromShapes()
        {
            string training = Training("flowchart", "flowchart1", "flowchart2", "flowchart3");
            SymbolsDatabase.ExportStrokesFeaturesSuperultra(training, "list.txt", training + "modes");
            SVMClassifier classifier = new SVMClassifier(new DirectoryInfo(training), "modes");

            // LoadStrokesMode loads the strokes together with their mode labels. Feature rows line
            // up with the strokes by index, and at least 90 percent of the strokes must be
            // predicted correctly.
            Strokes strokes = Recognizer.InkML.InkmlLoader.LoadStrokesMode(Repo.Sample("flowchart", "flowchart4.inkml"));
            double[][] features = ModeDetectionFeatures.GetFeaturesSuperultra(strokes);
            int right = Enumerable.Range(0, strokes.Count).Count(i => classifier.Classify(features[i]) == strokes[i].mode);
            Assert.True(right >= 0.9 * strokes.Count, right + " of " + strokes.Count);

            // the same machine over offline features, telling lines, arrows and letters (1) from shapes (0)
            SymbolsDatabase.ExportArtificialSymbols_Norm(Repo.Folder("symbols"), training + "symbols");
            // The exported labels file is rewritten in place before the classifier reads it,
            // turning the multi-class labels into two classes.
            File.WriteAllLines(training + "symbols_Labels.txt", File.ReadAllLines(training + "symbols_Labels.txt").Select(l => l == "nothing" ? "1" : "0"));
            SVMClassifier small = new SVMClassifier(new DirectoryInfo(training), "symbols");
            short[] box = new OfflineFeatureExtractor().ExtractOfflineFeatures(new Pattern(Diagram.Load(Repo.Sample("flowchart", "flowchart4.inkml")).AnnotatedSymbols.First(s => s.Name == "process").Strokes));
            // Classify2 takes the short offline feature vector directly, and a process box must
            // come out as class 0.
            Assert.Equal(0, small.Classify2(box));
        }
    }
}
