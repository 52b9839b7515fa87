/*
 * Shows the diagrams of a folder in a list beside an ink surface and keeps the chosen diagram's
 * strokes in step with what is drawn there. Picking a diagram sets shownDiagram and loads its
 * strokes into the surface; strokes then added or deleted on the surface are added to or removed
 * from that diagram. Until a diagram has been picked, strokes can be drawn but no diagram changes.
 * The mode box offers every value of InkOverlayEditingMode and passes the chosen one to the
 * surface.
 */
using System;
using System.Windows.Forms;
using Recognizer;

namespace RecognizerGUI
{
    /// <summary>
    /// The diagrams of a folder beside an ink surface that shows the chosen one; strokes drawn or
    /// erased there change that diagram.
    /// </summary>
    public class MainForm : Form
    {
        private DiagramList diagramList = new DiagramList();
        private InkInput inkInput = new InkInput();
        private ComboBox editingMode = new ComboBox();
        private Diagram shownDiagram;

        public MainForm(string folder)
        {
            Text = "Recognizer";
            ClientSize = new System.Drawing.Size(900, 600);
            diagramList.Dock = DockStyle.Left;
            inkInput.Dock = DockStyle.Fill;
            inkInput.StrokesPadding = 5;
            // Ink draws, Delete erases the clicked stroke, Select selects the strokes in a dragged
            // box.
            editingMode.Dock = DockStyle.Top;
            editingMode.DropDownStyle = ComboBoxStyle.DropDownList;
            editingMode.DataSource = Enum.GetValues(typeof(Microsoft.Ink.InkOverlayEditingMode));
            editingMode.SelectedIndexChanged += editingMode_SelectedIndexChanged;
            // Docked controls are laid out from the last added back to the first, so the list
            // takes the left edge, the mode box the top of what remains and the ink surface fills
            // the rest; adding inkInput last would let it fill the whole form.
            Controls.Add(inkInput);
            Controls.Add(editingMode);
            Controls.Add(diagramList);

            diagramList.SelectedDiagramChanged += diagramList_SelectedDiagramChanged;
            inkInput.StrokeAdded += inkInput_StrokeAdded;
            inkInput.StrokeDeleted += inkInput_StrokeDeleted;

            // Without a folder the form starts with an empty list.
            if (folder != null)
                diagramList.LoadFolder(folder);
        }

        private void diagramList_SelectedDiagramChanged(Diagram diagram)
        {
            shownDiagram = diagram;
            inkInput.ShowStrokes(diagram.Strokes, true);
        }

        private void editingMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is one of the boxed enum values from Enum.GetValues, so the cast always
            // matches.
            inkInput.EditingMode = (Microsoft.Ink.InkOverlayEditingMode)editingMode.SelectedItem;
        }

        private void inkInput_StrokeAdded(Stroke stroke)
        {
            if (shownDiagram != null)
                shownDiagram.Strokes.AddStroke(stroke);
        }

        private void inkInput_StrokeDeleted(Stroke stroke)
        {
            if (shownDiagram != null)
                shownDiagram.Strokes.RemoveStroke(stroke);
        }
    }
}
