/*
 * Runs the recognition stages on sample diagrams, using the classifiers stored under CLS, and
 * checks the symbols, links, relations and texts they produce. Whole flowchart and automaton
 * passes go from candidate detection through relation finding to a solver step. Other tests check
 * arrow direction on moved and synthetic ink, annotated candidates with conflict removal,
 * text-block detectors, stroke distances and clustering, and a classifier built from exported
 * descriptors. Most tests switch the working directory to the repository root first, because some
 * files are opened by relative path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Recognizer.HoP;
using Recognizer.ModeDetetion;
using Recognizer.StrokesClassification;
using Recognizer.SymbolDetection;
using Recognizer.TextRecognizer;
using Xunit;

namespace Recognizer.Tests
{
    public class PipelineTests
    {
        /// <summary>
        /// The folder of classifier files; each MSVMRegressionClassifier below is opened from it by
        /// name.
        /// </summary>
        static readonly DirectoryInfo CLS = new DirectoryInfo(Path.Combine(Repo.Root, "CLS"));

        static string Names(IEnumerable<SymbolInstance> symbols)
        {
            // Sorting the names makes the string independent of the order in which the symbols
            // were kept.
            return string.Join(" ", symbols.Select(s => s.Name).OrderBy(n => n));
        }

        static string Link(SymbolInstance arrow)
        {
            // Writes an arrow as source name and strokes, '>', then target name and strokes, as in
            // terminator(0)>process(6,7); both ends must be set or this throws.
            return arrow.fromSymbol.Name + arrow.fromSymbol.Strokes + ">" + arrow.toSymbol.Name + arrow.toSymbol.Strokes;
        }

        [Fact]
        public void FlowchartIsRecognizedFromItsInk()
        {
            Repo.UseRootAsWorkingDirectory();
            Diagram diagram = Diagram.Load(Repo.Sample("flowchart", "flowchart1.inkml"));
            DiagramRecognizer recognizer = new DiagramRecognizer(diagram);
            // The text separator is closed once candidate detection is done and before filtering
            // starts.
            ModeDetectionTNT textSeparator = new ModeDetectionTNT("GalsazaTntFCinkML", 1.3);
            // Each stage works on the symbols and relations the previous one left in the diagram.
            // The order is candidates, filtering, relations, text confidences, the solver step
            // given a temporary folder, and then removal of relations to symbols that are no
            // longer present.
            recognizer.DetectSymbolCandidatesOffline(new MSVMRegressionClassifier(CLS, "symbolsFC"), new MSVMRegressionClassifier(CLS, "symbolsFCsimple"), textSeparator, new ArrowDetectorPositioning("FCinkML"));
            textSeparator.Close();
            recognizer.FilterSymbolsOnStrokesAdvanced(10);
            recognizer.FindRelationsOffline();
            recognizer.RefineTextSymbolsConfidences();
            Assert.True(recognizer.MaxSumToulbarOffline(Repo.NewTempFolder()));
            recognizer.FilterRelationsWithNonExistentSymbols();
            // Text blocks are recognized against the kept symbols and the diagram's strokes, using
            // the text median diagonal stored on the diagram.
            List<SymbolInstance> texts = TextProcessor.RecognizeResidualTextBlocks(diagram.Symbols, diagram.Strokes, diagram.medianDiagonalText);

            Assert.Equal("arrow arrow arrow arrow arrow decision process process terminator terminator", Names(diagram.Symbols));
            Assert.Contains("decision(11)>process(15)", diagram.Symbols.Where(s => s.Name == "arrow").Select(Link));
            Assert.Contains("terminator(0)>process(6,7)", diagram.Symbols.Where(s => s.Name == "arrow").Select(Link));
            // a reversed arrow's ends: the shaft's tail at the decision, its tip at the process
            SymbolInstance reversed = diagram.Symbols.Single(s => s.Name == "arrow" && s.Strokes.SortedStrokesID.SequenceEqual(new[] { 26, 27 }));
            // ClosestPoint measures how far each arrow end lies from the source symbol's ink, and
            // the from end must be the nearer one.
            reversed.fromSymbol.Strokes.ClosestPoint(diagram.Strokes[reversed.fromPoint.strokeId][reversed.fromPoint.pointId], out double fromGap);
            reversed.fromSymbol.Strokes.ClosestPoint(diagram.Strokes[reversed.toPoint.strokeId][reversed.toPoint.pointId], out double toGap);
            Assert.True(fromGap < toGap);
            Assert.Equal(7, texts.Count);
            Assert.Equal("???", texts.Single(t => t.Strokes.SortedStrokesID.SequenceEqual(new[] { 12, 13, 14 })).text);
            // After the final filter, every participant of every relation is one of the kept
            // symbols.
            Assert.All(diagram.Relations, r => Assert.All(r.SymbolParticipants, s => Assert.Contains(s, diagram.Symbols)));
        }

        static void RecognizeAutomaton(Diagram diagram)
        {
            Repo.UseRootAsWorkingDirectory();
            DiagramRecognizer recognizer = new DiagramRecognizer(diagram);
            // The automaton pass uses a single symbol classifier and refines text confidences
            // before finding relations, the reverse of the flowchart order.
            recognizer.DetectSymbolCandidatesOfflineAutomata(new MSVMRegressionClassifier(CLS, "symbolsFA"), new ModeDetectionTNT("GalsazaTntFA", 0.8), new ArrowDetectorPositioning("FCinkML"));
            recognizer.FilterSymbolsOnStrokesAdvanced(10);
            recognizer.RefineTextSymbolsConfidencesFA();
            recognizer.FindRelationsOffline();
            // The solver must report success, after which the diagram holds the chosen symbols.
            Assert.True(recognizer.MaxSumToulbarOfflineFA(Repo.NewTempFolder()));
        }

        [Fact]
        public void AutomatonIsRecognizedFromItsInk()
        {
            Diagram diagram = Diagram.Load(Repo.Sample("automata", "automaton1.inkml"));
            RecognizeAutomaton(diagram);

            Assert.Equal("arrow arrow_in final_state state", Names(diagram.Symbols));
            Assert.Equal("state(0)>final_state(3,4)", Link(diagram.Symbols.Single(s => s.Name == "arrow")));
            Assert.Equal("state", diagram.Symbols.Single(s => s.Name == "arrow_in").toSymbol.Name);
        }

        [Fact]
        public void ArrowsTakeTheirMostConfidentReading()
        {
            // the initial arrow moved so that it enters the final state, next to its inner circle
            Diagram automaton = Diagram.Load(Repo.Sample("automata", "automaton1.inkml"));
            // With strokes 7 and 8 shifted, the initial arrow must be attached to the final state,
            // not to the plain state it entered before.
            new Strokes(automaton.Strokes[7], automaton.Strokes[8]).Translate(6392, 776);
            RecognizeAutomaton(automaton);
            SymbolInstance initial = automaton.Symbols.Single(s => s.Name == "arrow_in");
            Assert.Equal("final_state(3,4)", initial.toSymbol.Name + initial.toSymbol.Strokes);

            // two boxes close together, the shaft drawn upwards, the head at the lower box
            List<Point> box = new List<Point> { new Point(0, 0), new Point(4000, 0), new Point(4000, 2000), new Point(0, 2000), new Point(0, 0) };
            // Box 0 spans y 0 to 2000 and box 1 spans y 2900 to 4900. The shaft runs from y 2850
            // up to 2050, and the head's tip at (2000,2850) lies 50 above box 1. The arrow must
            // therefore point from box 0 to box 1, although its shaft was drawn upward.
            List<Stroke> strokes = new List<Stroke> { Polyline(box, 0, 40), Polyline(box, 2900, 40), Polyline(new[] { new Point(2000, 2850), new Point(2000, 2050) }, 0, 20),
                Polyline(new[] { new Point(1600, 2350), new Point(2000, 2850), new Point(2400, 2350) }, 0, 10) };
            // Three small V-shaped marks inside each box, six points per leg.
            foreach (double top in new double[] { 0, 2900 })
                for (int k = 0; k < 3; k++)
                    strokes.Add(Polyline(new[] { new Point(1500 + k * 350, 850), new Point(1650 + k * 350, 1150), new Point(1750 + k * 350, 850) }, top, 6));
            // Ids follow list order and time stamps grow by 1000, so strokes 0 and 1 are the
            // boxes, 2 is the shaft and 3 is the head.
            Diagram boxes = new Diagram("boxes", new Strokes(strokes.Select((s, i) => { s.Id = i; s.TimeStamp = i * 1000; return s; })));
            // No arrow detector is passed in this call.
            new DiagramRecognizer(boxes).DetectSymbolCandidatesOffline(new MSVMRegressionClassifier(CLS, "symbolsFC"), new MSVMRegressionClassifier(CLS, "symbolsFCsimple"), new ModeDetectionTNT("GalsazaTntFCinkML", 1.3), null);
            Assert.Equal("process(0)>process(1)", Link(boxes.Symbols.Single(s => s.Name == "arrow")));
        }

        /// <summary>
        /// The corners joined by n points a leg, moved down by dy.
        /// </summary>
        static Stroke Polyline(IList<Point> corners, double dy, int n)
        {
            // Each leg adds n points from its start corner up to, but not including, the next
            // corner, and the last corner closes the line; T grows by 8 per point. The box, with 4
            // legs and n = 40, gives 161 points.
            List<Point> points = new List<Point>();
            for (int c = 0; c + 1 < corners.Count; c++)
                for (int i = 0; i < n; i++)
                    points.Add(new Point(corners[c].X + (corners[c + 1].X - corners[c].X) * i / n, dy + corners[c].Y + (corners[c + 1].Y - corners[c].Y) * i / n, points.Count * 8));
            points.Add(new Point(corners.Last().X, dy + corners.Last().Y, points.Count * 8));
            return new Stroke(points);
        }

        [Fact]
        public void AnnotatedArrowsAndConflictRemoval()
        {
            Repo.UseRootAsWorkingDirectory();
            Diagram diagram = Diagram.Load(Repo.Sample("flowchart", "flowchart2.inkml"));
            DiagramRecognizer recognizer = new DiagramRecognizer(diagram);
            // The final true makes the annotated shapes candidates, as the next assertions check;
            // no simple-symbol classifier is passed.
            recognizer.DetectSymbolCandidatesOffline(new MSVMRegressionClassifier(CLS, "symbolsFC"), null, new ModeDetectionTNT("GalsazaTntFC", 1.3), new ArrowDetectorPositioning("FC"), true);
            // the annotated shapes are candidates, and the annotated arrows are joined to them
            Assert.Contains(diagram.Symbols, s => s.Name == "arrow" && diagram.AnnotatedSymbols.Contains(s.fromSymbol));
            // Strokes belonging to annotated text end up in mode 1.
            Assert.All(diagram.Strokes.Where(s => diagram.AnnotatedSymbols.Any(a => a.Name == "text" && a.Strokes.Contains(s))), s => Assert.Equal(1, s.mode));

            recognizer.FilterSymbolsOnStrokes(1);
            // FilterSymbolsOnStrokes(1) leaves at most one candidate on each stroke.
            Assert.All(diagram.Strokes, s => Assert.True(diagram.Symbols.Count(c => c.Strokes.SortedStrokesID.Contains(s.Id)) <= 1));
            recognizer.RemoveConflicts();
            // RemoveConflicts then leaves no two symbols for which IsInConflict holds.
            Assert.All(diagram.Symbols, a => Assert.DoesNotContain(diagram.Symbols, b => a != b && a.IsInConflict(b)));
        }

        [Fact]
        public void TextCandidates()
        {
            Diagram diagram = Diagram.Load(Repo.Sample("flowchart", "flowchart1.inkml"));
            // Only the annotated shapes are kept as symbols, and the text median diagonal is
            // computed from the annotated text strokes before the text detectors run.
            diagram.Symbols = diagram.AnnotatedSymbols.FindAll(s => s.Name != "text");
            diagram.medianDiagonalText = DiagramRecognizer.GetMedianDiagonal(new Strokes(diagram.AnnotatedSymbols.Where(s => s.Name == "text").SelectMany(s => s.Strokes)));
            DiagramRecognizer recognizer = new DiagramRecognizer(diagram);

            recognizer.DetectTextBlocksInside();
            // Stroke 12, inside a shape, becomes a text block with confidence 1.
            Assert.Contains(diagram.Symbols, s => s.Name == "text" && s.Strokes.SortedStrokesID.SequenceEqual(new[] { 12 }) && s.confidence == 1);
            int inside = diagram.Symbols.Count(s => s.Name == "text");
            recognizer.DetectSingleTextStrokes();
            SymbolInstance letter = diagram.Symbols.First(s => s.Name == "text" && s.Strokes[0].Id == 1 && s.confidence < 1);
            SymbolInstance box = diagram.Symbols.First(s => s.Name == "text" && s.Strokes[0].Id == 0);
            Assert.True(letter.confidence > box.confidence);
            // DetectSingleTextStrokes adds one text candidate for each stroke, and the letter
            // stroke 1 scores above the box stroke 0.
            Assert.Equal(inside + diagram.Strokes.Count, diagram.Symbols.Count(s => s.Name == "text"));

            diagram.Symbols.Clear();
            // With the symbols cleared, split points group strokes 1 to 5 into one block; on
            // strokes 8 to 14 alone, the static method finds the block 8, 9, 10.
            recognizer.DetectTextBlocksSplitPoints();
            Assert.Contains(diagram.Symbols, s => s.Strokes.SortedStrokesID.SequenceEqual(new[] { 1, 2, 3, 4, 5 }));
            List<Strokes> blocks = TextProcessor.DetectTextBlocksSplitPoints(new Strokes(diagram.Strokes.StrokesList.GetRange(8, 7)), diagram.medianDiagonalText, false);
            Assert.Contains(blocks, b => b.SortedStrokesID.SequenceEqual(new[] { 8, 9, 10 }));
        }

        [Fact]
        public void CandidatesAndDistances()
        {
            Repo.UseRootAsWorkingDirectory();
            Diagram diagram = Diagram.Load(Repo.Sample("flowchart", "flowchart1.inkml"));
            Strokes strokes = diagram.Strokes;
            double median = 0;
            // ComputeDistances returns a stroke-by-stroke matrix and sets median, through ref, to
            // the median diagonal; the endpoint distance between strokes 11 and 25 exceeds their
            // plain distance.
            double[,] distances = DiagramRecognizer.ComputeDistances(strokes, ref median);
            double[,] ends = DiagramRecognizer.ComputeDistancesEndpoints(strokes);
            Assert.Equal(DiagramRecognizer.GetMedianDiagonal(strokes), median);
            Assert.True(DiagramRecognizer.GetMeanDiagonal(strokes) > median);
            Assert.True(distances[6, 7] < 100 && ends[6, 7] < 100 && ends[11, 25] > distances[11, 25]);

            // Candidates of one or two strokes, among which strokes 6 and 7, less than 100 apart,
            // form one.
            List<Strokes> continuous = DiagramRecognizer.FindSymbolCandidatesContinuous(strokes, 1, 2, 0.35, 1, distances, median);
            Assert.Contains(continuous, c => c.SortedStrokesID.SequenceEqual(new[] { 6, 7 }));
            Assert.DoesNotContain(continuous, c => c.Count > 2);

            Strokes shapes = new Strokes(diagram.AnnotatedSymbols.Where(s => s.Name != "text").SelectMany(s => s.Strokes).Distinct());
            // The shape strokes are renumbered 0 to n-1 through ManagedId before clustering.
            for (int i = 0; i < shapes.Count; i++)
                shapes[i].ManagedId = i;
            // Clustering reads its weights from a relative path under CLS, so the working
            // directory must be the repository root.
            List<Strokes> clusters = DiagramRecognizer.FindSymbolCandidatesClustering(shapes, new List<string> { "F2", "F3", "F4", "F5", "F7", "F9", "F12", "F14" },
                new FileInfo(Path.Combine("CLS", "slacWeightsFC.txt")), 0.4, 1.4, null);
            // Each annotated shape must appear as a cluster with the same distinct stroke ids.
            foreach (SymbolInstance symbol in diagram.AnnotatedSymbols.Where(s => s.Name != "text"))
                Assert.Contains(clusters, c => c.SortedStrokesID.SequenceEqual(symbol.Strokes.SortedStrokesID.Distinct()));

            DiagramRecognizer recognizer = new DiagramRecognizer(diagram);
            // FindSymbolCandidates2(10) yields 10 symbols whose stroke counts add up to the
            // diagram's stroke count.
            recognizer.FindSymbolCandidates2(10);
            Assert.Equal(10, diagram.Symbols.Count);
            Assert.Equal(strokes.Count, diagram.Symbols.Sum(s => s.Strokes.Count));

            recognizer.ComputeMedianDiagonals();
            // The median diagonal of shapes is more than twice that of text.
            Assert.True(diagram.medianDiagonalShapes > 2 * diagram.medianDiagonalText);
        }

        [Fact]
        public void EntitiesFromDescriptors()
        {
            string training = Repo.NewTempFolder();
            // Features of the automata samples named in list.txt are exported under the prefix
            // composed into a temporary folder, and the classifier is then opened from that folder
            // by that name.
            SymbolsDatabase.ExportSymbolFeaturesOffline(Repo.Folder("automata"), "list.txt", training + "composed");
            Diagram diagram = Diagram.Load(Repo.Sample("automata", "automaton1.inkml"));

            new DiagramRecognizer(diagram).DetectEntitiesWithDescriptorsNoEntity(new MSVMRegressionClassifier(new DirectoryInfo(training), "composed"));

            Assert.Contains(diagram.Symbols, s => s.Name == "final_state" && s.Strokes.SortedStrokesID.SequenceEqual(new[] { 3, 4 }));
            // Symbols come out ordered by confidence, highest first.
            Assert.Equal(diagram.Symbols.OrderByDescending(s => s.confidence), diagram.Symbols);
        }
    }
}
