/*
 * Runs several recognizer parts on synthetic strokes and on sample diagrams: text/shape mode
 * detectors, a lap timer, arrow detection between two shapes, diagram export to pictures, choosing
 * among conflicting symbol candidates, and the incremental text recognizer. Polyline samples each
 * segment into 20 evenly spaced points, with times rising by 10 per point. Box traces a closed
 * rectangle through Polyline. Each test builds its own strokes. VisioPicturesOfDiagrams also moves
 * the process working directory to a fresh temporary folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Recognizer.HoP;
using Recognizer.ModeDetetion;
using Recognizer.SymbolDetection;
using Recognizer.TextRecognizer;
using Xunit;

namespace Recognizer.Tests
{
    public class StandInsTests
    {
        /// <summary>
        /// Builds one stroke from the coordinate pairs in xy. Each segment from pair i to pair i+1
        /// adds 20 points at k/20 of the way, leaving out its end. The last pair is then added
        /// once, so n pairs give 20(n−1)+1 points. For example, Polyline(1, 300, 0, 300, 300) gives
        /// 21 points with times 0, 10, .., 200.
        /// </summary>
        static Stroke Polyline(int id, params double[] xy)
        {
            List<Point> points = new List<Point>();
            // The condition needs both the current pair and the next one inside the array. Each
            // time comes from the running point count, so times keep rising across segments.
            for (int i = 0; i + 3 < xy.Length; i += 2)
                for (int k = 0; k < 20; k++)
                    points.Add(new Point(xy[i] + (xy[i + 2] - xy[i]) * k / 20, xy[i + 1] + (xy[i + 3] - xy[i + 1]) * k / 20, points.Count * 10));
            points.Add(new Point(xy[xy.Length - 2], xy[xy.Length - 1], points.Count * 10));
            Stroke stroke = new Stroke(id, points);
            stroke.ManagedId = id;
            return stroke;
        }

        static Stroke Box(int id, double x, double y, double w, double h)
        {
            // Visits the four corners and returns to (x, y). That is four segments, so 4 × 20 + 1
            // = 81 points.
            return Polyline(id, x, y, x + w, y, x + w, y + h, x, y + h, x, y);
        }

        /// <summary>
        /// Four small letters and one large box.
        /// </summary>
        static Strokes Letters()
        {
            // Strokes 0 to 3 lie side by side within x 0..900 and y 0..300. Stroke 4 is a 5000 by
            // 2000 box starting at y 1000, far larger than any of them.
            return new Strokes(Polyline(0, 0, 0, 100, 300, 200, 0), Polyline(1, 300, 0, 300, 300), Polyline(2, 400, 0, 600, 300), Polyline(3, 700, 300, 800, 0, 900, 300), Box(4, 0, 1000, 5000, 2000));
        }

        [Fact]
        public void TextAndShapesAreSeparated()
        {
            // The returned labels give 0 to each of the four letters and 1 to the box.
            int[] expected = { 0, 0, 0, 0, 1 };
            Strokes strokes = Letters();
            // The second argument is true here. The mode fields of the same strokes are checked
            // once the detector has been closed.
            ModeDetectionTNT tnt = new ModeDetectionTNT("dictionary", 2);
            Assert.Equal(expected, tnt.ModeDetection(strokes, true));
            tnt.Close();
            // The mode stored on each stroke uses the opposite coding from the returned labels: 1
            // for the letters and 0 for the box.
            Assert.Equal(new double[] { 1, 1, 1, 1, 0 }, strokes.Select(s => s.mode));

            // Each remaining detector gets a newly built set of strokes, not the strokes whose
            // mode was just set.
            Assert.Equal(expected, new ModeDetectionGALSAZA(1, 2).ModeDetection(Letters()));
            Assert.Equal(expected, new ModeDetectionGALSAZAAutomata(1, 2).ModeDetectionAutomata(Letters()));
            Assert.Equal(expected, new ModeDetectionGALSAZAAutomataNormalized(2).ModeDetectionAutomataNormalized(Letters()));
            Assert.Equal(expected, ModeDetectionTUATstatic.ModeDetection(Letters(), 1, 2));
            Assert.Equal(expected, ModeDetectionTUATstatic.ModeDetectionAutomata(Letters(), 1, 2));
            // a stricter threshold leaves the box alone as a shape too; a lone stroke is a shape
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new ModeDetectionGALSAZA(1, 100).ModeDetection(Letters()));
            Assert.Equal(new[] { 1 }, new ModeDetectionTNT("dictionary", 2).ModeDetection(new Strokes(Box(0, 0, 0, 10, 10))));
            // no strokes, no labels
            Assert.Empty(new ModeDetectionGALSAZAAutomata(1, 2).ModeDetectionAutomata(new Strokes()));
            Assert.Empty(new ModeDetectionGALSAZAAutomataNormalized(2).ModeDetectionAutomataNormalized(new Strokes()));
        }

        [Fact]
        public void StopWatchMeasures()
        {
            // Records two laps: one around a 20 ms sleep and one with nothing inside it. The 0.015
            // to 1 range for the first lap puts the times in seconds.
            StopWatch watch = new StopWatch();
            watch.Start();
            Thread.Sleep(20);
            double first = watch.Stop();
            watch.Start();
            double second = watch.Stop();
            Assert.InRange(first, 0.015, 1);
            // Distribution lists the short empty lap before the slept one. With two laps the
            // median asserted is the slept lap, first.
            Assert.Equal(new[] { second, first }, watch.Distribution);
            Assert.Equal((first + second) / 2, watch.Average);
            Assert.Equal(first, watch.Median);
            // ToString keeps recording order and rounds each lap to three decimals, in the form
            // (a; b).
            Assert.Equal("(" + Math.Round(first, 3) + "; " + Math.Round(second, 3) + ")", watch.ToString());
            // Stop must follow a Start, so a second Stop in a row throws.
            Assert.Throws<InvalidOperationException>(() => watch.Stop());
        }

        [Fact]
        public void ArrowBetweenTwoShapesIsFoundWithItsHead()
        {
            // The two 4000 by 2000 boxes are 4000 apart vertically. The shaft runs from y 2090,
            // just under the top box, to y 5910, just above the bottom box. Both barbs of the head
            // meet at (2000, 5910), so the arrow points down.
            Stroke top = Box(0, 0, 0, 4000, 2000), bottom = Box(1, 0, 6000, 4000, 2000);
            Stroke shaft = Polyline(2, 2000, 2090, 2000, 5910), head = Polyline(3, 1750, 5480, 2000, 5910, 2250, 5480);
            Strokes strokes = new Strokes(top, bottom, shaft, head);
            SymbolInstance from = new SymbolInstance(new Strokes(top)) { Name = "process" }, to = new SymbolInstance(new Strokes(bottom)) { Name = "process" };

            // The detector gets all four strokes together with the two known shapes. It must claim
            // only the two strokes the shapes do not own.
            List<SymbolInstance> arrows = new ArrowDetectorPositioning("FCinkML").DetectArrows(strokes, new List<SymbolInstance> { from, to });

            SymbolInstance arrow = arrows.Single();
            Assert.Same(from, arrow.fromSymbol);
            Assert.Same(to, arrow.toSymbol);
            // The arrow's strokes hold both shaft and head, while head holds only stroke 3.
            Assert.Equal(new[] { 2, 3 }, arrow.Strokes.SortedStrokesID);
            Assert.Equal(new[] { 3 }, arrow.head.SortedStrokesID);
            Assert.InRange(arrow.confidence, 0.5, 1);

            // the classifier sees the candidates turned so that the arrow points along angle 0
            Strokes candidates = new Strokes(head.Clone(true), Polyline(4, 2000, 5910, 2000, 5000));
            // The head is cloned and the second candidate is a new shaft piece, so this rotation
            // leaves the strokes above untouched. The tip (2000, 5910) is both the rotation centre
            // and the point passed to the classifier.
            candidates.Rotate(-Math.PI / 2, 2000, 5910);
            double[] scores;
            // Only the head may pass. The shaft piece running back up from the tip is rejected and
            // must score lower.
            Assert.Equal(new[] { true, false }, new ArrowDetectorPositioning("FC").ClassifyArrowHeadCandidates(new Point(2000, 5910), candidates, out scores));
            Assert.True(scores[0] > scores[1]);
        }

        [Fact]
        public void VisioPicturesOfDiagrams()
        {
            // The diagram is loaded by its full path, so it does not depend on the new working
            // directory.
            Environment.CurrentDirectory = Repo.NewTempFolder();
            Diagram flowchart = Diagram.Load(Repo.Sample("flowchart", "flowchart3.inkml"));
            List<Diagram.Shape> shapes;
            List<Diagram.Connection> connections;
            List<Diagram.Label> labels;
            flowchart.GetSimpleRepresentation2(out shapes, out connections, out labels);
            // Shapes come back in a fixed order. Each connection carries a connection point name
            // at each end, and two of the labels belong to connections.
            Assert.Equal(new[] { "terminator", "data", "decision", "process", "connection", "terminator" }, shapes.Select(s => s.type));
            Assert.Equal(5, connections.Count);
            Assert.Equal(new[] { "AlignBottom", "AlignTop" }, new[] { connections[0].cpf, connections[0].cpt });
            // Shape 3 is the process. The one connection into it leaves its source at the right
            // side.
            Assert.Equal("AlignRight", connections.Single(c => c.to == shapes[3].id).cpf);
            Assert.Equal(7, labels.Count);
            Assert.Equal(2, labels.Count(l => l.type == Diagram.Label.LABEL_TEXT_CONNECTION));

            VisioWriter writer = new VisioWriter();
            System.Drawing.Bitmap picture = writer.GetImageRepre(flowchart, 3, false, 2);
            Assert.True(picture.Width > 100 && picture.Height > picture.Width);
            Assert.True(File.Exists("C:\\visidiag3.png"));
            // the hidden instance was quit; the next picture starts a new one
            Assert.False(writer.Ready);
            // Keeping only the first terminator makes the next export a diagram with a single
            // shape.
            flowchart.Symbols = flowchart.AnnotatedSymbols.Where(s => s.Name == "terminator").Take(1).ToList();
            Assert.NotNull(writer.GetImageRepre(flowchart, 5, false, 1));

            Diagram automaton = Diagram.Load(Repo.Sample("automata", "automaton1.inkml"));
            automaton.Symbols = automaton.AnnotatedSymbols;
            // In the automaton form the initial arrow has no source shape, marked by from == −1,
            // so it has no source connection point either.
            automaton.GetSimpleRepresentationFA(out shapes, out connections, out labels);
            Assert.Equal(new[] { "state", "final_state" }, shapes.Select(s => s.type));
            Assert.Null(connections.Single(c => c.from == -1).cpf);
            Assert.NotNull(new VisioWriter().GetImageRepreFA(automaton, 4, false));
            // With everything but plain states removed, export must still produce a picture.
            automaton.Symbols = automaton.AnnotatedSymbols.Where(s => s.Name == "state").ToList();
            Assert.NotNull(new VisioWriter().GetImageRepreFA(automaton, 6, false));

            new VisioWriter().SaveDiagram();
            Assert.True(File.Exists("C:\\visidiag.png"));
        }

        [Fact]
        public void MaxSumKeepsTheBetterOfConflictingCandidates()
        {
            // Stroke 0 is claimed by two candidates, process at 0.9 and data at 0.4. Stroke 1 is
            // claimed only by terminator at 0.7.
            Diagram diagram = new Diagram("conflict", new Strokes(Box(0, 0, 0, 4000, 2000), Box(1, 0, 5000, 4000, 2000)));
            SymbolInstance process = new SymbolInstance(new Strokes(diagram.Strokes[0])) { Name = "process", confidence = 0.9 };
            SymbolInstance data = new SymbolInstance(new Strokes(diagram.Strokes[0])) { Name = "data", confidence = 0.4 };
            SymbolInstance terminator = new SymbolInstance(new Strokes(diagram.Strokes[1])) { Name = "terminator", confidence = 0.7 };
            diagram.Symbols = new List<SymbolInstance> { data, process, terminator };
            DiagramRecognizer recognizer = new DiagramRecognizer(diagram);
            // Relations between candidates must be found before the max-sum step, which writes its
            // work into the temporary folder it is given.
            recognizer.FindRelationsOffline();

            Assert.True(recognizer.MaxSumToulbarOffline(Repo.NewTempFolder()));
            // The weaker data candidate is dropped. The survivors come back in the order process,
            // terminator, although data came first in the input.
            Assert.Equal(new[] { process, terminator }, diagram.Symbols);
        }

        [Fact]
        public void IncrementalTextRecognizerStarts()
        {
            // Initialization comes before the reset. The test passes if neither call throws.
            TextRecognizerCaller.InitTextRecognizer();
            TextRecognizerCaller.ResetIncrementalInfo();
        }
    }
}
