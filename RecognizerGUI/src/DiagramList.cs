/*
 * A WinForms user control that loads a folder of diagram files into a list box, lets the user
 * open, reload, save and delete them, and reports the chosen diagram through
 * SelectedDiagramChanged. LoadFolder reads .inkml files and LoadFolderCSV builds diagrams from
 * .csv point rows; both record the folder, build a fresh diagrams list and bind it as the list
 * box's DataSource. The buttons then act on that stored folder and list, and the selection
 * properties read straight from the list box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using System.IO;
using Recognizer; 

namespace RecognizerGUI
{
    public class DiagramList: UserControl
    {
        /// <summary>
        /// Subscribers receive the diagram at the list box's current index.
        /// </summary>
        public delegate void SelectedDiagramChangedEventHandler(Diagram diagram);

        private IContainer components;
        private ListBox listBoxDiagrams;
        private Button buttonSave;
        private Button buttonDelete;
        private Button buttonReload;
        private Button buttonOpen;

        /// <summary>
        /// Replaced by a new list on each load and bound as the list box's DataSource, so list box
        /// index i is diagrams[i].
        /// </summary>
        private List<Diagram> diagrams = new List<Diagram>();

        /// <summary>
        /// Directory of the most recent load; Reload, Save All and Delete Selected all use it.
        /// </summary>
        private string folder;

        public DiagramList()
        {
            InitializeComponent();

            listBoxDiagrams.SelectedIndexChanged += listBoxDiagrams_SelectedIndexChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.listBoxDiagrams = new ListBox();
            this.buttonSave = new Button();
            this.buttonDelete = new Button();
            this.buttonReload = new Button();
            this.buttonOpen = new Button();
            this.SuspendLayout();
            // 
            // listBoxDiagrams
            // 
            this.listBoxDiagrams.FormattingEnabled = true;
            this.listBoxDiagrams.Location = new System.Drawing.Point(4, 4);
            this.listBoxDiagrams.Name = "listBoxDiagrams";
            this.listBoxDiagrams.Size = new System.Drawing.Size(193, 329);
            this.listBoxDiagrams.TabIndex = 0;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(4, 374);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(95, 23);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save All";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(102, 374);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(95, 23);
            this.buttonDelete.TabIndex = 2;
            this.buttonDelete.Text = "Delete Selected";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            // 
            // buttonReload
            // 
            this.buttonReload.Location = new System.Drawing.Point(102, 345);
            this.buttonReload.Name = "buttonReload";
            this.buttonReload.Size = new System.Drawing.Size(95, 23);
            this.buttonReload.TabIndex = 4;
            this.buttonReload.Text = "Reload";
            this.buttonReload.UseVisualStyleBackColor = true;
            this.buttonReload.Click += new EventHandler(this.buttonReload_Click);
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new System.Drawing.Point(4, 345);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(95, 23);
            this.buttonOpen.TabIndex = 3;
            this.buttonOpen.Text = "Open Folder";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new EventHandler(this.buttonOpen_Click);
            // 
            // DiagramList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.buttonReload);
            this.Controls.Add(this.buttonOpen);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.listBoxDiagrams);
            this.Name = "DiagramList";
            this.Size = new System.Drawing.Size(200, 400);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Returns the current list instance, and a later load replaces it, so a reference kept by
        /// a caller does not follow reloads.
        /// </summary>
        public IList<Diagram> Diagrams { get { return diagrams; } }

        public int Count { get { return diagrams.Count; } }

        public Diagram SelectedDiagram
        {
            // Null when nothing is selected; with several selected, the first in the list box's
            // selection order.
            get { return SelectedDiagrams.FirstOrDefault(); }
            set
            {
                // Clearing first leaves the given diagram as the only selection.
                listBoxDiagrams.SelectedItems.Clear();
                listBoxDiagrams.SelectedItem = value;
            }
        }

        public int SelectedIndex
        {
            get { return listBoxDiagrams.SelectedIndex; }
            set
            {
                // Out-of-range values such as -1 or Count leave nothing selected once the clear
                // has run.
                listBoxDiagrams.SelectedIndices.Clear();
                if (0 <= value && value < Count)
                {
                    listBoxDiagrams.SelectedIndex = value;
                }
            }
        }

        public IEnumerable<Diagram> SelectedDiagrams { 
            get {
                // The cast to Diagram holds because the bound data source is a List<Diagram>.
                foreach (Diagram diagram in listBoxDiagrams.SelectedItems)
                {
                    yield return diagram;
                }
            } 
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowNewFolderButton = false;
            var result = folderBrowserDialog.ShowDialog(this);
            string path = folderBrowserDialog.SelectedPath;
            // SelectedPath is read before Dispose so it is still available afterwards.
            folderBrowserDialog.Dispose();
            if (result != DialogResult.OK)
            {
                return;
            }

            // A cancelled dialog or a blank path leaves the current folder and list untouched.
            if (path == null || path.Trim().Length == 0)
            {
                return;
            }

            LoadFolder(path);
        }

        private void buttonReload_Click(object sender, EventArgs e)
        {
            // Reload does nothing until a folder has been loaded.
            if (folder != null && folder != "")
            {
                LoadFolder(folder);
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < diagrams.Count; i++)
            {
                diagrams[i].Save(folder, true, true);
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            switch (MessageBox.Show("Do you want to delete this diagram file?", "Delete Diagram", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                case DialogResult.Yes:
                    // Guards against no selection (-1) or an index past the end of the list.
                    if (listBoxDiagrams.SelectedIndex < 0 || listBoxDiagrams.SelectedIndex >= diagrams.Count)
                    {
                        break;
                    }
                    Diagram diagram = diagrams[listBoxDiagrams.SelectedIndex];
                    // The file name is rebuilt as Name plus ".inkml", so a diagram from
                    // LoadFolderCSV maps to an .inkml file of the same base name, not to its .csv.
                    FileInfo f = new FileInfo(Path.Combine(folder, diagram.Name + ".inkml"));

                    try
                    {
                        f.Delete();
                    }
                    catch (Exception ex)
                    {
                        // On failure the error is shown and the list is not reloaded.
                        MessageBox.Show(ex.Message);
                        break;
                    }
                    // Reloading rebuilds the list from disk so the deleted file no longer appears.
                    LoadFolder(folder);
                    break;
                case DialogResult.No:
                    break;
            }
        }

        private void listBoxDiagrams_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Falls back to the first item so subscribers always receive a diagram; an empty list
            // has none to hand on. This assignment raises this handler again with index 0.
            if (listBoxDiagrams.SelectedIndex == -1)
            {
                if (listBoxDiagrams.Items.Count == 0)
                    return;
                listBoxDiagrams.SelectedIndex = 0;
            }

            if (SelectedDiagramChanged != null)
            {
                SelectedDiagramChanged(diagrams[listBoxDiagrams.SelectedIndex]);
            }
        }

        public event SelectedDiagramChangedEventHandler SelectedDiagramChanged;

        public void LoadFolder(string directoryPath)
        {
            folder = directoryPath;

            // A fresh list is started before loading, so if Diagram.Load throws, Diagrams holds
            // only the files read so far.
            diagrams = new List<Diagram>();

            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            // A missing directory makes GetFiles throw before the list is rebound.
            FileInfo[] files = directory.GetFiles("*.inkml");
            foreach (FileInfo file in files)
            {
                Diagram d = Diagram.Load(file.FullName);
                diagrams.Add(d);
            }

            // Binding the fresh list makes the ListBox show the reloaded contents; rebinding the
            // same instance cleared to empty would leave the ListBox at its old position.
            listBoxDiagrams.DataSource = null;
            listBoxDiagrams.DataSource = diagrams;
        }

        public void LoadFolderCSV(string directoryPath)
        {
            folder = directoryPath;

            diagrams = new List<Diagram>();

            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            FileInfo[] files = directory.GetFiles("*.csv");
            foreach (FileInfo file in files)
            {
                // Each file is a header line followed by rows of five space-separated integer
                // fields: stroke ID, x, y, time, and a fifth that is not read.
                string[] lines = File.ReadAllLines(file.FullName);
                var strokes = new Strokes();
                Stroke stroke = null;
                List<Point> pts = null;
                // Holds the Id of the stroke being collected; starting at -1 makes the first data
                // row open stroke 0.
                int strokeCount = -1;
                for (int i = 1; i < lines.Length; i++) // skip header line
                {
                    var line = lines[i];
                    var words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Rows that do not split into exactly five fields, including blank lines, are
                    // skipped.
                    if (words.Length == 5)
                    {
                        int strokeID = int.Parse(words[0]);
                        int x = int.Parse(words[1]);
                        int y = int.Parse(words[2]);
                        int t = int.Parse(words[3]);
                        // A higher ID closes the current stroke and opens the next. For IDs 0, 0,
                        // 1 the first row opens stroke 0, the second adds to it, and the third
                        // stores stroke 0 with two points and opens stroke 1. A jump such as 0 to
                        // 3 still advances strokeCount by one, and a lower ID appends to the
                        // current stroke.
                        if (strokeID > strokeCount)
                        {
                            if (pts != null)
                            {
                                stroke = new Stroke(pts);
                                stroke.Id = strokeCount;
                                strokes.AddStroke(stroke);
                            }
                            pts = new List<Point>();
                            strokeCount++;
                        }
                        pts.Add(new Point(x, y, t));
                    }
                }
                // Flushes the last open stroke; a file with no five-field rows yields a diagram
                // with no strokes.
                if (pts != null)
                {
                    stroke = new Stroke(pts);
                    stroke.Id = strokeCount;
                    strokes.AddStroke(stroke);
                }
                // The diagram is named after the file without its extension.
                Diagram d = new Diagram(Path.GetFileNameWithoutExtension(file.Name), strokes);
                diagrams.Add(d);
            }

            // Rebinding shows the new list, as in LoadFolder.
            listBoxDiagrams.DataSource = null;
            listBoxDiagrams.DataSource = diagrams;
        }
    }
}
