// Stand-in for Microsoft.Ink (Tablet PC SDK, Windows only): collecting, erasing and selecting
// ink on a WinForms control with the mouse, and drawing it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Ink
{
    public enum InkOverlayEditingMode { Ink, Delete, Select }

    public class InkCollectorStrokeEventArgs : EventArgs
    {
        public InkCollectorStrokeEventArgs(Stroke stroke)
        {
            Stroke = stroke;
        }

        public Stroke Stroke { get; private set; }
        public bool Cancel { get; set; }
    }

    public delegate void InkCollectorStrokeEventHandler(object sender, InkCollectorStrokeEventArgs e);

    public class InkOverlayStrokesDeletingEventArgs : EventArgs
    {
        public InkOverlayStrokesDeletingEventArgs(Strokes strokesToDelete)
        {
            StrokesToDelete = strokesToDelete;
        }

        public Strokes StrokesToDelete { get; private set; }
    }

    public delegate void InkOverlayStrokesDeletingEventHandler(object sender, InkOverlayStrokesDeletingEventArgs e);

    /// <summary>
    /// Maps between pixels and ink space (HIMETRIC, 2540 units per inch).
    /// </summary>
    public class Renderer
    {
        public void PixelToInkSpace(IntPtr handle, ref Point point)
        {
            using (Graphics graphics = Graphics.FromHwnd(handle))
                PixelToInkSpace(graphics, ref point);
        }

        public void PixelToInkSpace(Graphics graphics, ref Point point)
        {
            // Only the screen resolution is applied here; Microsoft.Ink's Renderer also applies
            // its view and object transforms, which this stub does not have.
            point = new Point((int)Math.Round(point.X * 2540 / graphics.DpiX), (int)Math.Round(point.Y * 2540 / graphics.DpiY));
        }

        public void InkSpaceToPixel(IntPtr handle, ref Point point)
        {
            using (Graphics graphics = Graphics.FromHwnd(handle))
                InkSpaceToPixel(graphics, ref point);
        }

        public void InkSpaceToPixel(Graphics graphics, ref Point point)
        {
            point = new Point((int)Math.Round(point.X * graphics.DpiX / 2540), (int)Math.Round(point.Y * graphics.DpiY / 2540));
        }
    }

    /// <summary>
    /// Collects ink drawn with the left mouse button on a control, erases or selects strokes by
    /// clicking (or, to select, dragging) over them, and paints the ink after the control's own
    /// Paint handlers.
    /// </summary>
    public class InkOverlay : IDisposable
    {
        // how far from a stroke, in pixels, a click still hits it
        private const int HIT_PIXELS = 5;

        private Control control;
        private Ink ink = new Ink();
        private bool enabled;
        private List<int[]> packets;
        private int startTick;
        private Point dragStart;

        public InkOverlay(Control control)
        {
            this.control = control;
            Renderer = new Renderer();
            Selection = new Strokes();
            DesiredPacketDescription = new Guid[] { PacketProperty.X, PacketProperty.Y };
            control.MouseDown += Control_MouseDown;
            control.MouseMove += Control_MouseMove;
            control.MouseUp += Control_MouseUp;
            control.Paint += Control_Paint;
        }

        public event InkCollectorStrokeEventHandler Stroke;
        public event InkOverlayStrokesDeletingEventHandler StrokesDeleting;

        public Ink Ink
        {
            get { return ink; }
            set
            {
                if (enabled)
                    throw new InvalidOperationException("The ink cannot be replaced while the overlay is enabled.");
                ink = value;
                Selection = new Strokes();
            }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                if (!enabled)
                    packets = null;
            }
        }

        public bool CollectingInk
        {
            get { return packets != null; }
        }

        public InkOverlayEditingMode EditingMode { get; set; }
        public Strokes Selection { get; private set; }
        public Renderer Renderer { get; private set; }
        public Guid[] DesiredPacketDescription { get; set; }

        public void Dispose()
        {
            control.MouseDown -= Control_MouseDown;
            control.MouseMove -= Control_MouseMove;
            control.MouseUp -= Control_MouseUp;
            control.Paint -= Control_Paint;
        }

        private void Control_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left mouse button draws or edits here; Microsoft.Ink's InkOverlay also
            // takes ink from tablet pens.
            if (!enabled || e.Button != MouseButtons.Left)
                return;
            dragStart = e.Location;
            if (EditingMode == InkOverlayEditingMode.Ink)
            {
                packets = new List<int[]>();
                startTick = Environment.TickCount;
                AddPacket(e.Location);
            }
            else if (EditingMode == InkOverlayEditingMode.Delete)
            {
                // This stub erases only the one stroke nearest to where the button goes down; in
                // Microsoft.Ink the eraser keeps removing every stroke it touches while the button
                // is held, and in point-erase mode it cuts strokes instead of removing them whole.
                Strokes hit = HitStrokes(e.Location);
                if (hit.Count == 0)
                    return;
                if (StrokesDeleting != null)
                    StrokesDeleting(this, new InkOverlayStrokesDeletingEventArgs(hit));
                foreach (Stroke stroke in hit)
                    ink.DeleteStroke(stroke);
                control.Invalidate();
            }
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (CollectingInk)
            {
                AddPacket(e.Location);
                control.Invalidate();
            }
        }

        private void Control_MouseUp(object sender, MouseEventArgs e)
        {
            if (!enabled || e.Button != MouseButtons.Left)
                return;
            if (CollectingInk)
            {
                AddPacket(e.Location);
                Stroke stroke = ink.CreateStroke(DesiredPacketDescription, packets);
                packets = null;
                InkCollectorStrokeEventArgs args = new InkCollectorStrokeEventArgs(stroke);
                if (Stroke != null)
                    Stroke(this, args);
                if (args.Cancel)
                    ink.DeleteStroke(stroke);
                control.Invalidate();
            }
            else if (EditingMode == InkOverlayEditingMode.Select)
            {
                // This stub selects by a dragged rectangle, or by a click when the drag is at most
                // five pixels wide and high; Microsoft.Ink's Select mode selects with a freehand
                // lasso.
                Rectangle drag = Rectangle.FromLTRB(Math.Min(dragStart.X, e.X), Math.Min(dragStart.Y, e.Y), Math.Max(dragStart.X, e.X), Math.Max(dragStart.Y, e.Y));
                Selection = drag.Width > HIT_PIXELS || drag.Height > HIT_PIXELS ? StrokesInside(drag) : HitStrokes(e.Location);
                control.Invalidate();
            }
        }

        /// <summary>
        /// Adds a packet in the order of DesiredPacketDescription; the mouse has no pressure, so
        /// NormalPressure is the middle of 0-255.
        /// </summary>
        private void AddPacket(Point pixel)
        {
            Point p = pixel;
            Renderer.PixelToInkSpace(control.Handle, ref p);
            packets.Add(DesiredPacketDescription.Select(g => g == PacketProperty.X ? p.X : g == PacketProperty.Y ? p.Y :
                g == PacketProperty.TimerTick ? Environment.TickCount - startTick : g == PacketProperty.NormalPressure ? 128 : 0).ToArray());
        }

        private Strokes HitStrokes(Point pixel)
        {
            Strokes hit = new Strokes();
            Point p = pixel;
            Renderer.PixelToInkSpace(control.Handle, ref p);
            Point tolerance = new Point(HIT_PIXELS, 0);
            Renderer.PixelToInkSpace(control.Handle, ref tolerance);
            float position;
            Stroke nearest = ink.NearestPoint(p, out position);
            if (nearest != null)
            {
                Point[] points = nearest.GetPoints();
                int i = Math.Min((int)position, points.Length - 1);
                float t = position - i;
                Point q = i + 1 < points.Length ? points[i + 1] : points[i];
                double dx = points[i].X + t * (q.X - points[i].X) - p.X, dy = points[i].Y + t * (q.Y - points[i].Y) - p.Y;
                if (Math.Sqrt(dx * dx + dy * dy) <= tolerance.X)
                    hit.Add(nearest);
            }
            return hit;
        }

        private Strokes StrokesInside(Rectangle pixels)
        {
            Strokes inside = new Strokes();
            Point a = pixels.Location, b = new Point(pixels.Right, pixels.Bottom);
            Renderer.PixelToInkSpace(control.Handle, ref a);
            Renderer.PixelToInkSpace(control.Handle, ref b);
            Rectangle area = Rectangle.FromLTRB(a.X, a.Y, b.X, b.Y);
            foreach (Stroke stroke in ink.Strokes)
                if (stroke.GetPoints().Any(p => area.Contains(p)))
                    inside.Add(stroke);
            return inside;
        }

        private void Control_Paint(object sender, PaintEventArgs e)
        {
            GraphicsState state = e.Graphics.Save();
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.ScaleTransform(e.Graphics.DpiX / 2540, e.Graphics.DpiY / 2540);
            DrawStrokes(e.Graphics, ink.Strokes);
            if (packets != null && packets.Count > 1)
                using (Pen pen = new Pen(Color.Black, 53))
                    e.Graphics.DrawLines(pen, packets.Select(p => new Point(p[0], p[1])).ToArray());
            foreach (Stroke stroke in Selection)
                using (Pen pen = new Pen(Color.FromArgb(96, Color.Blue), 2540 / e.Graphics.DpiX))
                    e.Graphics.DrawRectangle(pen, Bounds(stroke));
            e.Graphics.Restore(state);
        }

        private static Rectangle Bounds(Stroke stroke)
        {
            Point[] points = stroke.GetPoints();
            return Rectangle.FromLTRB(points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X), points.Max(p => p.Y));
        }

        /// <summary>
        /// Draws strokes in ink space coordinates with their drawing attributes.
        /// </summary>
        internal static void DrawStrokes(Graphics graphics, Strokes strokes)
        {
            foreach (Stroke stroke in strokes)
            {
                DrawingAttributes attributes = stroke.DrawingAttributes;
                Color color = Color.FromArgb(255 - attributes.Transparency, attributes.Color);
                using (Pen pen = new Pen(color, Math.Max(attributes.Width, attributes.Height)))
                {
                    pen.StartCap = pen.EndCap = LineCap.Round;
                    pen.LineJoin = LineJoin.Round;
                    Point[] points = stroke.GetPoints();
                    if (points.Length > 1)
                        graphics.DrawLines(pen, points);
                    else if (points.Length == 1)
                        graphics.FillEllipse(new SolidBrush(color), points[0].X - pen.Width / 2, points[0].Y - pen.Width / 2, pen.Width, pen.Width);
                }
            }
        }
    }
}
