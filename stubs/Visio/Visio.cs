// Stand-in for Microsoft.Office.Interop.Visio. Visio is a host program that is not rebuilt here:
// this keeps the shapes dropped on a page, the connectors glued to them and their texts, and
// exports them as a plain picture. Page coordinates are inches from the top left.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace Microsoft.Office.Interop.Visio
{
    public enum VisOpenSaveArgs
    {
        visOpenDocked = 1,
        visOpenMinimized = 2
    }

    public class Application
    {
        public Application()
        {
            Documents = new Documents(this);
            Visible = true;
        }

        public bool Visible { get; set; }
        public Documents Documents { get; private set; }
        public Page ActivePage { get; internal set; }

        public void Quit()
        {
            Visible = false;
        }
    }

    public class Documents
    {
        private Application application;

        internal Documents(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// A new drawing from a template; its page becomes the active page.
        /// </summary>
        public Document Add(string template)
        {
            // The template name is ignored and a blank one-page document comes back, whereas Visio
            // would load the named template.
            Document document = new Document();
            application.ActivePage = document.Page;
            return document;
        }

        /// <summary>
        /// Opens a stencil, whose masters are the shapes this stand-in can draw.
        /// </summary>
        public Document OpenEx(string fileName, short flags)
        {
            // File name and flags are ignored, and every opened stencil offers the same fixed
            // masters, whereas Visio reads them from the file.
            return new Document();
        }
    }

    public class Document
    {
        internal Document()
        {
            Masters = new Masters();
            Page = new Page();
        }

        public Masters Masters { get; private set; }
        internal Page Page { get; private set; }
    }

    public class Masters
    {
        // master name -> outline drawn for it
        private static readonly Dictionary<string, string> outlines = new Dictionary<string, string>()
        {
            { "Process", "rectangle" }, { "Decision", "diamond" }, { "Start/End", "rounded" }, { "Data", "parallelogram" },
            { "On-page reference", "circle" }, { "State", "circle" }, { "Stop state", "double circle" },
            { "Dynamic connector", "connector" }, { "Center to center 1", "connector" }
        };

        public Master this[string name]
        {
            get
            {
                // An unknown name throws ArgumentException here, whereas Visio's Masters
                // collection raises a COM error.
                if (!outlines.ContainsKey(name))
                    throw new ArgumentException("No master named " + name);
                return new Master(name, outlines[name]);
            }
        }

        public void GetNames(out Array names)
        {
            names = outlines.Keys.ToArray();
        }
    }

    public class Master
    {
        internal Master(string name, string outline)
        {
            Name = name;
            Outline = outline;
        }

        public string Name { get; private set; }
        internal string Outline { get; private set; }
    }

    public class Page
    {
        internal List<Shape> shapes = new List<Shape>();

        /// <summary>
        /// Here y grows downward from the top edge, while Visio measures page y upward from the
        /// bottom edge, so the same numbers land mirrored.
        /// </summary>
        public Shape Drop(Master master, double x, double y)
        {
            Shape shape = new Shape(master, x, y);
            shapes.Add(shape);
            return shape;
        }

        /// <summary>
        /// Writes a PNG of the page at 96 dots per inch.
        /// </summary>
        public void Export(string fileName)
        {
            // Any file name gets a PNG cropped to the non-connector shapes plus half an inch.
            // Visio chooses the format from the extension and exports the whole page.
            const float dpi = 96;
            List<Shape> boxes = shapes.FindAll(s => s.Master.Outline != "connector");
            RectangleF page = boxes.Count == 0 ? new RectangleF(0, 0, 1, 1) : boxes.Select(s => s.Bounds).Aggregate(RectangleF.Union);
            page.Inflate(0.5f, 0.5f);
            using (Bitmap bitmap = new Bitmap((int)(page.Width * dpi), (int)(page.Height * dpi)))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                foreach (Shape shape in shapes)
                    shape.Draw(graphics, p => new PointF((p.X - page.X) * dpi, (p.Y - page.Y) * dpi));
                bitmap.Save(fileName, ImageFormat.Png);
            }
        }
    }

    public class Shape
    {
        private Dictionary<string, Cell> cells = new Dictionary<string, Cell>();

        internal Shape(Master master, double x, double y)
        {
            Master = master;
            Center = new PointF((float)x, (float)y);
            Text = "";
        }

        internal Master Master { get; private set; }
        internal PointF Center { get; private set; }

        public string Text { get; set; }

        public Cells Cells
        {
            get { return new Cells(this, cells); }
        }

        internal RectangleF Bounds
        {
            get
            {
                SizeF size = Master.Outline.EndsWith("circle") ? new SizeF(0.4f, 0.4f) : new SizeF(1f, 0.4f);
                return new RectangleF(Center.X - size.Width / 2, Center.Y - size.Height / 2, size.Width, size.Height);
            }
        }

        /// <summary>
        /// Point of a cell on the outline: the middle of a side for Align*, else the center.
        /// </summary>
        internal PointF CellPoint(string name)
        {
            RectangleF b = Bounds;
            switch (name)
            {
                case "AlignTop": return new PointF(Center.X, b.Top);
                case "AlignBottom": return new PointF(Center.X, b.Bottom);
                case "AlignLeft": return new PointF(b.Left, Center.Y);
                case "AlignRight": return new PointF(b.Right, Center.Y);
            }
            return Center;
        }

        /// <summary>
        /// Draws the outline and text; toPixel maps page inches to pixels.
        /// </summary>
        internal void Draw(Graphics graphics, Func<PointF, PointF> toPixel)
        {
            RectangleF b = Bounds;
            PointF center = toPixel(Center);
            PointF[] outline;
            switch (Master.Outline)
            {
                case "connector":
                    Cell begin, end;
                    if (!cells.TryGetValue("EndX", out end) || end.GluedTo == null)
                        return;
                    PointF to = toPixel(end.GluedTo.Shape.CellPoint(end.GluedTo.Name));
                    PointF from = cells.TryGetValue("BeginX", out begin) && begin.GluedTo != null ? toPixel(begin.GluedTo.Shape.CellPoint(begin.GluedTo.Name))
                        : new PointF(to.X - 40, to.Y);
                    double angle = Math.Atan2(to.Y - from.Y, to.X - from.X);
                    outline = new[] { from, to, new PointF(to.X - (float)(8 * Math.Cos(angle - 0.4)), to.Y - (float)(8 * Math.Sin(angle - 0.4))),
                        to, new PointF(to.X - (float)(8 * Math.Cos(angle + 0.4)), to.Y - (float)(8 * Math.Sin(angle + 0.4))) };
                    center = new PointF((from.X + to.X) / 2 + 10, (from.Y + to.Y) / 2);
                    break;
                case "diamond":
                    outline = new[] { new PointF(Center.X, b.Top), new PointF(b.Right, Center.Y), new PointF(Center.X, b.Bottom), new PointF(b.Left, Center.Y), new PointF(Center.X, b.Top) }.Select(toPixel).ToArray();
                    break;
                case "parallelogram":
                    outline = new[] { new PointF(b.Left + 0.15f, b.Top), new PointF(b.Right, b.Top), new PointF(b.Right - 0.15f, b.Bottom), new PointF(b.Left, b.Bottom), new PointF(b.Left + 0.15f, b.Top) }.Select(toPixel).ToArray();
                    break;
                case "rounded":
                    outline = Enumerable.Range(0, 25).Select(k => k * Math.PI / 12 + Math.PI / 2).Select(a => new PointF(
                        (Math.Cos(a) < 0 ? b.Left + b.Height / 2 : b.Right - b.Height / 2) + (float)(Math.Cos(a) * b.Height / 2), Center.Y + (float)(Math.Sin(a) * b.Height / 2))).Select(toPixel).ToArray();
                    break;
                case "rectangle":
                    outline = new[] { new PointF(b.Left, b.Top), new PointF(b.Right, b.Top), new PointF(b.Right, b.Bottom), new PointF(b.Left, b.Bottom), new PointF(b.Left, b.Top) }.Select(toPixel).ToArray();
                    break;
                default:
                    outline = Ellipse(b, toPixel);
                    if (Master.Outline == "double circle")
                        graphics.DrawLines(Pens.Black, Ellipse(RectangleF.Inflate(b, -0.05f, -0.05f), toPixel));
                    break;
            }
            graphics.DrawLines(Pens.Black, outline);
            StringFormat centered = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            graphics.DrawString(Text, SystemFonts.DefaultFont, Brushes.Black, center, centered);
        }

        private static PointF[] Ellipse(RectangleF b, Func<PointF, PointF> toPixel)
        {
            return Enumerable.Range(0, 33).Select(k => k * Math.PI / 16).Select(a => toPixel(new PointF(
                b.X + b.Width / 2 + (float)(Math.Cos(a) * b.Width / 2), b.Y + b.Height / 2 + (float)(Math.Sin(a) * b.Height / 2)))).ToArray();
        }
    }

    /// <summary>
    /// The cells of a shape, made on first use.
    /// </summary>
    public class Cells
    {
        private Shape shape;
        private Dictionary<string, Cell> cells;

        internal Cells(Shape shape, Dictionary<string, Cell> cells)
        {
            this.shape = shape;
            this.cells = cells;
        }

        public Cell this[string name]
        {
            get
            {
                // Any name creates a new cell here, whereas Visio rejects cell names it does not
                // know.
                if (!cells.ContainsKey(name))
                    cells[name] = new Cell(shape, name);
                return cells[name];
            }
        }
    }

    public class Cell
    {
        internal Cell(Shape shape, string name)
        {
            Shape = shape;
            Name = name;
        }

        internal Shape Shape { get; private set; }
        internal string Name { get; private set; }
        internal Cell GluedTo { get; private set; }

        public void GlueTo(Cell cell)
        {
            // Only records the target for Export to read, whereas Visio also moves the glued end
            // onto the target.
            GluedTo = cell;
        }
    }
}
