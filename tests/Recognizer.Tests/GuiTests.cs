/*
 * Drives the Windows Forms front end by calling its mouse handlers and pressing its buttons, then
 * reads back files, lists, ink strokes and raised events. The main-form tests copy samples into a
 * temporary folder, then draw, erase, save, reload, import CSV and delete a diagram there. A
 * standalone ink control is checked for normalization, selection, point inspection, entity
 * hovering, stroke styling, annotation drawing, GIF export and cancellation. The last test covers
 * conversion to and from Microsoft.Ink strokes and the text recognizer's results on tiny inputs.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Ink;
using RecognizerGUI;
using Xunit;

namespace Recognizer.Tests
{
    public class GuiTests
    {
        static void Mouse(Control control, string handler, MouseButtons button, int x, int y)
        {
            // The protected OnMouseDown, OnMouseMove and OnMouseUp methods are invoked through
            // reflection on Control, so the control's own overrides and handlers run as for real
            // input, with a click count of 1 and a wheel delta of 0.
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        /// <summary>
        /// Drags the button over the pixels.
        /// </summary>
        static void Drag(Control control, MouseButtons button, params System.Drawing.Point[] pixels)
        {
            // At least one pixel is required; a single pixel gives a press and a release at one
            // spot with no moves, which the tests use as a click.
            Mouse(control, "OnMouseDown", button, pixels[0].X, pixels[0].Y);
            foreach (System.Drawing.Point p in pixels.Skip(1))
                Mouse(control, "OnMouseMove", button, p.X, p.Y);
            Mouse(control, "OnMouseUp", button, pixels.Last().X, pixels.Last().Y);
        }

        static void Click(Control control, string text)
        {
            // Single throws unless exactly one direct child button has this text, so a renamed or
            // duplicated button fails the test right here.
            control.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
        }

        static string CopyOfSamples()
        {
            string folder = Repo.NewTempFolder();
            // The folder is joined to file names by plain concatenation, here and in the tests
            // below, so its path must end with a directory separator.
            foreach (string file in Directory.GetFiles(Repo.Folder("flowchart"), "*.inkml"))
                File.Copy(file, folder + Path.GetFileName(file));
            return folder;
        }

        [Fact]
        public void StartShowsTheFolderAndSavesDrawnAndErasedStrokes()
        {
            string folder = CopyOfSamples();
            using (MainForm form = new MainForm(folder))
            {
                form.Show();
                DiagramList list = form.Controls.OfType<DiagramList>().Single();
                InkInput ink = form.Controls.OfType<InkInput>().Single();
                ComboBox editingMode = form.Controls.OfType<ComboBox>().Single();
                // The list shows every InkML file in the folder; the names are sorted so that the
                // directory listing order does not matter.
                Assert.Equal(new[] { "flowchart1", "flowchart2", "flowchart3", "flowchart4" }, list.Diagrams.Select(d => d.Name).OrderBy(n => n));

                list.SelectedIndex = list.Diagrams.ToList().FindIndex(d => d.Name == "flowchart2");
                Diagram diagram = list.SelectedDiagram;
                // Selecting a diagram puts its strokes on the ink surface, and GetStrokes must
                // give them back unchanged.
                Assert.Equal(diagram.Strokes, ink.GetStrokes());

                Recognizer.Stroke added = null;
                ink.StrokeAdded += s => added = s;
                // With the stylus button flag set, a drawn stroke is stored as text, with mode 1.
                ink.StylusButtonPressed = true;
                Drag(ink, MouseButtons.Left, new System.Drawing.Point(20, 20), new System.Drawing.Point(60, 40), new System.Drawing.Point(100, 20));
                Assert.Equal(1, added.mode);
                // Three pixels give a three-point stroke whose points all have pressure 128 and a
                // positive time stamp, and the same object is appended to the selected diagram's
                // stroke list.
                Assert.Equal(3, added.Length);
                Assert.True(added.TimeStamp > 0 && added.Points.All(p => p.P == 128));
                Assert.Same(added, diagram.Strokes.StrokesList.Last());

                Recognizer.Stroke deleted = null;
                ink.StrokeDeleted += s => deleted = s;
                editingMode.SelectedItem = InkOverlayEditingMode.Delete;
                // In Delete mode a single press on the stroke's middle pixel erases it and raises
                // StrokeDeleted with the same object that was added.
                Drag(ink, MouseButtons.Left, new System.Drawing.Point(60, 40));
                Assert.Same(added, deleted);
                editingMode.SelectedItem = InkOverlayEditingMode.Ink;
                Drag(ink, MouseButtons.Left, new System.Drawing.Point(20, 200), new System.Drawing.Point(150, 210));

                int count = diagram.Strokes.Count;
                Click(list, "Save All");
                Assert.Equal(count, Diagram.Load(folder + "flowchart2.inkml").Strokes.Count);
                // One stroke was added, one erased and another added, so the saved copy holds one
                // stroke more than the untouched sample.
                Assert.Equal(count - 1, Diagram.Load(Repo.Sample("flowchart", "flowchart2.inkml")).Strokes.Count);

                File.Delete(folder + "flowchart3.inkml");
                // Reload rescans the folder, so removing one of the four files leaves three
                // diagrams.
                Click(list, "Reload");
                Assert.Equal(3, list.Count);

                // Space-separated rows under a header line: stroke 0 gets two points and stroke 1
                // gets three, and the t column becomes each point's T.
                File.WriteAllText(folder + "drawn.csv", "id x y t p\n0 0 0 0 0\n0 100 0 10 0\n1 0 50 30 0\n1 100 50 40 0\n1 200 50 50 0\n");
                // After this call the list holds a single diagram, built from drawn.csv, the only
                // CSV file in the folder.
                list.LoadFolderCSV(folder);
                Assert.Equal(new[] { 2, 3 }, list.Diagrams.Single().Strokes.Select(s => s.Length));
                Assert.Equal(new long[] { 0, 10 }, list.Diagrams.Single().Strokes[0].Points.Select(p => p.T));
            }
        }

        [Fact]
        public void DeletingTheLastDiagramLeavesAnEmptyList()
        {
            string folder = Repo.NewTempFolder();
            File.Copy(Repo.Sample("flowchart", "flowchart2.inkml"), folder + "flowchart2.inkml");
            using (MainForm form = new MainForm(folder))
            {
                form.Show();
                DiagramList list = form.Controls.OfType<DiagramList>().Single();
                // answers Yes in the confirmation box once it is open
                Timer answer = new Timer() { Interval = 200, Enabled = true };
                // Each tick presses Yes on every open form other than the main one; the timer is
                // armed before the click so that it can answer while the confirmation box is open.
                answer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        box.Controls.OfType<Button>().Single(b => b.Text == "Yes").PerformClick();
                };
                Click(list, "Delete Selected");
                answer.Dispose();

                Assert.False(File.Exists(folder + "flowchart2.inkml"));
                Assert.Equal(0, list.Count);
            }
        }

        [Fact]
        public void InkSurfaceSelectsInspectsAndDrawsAnnotations()
        {
            using (Form form = new Form())
            {
                InkInput ink = new InkInput() { Dock = DockStyle.Fill };
                form.Controls.Add(ink);
                form.ClientSize = new Size(400, 300);
                form.Show();
                // Two strokes in ink coordinates, the second reaching (4000,4000), which sets the
                // extent that normalization has to fit.
                Strokes strokes = new Strokes(new Recognizer.Stroke(0, new[] { new Point(0, 0), new Point(1000, 0), new Point(1000, 1000) }), new Recognizer.Stroke(1, new[] { new Point(3000, 3000), new Point(4000, 4000) }));

                // Passing false shows the coordinates as given, and passing true scales them so
                // that the lowest point, on stroke 1, lands on the bottom edge of InkSize. In both
                // cases GetStrokes returns the strokes as passed in.
                ink.ShowStrokes(strokes, false);
                Assert.Equal(new System.Drawing.Point(1000, 0), ink.Ink.Strokes[0].GetPoint(1));
                ink.ShowStrokes(strokes, true);
                Assert.Equal(ink.InkSize.Height, ink.Ink.Strokes[1].GetPoint(1).Y);
                Assert.Equal(strokes, ink.GetStrokes());

                ink.EditingMode = InkOverlayEditingMode.Select;
                // The drag from pixel (0,0) to (80,80) selects stroke 0 alone.
                Drag(ink, MouseButtons.Left, new System.Drawing.Point(0, 0), new System.Drawing.Point(80, 80));
                Assert.Equal(new[] { strokes[0] }, ink.SelectedStrokes);

                int strokeIndex = -1, pointIndex = -1;
                ink.PointSelected += (s, p) => { strokeIndex = s; pointIndex = p; };
                // PointToPixel gives the screen position of point 2 of stroke 0, and a
                // middle-button press there reports that stroke and point index through
                // PointSelected.
                System.Drawing.Point corner = ink.PointToPixel(0, 2);
                Drag(ink, MouseButtons.Middle, corner);
                Assert.Equal(0, strokeIndex);
                Assert.Equal(2, pointIndex);

                System.Drawing.Point hovered = System.Drawing.Point.Empty, clicked = System.Drawing.Point.Empty;
                ink.EntityMode = true;
                ink.InkOverlayHovered += p => hovered = p;
                ink.InkOverlayClicked += p => clicked = p;
                // In entity mode hover and click report ink-space coordinates. Pixel (10,0)
                // converts to inkUnit, and the press at pixel (0,10) is expected as (0,
                // inkUnit.X), which holds only when both axes share one pixel-to-ink scale.
                Mouse(ink, "OnMouseMove", MouseButtons.None, 10, 0);
                Mouse(ink, "OnMouseDown", MouseButtons.Left, 0, 10);
                System.Drawing.Point inkUnit = new System.Drawing.Point(10, 0);
                ink.PixelToInkSpace(ref inkUnit);
                Assert.Equal(inkUnit, hovered);
                Assert.Equal(new System.Drawing.Point(0, inkUnit.X), clicked);
                ink.EntityMode = false;

                // Colour and thickness are applied to stroke 1 by index. Selecting it then
                // replaces its colour with SelectedStrokeColor, while the unselected stroke 0
                // shows StrokeColor.
                ink.ColorStrokes(new[] { 1 }, Color.Blue);
                ink.SetThicknessOfStrokes(new[] { 1 }, 100);
                ink.SetTransparencyOfStrokes(128);
                Assert.Equal(Color.Blue, ink.Ink.Strokes[1].DrawingAttributes.Color);
                Assert.Equal(100, ink.Ink.Strokes[1].DrawingAttributes.Width);
                ink.SelectStrokes(new[] { strokes[1] });
                Assert.Equal(ink.SelectedStrokeColor, ink.Ink.Strokes[1].DrawingAttributes.Color);
                Assert.Equal(ink.StrokeColor, ink.Ink.Strokes[0].DrawingAttributes.Color);

                ink.ShowGrid = true;
                ink.AnnotatePoints(new[] { new System.Drawing.Point(500, 500) });
                ink.AnnotateLine(new InkInput.AnnotationLine(0, 0, 4000, 4000, Color.Green));
                // The green annotation line is detected in the rendered bitmap as any pixel with
                // green above 60 and red and blue below 30.
                using (Bitmap screen = new Bitmap(ink.Width, ink.Height))
                {
                    ink.DrawToBitmap(screen, new Rectangle(0, 0, ink.Width, ink.Height));
                    Assert.Contains(Enumerable.Range(0, ink.Width * ink.Height).Select(i => screen.GetPixel(i % ink.Width, i / ink.Width)), c => c.G > 60 && c.R < 30 && c.B < 30);
                }
                ink.ClearAnnotations();

                string gif = Path.Combine(Repo.NewTempFolder(), "ink.gif");
                // SaveAsGif returns the size of the image it writes, which must match the file
                // read back.
                Size size = ink.SaveAsGif(gif);
                using (Image image = Image.FromFile(gif))
                    Assert.Equal(size, image.Size);
                Assert.True(size.Width > 10);

                // a stroke drawn over the normalized ink keeps fewer points than the ink stroke
                ink.EditingMode = InkOverlayEditingMode.Ink;
                System.Drawing.Point start = new System.Drawing.Point(300, 60);
                // The start pixel is sent three times, so the ink stroke has four points while the
                // stored stroke keeps two. A middle click on the end then reports point index 3,
                // an index into the ink stroke.
                Drag(ink, MouseButtons.Left, start, start, start, new System.Drawing.Point(380, 60));
                Assert.Equal(2, ink.GetStrokes().Last().Length);
                Drag(ink, MouseButtons.Middle, new System.Drawing.Point(380, 60));
                Assert.Equal(3, pointIndex);

                // a canceled stroke is not stored: selecting and erasing it hand on nothing
                ink.Canceled = true;
                Drag(ink, MouseButtons.Left, new System.Drawing.Point(300, 20), new System.Drawing.Point(380, 20));
                ink.EditingMode = InkOverlayEditingMode.Select;
                Drag(ink, MouseButtons.Left, new System.Drawing.Point(290, 10), new System.Drawing.Point(390, 30));
                Assert.Empty(ink.SelectedStrokes);
                Recognizer.Stroke deleted = null;
                ink.StrokeDeleted += s => deleted = s;
                ink.EditingMode = InkOverlayEditingMode.Delete;
                Drag(ink, MouseButtons.Left, new System.Drawing.Point(340, 20));
                Assert.Null(deleted);
                // The surface holds the two shown strokes plus the one drawn before cancelling,
                // but not the canceled one.
                Assert.Equal(3, ink.Ink.Strokes.Count);

                // DeleteLastStroke removes the drawn stroke, leaving the originals, and Clear then
                // empties both the ink and the strokes read back.
                ink.DeleteLastStroke();
                Assert.Equal(2, ink.Ink.Strokes.Count);
                Assert.Equal(strokes, ink.GetStrokes());
                ink.Clear();
                Assert.Equal(0, ink.Ink.Strokes.Count);
                Assert.Empty(ink.GetStrokes());
            }
        }

        [Fact]
        public void ConversionAndHandwritingRecognition()
        {
            Recognizer.Stroke stroke = new Recognizer.Stroke(new[] { new Point(10.7, 20), new Point(30, 40) });
            // Coordinates become integers by dropping the fraction, so 10.7 becomes 10 and
            // converting back gives (10,20), not the original value.
            Microsoft.Ink.Stroke converted = StrokesConversion.StrokeToMicrosoftStroke(stroke);
            Assert.Equal(new[] { new System.Drawing.Point(10, 20), new System.Drawing.Point(30, 40) }, converted.GetPoints());
            Microsoft.Ink.Strokes inkStrokes = StrokesConversion.StrokesToMicrosoftStrokes(new Strokes(stroke, stroke));
            Assert.Equal(2, StrokesConversion.MicrosoftStrokesToStrokes(inkStrokes).Count);
            Assert.Equal(new[] { new Point(10, 20), new Point(30, 40) }, StrokesConversion.MicrosoftStrokeToStroke(converted).Points);

            double confidence;
            // Two strokes give the string ?? with confidence 0.5, and no strokes give an empty
            // string with confidence 0.
            Assert.Equal("??", Recognizer.TextRecognizer.TextProcessor.RecognizeText(new Strokes(stroke, stroke), out confidence));
            Assert.Equal(0.5, confidence);
            Assert.Equal("", Recognizer.TextRecognizer.TextProcessor.RecognizeText(new Strokes(), out confidence));
            Assert.Equal(0, confidence);
        }
    }
}
