// Stand-in for Microsoft.Ink (Tablet PC SDK, Windows only): ink, its strokes and their packets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Microsoft.Ink
{
    /// <summary>
    /// Ids of the values a packet of a stroke can hold.
    /// </summary>
    public static class PacketProperty
    {
        public static readonly Guid X = new Guid("aa4fedf9-33c8-43e3-ab89-46ccdb107319");
        public static readonly Guid Y = new Guid("b4e9471e-3381-473f-832a-b41a3f5b7568");
        public static readonly Guid TimerTick = new Guid("d8f018f3-831c-4098-b9cf-2179e9db492b");
        public static readonly Guid NormalPressure = new Guid("2fc95f0f-db9e-46fc-bfa8-b7f09bc48527");
    }

    /// <summary>
    /// Only Gif is defined here; Microsoft.Ink's PersistenceFormat also has InkSerializedFormat,
    /// Base64InkSerializedFormat and Base64Gif.
    /// </summary>
    public enum PersistenceFormat { Gif }

    /// <summary>
    /// How a stroke is drawn; sizes are in ink space (HIMETRIC), Transparency 0 is opaque.
    /// </summary>
    public class DrawingAttributes
    {
        public Color Color = Color.Black;
        public float Width = 53;
        public float Height = 53;
        public byte Transparency = 0;
    }

    /// <summary>
    /// A stroke of ink: packets of values in the order of its PacketDescription, X and Y first.
    /// </summary>
    public class Stroke
    {
        private List<int[]> packets;

        internal Stroke(int id, Guid[] packetDescription, List<int[]> packets)
        {
            Id = id;
            PacketDescription = packetDescription;
            this.packets = packets;
            DrawingAttributes = new DrawingAttributes();
        }

        public int Id { get; private set; }
        public Guid[] PacketDescription { get; private set; }
        public DrawingAttributes DrawingAttributes { get; set; }

        public int PacketCount
        {
            get { return packets.Count; }
        }

        public int[] GetPacketData(int index)
        {
            return (int[])packets[index].Clone();
        }

        public Point GetPoint(int index)
        {
            return new Point(packets[index][0], packets[index][1]);
        }

        public Point[] GetPoints()
        {
            return packets.Select(p => new Point(p[0], p[1])).ToArray();
        }
    }

    /// <summary>
    /// A collection of strokes.
    /// </summary>
    public class Strokes : IEnumerable<Stroke>
    {
        private List<Stroke> strokes = new List<Stroke>();

        public int Count
        {
            get { return strokes.Count; }
        }

        public Stroke this[int index]
        {
            get { return strokes[index]; }
        }

        public void Add(Stroke stroke)
        {
            if (!strokes.Contains(stroke))
                strokes.Add(stroke);
        }

        internal void Remove(Stroke stroke)
        {
            strokes.Remove(stroke);
        }

        internal void Clear()
        {
            strokes.Clear();
        }

        public IEnumerator<Stroke> GetEnumerator()
        {
            return strokes.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The strokes of a drawing, in ink space (HIMETRIC: 2540 units per inch).
    /// </summary>
    public class Ink
    {
        private int nextId = 1;

        public Ink()
        {
            Strokes = new Strokes();
        }

        public Strokes Strokes { get; private set; }

        public Stroke CreateStroke(Point[] points)
        {
            return CreateStroke(new Guid[] { PacketProperty.X, PacketProperty.Y }, points.Select(p => new int[] { p.X, p.Y }).ToList());
        }

        internal Stroke CreateStroke(Guid[] packetDescription, List<int[]> packets)
        {
            Stroke stroke = new Stroke(nextId++, packetDescription, packets);
            Strokes.Add(stroke);
            return stroke;
        }

        public Strokes CreateStrokes()
        {
            return new Strokes();
        }

        public void DeleteStroke(Stroke stroke)
        {
            Strokes.Remove(stroke);
        }

        public void DeleteStrokes()
        {
            Strokes.Clear();
        }

        /// <summary>
        /// The stroke nearest to the point, and the position on it as a fractional point index.
        /// </summary>
        public Stroke NearestPoint(Point point, out float pointOnStroke)
        {
            Stroke nearest = null;
            pointOnStroke = 0;
            double best = double.MaxValue;
            foreach (Stroke stroke in Strokes)
            {
                Point[] points = stroke.GetPoints();
                for (int i = 0; i < points.Length; i++)
                {
                    Point a = points[i];
                    Point b = points[Math.Min(i + 1, points.Length - 1)];
                    double dx = b.X - a.X, dy = b.Y - a.Y;
                    double length = dx * dx + dy * dy;
                    double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((point.X - a.X) * dx + (point.Y - a.Y) * dy) / length));
                    double ex = a.X + t * dx - point.X, ey = a.Y + t * dy - point.Y;
                    if (ex * ex + ey * ey < best)
                    {
                        best = ex * ex + ey * ey;
                        nearest = stroke;
                        pointOnStroke = (float)(i + t);
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// A GIF picture of the strokes at 96 dots per inch, drawn with their attributes on white.
        /// </summary>
        public byte[] Save(PersistenceFormat format)
        {
            // The format argument is ignored and the result is only a picture of the strokes;
            // Microsoft.Ink's Gif format writes a GIF that also carries the ink data, so Ink.Load
            // can read the strokes back from it, which this output does not allow.
            const float scale = 96f / 2540f;
            Rectangle bounds = Rectangle.Empty;
            foreach (Stroke stroke in Strokes)
                foreach (Point p in stroke.GetPoints())
                    bounds = bounds.IsEmpty ? new Rectangle(p, new Size(1, 1)) : Rectangle.Union(bounds, new Rectangle(p, new Size(1, 1)));
            int width = Math.Max(1, (int)Math.Ceiling(bounds.Width * scale) + 4);
            int height = Math.Max(1, (int)Math.Ceiling(bounds.Height * scale) + 4);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.TranslateTransform(2, 2);
                    graphics.ScaleTransform(scale, scale);
                    graphics.TranslateTransform(-bounds.X, -bounds.Y);
                    InkOverlay.DrawStrokes(graphics, Strokes);
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Gif);
                    return stream.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// A line between two points.
    /// </summary>
    public struct Line
    {
        public Line(Point beginPoint, Point endPoint) : this()
        {
            BeginPoint = beginPoint;
            EndPoint = endPoint;
        }

        public Point BeginPoint { get; set; }
        public Point EndPoint { get; set; }
    }
}
