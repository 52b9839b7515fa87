/*
 * A WinForms control that lets the user draw ink through an InkOverlay and keeps each ink stroke
 * paired with a Recognizer.Stroke in strokesMap, keyed by the ink stroke's Id. Strokes arrive in
 * two ways. InkOverlay_Stroke converts each newly drawn stroke and raises StrokeAdded. ShowStrokes
 * scales given strokes to fit the control and adds them as ink. The normalizationFilter set by
 * ShowStrokes is shared state: Normalize, StrokePointToPixel and new strokes all pass through it,
 * and Clear resets it. Paint draws annotations, an optional grid and a middle-button point marker
 * over the ink; releasing the middle button reports the chosen point through PointSelected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Ink;
using System.IO;
using Microsoft.StylusInput;
using Microsoft.StylusInput.PluginData;

namespace RecognizerGUI
{
    public partial class InkInput : UserControl, IDisposable
    {
        /// <summary>
        /// Event signatures. The Points passed to the hover and click events are in ink space, and
        /// PointSelected passes a position in Strokes and an ink point index.
        /// </summary>
        public delegate void StrokeAddedEventHandler(Recognizer.Stroke stroke);
        public delegate void StrokeDeletedEventHandler(Recognizer.Stroke stroke);
        public delegate void InkOverlayHoveredEventHandler(Point point);
        public delegate void InkOverlayClickedEventHandler(Point point);
        public delegate void PointSelectedEventHandler(int strokeId, int pointId);

        public bool borderScrolling;
        /// <summary>
        /// Padding in pixels kept around strokes placed by ShowStrokes; it is converted to ink
        /// units there.
        /// </summary>
        public int StrokesPadding;

        /// <summary>
        /// ShowGrid turns on DrawGrid during Paint; ShowOverlayCoords adds the raw ink coordinates
        /// to the selection label.
        /// </summary>
        public bool ShowGrid;
        public bool ShowOverlayCoords;

        /// <summary>
        /// StrokeColor is what UnselectAllStrokes paints every stroke with; SelectedStrokeColor
        /// marks strokes in SelectStrokes and fills annotation dots.
        /// </summary>
        public Color StrokeColor = Color.Black;
        public Color SelectedStrokeColor = Color.Red;

        /// <summary>
        /// Pixel sizes: the annotation dot diameter, the annotation pen width and the half-width of
        /// the selected-point square.
        /// </summary>
        private const int ANNOTATION_POINT_SIZE = 4;
        private const int ANNOTATION_LINE_WIDTH = 2;
        private const int SELECTED_PIXEL_SIZE = 2;
        /// <summary>
        /// Grid step in stroke coordinates, before normalization, since DrawGrid walks the stored
        /// strokes' bounds.
        /// </summary>
        private const int GRID_SPACING = 10;
        /// <summary>
        /// Alpha 32 of 255 makes the black grid lines faint.
        /// </summary>
        private readonly static Color GRID_COLOR = Color.FromArgb(32, 0, 0, 0);

        /// <summary>
        /// A coloured line drawn over the ink; AnnotateLine takes its ends in stroke coordinates
        /// and maps them into ink space.
        /// </summary>
        public struct AnnotationLine
        {
			public Microsoft.Ink.Line Line;
			public Color Color;

			public AnnotationLine(int x1, int y1, int x2, int y2, Color color) : this()
			{
				this.Line = new Microsoft.Ink.Line(new Point(x1, y1), new Point(x2, y2));
				this.Color = color;
			}
        }

		/// <summary>
		/// RealTimeStylus sync plugin that only tracks whether the stylus is in range and whether
		/// its button 0 is down, writing both flags on the parent control.
		/// </summary>
		public class SimpleStylus : IStylusSyncPlugin
		{
			private InkInput parent;

			public SimpleStylus(InkInput inkInput)
			{
				this.parent = inkInput;
			}

			/// <summary>
			/// Only these four notifications are requested; the handlers for all other
			/// notifications do nothing.
			/// </summary>
			public DataInterestMask DataInterest
			{
				get { return DataInterestMask.StylusInRange | DataInterestMask.StylusOutOfRange |
					DataInterestMask.StylusButtonUp | DataInterestMask.StylusButtonDown; }
			}

			public void Packets(RealTimeStylus sender, PacketsData data) { }
			public void StylusDown(RealTimeStylus s, StylusDownData data) { }
			public void StylusUp(RealTimeStylus s, StylusUpData data) { }
			public void TabletRemoved(RealTimeStylus sender, TabletRemovedData data) { }
			public void CustomStylusDataAdded(RealTimeStylus sender, CustomStylusData data) { }
			public void RealTimeStylusDisabled(RealTimeStylus sender, RealTimeStylusDisabledData data) { }

			/// <summary>
			/// Leaving range clears the button flag as well, so a button still held as the pen
			/// leaves does not stay marked as pressed.
			/// </summary>
			public void StylusOutOfRange(RealTimeStylus sender, StylusOutOfRangeData data)
			{
				this.parent.StylusInRange = false;
				this.parent.StylusButtonPressed = false;
			}

			public void StylusButtonUp(RealTimeStylus sender, StylusButtonUpData data)
			{
				// Only button index 0 clears the flag; releases of other buttons are ignored.
				if (0 == data.ButtonIndex)
				{
					this.parent.StylusButtonPressed = false;
				}
			}

			public void StylusInRange(RealTimeStylus sender, StylusInRangeData data)
			{
				this.parent.StylusInRange = true;
			}

			public void RealTimeStylusEnabled(RealTimeStylus sender, RealTimeStylusEnabledData data) { }
			public void SystemGesture(RealTimeStylus sender, SystemGestureData data) { }
			public void TabletAdded(RealTimeStylus sender, TabletAddedData data) { }
			public void Error(RealTimeStylus sender, ErrorData data) { }
			public void InAirPackets(RealTimeStylus sender, InAirPacketsData data) { }

			public void StylusButtonDown(RealTimeStylus sender, StylusButtonDownData data)
			{
				// A press counts only while the stylus is in range and only for button index 0;
				// InkOverlay_Stroke reads the result to set a stroke's mode.
				if (this.parent.StylusInRange && 0 == data.ButtonIndex)
				{
					this.parent.StylusButtonPressed = true;
				}
			}
		}
		
        /// <summary>
        /// Owns the Ink being shown and collected; Ink and IsCollectingInk read through to it.
        /// </summary>
        InkOverlay inkOverlay;
        /// <summary>
        /// Annotation points and lines are stored already converted to ink space, so Paint only has
        /// to map them to pixels.
        /// </summary>
        List<Point> annotationPoints = new List<Point>();
        List<AnnotationLine> annotationLines = new List<AnnotationLine>();
        /// <summary>
        /// Ink stroke Id to Recognizer stroke. Values are in stroke coordinates, not normalized ink
        /// coordinates, so they match what callers passed to ShowStrokes.
        /// </summary>
        Dictionary<int, Recognizer.Stroke> strokesMap = new Dictionary<int, Recognizer.Stroke>();
        /// <summary>
        /// Maps stroke coordinates to ink space; null means the two coincide.
        /// </summary>
        Recognizer.Filters.NormalizationFilter normalizationFilter = null;
        RealTimeStylus rStylus;
        /// <summary>
        /// Shows the selected point's index and coordinates while the middle button is held.
        /// </summary>
        private Label selectedPixelCoordsLabel;

        #region Components
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// InkInput
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Name = "InkInput";
			this.Size = new System.Drawing.Size(148, 148);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.InkInput_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.InkInput_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.InkInput_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.InkInput_MouseUp);
			this.ResumeLayout(false);

		}
        #endregion
        #region Properties
        /// <summary>
        /// When true, and a matching handler is attached, mouse down and move go to
        /// InkOverlayClicked and InkOverlayHovered instead of point selection.
        /// </summary>
        public bool EntityMode { get; set; }

        public event StrokeAddedEventHandler StrokeAdded;
        public event StrokeDeletedEventHandler StrokeDeleted;
        public event InkOverlayHoveredEventHandler InkOverlayHovered;
        public event InkOverlayClickedEventHandler InkOverlayClicked;
        public event PointSelectedEventHandler PointSelected;

        /// <summary>
        /// When set, the next stroke collected in Ink mode gets no map entry and no StrokeAdded,
        /// and the flag resets. The ink stroke itself stays in the Ink.
        /// </summary>
        public bool Canceled { get; set; }
        public Ink Ink { get { return inkOverlay.Ink; } }
        public bool IsCollectingInk { get { return inkOverlay.CollectingInk; } }
        /// <summary>
        /// Enumerates in dictionary order; GetStrokes gives a sorted order instead.
        /// </summary>
        public IEnumerable<Recognizer.Stroke> Strokes { get { return strokesMap.Values; } }
        /// <summary>
        /// Returns the stored strokes ordered by ascending ink stroke Id, not in dictionary order.
        /// </summary>
        public List<Recognizer.Stroke> GetStrokes()
        {
            List<Recognizer.Stroke> strokes = new List<Recognizer.Stroke>();
            List<int> keys = strokesMap.Keys.ToList<int>();
            keys.Sort();
            for (int i = 0; i < keys.Count; i++)
            {
                strokes.Add(strokesMap[keys[i]]);
            }
            return strokes;
        }
        /// <summary>
        /// Built from the overlay's own selection (e.g. after a lasso in Select mode), not from the
        /// colouring done by SelectStrokes.
        /// </summary>
        public IEnumerable<Recognizer.Stroke> SelectedStrokes
        {
            get
            {
                List<Recognizer.Stroke> selectedStrokes = new List<Recognizer.Stroke>();
                foreach (Microsoft.Ink.Stroke stroke in inkOverlay.Selection)
                {
                    // A canceled ink stroke has no entry in strokesMap and is left out.
                    if (strokesMap.ContainsKey(stroke.Id))
                        selectedStrokes.Add(strokesMap[stroke.Id]);
                }
                return selectedStrokes;
            }
        }
        public InkOverlayEditingMode EditingMode { get { return inkOverlay.EditingMode; } set { inkOverlay.EditingMode = value; } }
        /// <summary>
        /// The control's pixel size converted by the renderer into ink-space units; ShowStrokes
        /// uses it as the target area when it normalizes.
        /// </summary>
        public Size InkSize
        {
            get
            {
                Point point = new System.Drawing.Point(Width, Height);
                inkOverlay.Renderer.PixelToInkSpace(Handle, ref point);
                return new Size(point);
            }
        }
        /// <summary>
        /// strokeId is used as a position in Ink.Strokes, not as a stroke Id; pointId indexes that
        /// stroke's points.
        /// </summary>
        public Point PointToPixel(int strokeId, int pointId)
        {
            Microsoft.Ink.Stroke stroke = Ink.Strokes[strokeId];
            Point point = stroke.GetPoint(pointId);
            inkOverlay.Renderer.InkSpaceToPixel(Handle, ref point);
            return point;
        }
        public void PixelToInkSpace(ref Point point)
        {
            inkOverlay.Renderer.PixelToInkSpace(Handle, ref point);
        }

        /// <summary>
        /// Written by SimpleStylus.
        /// </summary>
        public bool StylusButtonPressed { get; set; }
        public bool StylusInRange { get; set; }
        #endregion

        public InkInput()
        {
            InitializeComponent();

            inkOverlay = new InkOverlay(this);
            // Every collected stroke carries position, timer tick and pressure packets; Clear sets
            // the same description again.
            inkOverlay.DesiredPacketDescription = new System.Guid[] { PacketProperty.X, PacketProperty.Y, PacketProperty.TimerTick, PacketProperty.NormalPressure };
            inkOverlay.Enabled = true;
            inkOverlay.EditingMode = InkOverlayEditingMode.Ink;

            // Stroke keeps strokesMap and StrokeAdded in step with new ink; StrokesDeleting does
            // the same for erasing.
            inkOverlay.Stroke += new InkCollectorStrokeEventHandler(InkOverlay_Stroke);
            inkOverlay.StrokesDeleting += new InkOverlayStrokesDeletingEventHandler(InkOverlay_StrokesDeleting);

            selectedPixelCoordsLabel = new Label();
            selectedPixelCoordsLabel.Size = new Size(80, 20);
            selectedPixelCoordsLabel.BackColor = Color.LightGray;
            selectedPixelCoordsLabel.BorderStyle = BorderStyle.FixedSingle;
            selectedPixelCoordsLabel.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(selectedPixelCoordsLabel);
            // The label starts hidden and is only shown by SelectPixel.
            selectedPixelCoordsLabel.Hide();
        }

        #region Public Methods
        /// <summary>
        /// Replaces the ink outright. The overlay is disabled while its Ink is swapped, since
        /// InkOverlay does not allow that while enabled. strokesMap stays empty, so these strokes
        /// have no Recognizer counterpart and are left out of Strokes, SelectedStrokes and
        /// StrokeDeleted.
        /// </summary>
        public void ShowInk(Ink ink)
        {
            Clear();

            inkOverlay.Enabled = false;
            inkOverlay.Ink = ink;
            inkOverlay.Enabled = true;

            Refresh();
        }

        public void ShowStrokes(Recognizer.Strokes strokes, bool normalize)
        {
            Clear();

            // Null or empty input, or input whose bounds have zero width or height, only clears
            // the control.
            if (null != strokes && strokes.Count > 0 && strokes.Bounds.Width > 0 && strokes.Bounds.Height > 0)
            {
                Recognizer.Strokes normalizedStrokes = null;
                if (normalize)
                {
                    RectangleF bounds = strokes.Bounds;
                    Size inkSize = InkSize;
                    // StrokesPadding pixels are scaled to ink units on each axis, and the larger
                    // value is used. E.g. with a 148-pixel-wide control, an ink width of 4000 and
                    // a padding of 10: 4000 * 10 / 148 ≈ 270.3, so 270, giving target bounds (270,
                    // 270, 3460, 3460) for a square ink area.
                    int padding = (int)Math.Max(inkSize.Width * (StrokesPadding / (double)Width), inkSize.Height * (StrokesPadding / (double)Height));
                    Rectangle newBounds = new Rectangle(padding, padding, inkSize.Width - 2 * padding, inkSize.Height - 2 * padding);
                    normalizationFilter = new Recognizer.Filters.NormalizationFilter(bounds, newBounds, true);
                    Recognizer.StrokesFilters.StrokesPointsFilter strokesFilter = new Recognizer.StrokesFilters.StrokesPointsFilter(normalizationFilter);
                    normalizedStrokes = strokesFilter.Filter(strokes);
                }
                else
                {
                    normalizationFilter = null;
                    normalizedStrokes = strokes;
                }
                // Pairing by position relies on the conversion returning one ink stroke per input
                // stroke, in the same order. The map keeps the original, unnormalized strokes.
                Microsoft.Ink.Strokes mstrokes = Recognizer.StrokesConversion.StrokesToMicrosoftStrokes(normalizedStrokes, inkOverlay.Ink);
                for (int i = 0; i < mstrokes.Count; i++)
                {
                    strokesMap.Add(mstrokes[i].Id, strokes[i]);
                }
            }

            // Also resets any colours to StrokeColor.
            UnselectAllStrokes();
            Refresh();
        }

        public void ColorStrokes(Color color, bool refresh = true)
        {
            // A batch of colour, thickness or transparency changes can pass refresh false on all
            // but the last call, so the control repaints only once.
            for (int i = 0; i < Ink.Strokes.Count; i++)
            {
                Ink.Strokes[i].DrawingAttributes.Color = color;
            }
            if (refresh)
            {
                Refresh();
            }
        }

        /// <summary>
        /// indices are positions in Ink.Strokes; out-of-range values match nothing and are ignored.
        /// </summary>
        public void ColorStrokes(int[] indices, Color color, bool refresh = true)
        {
            for (int i = 0; i < Ink.Strokes.Count; i++)
            {
                if (indices.Contains(i))
                    Ink.Strokes[i].DrawingAttributes.Color = color;
            }
            if (refresh)
            {
                Refresh();
            }
        }

        public void SetThicknessOfStrokes(float thickness, bool refresh = true)
        {
            for (int i = 0; i < Ink.Strokes.Count; i++)
            {
                // Width and height are both set, so the pen tip stays round at the given size.
                Ink.Strokes[i].DrawingAttributes.Width = thickness;
                Ink.Strokes[i].DrawingAttributes.Height = thickness;
            }
            if (refresh)
            {
                Refresh();
            }
        }

        public void SetThicknessOfStrokes(int[] indices, float thickness, bool refresh = true)
        {
            for (int i = 0; i < Ink.Strokes.Count; i++)
            {
                if (indices.Contains(i))
                {
                    Ink.Strokes[i].DrawingAttributes.Width = thickness;
                    Ink.Strokes[i].DrawingAttributes.Height = thickness;
                }
            }
            if (refresh)
            {
                Refresh();
            }
        }

        public void SetTransparencyOfStrokes(byte transparency, bool refresh = true)
        {
            for (int i = 0; i < Ink.Strokes.Count; i++)
            {
                // In Microsoft.Ink, 0 is opaque and 255 fully transparent.
                Ink.Strokes[i].DrawingAttributes.Transparency = transparency;
            }
            if (refresh)
            {
                Refresh();
            }
        }

        public void SetTransparencyOfStrokes(int[] indices, byte transparency, bool refresh = true)
        {
            for (int i = 0; i < Ink.Strokes.Count; i++)
            {
                if (indices.Contains(i))
                    Ink.Strokes[i].DrawingAttributes.Transparency = transparency;
            }
            if (refresh)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Only recolours strokes; it does not change the overlay's selection, so SelectedStrokes
        /// does not reflect it. Each given stroke is matched against map values with ==, and each
        /// matching key is then looked up by Id among the ink strokes. Strokes not in the map are
        /// skipped.
        /// </summary>
        public void SelectStrokes(IEnumerable<Recognizer.Stroke> strokes)
        {
            UnselectAllStrokes();
            foreach (Recognizer.Stroke stroke in strokes)
            {
                foreach (KeyValuePair<int, Recognizer.Stroke> pair in strokesMap)
                {
                    if (pair.Value == stroke)
                    {
                        foreach (Microsoft.Ink.Stroke mstroke in inkOverlay.Ink.Strokes)
                        {
                            if (pair.Key == mstroke.Id)
                            {
                                mstroke.DrawingAttributes.Color = SelectedStrokeColor;
                                break;
                            }
                        }
                    }
                }
            }
            Refresh();
        }

        public void DeleteLastStroke()
        {
            bool tryAgain = true;
            // The delete is retried after any exception for as long as strokes remain. The
            // deleted stroke's entry in strokesMap goes with it.
            while (tryAgain && Ink.Strokes.Count > 0)
            {
                try
                {
                    Microsoft.Ink.Stroke last = Ink.Strokes[Ink.Strokes.Count - 1];
                    Ink.DeleteStroke(last);
                    strokesMap.Remove(last.Id);
                    tryAgain = false;
                }
                catch(Exception)
                {
                    tryAgain = true;
                }
            }
            // Resets every remaining stroke to StrokeColor, so colours set by SelectStrokes or
            // ColorStrokes are lost.
            UnselectAllStrokes();
            Refresh();
        }

        /// <summary>
        /// Points are given in stroke coordinates and normalized when added. They build up until
        /// ClearAnnotations or Clear.
        /// </summary>
        public void AnnotatePoints(IEnumerable<Point> annotationPoints)
        {
            foreach (Point point in annotationPoints)
            {
                // Normalization truncates to whole ink units.
                this.annotationPoints.Add(Normalize(point));
            }
            Refresh();
        }

        public void AnnotateLine(AnnotationLine line)
        {
            // Both ends are mapped into ink space once, when the line is added.
            line.Line.BeginPoint = Normalize(line.Line.BeginPoint);
            line.Line.EndPoint = Normalize(line.Line.EndPoint);
            this.annotationLines.Add(line);
            Refresh();
        }

        public void ClearAnnotations()
        {
            this.annotationPoints.Clear();
            this.annotationLines.Clear();

            Refresh();
        }

        public void Clear()
        {
            // While a stroke is being drawn nothing is reset; the user is told to wait, and the
            // caller carries on as if the clear had happened.
            if (inkOverlay.CollectingInk)
            {
                MessageBox.Show("Collecting ink. Please wait.");
                return;
            }
            annotationPoints.Clear();
            annotationLines.Clear();
            strokesMap.Clear();
            // With no filter, strokes drawn from now on are stored in raw ink coordinates.
            normalizationFilter = null;
            // The overlay is disabled while its ink is emptied and its packet description reset,
            // then enabled again.
            inkOverlay.Enabled = false;
            inkOverlay.Ink.DeleteStrokes();            
            inkOverlay.DesiredPacketDescription = new System.Guid[] { PacketProperty.X, PacketProperty.Y, PacketProperty.TimerTick, PacketProperty.NormalPressure };
            inkOverlay.Enabled = true;
            Refresh();
        }

        public void SetEnabled(bool enabled)
        {
            inkOverlay.Enabled = enabled;
        }

        /// <summary>
        /// Writes the ink as a GIF and returns that image's size in pixels.
        /// </summary>
        public Size SaveAsGif(string filePath)
        {
            Size size = new Size();
            using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(file))
                {
                    byte[] b = Ink.Save(PersistenceFormat.Gif);
                    // The GIF header holds the logical screen width at bytes 6–7 and the height at
                    // bytes 8–9, low byte first. E.g. 0x94, 0x00 gives 148.
                    size.Width = b[6] + (b[7] << 8);
                    size.Height = b[8] + (b[9] << 8);
                    writer.Write(b);
                    writer.Close();
                }
                file.Close();
            }

            return size;
        }
        #endregion

        #region Private Utility Methods
        /// <summary>
        /// Maps a stroke-coordinate point into ink space, truncating to int; returns it unchanged
        /// when no filter is set.
        /// </summary>
        private Point Normalize(Point p)
        {
            if (null != normalizationFilter)
            {
                Recognizer.Point rp = new Recognizer.Point(p.X, p.Y);
                rp = normalizationFilter.Filter(rp);
                p = new Point((int)rp.X, (int)rp.Y);
            }
            return p;
        }
        /// <summary>
        /// Stroke coordinates to ink space through the filter, then ink space to pixels for the
        /// given Graphics.
        /// </summary>
        private Point StrokePointToPixel(Graphics graphics, Recognizer.Point point)
        {
            if (null != normalizationFilter)
            {
                point = normalizationFilter.Filter(point);
            }
            Point p = new Point((int)point.X, (int)point.Y);
            inkOverlay.Renderer.InkSpaceToPixel(graphics, ref p);
            return p;
        }
        /// <summary>
        /// Draws grid lines every GRID_SPACING stroke units across the stored strokes' bounds,
        /// starting from the truncated left and top edges. E.g. left 3.7 and right 40 give x = 3,
        /// 13, 23, 33. Each line spans the whole control. Nothing is drawn when there are no stored
        /// strokes.
        /// </summary>
        private void DrawGrid(Graphics graphics)
        {
            Recognizer.Stroke[] strokes = Strokes.ToArray();
            if (strokes.Length > 0)
            {
                RectangleF bounds = new Recognizer.Strokes(strokes).Bounds;
                int left = (int)bounds.Left;
                int top = (int)bounds.Top;
                using (Pen pen = new Pen(GRID_COLOR, 1))
                {
                    Point p;
                    for (int x = left; x < bounds.Right; x += GRID_SPACING)
                    {
                        p = StrokePointToPixel(graphics, new Recognizer.Point(x, top));
                        graphics.DrawLine(pen, p.X, 0, p.X, Height);
                    }

                    for (int y = top; y < bounds.Bottom; y += GRID_SPACING)
                    {
                        p = StrokePointToPixel(graphics, new Recognizer.Point(left, y));
                        graphics.DrawLine(pen, 0, p.Y, Width, p.Y);
                    }
                }
            }
        }

        private void DrawAnnotationPoints(Graphics graphics)
        {
            using (Brush brush = new SolidBrush(SelectedStrokeColor))
            {
                foreach (Point annotationPoint in annotationPoints)
                {
                    Point p = annotationPoint;
                    inkOverlay.Renderer.InkSpaceToPixel(graphics, ref p);
                    // The dot is centred on the point: it is offset by 4 / 2 = 2 pixels and is 4
                    // pixels across.
                    graphics.FillEllipse(brush, p.X - ANNOTATION_POINT_SIZE / 2, p.Y - ANNOTATION_POINT_SIZE / 2, ANNOTATION_POINT_SIZE, ANNOTATION_POINT_SIZE);
                }
            }
        }

        private void DrawAnnotationLines(Graphics graphics)
        {
            foreach (AnnotationLine line in annotationLines)
            {
                Point begin = line.Line.BeginPoint;
                Point end = line.Line.EndPoint;
                inkOverlay.Renderer.InkSpaceToPixel(graphics, ref begin);
                inkOverlay.Renderer.InkSpaceToPixel(graphics, ref end);
                using (Pen pen = new Pen(line.Color, ANNOTATION_LINE_WIDTH))
                {
                    graphics.DrawLine(pen, begin, end);
                }
            }
        }

        /// <summary>
        /// Control.MouseButtons reads the live button state, so the marker is drawn only while the
        /// middle button is held. The Refresh in MouseUp therefore erases it.
        /// </summary>
        private void DrawSelectedPixel(Graphics graphics)
        {
            if (Control.MouseButtons == MouseButtons.Middle)
            {
                using (Pen pen = new Pen(Color.Green))
                {
                    graphics.DrawRectangle(pen, selectedPixel.X - SELECTED_PIXEL_SIZE, selectedPixel.Y - SELECTED_PIXEL_SIZE, SELECTED_PIXEL_SIZE * 2, SELECTED_PIXEL_SIZE * 2);
                }
            }
        }

        /// <summary>
        /// Finds the ink point nearest the pixel and makes it the selection. NearestPoint gives a
        /// fractional index along the stroke, which is rounded (3.6 becomes 4; Math.Round sends 2.5
        /// to 2). The label shows the index, then the stored point if the map has one, then the raw
        /// ink coordinates when ShowOverlayCoords is set. Nothing happens when there is no ink.
        /// </summary>
        private void SelectPixel(int x, int y)
        {
            if (Ink.Strokes.Count > 0)
            {
                Point point = new Point(x, y);
                inkOverlay.Renderer.PixelToInkSpace(Handle, ref point);
                float pointIndex;
                Microsoft.Ink.Stroke mstroke = Ink.NearestPoint(point, out pointIndex);

                selectedPointIndex = (int)Math.Round(pointIndex);
                Point sp = mstroke.GetPoint(selectedPointIndex);

                Point prev = selectedPixel;
                selectedPixel = sp;
                inkOverlay.Renderer.InkSpaceToPixel(Handle, ref selectedPixel);

                selectedPixelCoordsLabel.Left = selectedPixel.X + SELECTED_PIXEL_SIZE + 1;
                selectedPixelCoordsLabel.Top = selectedPixel.Y + SELECTED_PIXEL_SIZE + 1;
                selectedPixelCoordsLabel.Text = string.Format("{0} ", selectedPointIndex);
                Recognizer.Stroke stroke;
                // A stroke drawn over normalized ink is stored with fewer points than the ink
                // stroke, so a late ink point may have no stored point.
                if (strokesMap.TryGetValue(mstroke.Id, out stroke) && selectedPointIndex < stroke.Points.Count)
                {
                    Recognizer.Point nsp = stroke.Points[selectedPointIndex];
                    selectedPixelCoordsLabel.Text += string.Format("[{0},{1}]", nsp.X, nsp.Y);
                }
                // This is a position in Strokes' dictionary order. It is -1 when the map has no
                // entry for this stroke, unless the map holds a null value.
                selectedStrokeIndex = Strokes.ToList().IndexOf(stroke);
                if (ShowOverlayCoords)
                {
                    selectedPixelCoordsLabel.Text += string.Format("\n[{0},{1}]", sp.X, sp.Y);
                }
                selectedPixelCoordsLabel.Show();
                
                // Only the box spanning the old and new markers is repainted. It is inflated by
                // SELECTED_PIXEL_SIZE + 1 so both 4-pixel squares are fully covered.
                int minX = Math.Min(selectedPixel.X, prev.X);
                int minY = Math.Min(selectedPixel.Y, prev.Y);
                int width = Math.Max(selectedPixel.X, prev.X) - minX;
                int height = Math.Max(selectedPixel.Y, prev.Y) - minY;
                Rectangle invalidRect = new Rectangle(minX, minY, width, height);
                invalidRect.Inflate(SELECTED_PIXEL_SIZE + 1, SELECTED_PIXEL_SIZE + 1);
                Invalidate(invalidRect);
            }
        }

        private void UnselectAllStrokes()
        {
            foreach (Microsoft.Ink.Stroke stroke in Ink.Strokes)
            {
                stroke.DrawingAttributes.Color = StrokeColor;
            }
        }

        /// <summary>
        /// Left by the last SelectPixel and read by DrawSelectedPixel and MouseUp; both indices
        /// start at 0.
        /// </summary>
        private int selectedStrokeIndex;
        private int selectedPointIndex;
        private Point selectedPixel;
        #endregion

        #region Events
        /// <summary>
        /// The overlay draws the ink itself. This handler draws annotations, then the grid over
        /// them, then the selection marker on top.
        /// </summary>
        private void InkInput_Paint(object sender, PaintEventArgs e)
        {
            DrawAnnotationPoints(e.Graphics);
            DrawAnnotationLines(e.Graphics);
            if (ShowGrid)
            {
                DrawGrid(e.Graphics);
            }
            DrawSelectedPixel(e.Graphics);
        }

        private void InkInput_MouseDown(object sender, MouseEventArgs e)
        {
            // In EntityMode without a click handler, a middle click still selects a point.
            if (this.EntityMode && null != InkOverlayClicked)
            {
                Point p = e.Location;
                inkOverlay.Renderer.PixelToInkSpace(this.Handle, ref p);
                InkOverlayClicked(p);
                return;
            }
            if (MouseButtons.Middle == e.Button)
            {
                SelectPixel(e.X, e.Y);
            }
        }

        private void InkInput_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.EntityMode && null != InkOverlayHovered)
            {
                Point p = e.Location;
                inkOverlay.Renderer.PixelToInkSpace(this.Handle, ref p);
                InkOverlayHovered(p);
                return;
            }

            // Dragging with the middle button keeps moving the selection to the nearest ink point.
            if (MouseButtons.Middle == e.Button)
            {
                SelectPixel(e.X, e.Y);
            }
        }

        private void InkInput_MouseUp(object sender, MouseEventArgs e)
        {
            // The early return checks for a hover handler, so with EntityMode on and a hover
            // handler attached, a middle release does nothing.
            if (this.EntityMode && null != InkOverlayHovered)
            {
                return;
            }
            if (e.Button == MouseButtons.Middle)
            {
                selectedPixelCoordsLabel.Hide();
                // The repaint runs after the button is up, so DrawSelectedPixel no longer draws
                // the marker.
                Refresh();
                // Reports whatever SelectPixel last stored, even if this press selected nothing.
                if (null != PointSelected)
                    PointSelected(selectedStrokeIndex, selectedPointIndex);
            }
        }

        private void InkOverlay_Stroke(object sender, InkCollectorStrokeEventArgs e)
        {
            // Strokes finished in any other editing mode get no map entry and raise no
            // StrokeAdded.
            if (EditingMode == InkOverlayEditingMode.Ink)
            {
                if(Canceled)
                {
                    Canceled = false;
                    return;
                }

                Recognizer.Stroke stroke = Recognizer.StrokesConversion.MicrosoftStrokeToStroke(e.Stroke);

                if (null != normalizationFilter)
                {
                    // The inverse filter maps new ink back into the coordinates given to
                    // ShowStrokes, and the distance filter can then drop points. So the stored
                    // stroke matches the shown strokes' space but may have fewer points than the
                    // ink stroke.
                    Recognizer.Filters.CompoundFilter cf = new Recognizer.Filters.CompoundFilter(normalizationFilter.CreateInverseFilter(), new Recognizer.Filters.DistanceFilter(1, Recognizer.Distance.ManhattanDistance.GetInstance()));
                    stroke = new Recognizer.Stroke(cf.Filter(stroke.Points));
                }
                // DateTime.Now.ToFileTime gives a UTC file time: 100-nanosecond ticks since 1601.
                stroke.TimeStamp = DateTime.Now.ToFileTime();
                if (this.StylusButtonPressed)
                {
                    // mode 1 marks a stroke drawn while SimpleStylus saw stylus button 0 held.
                    stroke.mode = 1;
                }

                // Dictionary.Add throws if the Id is already mapped.
                this.strokesMap.Add(e.Stroke.Id, stroke);
                if (StrokeAdded != null)
                {
                    StrokeAdded(stroke);
                }
            }
        }

        private void InkOverlay_StrokesDeleting(object sender, InkOverlayStrokesDeletingEventArgs e)
        {
            // Only erasing in Delete mode updates the map. Strokes removed in code, such as in
            // DeleteLastStroke or Clear, are handled there.
            if (InkOverlayEditingMode.Delete == EditingMode)
            {
                foreach (Microsoft.Ink.Stroke mstroke in e.StrokesToDelete)
                {
                    if (null != StrokeDeleted && strokesMap.ContainsKey(mstroke.Id))
                    {
                        // StrokeDeleted is raised before the entry is removed. A canceled stroke
                        // has no entry and is not reported.
                        StrokeDeleted(strokesMap[mstroke.Id]);
                    }
                    // Removing an Id that is not in the map does nothing.
                    strokesMap.Remove(mstroke.Id);
                }
            }
        }
        #endregion

        /// <summary>
        /// Reached only through an IDisposable reference, such as a using statement; Dispose on an
        /// InkInput-typed reference calls the base method directly. The overlay is disposed before
        /// the base disposal runs.
        /// </summary>
        void IDisposable.Dispose()
        {
            inkOverlay.Dispose();
            base.Dispose();
        }
    }
}
