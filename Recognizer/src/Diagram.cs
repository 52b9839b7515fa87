using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Recognizer.DiagramEntities;
using Recognizer.HoP;
using Recognizer.InkML;

namespace Recognizer
{
    /// <summary>
    /// A diagram: its strokes, the annotated symbols and relations read from its InkML file, and
    /// the symbols a recognizer finds.
    /// </summary>
    public class Diagram
    {
        public string Name { get; set; }
        public Strokes Strokes { get; set; }
        public List<SymbolInstance> Symbols { get; set; }
        public List<SymbolInstance> AnnotatedSymbols { get; set; }
        public List<IRelation> Relations { get; set; }

        public double medianDiagonalShapes;
        public double medianDiagonalText;

        // intermediate results kept for error analysis
        public Strokes shapeStrokesErrorAnalysis;
        public List<Strokes> symbolCandidatesErrorAnalysis;
        public List<SymbolInstance> foundSymbolsErrorAnalysis;

        public Diagram(string name, Strokes strokes)
        {
            Name = name;
            Strokes = strokes;
            Symbols = new List<SymbolInstance>();
            AnnotatedSymbols = new List<SymbolInstance>();
            Relations = new List<IRelation>();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Reads the strokes, annotated symbols (with text, arrow heads and shafts) and relations of
        /// an InkML file.
        /// </summary>
        public static Diagram Load(string filePath)
        {
            XmlDocument document = XmlUtils.ReadXmlDocumentFromFile(filePath);
            ParsingParameters parameters = new ParsingParameters();
            Diagram diagram = new Diagram(Path.GetFileNameWithoutExtension(filePath), InkmlLoader.LoadStrokes(document, parameters));
            diagram.AnnotatedSymbols = InkmlLoader.LoadSymbols(document, diagram.Strokes, parameters);
            diagram.Relations = InkmlLoader.LoadRelations(document, diagram.AnnotatedSymbols, parameters);
            return diagram;
        }

        /// <summary>
        /// Writes folder/Name.inkml.
        /// </summary>
        public void Save(string folder, bool saveSymbols, bool saveRelations)
        {
            XmlDocument document = XmlUtils.CreateUtfDocument();
            XmlElement ink = XmlUtils.AppendElement(document, "ink");
            InkmlLoader.SaveStrokes(ink, Strokes);
            if (saveSymbols)
                InkmlLoader.SaveSymbols(ink, AnnotatedSymbols);
            if (saveRelations)
                InkmlLoader.SaveRelations(ink, Relations);
            XmlUtils.WriteXmlDocumentToFile(document, Path.Combine(folder, Name + ".inkml"), false);
        }

        /// <summary>
        /// Marks the strokes of the annotated symbols used, in text mode (1) for text and labels.
        /// </summary>
        public void MarkUsed()
        {
            foreach (SymbolInstance symbol in AnnotatedSymbols)
            {
                bool text = symbol.Name == "text" || symbol.Name == "label";
                foreach (Stroke stroke in symbol.Strokes)
                {
                    stroke.used = true;
                    stroke.mode = text ? 1 : 0;
                }
            }
        }

        #region SIMPLE REPRESENTATION
        public class Shape
        {
            public int id;
            public string type;
            // center and size of the bounding box
            public int x, y, w, h;
        }

        public class Connection
        {
            public int id;
            // ids of the shapes joined
            public int from, to;
            // cells glued to at the shapes (cpf is null for an arrow that starts nowhere)
            public string cpf, cpt;
        }

        public class Label
        {
            public const int LABEL_TEXT_SYMBOL = 0;
            public const int LABEL_TEXT_CONNECTION = 1;

            public int type;
            // id of the shape or connection the text belongs to
            public int bind;
            public string text;
        }

        private static readonly string[] FLOWCHART_SHAPES = { "connection", "data", "decision", "process", "terminator" };
        private static readonly string[] AUTOMATA_SHAPES = { "state", "final_state" };

        /// <summary>
        /// Flowchart from the recognized Symbols, joined by the fromSymbol/toSymbol links that the
        /// arrow detectors and the text processor set.
        /// </summary>
        public void GetSimpleRepresentation(out List<Shape> shapes, out List<Connection> connections, out List<Label> labels)
        {
            GetSimpleRepresentation(Symbols, FLOWCHART_SHAPES, out shapes, out connections, out labels);
        }

        /// <summary>
        /// Flowchart from the AnnotatedSymbols, joined by the links that loading the Relations set.
        /// </summary>
        public void GetSimpleRepresentation2(out List<Shape> shapes, out List<Connection> connections, out List<Label> labels)
        {
            GetSimpleRepresentation(AnnotatedSymbols, FLOWCHART_SHAPES, out shapes, out connections, out labels);
        }

        /// <summary>
        /// Finite automaton from the recognized Symbols.
        /// </summary>
        public void GetSimpleRepresentationFA(out List<Shape> shapes, out List<Connection> connections, out List<Label> labels)
        {
            GetSimpleRepresentation(Symbols, AUTOMATA_SHAPES, out shapes, out connections, out labels);
        }

        /// <summary>
        /// Shapes first (the anchor first: the state the initial arrow enters, else a terminator no
        /// arrow enters), then the arrows between them, then the texts linked to a shape or arrow.
        /// </summary>
        private static void GetSimpleRepresentation(List<SymbolInstance> symbols, string[] shapeTypes, out List<Shape> shapes, out List<Connection> connections, out List<Label> labels)
        {
            List<SymbolInstance> shapeSymbols = symbols.FindAll(s => shapeTypes.Contains(s.Name));
            List<SymbolInstance> arrows = symbols.FindAll(s => shapeSymbols.Contains(s.toSymbol) &&
                ((s.Name == "arrow" && shapeSymbols.Contains(s.fromSymbol)) || s.Name == "arrow_in"));
            SymbolInstance anchor = arrows.Find(a => a.Name == "arrow_in") != null ? arrows.Find(a => a.Name == "arrow_in").toSymbol
                : shapeSymbols.Find(s => s.Name == "terminator" && !arrows.Exists(a => a.toSymbol == s));
            if (anchor != null)
            {
                shapeSymbols.Remove(anchor);
                shapeSymbols.Insert(0, anchor);
            }

            shapes = new List<Shape>();
            foreach (SymbolInstance s in shapeSymbols)
            {
                RectangleF b = s.Strokes.Bounds;
                shapes.Add(new Shape() { id = symbols.IndexOf(s), type = s.Name, x = (int)Utils.CenterX(b), y = (int)Utils.CenterY(b), w = (int)b.Width, h = (int)b.Height });
            }

            connections = new List<Connection>();
            foreach (SymbolInstance a in arrows)
            {
                bool fromShape = a.Name == "arrow";
                connections.Add(new Connection()
                {
                    id = symbols.IndexOf(a),
                    from = fromShape ? symbols.IndexOf(a.fromSymbol) : -1,
                    to = symbols.IndexOf(a.toSymbol),
                    cpf = fromShape ? CellName(a.fromSymbol, a) : null,
                    cpt = CellName(a.toSymbol, a)
                });
            }

            labels = new List<Label>();
            foreach (SymbolInstance t in symbols.FindAll(s => s.text != null && s.toSymbol != null))
            {
                if (shapeSymbols.Contains(t.toSymbol))
                    labels.Add(new Label() { type = Label.LABEL_TEXT_SYMBOL, bind = symbols.IndexOf(t.toSymbol), text = t.text });
                else if (arrows.Contains(t.toSymbol))
                    labels.Add(new Label() { type = Label.LABEL_TEXT_CONNECTION, bind = symbols.IndexOf(t.toSymbol), text = t.text });
            }
        }

        /// <summary>
        /// The side of the shape's box nearest to the arrow's point that is closest to the shape.
        /// </summary>
        private static string CellName(SymbolInstance shape, SymbolInstance arrow)
        {
            RectangleF b = shape.Strokes.Bounds;
            double distance;
            Point p = arrow.Strokes.ClosestPoint(new Point(Utils.CenterX(b), Utils.CenterY(b)), out distance);
            double[] sides = { Math.Abs(p.Y - b.Top), Math.Abs(p.X - b.Right), Math.Abs(p.Y - b.Bottom), Math.Abs(p.X - b.Left) };
            string[] names = { "AlignTop", "AlignRight", "AlignBottom", "AlignLeft" };
            return names[Array.IndexOf(sides, sides.Min())];
        }
        #endregion
    }
}
