/*
 * Loads annotated InkML samples into a Diagram and checks the loaded strokes, symbols and
 * relations. It saves diagrams and reads them back, comparing points and string signatures built
 * by the two Describe helpers. It also covers the alternative InkmlLoader readers, which split
 * strokes into text and non-text, and an IAMonDo trace file written on the fly. The last test runs
 * the stroke preprocessing steps on two hand-built strokes with known geometry.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Recognizer.DiagramEntities;
using Recognizer.HoP;
using Recognizer.InkML;
using Recognizer.StrokesFilters;
using Xunit;

namespace Recognizer.Tests
{
    public class DiagramTests
    {
        [Fact]
        public void LoadsStrokesSymbolsAndRelations()
        {
            Diagram diagram = Diagram.Load(Repo.Sample("flowchart", "flowchart1.inkml"));

            Assert.Equal("flowchart1", diagram.Name);
            Assert.Equal(36, diagram.Strokes.Count);
            // Single requires the sample to hold exactly one decision, while First takes whichever
            // terminator comes first; the start label, found by its text, must then point back to
            // that very terminator object.
            SymbolInstance decision = diagram.AnnotatedSymbols.Single(s => s.Name == "decision");
            SymbolInstance start = diagram.AnnotatedSymbols.First(s => s.Name == "terminator");
            SymbolInstance startText = diagram.AnnotatedSymbols.Single(s => s.text == "start");
            Assert.Same(start, startText.toSymbol);
            // SortedStrokesID lists the label's stroke ids in ascending order, so the check does
            // not depend on the order in which the strokes were annotated.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, startText.Strokes.SortedStrokesID);

            SymbolInstance yes = diagram.AnnotatedSymbols.Single(s => s.text == "yes");
            // The label's toSymbol is the arrow it names, and that arrow carries both of its ends,
            // so one label lookup reaches the decision and the process.
            SymbolInstance arrow = yes.toSymbol;
            Assert.Equal("arrow", arrow.Name);
            Assert.Same(decision, arrow.fromSymbol);
            Assert.Equal("process", arrow.toSymbol.Name);
            // Each stroke of an arrow counts toward either its head or its shaft, so the two
            // counts add up to the arrow's stroke count.
            Assert.Equal(arrow.Strokes.Count, arrow.head.Count + arrow.shaft.Count);

            // a head and shaft cut from one stroke keep the parent's Id and their point range
            SymbolInstance oneStroke = diagram.AnnotatedSymbols.First(s => s.Name == "arrow" && s.Strokes.Count == 1);
            Assert.Equal(oneStroke.Strokes[0].Id, oneStroke.head[0].Id);
            Assert.Equal(oneStroke.shaft[0].pointsTo, oneStroke.head[0].pointsFrom);
            Assert.Equal(oneStroke.Strokes[0].Length - 1, oneStroke.head[0].pointsTo);

            // Every relation is cast to BinaryRelation2, so this sample must hold only binary
            // relations; Distinct and OrderBy make the check independent of how many relations
            // there are and in what order.
            Assert.Equal(new[] { "arrow_in", "arrow_label", "arrow_out", "text_inside" },
                diagram.Relations.Select(r => ((BinaryRelation2)r).GetRelationDescription()).Distinct().OrderBy(d => d));
        }

        [Fact]
        public void SavedDiagramLoadsBackTheSame()
        {
            // The sample folder is picked from the name: names starting with flow come from
            // flowchart, the rest from automata.
            foreach (string name in new[] { "flowchart1", "flowchart2", "automaton3" })
            {
                string file = Repo.Sample(name.StartsWith("flow") ? "flowchart" : "automata", name + ".inkml");
                Diagram diagram = Diagram.Load(file);
                string folder = Repo.NewTempFolder();
                diagram.Save(folder, true, true);
                Diagram read = Diagram.Load(Path.Combine(folder, name + ".inkml"));

                // Points are projected to anonymous objects, whose Equals compares member values,
                // so every stroke must come back with the same X, Y, T and P in the same order.
                Assert.Equal(diagram.Strokes.Select(s => s.Points.Select(p => new { p.X, p.Y, p.T, p.P })),
                    read.Strokes.Select(s => s.Points.Select(p => new { p.X, p.Y, p.T, p.P })));
                // Symbols and relations are compared as strings, pair by pair, so the order of
                // both lists must also survive the round trip.
                Assert.Equal(diagram.AnnotatedSymbols.Select(Describe), read.AnnotatedSymbols.Select(Describe));
                Assert.Equal(diagram.Relations.Select(Describe), read.Relations.Select(Describe));
            }
        }

        /// <summary>
        /// Concatenates ID, name, text, the Strokes, head and shaft objects in their string form,
        /// and the IDs of both ends, using an empty string for a missing end, so two symbols match
        /// when these strings are equal.
        /// </summary>
        static string Describe(SymbolInstance s)
        {
            return s.ID + s.Name + s.Strokes + s.text + s.head + s.shaft + (s.fromSymbol == null ? "" : s.fromSymbol.ID.ToString()) + ">" + (s.toSymbol == null ? "" : s.toSymbol.ID.ToString());
        }

        static string Describe(IRelation r)
        {
            // Any relation that is not a BinaryRelation2 is cast to TernaryRelation, so a third
            // kind would throw here; the ternary form adds the arrow's ID and, for each end, its
            // ID followed by CAName or CBName.
            BinaryRelation2 binary = r as BinaryRelation2;
            if (binary != null)
                return binary.GetRelationDescription() + binary.A.ID + "," + binary.B.ID;
            TernaryRelation ternary = (TernaryRelation)r;
            return ternary.GetRelationDescription() + ternary.Arrow.ID + "," + ternary.A.ID + ternary.CAName + "," + ternary.B.ID + ternary.CBName;
        }

        [Fact]
        public void MarkUsedSetsTextModeFromTheAnnotation()
        {
            Diagram diagram = Diagram.Load(Repo.Sample("automata", "automaton1.inkml"));
            // After MarkUsed every stroke is flagged as used, and its mode follows the annotation:
            // 1 for the strokes of a label, 0 for those of a state.
            diagram.MarkUsed();

            Assert.All(diagram.Strokes, s => Assert.True(s.used));
            SymbolInstance label = diagram.AnnotatedSymbols.First(s => s.Name == "label");
            SymbolInstance state = diagram.AnnotatedSymbols.First(s => s.Name == "state");
            Assert.All(label.Strokes, s => Assert.Equal(1, s.mode));
            Assert.All(state.Strokes, s => Assert.Equal(0, s.mode));
        }

        [Fact]
        public void OtherReadersOfAnnotatedInk()
        {
            string file = Repo.Sample("flowchart", "flowchart1.inkml");
            Diagram diagram = Diagram.Load(file);
            // Ids of every stroke inside an annotated text symbol; each reader below is checked
            // against this set.
            HashSet<int> textIds = new HashSet<int>(diagram.AnnotatedSymbols.Where(s => s.Name == "text").SelectMany(s => s.Strokes.SortedStrokesID));

            Strokes modes = InkmlLoader.LoadStrokesMode(file);
            // The mode-only reader gives 1 to exactly the text strokes and 0 to all the others.
            Assert.All(modes, s => Assert.Equal(textIds.Contains(s.Id) ? 1 : 0, s.mode));

            List<SymbolInstance> text = InkmlLoader.LoadSymbolsText(file);
            // There is one text symbol per text stroke, while the non-text symbols, counted by the
            // distinct id of their first stroke, cover every remaining stroke.
            Assert.Equal(textIds.Count, text.Count(s => s.Name == "text"));
            Assert.Equal(diagram.Strokes.Count - textIds.Count, text.Where(s => s.Name == "non-text").Select(s => s.Strokes[0].Id).Distinct().Count());

            List<SymbolInstance> textNontext = InkmlLoader.LoadTextNontext(file);
            // This reader turns each stroke into exactly one symbol, either text or non-text.
            Assert.Equal(diagram.Strokes.Count, textNontext.Count);
            Assert.Equal(textIds.Count, textNontext.Count(s => s.Name == "text"));

            List<SymbolInstance> negatives = InkmlLoader.LoadSymbolsNegative(file);
            Assert.Contains(negatives, s => s.Name == "nothing");
            // Plain negatives named nothing are all single strokes; the variant that keeps text
            // also yields a four-stroke nothing symbol.
            Assert.DoesNotContain(negatives, s => s.Name == "nothing" && s.Strokes.Count > 1);
            Assert.Contains(InkmlLoader.LoadSymbolsNegativeWithText(file), s => s.Name == "nothing" && s.Strokes.Count == 4);

            Strokes strokes = InkmlLoader.LoadStrokes(file);
            // Through ref the reader replaces the caller's list, which afterwards holds only the
            // non-text strokes, renumbered 0 to n-1 in order.
            List<SymbolInstance> nonText = InkmlLoader.LoadSymbolsFilterText(file, ref strokes);
            Assert.DoesNotContain(nonText, s => s.Name == "text");
            Assert.Equal(diagram.Strokes.Count - textIds.Count, strokes.Count);
            Assert.Equal(Enumerable.Range(0, strokes.Count), strokes.Select(s => s.Id));
        }

        [Fact]
        public void ReadsIAMonDoTraces()
        {
            string file = Path.Combine(Repo.NewTempFolder(), "iamondo.inkml");
            File.WriteAllText(file,
                "<ink><trace xml:id=\"t7\">1 2,'1'0,\"0\"1,1-1,0 0</trace><trace xml:id=\"t8\">5 5,'1'1</trace>" +
                "<traceGroup><annotation type=\"type\">Word</annotation><traceView traceDataRef=\"#t8\"/></traceGroup></ink>");

            // The expected points are the trace values times 100. The start (1,2) gives (100,200),
            // and the velocity (1,0) moves it to (200,200). The acceleration (0,1) turns the
            // velocity into (1,1), reaching (300,300). The acceleration (1,-1) turns it into
            // (2,0), reaching (500,300), and a zero acceleration repeats that step to (700,300).
            Strokes strokes = InkmlLoader.LoadStrokesIAMonDo(file);

            // second-order deltas: velocity (100, 0), then (100, 100), (200, 0), (200, 0)
            Assert.Equal(new[] { new Point(100, 200), new Point(200, 200), new Point(300, 300), new Point(500, 300), new Point(700, 300) }, strokes[0].Points);
            // Only t8 is referenced by the traceGroup annotated Word, so it gets mode 1 and t7
            // gets mode 0.
            Assert.Equal(new[] { 0.0, 1.0 }, strokes.Select(s => s.mode));
        }

        [Fact]
        public void PreprocessingKeepsTheStrokesAndTheirOrder()
        {
            // The first stroke runs 11 points along the x-axis to (1000,0), each 100 apart and 10
            // later in time. It then turns in 10 steps of (-80, 60), each also 100 long, giving 21
            // points with a sharp corner at index 10.
            Stroke corner = new Stroke(4, Enumerable.Range(0, 11).Select(i => new Point(i * 100, 0, i * 10)).Concat(Enumerable.Range(1, 10).Select(i => new Point(1000 - i * 80, i * 60, 100 + i * 10))));
            Stroke repeated = new Stroke(9, new[] { new Point(0, 0), new Point(0, 0), new Point(0, 90), new Point(0, 300) });
            Strokes strokes = new Strokes(corner, repeated);

            Strokes preprocessed = Preprocessing.Preprocess(strokes, false);
            Assert.Equal(new[] { 4, 9 }, preprocessed.Select(s => s.Id));
            // Preprocess returns the strokes in input order with their ids, and the repeated
            // stroke loses one point; its input still holds all four points afterwards.
            Assert.Equal(3, preprocessed[1].Length);
            Assert.Equal(4, repeated.Length);

            Strokes resampled = Preprocessing.Resample(new Strokes(repeated), 4);
            // Resampling to 4 points spaces them evenly along the 300-long path, so y comes out as
            // 0, 100, 200 and 300 whatever the original spacing was.
            Assert.Equal(new[] { 0.0, 100, 200, 300 }, resampled[0].Points.Select(p => p.Y));

            Strokes smoothed = Preprocessing.SmoothQuadraticBezier(new Strokes(corner));
            // The expected corner equals (900 + 6·1000 + 920)/8 = 977.5 and (0 + 0 + 60)/8 = 7.5.
            // That is the curve at t = 0.5 from the midpoint of the incoming segment to the
            // midpoint of the outgoing one, with the corner as control point.
            Assert.Equal(new Point(977.5, 7.5), smoothed[0][10]);
            Assert.Equal(corner[0], smoothed[0][0]);

            // Decompose cuts the bent stroke into two parts.
            Assert.Equal(2, Preprocessing.Decompose(new Strokes(corner)).Count);
        }
    }
}
