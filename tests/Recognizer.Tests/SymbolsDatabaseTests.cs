/*
 * Tests the symbol database and its shape descriptors. Databases are built from annotated ink and
 * from Unipen-style pen files, then saved, reloaded, evaluated, classified and exported. It also
 * checks descriptor XML under a comma-decimal culture, degenerate strokes and time handling. Box
 * traces a rectangle as one stroke of 80 points, 20 per side, with times rising by 10 per point.
 * Diamond turns that box by 45 degrees and sets point times to i², so the gaps between times grow.
 * Each database gets its own new temporary folder, so tests do not share files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Recognizer.HoP;
using Recognizer.StrokesClassification;
using Xunit;

namespace Recognizer.Tests
{
    public class SymbolsDatabaseTests
    {
        static Strokes Box(double x, double y, double w, double h)
        {
            List<Point> points = new List<Point>();
            // Each side adds 20 points, starting at its first corner and stopping before its last.
            // The stroke therefore ends one step short of (x, y) and is not closed.
            foreach (var corner in new[] { Tuple.Create(x, y, x + w, y), Tuple.Create(x + w, y, x + w, y + h), Tuple.Create(x + w, y + h, x, y + h), Tuple.Create(x, y + h, x, y) })
                for (int i = 0; i < 20; i++)
                    points.Add(new Point(corner.Item1 + (corner.Item3 - corner.Item1) * i / 20, corner.Item2 + (corner.Item4 - corner.Item2) * i / 20, points.Count * 10));
            return new Strokes(new Stroke(0, points));
        }

        /// <summary>
        /// A turned square drawn at a slowing pace.
        /// </summary>
        static Strokes Diamond()
        {
            Strokes diamond = Box(0, 0, 1000, 1000);
            diamond.Rotate(Math.PI / 4, 500, 500);
            for (int i = 0; i < diamond[0].Length; i++)
                diamond[0][i] = new Point(diamond[0][i].X, diamond[0][i].Y, i * i);
            return diamond;
        }

        /// <summary>
        /// Writes the descriptor into an element and reads it back into a new one.
        /// </summary>
        static IDescriptor ReadBack(IDescriptor descriptor)
        {
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml))
            {
                // WriteXml writes only the content, so the element around it is written here.
                writer.WriteStartElement("descriptor");
                ((IXmlSerializable)descriptor).WriteXml(writer);
                writer.WriteEndElement();
            }
            // Needs a public parameterless constructor on the descriptor's type.
            IDescriptor read = (IDescriptor)Activator.CreateInstance(descriptor.GetType());
            XmlReader reader = XmlReader.Create(new StringReader(xml.ToString()));
            // MoveToContent puts the reader on the wrapping element before ReadXml consumes it.
            reader.MoveToContent();
            ((IXmlSerializable)read).ReadXml(reader);
            return read;
        }

        [Fact]
        public void DatabaseBuiltFromAnnotatedInk()
        {
            SymbolsDatabase database = new SymbolsDatabase(Repo.NewTempFolder(), SymbolsDatabase.DESCRIPTOR_SIMPLE_XY, true);
            database.LoadInkml(Repo.Folder("flowchart"), "list.txt");
            // Six symbol classes come from the annotated flowchart samples.
            Assert.Equal(new[] { "arrow", "connection", "data", "decision", "process", "terminator" }, database.Symbols.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(6, database["process"].Count);
            // an arrow's head and shaft repeat its strokes, which count once
            HoPSymbol arrows = database["arrow"];
            Assert.All(Enumerable.Range(0, arrows.Count), i => Assert.Equal(arrows[i].Strokes.Distinct().Count(), arrows[i].Strokes.Count));
            // Adding under an existing name grows that class. An unknown name creates a new class
            // holding one instance.
            database.AddSymbol("process", Box(0, 0, 4000, 2000));
            database.AddSymbol("circle", Box(0, 0, 10, 10));
            Assert.Equal(7, database["process"].Count);
            Assert.Equal(1, database["circle"].Count);

            SymbolsDatabase negatives = new SymbolsDatabase(Repo.NewTempFolder(), SymbolsDatabase.DESCRIPTOR_SIMPLE_XY, false);
            negatives.LoadInkmlNegativeWithTextNewDescriptor(Repo.Folder("flowchart"), "list.txt");
            // The negative loader adds a class named nothing.
            Assert.Contains("nothing", negatives.Symbols.Select(s => s.Name));

            SymbolsDatabase text = new SymbolsDatabase(Repo.NewTempFolder(), SymbolsDatabase.DESCRIPTOR_SIMPLE_XY, false);
            text.LoadInkmlText(Repo.Folder("flowchart"), "list.txt");
            Assert.Equal(new[] { "non-text", "text" }, text.Symbols.Select(s => s.Name).OrderBy(n => n));
            // Every stroke of every file in the list lands in exactly one of the two classes. The
            // class sizes therefore add up to the total stroke count.
            Assert.Equal(File.ReadAllLines(Repo.Sample("flowchart", "list.txt")).Sum(f => InkML.InkmlLoader.LoadStrokes(Repo.Sample("flowchart", f)).Count), text["non-text"].Count + text["text"].Count);
        }

        [Fact]
        public void SavedDatabaseLoadsBack()
        {
            string folder = Repo.NewTempFolder();
            SymbolsDatabase database = new SymbolsDatabase(folder, SymbolsDatabase.DESCRIPTOR_SIMPLE_XY, true);
            database.LoadInkml(Repo.Folder("automata"), "list.txt");
            database.Save();
            // Save writes the state class to state.xml in the database folder.
            Assert.True(File.Exists(Path.Combine(folder, "state.xml")));

            SymbolsDatabase read = new SymbolsDatabase(folder, SymbolsDatabase.DESCRIPTOR_SIMPLE_XY, true);
            // Load reads that folder back into a fresh database with the same descriptor type.
            read.Load();
            Assert.Equal(database.Symbols.Select(s => s.Name + s.Count).OrderBy(n => n), read.Symbols.Select(s => s.Name + s.Count).OrderBy(n => n));
            SymbolInstance original = database["state"][1], loaded = read["state"][1];
            // Descriptor values are compared after rounding to 12 places, which allows tiny
            // differences after the text round trip.
            Assert.Equal(original.Descriptor.Values.Select(v => Math.Round(v, 12)), loaded.Descriptor.Values.Select(v => Math.Round(v, 12)));
            Assert.Equal(original.Strokes[0].Points.Select(p => p.Y), loaded.Strokes[0].Points.Select(p => p.Y));

            // an upper-case extension is a symbol file too
            File.Copy(Path.Combine(folder, "state.xml"), Path.Combine(folder, "State.XML"));
            Assert.Equal(read["state"].Count, HoPSymbol.Load(new FileInfo(Path.Combine(folder, "State.XML"))).Count);
        }

        [Fact]
        public void NumbersAreWrittenWithADecimalPointUnderACommaCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // cs-CZ writes decimals with a comma, so any number formatted with the current culture
            // would not read back the same.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
            try
            {
                Strokes box = Box(0, 0, 4000, 2000);
                // Six descriptor types are each written and read back, then compared to 9
                // decimals.
                foreach (IDescriptor descriptor in new IDescriptor[] { new DescriptorAngles(box), new DescriptorLoop(box), new DescriptorSpecific(box), new DescriptorT(box), new DescriptorXY(box), new DescriptorXYT(box) })
                    Assert.Equal(descriptor.Values.Select(v => Math.Round(v, 9)), ReadBack(descriptor).Values.Select(v => Math.Round(v, 9)));

                // five values a point, separated by commas
                List<string> rows = new List<string>();
                // Rows are split at '|' and then at ';' into points. A decimal comma inside a
                // number would give a point more than five comma-separated parts.
                ModeDetectionFeatures.GetFeaturesString(new Strokes(box[0], box[0]), rows);
                Assert.All(rows[0].Split('|')[0].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), point => Assert.Equal(5, point.Split(',').Length));
            }
            finally
            {
                // Restores the thread's culture so later code on this thread is unaffected, even
                // if an assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EvaluationAndClassification()
        {
            SymbolsDatabase train = new SymbolsDatabase(Repo.NewTempFolder(), SymbolsDatabase.DESCRIPTOR_COMPOSED, false);
            train.LoadInkml(Repo.Folder("automata"), "list.txt");
            SymbolsDatabase test = new SymbolsDatabase(Repo.NewTempFolder(), SymbolsDatabase.DESCRIPTOR_COMPOSED, false);
            // The test database is filled from the training one and has the same class names.
            test.CreateTestDatabase(train);
            Assert.Equal(train.Symbols.Select(s => s.Name).OrderBy(n => n), test.Symbols.Select(s => s.Name).OrderBy(n => n));

            List<string> report = train.EvaluateDatabase(test);
            Assert.StartsWith("Results of database testing", report[0]);
            // After the header line the report must have fewer lines than there are test
            // instances.
            Assert.True(report.Count - 1 < test.SymbolInstances.Count);

            Strokes state = Diagram.Load(Repo.Sample("automata", "automaton2.inkml")).AnnotatedSymbols.First(s => s.Name == "state").Strokes;
            // The first result must be state, with a confidence between 0 and 1.
            List<SymbolsDatabase.ClassifficationResult> classes = train.Classify(state, 5, 3);
            Assert.Equal("state", classes[0].symbolName);
            Assert.InRange(classes[0].confidence, 0, 1);
            SymbolsDatabase.NNResult[] nearest = train.FindNNs(state);
            // FindNNs returns one entry per training instance, and the first two are in
            // non-decreasing order of distance.
            Assert.Equal(train.SymbolInstances.Count, nearest.Length);
            Assert.True(nearest[0].dist <= nearest[1].dist);
            // The first line of FindNNString starts with the name of the nearest class.
            Assert.StartsWith("state", train.FindNNString(state)[0]);
        }

        [Fact]
        public void EveryDescriptorTellsShapesApart()
        {
            Strokes box = Box(0, 0, 4000, 2000), diamond = Diamond();
            // Descriptor types 0 to 15 are all tried. For each, the box must be at distance zero
            // from itself and at a positive distance from the diamond. Dist2Prob must map that
            // distance into [0, 1].
            for (int type = 0; type <= 15; type++)
            {
                SymbolsDatabase database = new SymbolsDatabase(Repo.NewTempFolder(), type, false);
                IDescriptor a = database.ComputeDescriptor(box, true), b = database.ComputeDescriptor(diamond, true);
                Assert.Equal(0, a.Distance(database.ComputeDescriptor(box, true)));
                Assert.True(a.Distance(b) > 0, "descriptor " + type);
                Assert.InRange(a.Dist2Prob(a.Distance(b)), 0, 1);

                HoPSymbol symbol = new HoPSymbol("box");
                symbol.AddInstance(box, type);
                // For some types an added instance has no descriptor. When it has one, its type
                // must match what the database computes.
                if (symbol[0].Descriptor != null)
                    Assert.Equal(a.GetType(), symbol[0].Descriptor.GetType());
            }
            Assert.Equal(90, new DescriptorComposed2(box).Values.Length);
            Assert.Equal(90, new DescriptorComposed(box).Values.Length);
            Assert.Equal(51, new DescriptorSpecific(box).Values.Length);
            // Two exhaustive descriptors of different kinds give −1 as their distance.
            Assert.Equal(-1, new DescriptorExhaustiveA(box).Distance(new DescriptorExhaustiveXY(box)));
            DescriptorOffline offline = new DescriptorOffline(box);
            Assert.InRange(offline.Dist2Prob(offline.Distance(new DescriptorOffline(diamond))), 0, 1);
        }

        [Fact]
        public void DescriptorsOfDegenerateStrokes()
        {
            // a tap has no time steps: its histograms stay empty instead of NaN
            Strokes tap = new Strokes(new Stroke(0, new[] { new Point(10, 10, 0) }));
            Assert.DoesNotContain(new DescriptorT(tap).Values, double.IsNaN);
            Assert.DoesNotContain(new DescriptorXYT(tap).Values, double.IsNaN);

            // a full reversal is counted like any other turn
            Strokes back = new Strokes(new Stroke(0, new[] { new Point(0, 0, 0), new Point(100, 0, 10), new Point(0, 0, 20), new Point(0, 100, 30) }));
            IDescriptor loop = new DescriptorLoop(back);
            // Values 2 to 9 and values 10 to 17 are two groups of eight. Each group must sum to 1
            // to within 9 places.
            Assert.Equal(1, loop.Values.Skip(2).Take(8).Sum(), 9);
            Assert.Equal(1, loop.Values.Skip(10).Take(8).Sum(), 9);

            // no strokes, or a stroke of one point, make no arrow
            Assert.All(new DescriptorArrows(new Strokes()).Values, v => Assert.Equal(-10, v));
            Strokes head = new Strokes(), shaft = new Strokes();
            // On a one-point stroke FindArrow returns true but sets shaft to null.
            Assert.True(new DescriptorArrows().FindArrow(tap, ref head, ref shaft));
            Assert.Null(shaft);

            // a text has no connection points
            double distance;
            int cpt;
            // The out distance stays at double.MaxValue, which shows that no connection point was
            // found.
            new SymbolInstance(tap) { Name = "text" }.ClosestConnectionPoint(new Point(0, 0), out distance, out cpt);
            Assert.Equal(double.MaxValue, distance);
        }

        [Fact]
        public void DescriptorsCountEveryPointAndTime()
        {
            // the position grid counts every point once
            IDescriptor loop = new DescriptorLoop(new Strokes(new Stroke(Enumerable.Range(0, 21).Select(i => new Point(i * 50, i * 25, i * 8)))));
            // Skipping 2 + 2 × 8 = 18 values leaves the position grid, whose counts must total 1
            // for the 21 points.
            Assert.Equal(1, loop.Values.Skip(2 + 2 * 8).Sum(), 9);

            // strokes drawn a second apart, with file-time stamps, are joined as if their point
            // times already held the offsets from the first stroke
            Func<bool, Strokes> strokes = stamped => new Strokes(Enumerable.Range(0, 3).Select(k => new Stroke(k,
                Enumerable.Range(0, 10).Select(j => new Point(k * 300 + j * 20, j * 40, (long)(30 * Math.Sqrt(j)) + (stamped ? 0 : k * 1000))))
                { TimeStamp = new DateTime(2026, 1, 1).ToFileTime() + (stamped ? k * 10000000L : 0) }));
            // Unstamped strokes carry offsets of 1000 per stroke in their point times. Stamped
            // ones keep local times but have TimeStamps 10,000,000 file-time ticks, one second,
            // apart per stroke. Both must give identical DescriptorT and DescriptorXYT values.
            Assert.Equal(new DescriptorT(strokes(false)).Values, new DescriptorT(strokes(true)).Values);
            Assert.Equal(new DescriptorXYT(strokes(false)).Values, new DescriptorXYT(strokes(true)).Values);
        }

        [Fact]
        public void ReadsUnipenFiles()
        {
            string folder = Repo.NewTempFolder();
            // The pen text holds three pen-down strokes. The first .SEGMENT names strokes 0-1 as
            // box, and the second names stroke 2 as line.
            string pen = ".PEN_DOWN\n0 0\n1000 0\n1000 1000\n.PEN_UP\n.PEN_DOWN\n0 500\n1000 500\n.PEN_UP\n.SEGMENT CHARACTER 0-1 ? \"box\"\n.PEN_DOWN\n0 0\n500 1000\n.PEN_UP\n.SEGMENT CHARACTER 2 ? \"line\"\n";
            File.WriteAllText(Path.Combine(folder, "icons.up"), pen);
            // The same text is written twice: as icons.up at the top of the folder and as
            // digits.dat under data/1a/writer.
            Directory.CreateDirectory(Path.Combine(folder, "data", "1a", "writer"));
            File.WriteAllText(Path.Combine(folder, "data", "1a", "writer", "digits.dat"), pen);

            SymbolsDatabase nicIcon = new SymbolsDatabase(Repo.NewTempFolder(), SymbolsDatabase.DESCRIPTOR_SIMPLE_XY, false);
            // Given "all", the loader yields box with both pen strokes, and the second point of
            // line is (500, 1000).
            nicIcon.LoadNicIcon(folder, "all");
            Assert.Equal(2, nicIcon["box"][0].Strokes.Count);
            Assert.Equal(new Point(500, 1000), nicIcon["line"][0].Strokes[0][1]);

            SymbolsDatabase unipen = new SymbolsDatabase(Repo.NewTempFolder(), SymbolsDatabase.DESCRIPTOR_SIMPLE_XY, false);
            // The Unipen loader finds the same two classes under the folder.
            unipen.LoadUnipen(folder);
            Assert.Equal(new[] { "box", "line" }, unipen.Symbols.Select(s => s.Name).OrderBy(n => n));
        }

        [Fact]
        public void ExportsAndModeFeatures()
        {
            SymbolsDatabase database = new SymbolsDatabase(Repo.NewTempFolder(), SymbolsDatabase.DESCRIPTOR_SIMPLE_T, false);
            database.LoadInkml(Repo.Folder("automata"), "list.txt");
            string name = Path.Combine(Repo.NewTempFolder(), "db");
            // Export writes one line per instance to name + Labels.txt and one to name +
            // Descriptors.txt.
            database.Export(name);
            Assert.Equal(database.SymbolInstances.Count, File.ReadAllLines(name + "Labels.txt").Length);
            Assert.Equal(database.SymbolInstances.Count, File.ReadAllLines(name + "Descriptors.txt").Length);

            Strokes strokes = Diagram.Load(Repo.Sample("automata", "automaton1.inkml")).Strokes;
            double[][] features = ModeDetectionFeatures.GetFeaturesSuperultra(strokes);
            Assert.Equal(strokes.Count, features.Length);
            // Each stroke gets three blocks of 92 features.
            Assert.All(features, f => Assert.Equal(3 * 92, f.Length));
            // The first block of the first stroke is all zeros, like the neighbour block of the
            // lone stroke below.
            Assert.Equal(new double[92], features[0].Take(92));
            // a lone stroke has no neighbour on either side
            Assert.Equal(new double[92], ModeDetectionFeatures.GetFeaturesSuperultra(new Strokes(strokes[0]))[0].Skip(2 * 92));
        }
    }
}
