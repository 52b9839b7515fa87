/*
 * Draws a recognised Diagram as a Visio page and returns it as a bitmap. GetImageRepre and
 * GetImageRepreFA each open their own template and stencil and fetch a simplified list of shapes,
 * connections and labels from the Diagram. Each drops the first shape at (1, 1) and the rest on a
 * grid relative to it, glues one connector per connection and sets label text. The page is then
 * exported to a PNG file and loaded back. Both share the visapp instance: a hidden call quits it
 * and clears the field, and the next call starts a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Visio = Microsoft.Office.Interop.Visio;
using System.Drawing.Imaging;



namespace Recognizer
{
    public class VisioWriter
    {

        private Microsoft.Office.Interop.Visio.Application visapp;
        /// <summary>
        /// masters maps the strings found in Diagram.Shape.type, plus "arrow" for connectors, to
        /// stencil masters; each drawing call rebuilds it from the stencil it opens.
        /// </summary>
        private Dictionary<string, Visio.Master> masters;

        /// <summary>
        /// Ready is false after a hidden drawing call has quit Visio, until the next drawing call
        /// starts a new instance.
        /// </summary>
        public bool Ready
        {
            get { return visapp != null; }
        }

        public VisioWriter()
        {
            
            visapp = new Visio.Application();
        }

        public System.Drawing.Bitmap GetImageRepre(Diagram diagram, int runs, bool visible, int version)
        {
            List<Diagram.Shape> simple_db_shapes;
            List<Diagram.Connection> simple_db_connections;
            List<Diagram.Label> simple_db_labels;
            // version 1 selects GetSimpleRepresentation; any other value selects
            // GetSimpleRepresentation2.
            if (version == 1)
            {
                diagram.GetSimpleRepresentation(out simple_db_shapes, out simple_db_connections, out simple_db_labels);
            }
            else
            {
                diagram.GetSimpleRepresentation2(out simple_db_shapes, out simple_db_connections, out simple_db_labels);
            }

            // An empty shape list returns null before Visio is touched, so no document is opened.
            if (simple_db_shapes.Count == 0)
            {
                return null;
            }

            Dictionary<int, Visio.Shape> shapes = new Dictionary<int, Visio.Shape>();
            Dictionary<int, Visio.Shape> arrows = new Dictionary<int, Visio.Shape>();

            // An instance quit by an earlier hidden call is replaced by a new one.
            if (visapp == null)
            {
                visapp = new Visio.Application();
            }
            if (!visible)
            {
                visapp.Visible = false;
            }
            // The template creates the document whose active page receives the drawing; the
            // stencil is then opened docked and minimized to supply the masters.
            visapp.Documents.Add("BASFLO_U.VSTX");
            Visio.Page page = visapp.ActivePage;
            // The two open flags are combined into one short so the stencil opens docked and
            // minimized.
            short FstDocAll = (short)(Visio.VisOpenSaveArgs.visOpenDocked | Visio.VisOpenSaveArgs.visOpenMinimized);
            Visio.Document document = visapp.Documents.OpenEx("BASFLO_U.VSSX", FstDocAll);
            masters = new Dictionary<string, Visio.Master>();
            masters.Add("arrow", document.Masters["Dynamic connector"]);
            masters.Add("connection", document.Masters["On-page reference"]);
            masters.Add("data", document.Masters["Data"]);
            masters.Add("decision", document.Masters["Decision"]);
            masters.Add("process", document.Masters["Process"]);
            // Every node.type must be one of these keys, or the masters lookup for page.Drop
            // throws KeyNotFoundException.
            masters.Add("terminator", document.Masters["Start/End"]);

            int x = 0, y = 0;
            List<int> w_list = new List<int>(), h_list = new List<int>();
            // The median width and height of every shape except the first become the grid step.
            // With a single shape the lists stay empty and no step is needed.
            for (int i=1; i<simple_db_shapes.Count; i++)//do not take the first shape (terminator)
            {
                w_list.Add(simple_db_shapes[i].w);
                h_list.Add(simple_db_shapes[i].h);
            }
            w_list.Sort();
            h_list.Sort();
            // Index Count / 2 picks the upper median for an even count: widths 30, 40, 50, 60 give
            // 50.
            x = w_list.Count > 0 ? w_list[w_list.Count / 2] : 0;
            y = h_list.Count > 0 ? h_list[h_list.Count / 2] : 0;
            // The height step is three quarters of the median height, so 40 becomes 30.
            y = (int)((y/4.0)*3.0);

            int X0 = 1;
            int Y0 = 1;
            int XN0 = -1;
            int YN0 = -1;
            Visio.Shape shape;
            // The first shape is the layout origin: it goes to (1, 1), and every other shape is
            // placed by its offset from this shape's recognised position.
            Diagram.Shape node = simple_db_shapes[0];//terminator

            XN0 = node.x;
            YN0 = node.y;
            shape = page.Drop(masters[node.type], X0, Y0);
            shapes.Add(node.id, shape);

            for (int i = 1; i < simple_db_shapes.Count; i ++)
            {

                node = simple_db_shapes[i];

                int dx = node.x - XN0;
                int dy = Math.Abs(node.y - YN0);

                // Offsets are whole grid steps truncated toward zero: with x = 50 and y = 30, a
                // shape 120 right and 70 away vertically lands at (1 + 2 * 1.5, 1 + 2 * 0.5) = (4,
                // 2). Because dy is absolute, offsets of 70 and -70 give the same page row.
                int rx = dx / x;
                int ry = dy / y;

                shape = page.Drop(masters[node.type], X0 + rx * 1.5, Y0 + ry * 0.5);
                // Node ids must be unique, since Dictionary.Add throws on a duplicate key.
                shapes.Add(node.id, shape);
            }

            for (int i = 0; i < simple_db_connections.Count; i ++)
            {
                Diagram.Connection arrow = simple_db_connections[i];

                // Each connector is dropped at the origin and then positioned by gluing its begin
                // and end to the connection-point cells named cpf and cpt on its source and target
                // shapes.
                Visio.Shape shape2 = page.Drop(masters["arrow"], 0.0, 0.0);

                Visio.Cell begin = shape2.Cells["BeginX"];
                Visio.Cell end = shape2.Cells["EndX"];

                begin.GlueTo(shapes[arrow.from].Cells[arrow.cpf]);
                end.GlueTo(shapes[arrow.to].Cells[arrow.cpt]);

                arrows.Add(arrow.id, shape2);
            }

            for (int i = 0; i < simple_db_labels.Count; i ++)
            {
                Diagram.Label l = simple_db_labels[i];

                // A symbol label sets the text of the shape with id bind, a connection label the
                // text of the connector with that id; labels of any other type are ignored.
                if (l.type == Diagram.Label.LABEL_TEXT_SYMBOL)
                {
                    shape = shapes[l.bind];

                    shape.Text = l.text;
                }
                if (l.type == Diagram.Label.LABEL_TEXT_CONNECTION)
                {

                    shape = arrows[l.bind];

                    shape.Text = l.text;
                }
            }


            // The file name includes runs, so calls with different runs values write separate
            // images.
            page.Export("C:\\visidiag" + runs + ".png");

            System.Drawing.Bitmap bmp;
            bmp = new System.Drawing.Bitmap("C:\\visidiag" + runs + ".png");

            // Visio is only quit when hidden; a later call on this object starts a new instance.
            if (!visible)
            {
                visapp.Quit();
                visapp = null;
            }

            return bmp;
        }


        /// <summary>
        /// Builds a fixed two-shape sample page with two connectors and exports it; the recognized
        /// diagram is not used. It quits the running Visio instance and replaces visapp with a new
        /// one.
        /// </summary>
        public void SaveDiagram()
        {
            if (visapp != null)
            {
                visapp.Quit();
            }
            visapp = new Microsoft.Office.Interop.Visio.Application();
            visapp.Documents.Add("BASFLO_U.VSTX");
            Visio.Page page = visapp.ActivePage;
            short FstDocAll = (short)(Visio.VisOpenSaveArgs.visOpenDocked | Visio.VisOpenSaveArgs.visOpenMinimized);
            Visio.Document document = visapp.Documents.OpenEx("BASFLO_U.VSSX", FstDocAll);
            Array names;
            // GetNames fills names with the names of the stencil's masters.
            document.Masters.GetNames(out names);

            Visio.Master process = document.Masters["Process"];
            Visio.Master terminator = document.Masters["Start/End"];
            Visio.Master conector = document.Masters["Dynamic connector"];

            Visio.Shape s1 = page.Drop(process, 2, 2);
            Visio.Shape s2 = page.Drop(terminator, 2, 4);
            s2.Text = "Terminator 1";

            Visio.Shape conector_1 = page.Drop(conector, 0.0, 0.0);
            Visio.Cell begin_1 = conector_1.Cells["BeginX"];
            Visio.Cell end_1 = conector_1.Cells["EndX"];

            // The first connector runs from the bottom of the terminator to the top of the process
            // shape, and the second joins their left sides.
            begin_1.GlueTo(s2.Cells["AlignBottom"]);
            end_1.GlueTo(s1.Cells["AlignTop"]);

            Visio.Shape conector_2 = page.Drop(conector, 0.0, 0.0);
            Visio.Cell begin_2 = conector_2.Cells["BeginX"];
            Visio.Cell end_2 = conector_2.Cells["EndX"];

            begin_2.GlueTo(s2.Cells["AlignLeft"]);
            end_2.GlueTo(s1.Cells["AlignLeft"]);

            page.Export("C:\\visidiag.png");
        }




        /// <summary>
        /// Same pipeline as GetImageRepre, applied to the Diagram's GetSimpleRepresentationFA
        /// output with its own template, stencil, masters and output file name.
        /// </summary>
        public System.Drawing.Bitmap GetImageRepreFA(Diagram diagram, int runs, bool visible)
        {
            List<Diagram.Shape> simple_db_shapes;
            List<Diagram.Connection> simple_db_connections;
            List<Diagram.Label> simple_db_labels;

            diagram.GetSimpleRepresentationFA(out simple_db_shapes, out simple_db_connections, out simple_db_labels);

            if (simple_db_shapes.Count == 0)
            {
                return null;
            }

            Dictionary<int, Visio.Shape> shapes = new Dictionary<int, Visio.Shape>();
            Dictionary<int, Visio.Shape> arrows = new Dictionary<int, Visio.Shape>();

            // An instance quit by an earlier hidden call is replaced by a new one.
            if (visapp == null)
            {
                visapp = new Visio.Application();
            }
            if (!visible)
            {
                visapp.Visible = false;
            }
            visapp.Documents.Add("DATFLO_U.VSTX");
            Visio.Page page = visapp.ActivePage;
            short FstDocAll = (short)(Visio.VisOpenSaveArgs.visOpenDocked | Visio.VisOpenSaveArgs.visOpenMinimized);
            Visio.Document document = visapp.Documents.OpenEx("DATFLO_U.VSSX", FstDocAll);
            masters = new Dictionary<string, Visio.Master>();
            masters.Add("arrow", document.Masters["Center to center 1"]);
            masters.Add("state", document.Masters["State"]);
            // Shape types in this representation must be "state" or "final_state" to find a
            // master.
            masters.Add("final_state", document.Masters["Stop state"]);

            int x = 0, y = 0;
            List<int> w_list = new List<int>(), h_list = new List<int>();
            for (int i = 1; i < simple_db_shapes.Count; i++)//do not take the first shape (terminator)
            {
                w_list.Add(simple_db_shapes[i].w);
                h_list.Add(simple_db_shapes[i].h);
            }
            w_list.Sort();
            h_list.Sort();
            // The grid steps are computed as in GetImageRepre: the upper median width and three
            // quarters of the upper median height.
            x = w_list.Count > 0 ? w_list[w_list.Count / 2] : 0;
            y = h_list.Count > 0 ? h_list[h_list.Count / 2] : 0;
            y = (int)((y / 4.0) * 3.0);



            int X0 = 1;
            int Y0 = 1;
            int XN0 = -1;
            int YN0 = -1;
            Visio.Shape shape;

            Diagram.Shape node = simple_db_shapes[0];//terminator
            XN0 = node.x; YN0 = node.y;
            shape = page.Drop(masters[node.type], X0, Y0);
            shapes.Add(node.id, shape);


            for (int i = 1; i < simple_db_shapes.Count; i++)
            {

                node = simple_db_shapes[i];

                int dx = node.x - XN0;
                int dy = Math.Abs(node.y - YN0);

                int rx = dx / x;
                int ry = dy / y;

                shape = page.Drop(masters[node.type], X0 + rx * 1.5, Y0 + ry * 0.5);
                shapes.Add(node.id, shape);
            }


            for (int i = 0; i < simple_db_connections.Count; i++)
            {
                Diagram.Connection arrow = simple_db_connections[i];

                Visio.Shape shape2 = page.Drop(masters["arrow"], 0.0, 0.0);

                Visio.Cell begin = shape2.Cells["BeginX"];
                Visio.Cell end = shape2.Cells["EndX"];

                // A connection whose cpf is null keeps its begin point unglued at the drop
                // position, while its end is still glued to the target shape.
                if(arrow.cpf != null)
                {
                    begin.GlueTo(shapes[arrow.from].Cells[arrow.cpf]);
                }
                end.GlueTo(shapes[arrow.to].Cells[arrow.cpt]);

                arrows.Add(arrow.id, shape2);
            }

            for (int i = 0; i < simple_db_labels.Count; i++)
            {
                Diagram.Label l = simple_db_labels[i];

                if (l.type == Diagram.Label.LABEL_TEXT_SYMBOL)
                {
                    shape = shapes[l.bind];

                    shape.Text = l.text;
                }
                if (l.type == Diagram.Label.LABEL_TEXT_CONNECTION)
                {

                    shape = arrows[l.bind];

                    shape.Text = l.text;
                }
            }


            page.Export("C:\\visidiagFA_" + runs + ".png");

            System.Drawing.Bitmap bmp;
            bmp = new System.Drawing.Bitmap("C:\\visidiagFA_" + runs + ".png");

            if (!visible)
            {
                visapp.Quit();
                visapp = null;
            }

            return bmp;
        }

        

    }
}
