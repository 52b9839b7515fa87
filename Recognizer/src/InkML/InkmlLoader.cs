/*
 * Reads and writes handwriting data in an InkML-style XML layout. trace elements hold stroke
 * points, traceGroup elements gather trace references into annotated symbols, and symbolGroup
 * elements tie symbols into relations. Loading runs in layers. LoadStrokes turns traces into
 * Strokes. The symbol loaders resolve traceView references against that collection by index.
 * LoadRelations resolves symbolView references against a symbol list by index, so each layer
 * depends on the order produced by the one before. The Save methods write the same names back so
 * files round-trip through the loaders, and several training loaders add "nothing" symbols for
 * nearby stroke combinations that match no annotated symbol. Most public methods switch the
 * calling thread to the en-US culture, so numbers format and parse with a period as the decimal
 * separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Recognizer.HoP;
using Recognizer.StrokesFilters;
using System.Drawing;
using System.Threading;
using System.Globalization;
using Recognizer.DiagramEntities;
using InkML;

namespace Recognizer.InkML
{
    /// <summary>
    /// Holds no fields beyond constant names. The only shared state it touches is the calling
    /// thread's culture, which most public methods set to en-US and leave that way after they
    /// return, so other number formatting on that thread is affected too.
    /// </summary>
    public static class InkmlLoader
    {

        /// <summary>
        /// Element and attribute names used by both the writers and the readers. Renaming one
        /// changes what is written and what is searched for at the same time, so files saved under
        /// the old names stop loading. TYPE_ATTRIBUTE also serves as a literal value test in
        /// LoadStrokesIAMonDo.
        /// </summary>
        static string
                TRACE_ELEMENT = "trace",
                ID_ATTRIBUTE = "id",
                TIMESTAMP_ATTRIBUTE = "timeStamp",
                GROUP_ELEMENT = "traceGroup",
                ANNOTATION_ELEMENT = "annotation",
                TRACE_INDEX_ELEMENT = "traceView",
                TRACE_INDEX_ATTRIBUTE = "traceDataRef",
                TYPE_ATTRIBUTE = "type";


        #region parsing
        /// <summary>
        /// Reads the file and parses its traces with default ParsingParameters through the
        /// XmlDocument overload chain.
        /// </summary>
        public static Strokes LoadStrokes(string filePath)
        {
            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);

            return LoadStrokes(doc);
        }

        /// <summary>
        /// Same as the path overload above, but with caller-supplied separators; a null parameters
        /// object is replaced by defaults in the document overload.
        /// </summary>
        public static Strokes LoadStrokes(string filePath, ParsingParameters parameters)
        {
            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);

            return LoadStrokes(doc, parameters);
        }

        /// <summary>
        /// Passes null so the main overload substitutes a default ParsingParameters instance.
        /// </summary>
        public static Strokes LoadStrokes(XmlDocument document)
        {
            return LoadStrokes(document, null);
        }

        /// <summary>
        /// Returns before allocating parameters when there is nothing to write, then writes with
        /// the default separators.
        /// </summary>
        public static void SaveStrokes(XmlElement parent, Strokes strokes)
        {
            if (strokes == null || strokes.Count == 0) { return; }

            SaveStrokes(parent, strokes, new ParsingParameters());
        }

        /// <summary>
        /// Appends one trace element per stroke to parent. The id attribute is the stroke's list
        /// position rather than its Id, so a later LoadStrokes gives Ids 0..Count-1 in list order.
        /// Timestamp, color, width and height are copied from the stroke and read back by
        /// LoadStrokes. parameters is used without a null check; the two-argument overload supplies
        /// a default.
        /// </summary>
        public static void SaveStrokes(XmlElement parent, Strokes strokes, ParsingParameters parameters)
        {
            if (strokes == null || strokes.Count == 0) { return; }
            // en-US makes the ToString calls below emit a period as decimal separator, matching
            // the culture the loaders parse with; the setting stays on this thread after the
            // method returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            long globalTime = 0;

            for (int i = 0; i < strokes.Count; i++)
            {
                XmlElement strokeElement = XmlUtils.AppendTextElement(parent, TRACE_ELEMENT, "");
                strokeElement.SetAttribute(ID_ATTRIBUTE, i.ToString());
                strokeElement.SetAttribute(TIMESTAMP_ATTRIBUTE, strokes[i].TimeStamp.ToString());
                strokeElement.SetAttribute("color",strokes[i].TraceColor);
                strokeElement.SetAttribute("width", strokes[i].TraceWidth.ToString());
                strokeElement.SetAttribute("height", strokes[i].TraceHeight.ToString());

                // Trace text layout: a leading newline, then each point as X, Y, T and P joined by
                // the first coordinate separator, with points joined by the first point separator
                // plus a space. With separators ',' and ';', points (1,2,0,5) and (3,4,10,6)
                // become a newline, then '1,2,0,5; 3,4,10,6', then a newline.
                strokeElement.InnerText += "\n";

                for (int j = 0; j < strokes[i].Length; j++)
                {
                    strokeElement.InnerText += strokes[i][j].X.ToString()
                        + parameters.CoordinatesSeparator[0] + strokes[i][j].Y +
                            parameters.CoordinatesSeparator[0] + strokes[i][j].T
                            + parameters.CoordinatesSeparator[0] + strokes[i][j].P;

                    // The last point gets the closing newline instead of a separator. The loader's
                    // RemoveEmptyEntries split and the number parsers' tolerance of leading and
                    // trailing whitespace handle these newlines and the extra space.
                    if (j != (strokes[i].Length - 1))
                        strokeElement.InnerText += parameters.PointsSeparator[0] + " ";
                    else
                    {
                        strokeElement.InnerText += "\n";
                        globalTime += strokes[i][j].T;
                    }
                }
            }
        }

        /// <summary>
        /// Writes traces in the same text layout as SaveStrokes, with three differences. It writes
        /// no color or size attributes. The timestamp is computed from the strokes themselves.
        /// Strokes with any pressure above 255 are scaled down first. A null parameters object is
        /// replaced by defaults here.
        /// </summary>
        public static void ExportStrokes(XmlElement parent, Strokes strokes, ParsingParameters parameters=null)
        {
            if (strokes == null || strokes.Count == 0) { return; }
            if(parameters==null) parameters=new ParsingParameters();
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            long globalTime = 0;

            for (int i = 0; i < strokes.Count; i++)
            {
                // One point with pressure above 255 is enough to rescale the whole stroke; the
                // scan stops at the first such point.
                bool error = false;
                for (int j = 0; j < strokes[i].Length; j++)
                {
                    Point p = strokes[i][j];
                    if (p.P > 255)
                    {
                        error = true;
                        break;
                    }
                }
                // Every point's pressure in the flagged stroke is divided by 128 and written back
                // into the stroke, so the caller's strokes change as well as the output. A
                // pressure of 512 becomes 4.
                if (error)
                {
                    for (int j = 0; j < strokes[i].Length; j++)
                    {
                        var p = strokes[i][j];
                        p.P /= 128;
                        strokes[i][j] = p;
                    }
                }

                XmlElement strokeElement = XmlUtils.AppendTextElement(parent, TRACE_ELEMENT, "");
                strokeElement.SetAttribute(ID_ATTRIBUTE, i.ToString());
                // The timestamp is the running sum of the last-point T of every earlier stroke,
                // not the stroke's own TimeStamp. If the first two strokes end at T 120 and 80,
                // the three timestamps written are 0, 120 and 200.
                strokeElement.SetAttribute(TIMESTAMP_ATTRIBUTE, globalTime.ToString());

                strokeElement.InnerText += "\n";

                for (int j = 0; j < strokes[i].Length; j++)
                {
                    strokeElement.InnerText += strokes[i][j].X.ToString()
                        + parameters.CoordinatesSeparator[0] + strokes[i][j].Y +
                            parameters.CoordinatesSeparator[0] + strokes[i][j].T
                            + parameters.CoordinatesSeparator[0] + strokes[i][j].P;

                    if (j != (strokes[i].Length - 1))
                        strokeElement.InnerText += parameters.PointsSeparator[0] + " ";
                    else
                    {
                        strokeElement.InnerText += "\n";
                        // Adds this stroke's last T to the total that becomes the next stroke's
                        // timeStamp.
                        globalTime += strokes[i][j].T;
                    }
                }
            }
        }


        /// <summary>
        /// Writes a symbols element with one truth annotation for the whole set, then one
        /// traceGroup per symbol whose id is the symbol's list position. Each group holds, in
        /// order, the truth annotation with the symbol name, any connection-point or textMeaning
        /// annotations, direct traceView references, and optional head and shaft children.
        /// LoadSymbols reads the annotations by position, so it relies on this order.
        /// </summary>
        public static void SaveSymbols(XmlElement parent, List<SymbolInstance> symbols, ParsingParameters parameters = null)
        {
            if (symbols == null || symbols.Count == 0) { return; }
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            XmlElement symbolsElement = XmlUtils.AppendElement(parent, "symbols");
            // This annotation is a child of symbols, not of a group, so the per-group annotation
            // lists read by the loaders never include it.
            XmlElement annotationTool = XmlUtils.AppendElement(symbolsElement, ANNOTATION_ELEMENT);
            annotationTool.SetAttribute(TYPE_ATTRIBUTE, "truth");
            annotationTool.InnerText = "Annotation Tool 1.0";

            for (int i = 0; i < symbols.Count; i++)
            {
                XmlElement groupElement = XmlUtils.AppendElement(symbolsElement, GROUP_ELEMENT);
                groupElement.SetAttribute(ID_ATTRIBUTE, i.ToString());

                XmlElement annotation = XmlUtils.AppendElement(groupElement, ANNOTATION_ELEMENT);
                annotation.SetAttribute(TYPE_ATTRIBUTE, "truth");
                annotation.InnerText = symbols[i].Name;
                // From is written before To. The loader reads the second annotation as From or To
                // according to its type and always treats a third annotation as To, so this order
                // lets both points load back correctly.
                if (symbols[i].Name.CompareTo("arrow") == 0)
                {
                    if (!symbols[i].fromPoint.IsEmpty())
                    {
                        XmlElement cpFrom = XmlUtils.AppendElement(groupElement, ANNOTATION_ELEMENT);
                        cpFrom.SetAttribute(TYPE_ATTRIBUTE, "connectionPointFrom");
                        cpFrom.InnerText = symbols[i].fromPoint.strokeId + " " + symbols[i].fromPoint.pointId;
                    }
                    if (!symbols[i].toPoint.IsEmpty())
                    {
                        XmlElement cpTo = XmlUtils.AppendElement(groupElement, ANNOTATION_ELEMENT);
                        cpTo.SetAttribute(TYPE_ATTRIBUTE, "connectionPointTo");
                        cpTo.InnerText = symbols[i].toPoint.strokeId + " " + symbols[i].toPoint.pointId;
                    }
                }
                else if (symbols[i].Name.CompareTo("text") == 0 || symbols[i].Name.CompareTo("label") == 0)
                {
                    // text and label symbols carry their transcription here. Because it follows
                    // the truth annotation, it is the second annotation, which is where
                    // LoadSymbols looks for it.
                    XmlElement textMeaning = XmlUtils.AppendElement(groupElement, ANNOTATION_ELEMENT);
                    textMeaning.SetAttribute(TYPE_ATTRIBUTE, "textMeaning");
                    textMeaning.InnerText = symbols[i].text;
                }

                for (int j = 0; j < symbols[i].Strokes.Count; j++)
                {
                    // References the stroke by its Id, which the loaders use as an index into the
                    // loaded strokes. from and to are written only when pointsFrom and pointsTo
                    // differ, so a reference whose two values are equal loads back as the whole
                    // stroke.
                    XmlElement strokeElement = XmlUtils.AppendElement(groupElement, TRACE_INDEX_ELEMENT);
                    strokeElement.SetAttribute(TRACE_INDEX_ATTRIBUTE, symbols[i].Strokes[j].Id.ToString());
                    if (symbols[i].Strokes[j].pointsTo != symbols[i].Strokes[j].pointsFrom)
                    {
                        strokeElement.SetAttribute("from", symbols[i].Strokes[j].pointsFrom.ToString());
                        strokeElement.SetAttribute("to", symbols[i].Strokes[j].pointsTo.ToString());
                    }
                }

                if (symbols[i].head != null)
                {
                    // head and shaft hold their own traceView lists. Loaders that keep only the
                    // group's direct children skip these, so those strokes belong to the symbol's
                    // main strokes only if they are also listed directly in the group.
                    XmlElement headElement = XmlUtils.AppendElement(groupElement, "head");
                    for (int j = 0; j < symbols[i].head.Count; j++)
                    {
                        XmlElement strokeElement = XmlUtils.AppendElement(headElement, TRACE_INDEX_ELEMENT);
                        strokeElement.SetAttribute(TRACE_INDEX_ATTRIBUTE, symbols[i].head[j].Id.ToString());
                        if (symbols[i].head[j].pointsTo != symbols[i].head[j].pointsFrom)
                        {
                            strokeElement.SetAttribute("from", symbols[i].head[j].pointsFrom.ToString());
                            strokeElement.SetAttribute("to", symbols[i].head[j].pointsTo.ToString());
                        }
                    }
                }
                if (symbols[i].shaft != null)
                {
                    XmlElement shaftElement = XmlUtils.AppendElement(groupElement, "shaft");
                    for (int j = 0; j < symbols[i].shaft.Count; j++)
                    {
                        XmlElement strokeElement = XmlUtils.AppendElement(shaftElement, TRACE_INDEX_ELEMENT);
                        strokeElement.SetAttribute(TRACE_INDEX_ATTRIBUTE, symbols[i].shaft[j].Id.ToString());
                        if (symbols[i].shaft[j].pointsTo != symbols[i].shaft[j].pointsFrom)
                        {
                            strokeElement.SetAttribute("from", symbols[i].shaft[j].pointsFrom.ToString());
                            strokeElement.SetAttribute("to", symbols[i].shaft[j].pointsTo.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a relations element with one symbolGroup per relation. Arity 2 is cast to
        /// BinaryRelation2 and arity 3 to TernaryRelation; other arities are skipped but still use
        /// up their list position as id, so ids can have gaps. symbolDataRef values are the
        /// symbols' ID values, which LoadRelations uses as positions in its symbol list.
        /// </summary>
        public static void SaveRelations(XmlElement parent, List<IRelation> relations, ParsingParameters parameters = null)
        {
            if (relations == null || relations.Count == 0) { return; }
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            XmlElement relationsElement = XmlUtils.AppendElement(parent, "relations");
            XmlElement annotationTool = XmlUtils.AppendElement(relationsElement, ANNOTATION_ELEMENT);
            annotationTool.SetAttribute(TYPE_ATTRIBUTE, "truth");
            annotationTool.InnerText = "Annotation Tool 1.0";
            for (int i = 0; i < relations.Count; i++)
            {
                if (relations[i].Arity == 2)
                {
                    // Every relation with arity 2 must be a BinaryRelation2; any other type with
                    // that arity makes this cast throw InvalidCastException.
                    BinaryRelation2 rel = (BinaryRelation2)relations[i];
                    XmlElement groupElement = XmlUtils.AppendElement(relationsElement, "symbolGroup");
                    groupElement.SetAttribute(ID_ATTRIBUTE, i.ToString());
                    groupElement.SetAttribute("arity", "2");

                    XmlElement annotation = XmlUtils.AppendElement(groupElement, ANNOTATION_ELEMENT);
                    annotation.SetAttribute(TYPE_ATTRIBUTE, "truth");
                    annotation.InnerText = rel.GetRelationDescription();

                    XmlElement symbolA = XmlUtils.AppendElement(groupElement, "symbolView");
                    symbolA.SetAttribute("symbolDataRef", rel.A.ID.ToString());
                    XmlElement symbolB = XmlUtils.AppendElement(groupElement, "symbolView");
                    symbolB.SetAttribute("symbolDataRef", rel.B.ID.ToString());
                    // Type 1 relations mark the second symbol's connection point as unspecified,
                    // which LoadRelations maps to the centroid. Other binary relations write no
                    // connection point.
                    if (relations[i].Type == 1)
                    {
                        symbolB.SetAttribute("connectionPoint", "unspecified");
                    }

                }
                else if (relations[i].Arity == 3)
                {
                    TernaryRelation rel = (TernaryRelation)relations[i];
                    XmlElement groupElement = XmlUtils.AppendElement(relationsElement, "symbolGroup");
                    groupElement.SetAttribute(ID_ATTRIBUTE, i.ToString());
                    groupElement.SetAttribute("arity", "3");

                    XmlElement annotation = XmlUtils.AppendElement(groupElement, ANNOTATION_ELEMENT);
                    annotation.SetAttribute(TYPE_ATTRIBUTE, "truth");
                    annotation.InnerText = rel.GetRelationDescription();

                    // The arrow is written first, then A and B with their connection point names.
                    // LoadRelations reads the three symbolView elements in exactly this order.
                    XmlElement symbolAr = XmlUtils.AppendElement(groupElement, "symbolView");
                    symbolAr.SetAttribute("symbolDataRef", rel.Arrow.ID.ToString());
                    XmlElement symbolA = XmlUtils.AppendElement(groupElement, "symbolView");
                    symbolA.SetAttribute("symbolDataRef", rel.A.ID.ToString());
                    symbolA.SetAttribute("connectionPoint", rel.CAName);
                    XmlElement symbolB = XmlUtils.AppendElement(groupElement, "symbolView");
                    symbolB.SetAttribute("symbolDataRef", rel.B.ID.ToString());
                    symbolB.SetAttribute("connectionPoint", rel.CBName);
                }
            }
        }

        /// <summary>
        /// Every trace element in the document, at any depth, becomes one Stroke, in document
        /// order. The id attribute is required and becomes the stroke's Id. timeStamp, color, width
        /// and height are optional, with defaults 0, "#FFFF0000", 1 and 1.
        /// </summary>
        public static Strokes LoadStrokes(XmlDocument document, ParsingParameters parameters)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            // Null parameters fall back to defaults, so the separators used below are always set.
            if (parameters == null) { parameters = new ParsingParameters(); }

            XmlNodeList strokesList = document.GetElementsByTagName(TRACE_ELEMENT);
            Strokes strokes = new Strokes();

            for (int i = 0; i < strokesList.Count; i++)
            {
                XmlNode stroke = strokesList[i];

                List<Point> points = new List<Point>();
                // GetNamedItem returns null when id is absent, so a trace without id throws here;
                // a non-integer id makes int.Parse throw.
                int id = int.Parse(stroke.Attributes.GetNamedItem(ID_ATTRIBUTE).InnerText);
                long time = 0;
                XmlNode attrTime=stroke.Attributes.GetNamedItem(TIMESTAMP_ATTRIBUTE);
                // TryParse keeps a malformed timeStamp from throwing, but on failure it sets the
                // out value to 0.
                if(attrTime!=null) long.TryParse(attrTime.InnerText, out time);
                string col="#FFFF0000";
                XmlNode attrcol=stroke.Attributes.GetNamedItem("color");
                if(attrcol!=null) col=attrcol.InnerText;
                double wid=1;
                XmlNode attrId=stroke.Attributes.GetNamedItem("width");
                // For width and height the default 1 survives only when the attribute is absent. A
                // present but unparsable value becomes 0, because TryParse overwrites its out
                // argument.
                if(attrId!=null) double.TryParse(attrId.InnerText, out wid);
                double hei=1;
                XmlNode attrIh=stroke.Attributes.GetNamedItem("height");
                if(attrIh!=null) double.TryParse(attrIh.InnerText, out hei);

                // RemoveEmptyEntries drops empty pieces between adjacent separators. The newlines
                // and spaces written by SaveStrokes are left on the pieces and are accepted by the
                // number parsers below.
                string[] pointsStrings = stroke.InnerText.Split(parameters.PointsSeparator, StringSplitOptions.RemoveEmptyEntries);

                foreach (string s in pointsStrings)
                {
                    // x and y are required. T is read only when a third value exists and must be
                    // an integer; P is read only when a fourth exists. With ',' as coordinate
                    // separator, "10.5,20" gives the point (10.5, 20, 0, 0).
                    string[] coordinates = s.Split(parameters.CoordinatesSeparator, StringSplitOptions.RemoveEmptyEntries);
                    double x = double.Parse(coordinates[0]);
                    double y = double.Parse(coordinates[1]);
                    long t = 0;
                    if (coordinates.Length > 2) t = long.Parse(coordinates[2]);
                    double p = 0;
                    if (coordinates.Length > 3) p = double.Parse((coordinates[3]));


                    Point point = new Point(x, y, t, p);
                    points.Add(point);
                }

                Stroke s2 = new Stroke(id, points);
                s2.TimeStamp = time;
                s2.TraceColor = col;
                s2.TraceWidth = wid;
                s2.TraceHeight = hei;
                strokes.AddStroke(s2);
            }

            return strokes;
        }

        /// <summary>
        /// Returns null when the file does not exist instead of throwing; otherwise it resolves the
        /// file's traceGroups against the caller's strokes.
        /// </summary>
        public static List<SymbolInstance> LoadSymbols(string filePath,Strokes strokes, ParsingParameters parameters)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists) return null;

            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);
            
            return LoadSymbols(doc, strokes, parameters);
        }

        /// <summary>
        /// Builds one SymbolInstance per traceGroup, at any depth, resolving traceViews against
        /// strokes by index. strokes must therefore be the collection loaded from the same file in
        /// the same order. Groups whose first annotation reads "From ITF" are skipped.
        /// </summary>
        public static List<SymbolInstance> LoadSymbols(XmlDocument document, Strokes strokes, ParsingParameters parameters)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            XmlNodeList groupList = document.GetElementsByTagName(GROUP_ELEMENT);
            List<SymbolInstance> symbols = new List<SymbolInstance>();

            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                // Annotations are collected at any depth under the group. The first one is the
                // truth label; later ones carry arrow connection points or text meaning. A group
                // with no annotation makes lable[0] null, and the next line throws.
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                Strokes s = new Strokes();


                for (int j = 0; j < strokeElements.Count; j++)
                {
                    // Only traceViews directly under the group form the symbol's main strokes;
                    // those nested in head or shaft are read separately below.
                    if (strokeElements[j].ParentNode != groupElement) continue;
                    Stroke st=strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)];
                    var from=strokeElements[j].Attributes.GetNamedItem("from");
                    var to = strokeElements[j].Attributes.GetNamedItem("to");
                    // When both from and to are present, the symbol gets a new Stroke with points
                    // from..to inclusive, keeping the source Id and recording the range. from=3
                    // and to=7 copy the five points st[3] to st[7]. When either is missing, the
                    // symbol shares the original Stroke object.
                    if (from != null && to != null)
                    {
                        int f= int.Parse(from.InnerText);
                        int t = int.Parse(to.InnerText);

                        var subPoints=new Point[t-f+1];
                        for (int k = f; k <= t; k++)
                        {
                            subPoints[k - f] = st[k];
                        }
                        var ss=new Stroke(st.Id,subPoints);
                        ss.pointsFrom = f;
                        ss.pointsTo = t;
                        s.AddStroke(ss);
                    }
                    else 
                    s.AddStroke(st);
                }

                // Confidence comes from the first annotation's first attribute. The literal
                // "truth" maps to 1.00; any other value must parse as a number, such as "0.87", or
                // double.Parse throws.
                string prob = lable[0].Attributes[0].InnerText;

                if (prob.CompareTo("truth") == 0) prob = "1.00";

                SymbolInstance symbol = new SymbolInstance(s);
                symbol.Name = lable[0].InnerText;
                // id is read first, and xml:id overrides it when both exist; either must be an
                // integer. If neither exists, ID keeps the value the constructor left.
                if (groupList[i].Attributes[ID_ATTRIBUTE] != null) symbol.ID = int.Parse(groupList[i].Attributes[ID_ATTRIBUTE].InnerText);
                if (groupList[i].Attributes["xml:id"] != null) symbol.ID = int.Parse(groupList[i].Attributes["xml:id"].InnerText);
                symbol.confidence = double.Parse(prob);
                if (symbol.Name.CompareTo("arrow") == 0)
                {
                    // The second annotation is recognized by its first attribute.
                    // connectionPointFrom fills fromPoint and connectionPointTo fills toPoint,
                    // each from text "strokeId pointId" such as "4 17".
                    if (lable.Count > 1)
                    {
                        if (lable[1].Attributes[0].InnerText.CompareTo("connectionPointFrom") == 0)
                        {
                            string[] splitted = lable[1].InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            int strokesId = int.Parse(splitted[0]);
                            int pointId = int.Parse(splitted[1]);
                            symbol.fromPoint.strokeId = strokesId;
                            symbol.fromPoint.pointId = pointId;
                        }
                        else if (lable[1].Attributes[0].InnerText.CompareTo("connectionPointTo") == 0)
                        {
                            string[] splitted = lable[1].InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            int strokesId = int.Parse(splitted[0]);
                            int pointId = int.Parse(splitted[1]);
                            symbol.toPoint.strokeId = strokesId;
                            symbol.toPoint.pointId = pointId;
                        }
                    }

                    // A third annotation is always read as the To point, whatever its type. This
                    // matches SaveSymbols, which writes From before To.
                    if (lable.Count > 2)
                    {
                        string[] splitted = lable[2].InnerText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        int strokesId = int.Parse(splitted[0]);
                        int pointId = int.Parse(splitted[1]);
                        symbol.toPoint.strokeId = strokesId;
                        symbol.toPoint.pointId = pointId;
                    }

                    // GetElementsByTagName finds head at any depth, and indexing an empty
                    // XmlNodeList returns null, so a symbol without a head element simply keeps
                    // head unset.
                    XmlElement headElement = (XmlElement)groupElement.GetElementsByTagName("head")[0];
                    if (headElement != null)
                    {
                        // Each head reference goes through GetStrokes, which applies the same
                        // from/to sub-stroke rule as the main list.
                        XmlNodeList s1 = headElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                        Strokes sHead = new Strokes();


                        for (int j = 0; j < s1.Count; j++)
                        {
                            sHead.AddStrokes(GetStrokes(s1[j],strokes));                            
                        }

                        symbol.head = sHead;
                    }

                    XmlElement shaftElement = (XmlElement)groupElement.GetElementsByTagName("shaft")[0];
                    if (shaftElement != null)
                    {
                        XmlNodeList s1 = shaftElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                        Strokes sShaft = new Strokes();
                        for (int j = 0; j < s1.Count; j++)
                        {
                            sShaft.AddStrokes(GetStrokes(s1[j], strokes)); 
                        }

                        symbol.shaft = sShaft;
                    }


                } // if arrow
                else
                    if((symbol.Name.CompareTo("text")==0)||(symbol.Name.CompareTo("label")==0))
                { // if text or label
                    // For text and label symbols, a second annotation typed textMeaning supplies
                    // the text; without one, text keeps its constructed value.
                    if (lable.Count > 1)
                    {
                        if (lable[1].Attributes[0].InnerText.CompareTo("textMeaning") == 0)
                        {
                            symbol.text = lable[1].InnerText;
                        }
                    }
                }
                symbols.Add(symbol);
            }

            return symbols;
        }

        /// <summary>
        /// Resolves one traceView node to a one-element Strokes. That element is either a new
        /// sub-stroke over points from..to inclusive, with pointsFrom and pointsTo recorded, or the
        /// referenced Stroke object itself. from and to must lie within the stroke, and to must not
        /// be below from, or building the point array fails.
        /// </summary>
        private static Strokes GetStrokes(XmlNode node,Strokes strokes)
        {
            Strokes s=new Strokes();

            Stroke st = strokes[int.Parse(node.Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)];
            var from = node.Attributes.GetNamedItem("from");
            var to = node.Attributes.GetNamedItem("to");
            if (from != null && to != null)
            {
                int f = int.Parse(from.InnerText);
                int t = int.Parse(to.InnerText);

                var subPoints = new Point[t - f + 1];
                for (int k = f; k <= t; k++)
                {
                    subPoints[k - f] = st[k];
                }
                var ss = new Stroke(st.Id, subPoints);
                ss.pointsFrom = f;
                ss.pointsTo = t;
                s.AddStroke(ss);
            }
            else
                s.AddStroke(st);


            return s;
        }

        /// <summary>
        /// Rebuilds relations from symbolGroup elements. Each symbolDataRef is used directly as a
        /// position in symbols, so the list must be ordered so that position equals the ID written
        /// by SaveRelations. Besides creating the relation object, it links the symbols by setting
        /// fromSymbol or toSymbol on the first referenced symbol.
        /// </summary>
        public static List<IRelation> LoadRelations(XmlDocument document, List<Recognizer.HoP.SymbolInstance> symbols, ParsingParameters parameters)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            XmlNodeList groupList = document.GetElementsByTagName("symbolGroup");
            List<IRelation> relations = new List<IRelation>();

            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                XmlNodeList symbolRefs = groupElement.GetElementsByTagName("symbolView");
                
                // The first annotation's text selects the kind: "arrow_connection" builds a
                // ternary relation, and any other text builds a binary one.
                string type = lable[0].InnerText;
                if (type.CompareTo("arrow_connection") == 0)
                {
                    // The first symbolView is the arrow and the second and third are the connected
                    // symbols. The second and third must carry a connectionPoint attribute, or the
                    // lookups below dereference null.
                    SymbolInstance s1 = symbols[int.Parse(symbolRefs[0].Attributes["symbolDataRef"].InnerText)];
                    SymbolInstance s2 = symbols[int.Parse(symbolRefs[1].Attributes["symbolDataRef"].InnerText)];
                    SymbolInstance s3 = symbols[int.Parse(symbolRefs[2].Attributes["symbolDataRef"].InnerText)];

                    int sign = (int)SIGN.POS;
                    int cpA = -1;
                    int cpB = -1;
                    string cpAsttr = symbolRefs[1].Attributes["connectionPoint"].InnerText;
                    string cpBsttr = symbolRefs[2].Attributes["connectionPoint"].InnerText;

                    // An unrecognized connection point name leaves cpA at -1; "unspecified" maps
                    // to the centroid.
                    switch (cpAsttr)
                    {
                        case ("top"): cpA = (int)CONPOINT.TOP; break;
                        case ("right"): cpA = (int)CONPOINT.RIGHT; break;
                        case ("bottom"): cpA = (int)CONPOINT.BOTTOM; break;
                        case ("left"): cpA = (int)CONPOINT.LEFT; break;
                        case ("unspecified"): cpA = (int)CONPOINT.CENTROID; break;
                        default: break;
                    }

                    switch (cpBsttr)
                    {
                        case ("top"): cpB = (int)CONPOINT.TOP; break;
                        case ("right"): cpB = (int)CONPOINT.RIGHT; break;
                        case ("bottom"): cpB = (int)CONPOINT.BOTTOM; break;
                        case ("left"): cpB = (int)CONPOINT.LEFT; break;
                        case ("unspecified"): cpB = (int)CONPOINT.CENTROID; break;
                        default: break;
                    }
                    // Besides the relation, the arrow symbol itself records the symbols at both of
                    // its ends.
                    s1.fromSymbol=s2;
                    s1.toSymbol=s3;
                    TernaryRelation relation = new TernaryRelation(s1, s2, cpA, s3, cpB, sign, 10);
                    relations.Add(relation);

                }
                else
                {
                    SymbolInstance s1 = symbols[int.Parse(symbolRefs[0].Attributes["symbolDataRef"].InnerText)];
                    SymbolInstance s2 = symbols[int.Parse(symbolRefs[1].Attributes["symbolDataRef"].InnerText)];
                    int cpType = -1;
                    int rel = -1;
                    // arrow_in and arrow_out give relation 1 with a To or From connection type and
                    // set the first symbol's toSymbol or fromSymbol. text_inside gives 3 and
                    // arrow_label gives 2, both setting toSymbol. Any other text leaves rel and
                    // cpType at -1 and links nothing, yet a relation is still added.
                    switch (type)
                    {
                        case ("arrow_in"): rel = 1; cpType = ConnectionPoint.CONNECTION_TYPE_ARROW_TO; s1.toSymbol = s2; break;
                        case ("arrow_out"): rel = 1; cpType = ConnectionPoint.CONNECTION_TYPE_ARROW_FROM; s1.fromSymbol = s2; break;
                        case ("text_inside"): rel = 3; s1.toSymbol = s2; break;
                        case ("arrow_label"): rel = 2; s1.toSymbol = s2; break;
                        default: break;
                    }

                    var relation = new BinaryRelation2(s1, s2, rel, 10);
                    // CA is always attached to the first symbol at a default Point, so only its
                    // connection type carries information.
                    relation.CA = new Recognizer.DiagramEntities.ConnectionPoint(s1, new Point(), cpType);
                    relations.Add(relation);
                }
            }

            return relations;
        }

        /// <summary>
        /// Splits a file into non-text symbols and a stroke set without text. Text groups
        /// contribute only their stroke references, and other groups become symbols. The caller's
        /// strokes variable is then replaced by a renumbered collection without the text strokes.
        /// </summary>
        public static List<SymbolInstance> LoadSymbolsFilterText(string filePath, ref Strokes strokes)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists) return null;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);
            var p = new ParsingParameters();
            List<SymbolInstance> symbols = new List<SymbolInstance>();

            XmlNodeList groupList = doc.GetElementsByTagName(GROUP_ELEMENT);
            List<int> text = new List<int>();
            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                // "From ITF" groups neither become symbols nor mark strokes as text.
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                if (lable[0].InnerText.CompareTo("text") == 0)
                {
                    XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);

                    // Every traceView under a text group counts, at any depth, and a reference
                    // already listed is not added again.
                    for (int j = 0; j < strokeElements.Count; j++)
                    {
                        int id = int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText);
                        if (!text.Contains(id)) text.Add(id);
                    }
                }
                else
                {
                    XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                    Strokes s = new Strokes();

                    for (int j = 0; j < strokeElements.Count; j++)
                    {
                        // Unlike the other loaders, this keeps every traceView whose parent is not
                        // named head or shaft. A reference nested under some other element
                        // therefore still counts as one of the symbol's strokes.
                        if ((strokeElements[j].ParentNode.Name.CompareTo("head") != 0) &&
                            (strokeElements[j].ParentNode.Name.CompareTo("shaft") != 0))
                            s.AddStroke(strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)]);
                    }

                    SymbolInstance symbol = new SymbolInstance(s);
                    symbol.Name = lable[0].InnerText;
                    // no is the group's position among all traceGroups, including skipped ones, so
                    // consecutive symbols can have gaps in their numbers.
                    symbol.fileName = fi.Name;
                    symbol.no = i;

                    symbols.Add(symbol);
                }
            }
            // The text list holds trace references, compared here with positions in strokes, so
            // the two numberings must agree. Kept strokes get Id and ManagedId equal to their new
            // position: with five strokes and text {1, 3}, strokes 0, 2 and 4 become 0, 1 and 2.
            // These are the same Stroke objects the symbols hold, so the symbols see the new
            // numbers too.
            Strokes newStrokes = new Strokes();
            for (int i = 0; i < strokes.Count; i++)
            {
                if (!text.Contains(i))
                {
                    Stroke s = strokes[i];
                    int n = newStrokes.Count;
                    s.Id = n;
                    s.ManagedId = n;
                    newStrokes.AddStroke(s);
                }
            }
            // Assigning through ref replaces the caller's collection. The previous collection
            // still holds the renumbered objects along with the text strokes.
            strokes = newStrokes;
            return symbols;
        }

        /// <summary>
        /// Makes one symbol per preprocessed stroke, labeled "text" when any text group references
        /// its position and "nontext" otherwise. Every stroke yields exactly one symbol, including
        /// strokes that belong to no group.
        /// </summary>
        public static List<SymbolInstance> LoadTextNontext(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists) return null;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);
            var p = new ParsingParameters();
            Strokes strokes = InkmlLoader.LoadStrokes(doc, p);
            // Text membership is checked later by position in the preprocessed collection. It
            // therefore relies on preprocessing keeping each stroke at the position its trace
            // reference names.
            strokes = Recognizer.StrokesFilters.Preprocessing.Preprocess(strokes, false);
            List<SymbolInstance> symbols = new List<SymbolInstance>();
           
            XmlNodeList groupList = doc.GetElementsByTagName(GROUP_ELEMENT);
            List<int> text = new List<int>();
            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                // "From ITF" groups are not skipped here; they just add nothing to text. Duplicate
                // references stay in the list, which only affects its size.
                if (lable[0].InnerText.CompareTo("text") == 0)
                {
                    XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);

                    for (int j = 0; j < strokeElements.Count; j++)
                    {
                        int id = int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText);
                        text.Add(id);

                    }
                }                
            }

            for (int i = 0; i < strokes.Count; i++)
            {
                Strokes s = new Strokes();
                s.AddStroke(strokes[i]);

                SymbolInstance symbol = new SymbolInstance(s);
                string type;
                if (text.Contains(i)) type = "text";
                else type = "nontext";
                symbol.Name = type;
                symbol.fileName = fi.Name;
                symbol.no = i;

                symbols.Add(symbol);

            }
            return symbols;
        }


        /// <summary>
        /// Loads strokes and non-text symbols from one file, returning null when the file does not
        /// exist. Text and "From ITF" groups are skipped, only direct traceView children form each
        /// symbol, and no records the group's position among all groups.
        /// </summary>
        public static List<SymbolInstance> LoadSymbols(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists) return null;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);
            var p = new ParsingParameters();
            Strokes strokes = InkmlLoader.LoadStrokes(doc,p);

            List<SymbolInstance> symbols = new List<SymbolInstance>();

            XmlNodeList groupList = doc.GetElementsByTagName(GROUP_ELEMENT);

            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                if (lable[0].InnerText.CompareTo("text") == 0) continue;
                XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                Strokes s = new Strokes();

                for (int j = 0; j < strokeElements.Count; j++)
                {
                    if (strokeElements[j].ParentNode != groupElement) continue;
                    s.AddStroke(strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)]);
                }

                SymbolInstance symbol = new SymbolInstance(s);
                symbol.Name = lable[0].InnerText;
                symbol.fileName = fi.Name;
                symbol.no = i;

                symbols.Add(symbol);
            }

            return symbols;
        }

        /// <summary>
        /// Same as LoadSymbols(string), but also hands back the loaded strokes, so the symbols'
        /// Stroke objects are the ones in that collection. Both results are null when the file is
        /// missing.
        /// </summary>
        public static List<SymbolInstance> LoadSymbols(string filePath, out Strokes strokes)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists) { strokes = null; return null; }
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);
            var p = new ParsingParameters();
            strokes = InkmlLoader.LoadStrokes(doc, p);

            List<SymbolInstance> symbols = new List<SymbolInstance>();

            XmlNodeList groupList = doc.GetElementsByTagName(GROUP_ELEMENT);

            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                if (lable[0].InnerText.CompareTo("text") == 0) continue;
                XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                Strokes s = new Strokes();

                for (int j = 0; j < strokeElements.Count; j++)
                {
                    if (strokeElements[j].ParentNode != groupElement) continue;
                    s.AddStroke(strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)]);
                }

                SymbolInstance symbol = new SymbolInstance(s);
                symbol.Name = lable[0].InnerText;
                symbol.fileName = fi.Name;
                symbol.no = i;

                symbols.Add(symbol);
            }

            return symbols;
        }

        /// <summary>
        /// Loads strokes and sets each referenced stroke's mode to 1 when its group is text and 0
        /// otherwise. Every traceView counts, including those under head and shaft. A stroke in
        /// several groups keeps the mode of the last group in document order, and strokes in no
        /// group keep whatever mode they had after loading.
        /// </summary>
        public static Strokes LoadStrokesMode(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists) { return null; }
            
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);
            var p = new ParsingParameters();
            Strokes strokes = InkmlLoader.LoadStrokes(doc, p);
            XmlNodeList groupList = doc.GetElementsByTagName(GROUP_ELEMENT);

            for (int i = 0; i < groupList.Count; i++)
            {
                double mode=0;
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                if (lable[0].InnerText.CompareTo("text") == 0) mode=1;
                
                XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                Strokes s = new Strokes();

                for (int j = 0; j < strokeElements.Count; j++)
                {
                    strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)].mode=mode;
                }
            }

            return strokes;
        }

        /// <summary>
        /// Reads the file and delegates to the document overload, which loads the strokes itself.
        /// </summary>
        public static List<SymbolInstance> LoadSymbols(string filePath, ParsingParameters parameters)
        {
            var document = XmlUtils.ReadXmlDocumentFromFile(filePath);
            return LoadSymbols(document, parameters);
        }

        public static List<SymbolInstance> LoadSymbols(XmlDocument document)
        {
            return LoadSymbols(document, null);
        }

        /// <summary>
        /// Loads the strokes from the same document and builds non-text symbols from direct
        /// traceView children, skipping text and "From ITF" groups. No fileName or group number is
        /// set here.
        /// </summary>
        public static List<SymbolInstance> LoadSymbols(XmlDocument document, ParsingParameters parameters)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            if (parameters == null) { parameters = new ParsingParameters(); }
            var strokes = InkmlLoader.LoadStrokes(document, parameters);

            XmlNodeList groupList = document.GetElementsByTagName(GROUP_ELEMENT);
            List<SymbolInstance> symbols = new List<SymbolInstance>();

            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                if (lable[0].InnerText.CompareTo("text") == 0) continue;
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                Strokes s = new Strokes();

                for (int j = 0; j < strokeElements.Count; j++)
                {
                    if (strokeElements[j].ParentNode != groupElement) continue;
                    s.AddStroke(strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)]);
                }

                SymbolInstance symbol = new SymbolInstance(s);
                symbol.Name = lable[0].InnerText;

                symbols.Add(symbol);
            }

            return symbols;
        }

        /// <summary>
        /// Builds a training set from one file. Annotated non-text symbols keep their names, and
        /// every single non-text stroke that does not equal an annotated symbol's stroke set is
        /// added as a "nothing" symbol.
        /// </summary>
        public static List<SymbolInstance> LoadSymbolsNegative(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists) return null;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);
            var p = new ParsingParameters();
            Strokes strokes = InkmlLoader.LoadStrokes(doc, p);

            List<SymbolInstance> symbols = new List<SymbolInstance>();

            XmlNodeList groupList = doc.GetElementsByTagName(GROUP_ELEMENT);
            // s1 collects each positive symbol's Strokes so that candidates equal to one of them
            // can be excluded. List.Contains uses the equality of Strokes, so that equality
            // defines what counts as the same symbol.
            List<Strokes> s1 = new List<Strokes>();
            List<int> text = new List<int>();
            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                if (lable[0].InnerText.CompareTo("text") == 0)
                {
                    XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                    
                    for (int j = 0; j < strokeElements.Count; j++)
                    {
                        int id = int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText);
                        if (!text.Contains(id)) text.Add(id);
                    }
                }
                else
                {
                    XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                    Strokes s = new Strokes();

                    for (int j = 0; j < strokeElements.Count; j++)
                    {
                        if (strokeElements[j].ParentNode != groupElement) continue;
                        s.AddStroke(strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)]);
                    }

                    SymbolInstance symbol = new SymbolInstance(s);
                    symbol.Name = lable[0].InnerText;
                    symbol.fileName = fi.Name;
                    symbol.no = i;
                    symbols.Add(symbol);
                    s1.Add(s);
                }
            }


            // Renumbers every non-text stroke so that Id and ManagedId equal its position. The
            // distance matrix and IsClose depend on that. The Stroke objects are shared with the
            // symbols built above, so their Ids change too. Text strokes give no negatives.
            Strokes s2 = new Strokes();
            for (int i = 0; i < strokes.Count; i++)
            {               
                if (text.Contains(i)) continue;
                Stroke s=strokes[i]; 
                s.Id = s2.Count;
                s.ManagedId = s2.Count;
                s2.AddStroke(s);
            }

            // ComputeDistances fills the matrix indexed by the new positions. The closeness
            // threshold used below comes instead from the median diagonal of s2.Largest(0.35),
            // computed by DiagramRecognizer.GetMedianDiagonal.
            double medianDiagonal=0;
            double[,] dist = ComputeDistances(s2, ref medianDiagonal);

            Strokes maxStrokes = s2.Largest(0.35);
            double medDiag = DiagramRecognizer.GetMedianDiagonal(maxStrokes);

            // With a maximum of 1, the growth loop never runs because stroke_cnt starts at 1, so
            // the candidates are the single strokes only.
            var candidates = FindSymbolCandidatesContinuous(s2, 1, 1, 0.35, 1, dist, medDiag);
            for (int i = 0; i < candidates.Count; i++)
            {
                if (!s1.Contains(candidates[i]))
                {
                    SymbolInstance s = new SymbolInstance(candidates[i]);
                    s.Name = "nothing";
                    s.fileName = fi.Name;                    
                    symbols.Add(s);                    
                }
            }

            return symbols;
        }

        /// <summary>
        /// Like LoadSymbolsNegative, but text strokes stay in the pool and candidates can grow to
        /// four strokes. Text strokes get textProbability 1, which keeps them out of the median
        /// diagonal. Strokes are not renumbered, and IsClose indexes the matrix by ManagedId, so
        /// ManagedId must equal each stroke's position in the loaded collection.
        /// </summary>
        public static List<SymbolInstance> LoadSymbolsNegativeWithText(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Exists) return null;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            var doc = XmlUtils.ReadXmlDocumentFromFile(filePath);
            var p = new ParsingParameters();
            Strokes strokes = InkmlLoader.LoadStrokes(doc, p);

            List<SymbolInstance> symbols = new List<SymbolInstance>();

            XmlNodeList groupList = doc.GetElementsByTagName(GROUP_ELEMENT);
            List<Strokes> s1 = new List<Strokes>();
            List<int> text = new List<int>();
            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                if (lable[0].InnerText.CompareTo("text") == 0)
                {
                    XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);

                    for (int j = 0; j < strokeElements.Count; j++)
                    {
                        int id = int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText);
                        if (!text.Contains(id)) text.Add(id);
                    }
                }
                else
                {
                    XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                    Strokes s = new Strokes();

                    for (int j = 0; j < strokeElements.Count; j++)
                    {
                        if (strokeElements[j].ParentNode != groupElement) continue;
                        s.AddStroke(strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)]);
                    }

                    SymbolInstance symbol = new SymbolInstance(s);
                    symbol.Name = lable[0].InnerText;
                    symbol.fileName = fi.Name;
                    symbol.no = i;
                    symbols.Add(symbol);
                    s1.Add(s);
                }
            }

            // Marking must come before ComputeDistances, because the median there counts only
            // strokes whose textProbability is 0.
            for (int i = 0; i < text.Count; i++)
            {
                strokes[text[i]].textProbability=1;
            }

            double medianDiagonal = 0;
            double[,] dist = ComputeDistances(strokes, ref medianDiagonal);
            // Candidates of one to four close strokes may contain at most one jump in Id order
            // (maxSplit 1). Those not equal to a positive symbol become "nothing", including sets
            // made of text strokes, since text groups add nothing to s1.
            var candidates = FindSymbolCandidatesContinuous(strokes, 1, 4, 0.35, 1, dist, medianDiagonal);
            for (int i = 0; i < candidates.Count; i++)
            {
                if (!s1.Contains(candidates[i]))
                {
                    SymbolInstance s = new SymbolInstance(candidates[i]);
                    s.Name = "nothing";
                    s.fileName = fi.Name;
                    symbols.Add(s);
                }
            }
            

            return symbols;
        }

        /// <summary>
        /// Produces "nothing" symbols for an already loaded stroke set, with fileName "unknown".
        /// Each returned candidate has up to maxStrokes close strokes and equals no Strokes of
        /// annotatedSymbols or annotatedSymbols2. The annotated symbols themselves are not in the
        /// result, and strokes must have ManagedId equal to their position for IsClose.
        /// </summary>
        public static List<SymbolInstance> LoadSymbolsNegativeStrokesSymbolsGiven(Strokes strokes, List<SymbolInstance> annotatedSymbols, int maxStrokes=4, double distKoef=0.35, List<SymbolInstance> annotatedSymbols2 = null)
        {
            List<SymbolInstance> symbols = new List<SymbolInstance>();

            List<Strokes> s1 = new List<Strokes>();
            for (int i = 0; i < annotatedSymbols.Count; i++)
            {
                s1.Add(annotatedSymbols[i].Strokes);
            }
            if (annotatedSymbols2 != null)
            {
                for (int i = 0; i < annotatedSymbols2.Count; i++)
                {
                    s1.Add(annotatedSymbols2[i].Strokes);
                }
            }

            double medianDiagonal = 0;
            // The median diagonal of non-text strokes scales the closeness threshold.
            double[,] dist = ComputeDistances(strokes, ref medianDiagonal);
            // With the defaults, a candidate grows to at most four strokes. Each added stroke must
            // lie under 0.35 median diagonals from the set, which is 70 units for a median of 200.
            // At most one addition may jump in Id order.
            var candidates = FindSymbolCandidatesContinuous(strokes, 1, maxStrokes, distKoef, 1, dist, medianDiagonal);
            for (int i = 0; i < candidates.Count; i++)
            {
                if (!s1.Contains(candidates[i]))
                {
                    SymbolInstance s = new SymbolInstance(candidates[i]);
                    s.Name = "nothing";
                    s.fileName = "unknown";
                    symbols.Add(s);
                }
            }

            return symbols;
        }

        /// <summary>
        /// Document-based variant that uses IsSpatialNeighbours instead of the distance matrix.
        /// Text strokes are removed from the pool. Arrow groups become neither positives nor
        /// exclusions, so a candidate equal to an arrow's strokes is returned as "nothing".
        /// </summary>
        public static List<SymbolInstance> LoadSymbolsNegative(XmlDocument document, ParsingParameters parameters)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            if (parameters == null) { parameters = new ParsingParameters(); }
            var strokes = InkmlLoader.LoadStrokes(document, parameters);

            List<SymbolInstance> symbols = new List<SymbolInstance>();

            XmlNodeList groupList = document.GetElementsByTagName(GROUP_ELEMENT);

            List<Strokes> s1=new List<Strokes>();
            List<int> text = new List<int>();
            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                if (lable[0].InnerText.CompareTo("text") == 0)
                {
                    XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);

                    for (int j = 0; j < strokeElements.Count; j++)
                    {
                        int id = int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText);
                        if (!text.Contains(id)) text.Add(id);
                    }
                }
                else if (lable[0].InnerText.CompareTo("arrow") != 0)
                {
                    XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                    Strokes s = new Strokes();

                    for (int j = 0; j < strokeElements.Count; j++)
                    {
                        if (strokeElements[j].ParentNode != groupElement) continue;
                        s.AddStroke(strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)]);
                    }

                    SymbolInstance symbol = new SymbolInstance(s);
                    symbol.Name = lable[0].InnerText;
                    
                    symbols.Add(symbol);
                    s1.Add(s);
                }
            }


            // allStrokes keeps the loaded Stroke objects without renumbering them;
            // FindSymbolCandidates does not index by ManagedId, so no renumbering is needed.
            Strokes allStrokes = new Strokes();
            for (int i = 0; i < strokes.Count; i++)
            {
                if (!text.Contains(i))
                    allStrokes.AddStroke(strokes[i]);
            }

            // Candidates of one to four strokes, joined through IsSpatialNeighbours with the
            // argument 0.01.
            var candidates = FindSymbolCandidates(allStrokes, 1, 4);
            for (int i = 0; i < candidates.Count; i++)
            {
                if (!s1.Contains(candidates[i]))
                {
                    SymbolInstance s = new SymbolInstance(candidates[i]);
                    s.Name = "nothing";
                    symbols.Add(s);
                }
            }

            return symbols;
        }

        /// <summary>
        /// Reads the file and uses default parsing parameters.
        /// </summary>
        public static List<SymbolInstance> LoadSymbolsText(string filePath)
        {
            var document = XmlUtils.ReadXmlDocumentFromFile(filePath);
            return LoadSymbolsText(document, null);
        }

        public static List<SymbolInstance> LoadSymbolsText(string filePath,ParsingParameters parameters)
        {
            var document = XmlUtils.ReadXmlDocumentFromFile(filePath);
            return LoadSymbolsText(document, parameters);
        }

        public static List<SymbolInstance> LoadSymbolsText(XmlDocument document)
        {
            return LoadSymbolsText(document, null);
        }

        /// <summary>
        /// Makes one single-stroke symbol per direct traceView reference. It is labeled "text" for
        /// text groups and "non-text" for any other group except "From ITF". A stroke referenced by
        /// two groups appears twice, strokes in no group do not appear, and the label differs from
        /// the "nontext" used by LoadTextNontext.
        /// </summary>
        public static List<SymbolInstance> LoadSymbolsText(XmlDocument document, ParsingParameters parameters)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            if (parameters == null) { parameters = new ParsingParameters(); }
            var strokes = InkmlLoader.LoadStrokes(document, parameters);

            XmlNodeList groupList = document.GetElementsByTagName(GROUP_ELEMENT);
            List<SymbolInstance> symbols = new List<SymbolInstance>();

            for (int i = 0; i < groupList.Count; i++)
            {
                XmlElement groupElement = (XmlElement)groupList[i];
                XmlNodeList lable = groupElement.GetElementsByTagName(ANNOTATION_ELEMENT);
                if (lable[0].InnerText.CompareTo("From ITF") == 0) continue;
                string type;
                if (lable[0].InnerText.CompareTo("text") == 0) type = "text"; else type = "non-text";
                XmlNodeList strokeElements = groupElement.GetElementsByTagName(TRACE_INDEX_ELEMENT);

                for (int j = 0; j < strokeElements.Count; j++)
                {
                    if (strokeElements[j].ParentNode != groupElement) continue;
                    
                    Strokes s = new Strokes();
                    s.AddStroke(strokes[int.Parse(strokeElements[j].Attributes.GetNamedItem(TRACE_INDEX_ATTRIBUTE).InnerText)]);

                    SymbolInstance symbol = new SymbolInstance(s);
                    symbol.Name = type;

                    symbols.Add(symbol);
                }
            }

            return symbols;
        }


        /// <summary>
        /// Enumerates stroke sets breadth-first. Round k extends each set from the previous round
        /// by one stroke it lacks that IsSpatialNeighbours accepts, making sets of k+1 strokes.
        /// Duplicates are removed within the round by Strokes equality. Singletons are always
        /// returned, larger sets once k reaches minCount; with maxCount 4, rounds 1, 2 and 3 yield
        /// sets of 2, 3 and 4 strokes. maxCount below 1 returns null.
        /// </summary>
        private static List<Strokes> FindSymbolCandidates(Strokes strokes, int minCount, int maxCount)
        {
            if (maxCount < 1) return null;
            List<Strokes> object_candidates = new List<Strokes>();
            List<Strokes> candidates = new List<Strokes>();
            List<Strokes> new_candidates = new List<Strokes>();

            for (int i = 0; i < strokes.Count; i++)
            {
                new_candidates.Add(new Strokes(strokes[i]));
            }
            object_candidates.AddRange(new_candidates);

            int stroke_cnt = 1;
            while (new_candidates.Count > 0 && stroke_cnt < maxCount)
            {
                for (int i = 0; i < new_candidates.Count; i++)
                {
                    for (int j = 0; j < strokes.Count; j++)
                    {
                        // The test is made against the whole candidate, so a stroke can join by
                        // neighbouring any member as IsSpatialNeighbours defines it, not only the
                        // last stroke added.
                        if (!new_candidates[i].Contains(strokes[j]) && new_candidates[i].IsSpatialNeighbours(strokes[j], 0.01))
                        {
                            Strokes candidate = new Strokes(new_candidates[i]);
                            candidate.AddStroke(strokes[j]);
                            if (!candidates.Contains(candidate))
                                candidates.Add(candidate);
                        }
                    }
                }
                // Sets built this round have stroke_cnt + 1 strokes, but the check uses
                // stroke_cnt, so minCount 1 keeps every size from two upward.
                if (stroke_cnt >= minCount)
                    object_candidates.AddRange(candidates);

                // Only the newest sets are extended next round, so each size grows from sets one
                // stroke smaller.
                new_candidates.Clear();
                new_candidates.AddRange(candidates);

                candidates.Clear();
                stroke_cnt++;
            }

            return object_candidates;
        }

        /// <summary>
        /// Builds a symmetric matrix of the smallest Manhattan (|dx|+|dy|) distance between any
        /// point of stroke i and any point of stroke j, indexed by position in the collection. The
        /// diagonal stays 0. Cost is quadratic in strokes and in points per stroke. The ref
        /// argument receives the median bounding-box diagonal of strokes whose textProbability is
        /// 0.
        /// </summary>
        static double[,] ComputeDistances(Strokes strokes, ref double medianDiagonal)
        {
            double[,] distances = new double[strokes.Count, strokes.Count];
            List<double> blackStrokesDiagonals = new List<double>();
            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = i + 1; j < strokes.Count; j++)
                {
                    // Starting at MaxValue lets the first point pair always replace it. A stroke
                    // with no points leaves MaxValue in the matrix, which never passes IsClose.
                    double curDist = double.MaxValue;
                    for (int k = 0; k < strokes[i].Length; k++)
                    {
                        for (int m = 0; m < strokes[j].Length; m++)
                        {
                            Point p1 = strokes[i][k];
                            Point p2 = strokes[j][m];
                            double dist = Math.Abs( p1.X - p2.X)+ Math.Abs( p1.Y - p2.Y);
                            if (dist < curDist)
                            {
                                curDist = dist;
                            }
                        }
                    }
                    distances[i, j] = curDist;
                    distances[j, i] = curDist;
                }
                // Each stroke's diagonal is added once, in the outer loop, and only when
                // textProbability is exactly 0.
                if (strokes[i].textProbability == 0)
                        blackStrokesDiagonals.Add(strokes[i].Bounds.Diagonal());
            }
            // The median is the element at Count/2 after sorting, which is the upper middle for
            // even counts: diagonals 3, 5, 9 and 12 give 9. If no stroke has textProbability 0,
            // the list is empty and the index throws.
            blackStrokesDiagonals.Sort();
            medianDiagonal= blackStrokesDiagonals[blackStrokesDiagonals.Count / 2];
            return distances;
        }

        /// <summary>
        /// Uses single linkage: it takes the smallest precomputed distance between the stroke and
        /// any member and compares it strictly against ratio times medianDiagonal. Matrix indices
        /// are ManagedId values, so they must equal matrix positions. With ratio 0.35 and median
        /// 200 the limit is 70, and a distance of exactly 70 is not close. An empty entity keeps
        /// MaxValue and is never close.
        /// </summary>
        static bool IsClose(Strokes entity, Stroke stroke, double ratio, double[,] distances, double medianDiagonal)
        {
            double dist = double.MaxValue;
            for (int k = 0; k < entity.Count; k++)
            {
                int id1 = entity[k].ManagedId;
                int id2 = stroke.ManagedId;
                if (distances[id1,id2] < dist)
                {
                    dist = distances[id1,id2];
                }
            }
            
            return dist < ratio*medianDiagonal;
        }

        /// <summary>
        /// Returns true when some member's Id is within 1 of the stroke's Id, so Ids 4 and 5 are
        /// continuous while 4 and 6 are not.
        /// </summary>
        static bool IsContinuous(Strokes entity, Stroke stroke)
        {
            for (int i = 0; i < entity.Count; i++)
            {
                if (Math.Abs(entity[i].Id - stroke.Id) <= 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Grows candidates round by round like FindSymbolCandidates, using IsClose against the
        /// distance matrix as the neighbour test. It also limits jumps in Id order: continuous
        /// counts additions not within 1 Id of any member. Such an addition is allowed only while
        /// that count is below maxSplit.
        /// </summary>
        private static List<Strokes> FindSymbolCandidatesContinuous(Strokes strokes, int minCount, int maxCount, double ratio,int maxSplit, double[,] distances, double medianDiagonal)
        {
            if (maxCount < 1) return null;
            List<Strokes> object_candidates = new List<Strokes>();
            List<Strokes> candidates = new List<Strokes>();
            List<Strokes> new_candidates = new List<Strokes>();

            for (int i = 0; i < strokes.Count; i++)
            {
                new_candidates.Add(new Strokes(strokes[i]));
            }
            object_candidates.AddRange(new_candidates);

            int stroke_cnt = 1;
            while (new_candidates.Count > 0 && stroke_cnt < maxCount)
            {
                for (int i = 0; i < new_candidates.Count; i++)
                {
                    for (int j = 0; j < strokes.Count; j++)
                    {
                        bool isContinuous = IsContinuous(new_candidates[i], strokes[j]);
                        // With maxSplit 1, {4} plus 5 stays at 0 jumps, and {4,5} plus 9 is a jump
                        // that is allowed, raising the count to 1. After that, {4,5,9} plus 12 is
                        // rejected, while plus 10 passes because 10 neighbours 9 by Id.
                        bool passSplit = isContinuous || (new_candidates[i].continuous < maxSplit);
                        if (!new_candidates[i].Contains(strokes[j]) && IsClose(new_candidates[i], strokes[j], ratio, distances, medianDiagonal))
                        {
                            if (passSplit)
                            {
                                Strokes candidate = new Strokes(new_candidates[i]);
                                // The copy receives the parent's jump count explicitly, plus one
                                // when this addition was not continuous.
                                candidate.continuous = new_candidates[i].continuous;
                                if (!isContinuous)
                                    candidate.continuous += 1;
                                candidate.AddStroke(strokes[j]);
                                if (!candidates.Contains(candidate))
                                    candidates.Add(candidate);
                            }
                        }
                    }
                }
                if (stroke_cnt >= minCount)
                    object_candidates.AddRange(candidates);

                new_candidates.Clear();
                new_candidates.AddRange(candidates);

                candidates.Clear();
                stroke_cnt++;
            }

            return object_candidates;
        }

        /// <summary>
        /// Returns the position of the first collection containing a stroke whose Id equals id, or
        /// -1 when none does.
        /// </summary>
        private static int FindStrokesId(List<Strokes> strokes, int id)
        {
            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Count; j++)
                {
                    if (strokes[i][j].Id == id)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private static List<Strokes> FindSymbolCandidatesClustering(Strokes strokes, int desiredCount, int[,] distances, double medianDiagonal)
        {
            List<Strokes> object_candidates = new List<Strokes>();
            List<Strokes> clusters = new List<Strokes>();

            for (int i = 0; i < strokes.Count; i++)
            {
                Strokes cluster = new Strokes();
                cluster.AddStroke(strokes[i]);
                clusters.Add(cluster);
            }

            while (clusters.Count > desiredCount)
            {
                int minVal = int.MaxValue;
                int first = -1;
                int second = -1;
                for (int i = 0; i < distances.GetLength(0); i++)
                {
                    for (int j = i+1; j < distances.GetLength(1); j++)
                    {
                        if (distances[i, j] < minVal)
                        {
                            minVal = distances[i, j];
                            first = i;
                            second = j;                            
                        }
                    }
                }
                distances[first, second] = int.MaxValue;
                distances[second, first] = int.MaxValue;
                int firstId = FindStrokesId(clusters, first);
                int secondId = FindStrokesId(clusters,second);

                clusters[firstId].AddStrokes(clusters[secondId]);

                clusters.RemoveAt(secondId);
            }

            object_candidates.AddRange(clusters);

            return object_candidates;
        }

        /// <summary>
        /// Reads traces whose points are comma-separated entries: the first is absolute, and later
        /// points come from adding running offsets. Every coordinate is multiplied by 100 and
        /// rounded, so 1.234 becomes 123. Strokes referenced by traceViews under an annotation
        /// reading "Word" or "Formula" get mode 1, the rest 0. An optional matrix then flips or
        /// rotates the whole set.
        /// </summary>
        public static Strokes LoadStrokesIAMonDo(string filePath)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
            double scaleFactor = 100;
            var xmlDoc = XmlUtils.ReadXmlDocumentFromFile(filePath);
            XmlNodeList strokesList = xmlDoc.GetElementsByTagName(TRACE_ELEMENT);
            Dictionary<int, Stroke> dictStrokes = new Dictionary<int, Stroke>();
            
            for (int i = 0; i < strokesList.Count; i++)
            {
                XmlNode stroke = strokesList[i];

                List<Point> points = new List<Point>();
                // The dictionary key is the xml:id with its first character removed, parsed as an
                // integer, and a duplicate key makes Dictionary.Add throw. The Stroke's own Id is
                // the trace position i instead.
                int id = int.Parse(((XmlElement)stroke).GetAttribute("xml:id").Substring(1));

                Point point = new Point(0, 0);

                int x = 0;
                int y = 0;
                string pointsString = stroke.InnerText;
                string[] pointsStr = pointsString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < pointsStr.Length; j++)
                {
                    // The first entry holds two space-separated numbers and gives the starting
                    // point directly.
                    if (j == 0)
                    {
                        string[] curPointStr = pointsStr[j].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        int x1 = (int)Math.Round(double.Parse(curPointStr[0]) * scaleFactor);
                        int y1 = (int)Math.Round(double.Parse(curPointStr[1]) * scaleFactor);
                        point = new Point(x1, y1); ;
                        points.Add(point);
                    }
                    else if (j == 1)
                    {
                        // The second entry is split on apostrophes, and its first two pieces form
                        // the offset stored in x and y. That offset is added to the first point
                        // and carried forward to later entries.
                        string[] curPointStr = pointsStr[j].Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries);
                        x = (int)Math.Round(double.Parse(curPointStr[0]) * scaleFactor);
                        y = (int)Math.Round(double.Parse(curPointStr[1]) * scaleFactor);
                        point = new Point(point.X + x, point.Y + y);
                        points.Add(point);
                    }
                    else if (j == 2)
                    {
                        // The third entry is split on double quotes, and its two values are added
                        // to x and y before the offset moves the point, so the step itself changes
                        // from entry to entry.
                        string[] curPointStr = pointsStr[j].Split(new char[] { '"' }, StringSplitOptions.RemoveEmptyEntries);
                        x += (int)Math.Round(double.Parse(curPointStr[0]) * scaleFactor);
                        y += (int)Math.Round(double.Parse(curPointStr[1]) * scaleFactor);
                        point = new Point(point.X + x, point.Y + y); ;
                        points.Add(point);
                    }
                    else
                    {
                        // Later entries are scanned character by character because a minus sign
                        // can separate two numbers without a space. A '-' ends the current number
                        // and makes the next one negative, a space ends it and resets the sign,
                        // and scanning stops after two numbers. Both "5-3" and "5 -3" give 500 and
                        // -300.
                        int[] curPoint = new int[2];
                        int curPointId = 0;
                        string curStr = pointsStr[j];
                        string temp = "";
                        double sign = 1;
                        for (int k = 0; k < curStr.Length; k++)
                        {
                            char c = curStr[k];
                            if (c == '-')
                            {
                                if (temp.Length != 0)
                                {
                                    curPoint[curPointId] = (int)Math.Round(double.Parse(temp) * scaleFactor*sign);
                                    curPointId++;
                                }
                                temp = "";
                                sign = -1;
                            }
                            else if (c == ' ')
                            {
                                if (temp.Length != 0)
                                {
                                    curPoint[curPointId] = (int)Math.Round(double.Parse(temp) * scaleFactor*sign);
                                    curPointId++;
                                }
                                temp = "";
                                sign = 1;
                            }
                            else
                            {
                                temp += c;
                            }
                            if (curPointId > 1)
                            {
                                break;
                            }
                        }
                        // The last number has no separator after it.
                        if (temp.Length != 0 && curPointId < 2)
                            curPoint[curPointId] = (int)Math.Round(double.Parse(temp) * scaleFactor*sign);
                        // The parsed pair changes the running offset, and the offset then moves
                        // the point. With x at 10 and a pair (2, -1), x becomes 12 and the new
                        // point lies 12 units right of the previous one.
                        x += curPoint[0];
                        y += curPoint[1];
                        point = new Point(point.X + x, point.Y + y); ;
                        points.Add(point);
                    }
                }

                // Stroke Ids follow trace order, while the dictionary key comes from xml:id; the
                // annotation pass below looks strokes up by that key.
                Stroke s2 = new Stroke(i, points);
                s2.mode = 0;
                dictStrokes.Add(id,s2);
            }

            XmlNodeList annList = xmlDoc.GetElementsByTagName(ANNOTATION_ELEMENT);
            for (int i = 0; i < annList.Count; i++)
            {
                XmlElement ann = (XmlElement)annList[i];
                string type = ann.GetAttribute(TYPE_ATTRIBUTE);
                // Only annotations whose type attribute equals the literal "type" are examined.
                if (type.CompareTo(TYPE_ATTRIBUTE) == 0)
                {
                    if (ann.InnerText.CompareTo("Word") == 0 || ann.InnerText.CompareTo("Formula") == 0)
                    {
                        XmlElement parent = (XmlElement)ann.ParentNode;
                        XmlNodeList traceViewList = parent.GetElementsByTagName(TRACE_INDEX_ELEMENT);
                        for (int j = 0; j < traceViewList.Count; j++)
                        {
                            XmlElement traceView = (XmlElement)traceViewList[j];
                            if (traceView.HasAttribute(TRACE_INDEX_ATTRIBUTE))
                            {
                                string traceRefStr=traceView.GetAttribute(TRACE_INDEX_ATTRIBUTE);
                                // traceDataRef loses its first two characters before parsing, and
                                // the number must match a key taken from an xml:id; an unknown key
                                // throws KeyNotFoundException.
                                int traceId=int.Parse(traceRefStr.Substring(2));
                                Stroke s=dictStrokes[traceId];
                                s.mode = 1;
                            }
                        }
                    }
                }


            }
            // Strokes are taken in the dictionary's enumeration order.
            Strokes strokes = new Strokes(dictStrokes.Values);

            // Only the first matrix element is used. Its text is split into rows by commas and
            // into values by spaces: the first row gives vert and k21, and the second row gives
            // k12 and gor.
            XmlElement matrixElement = (XmlElement)(xmlDoc.GetElementsByTagName("matrix")[0]);
            if (matrixElement != null)
            {
                string matrixStr = matrixElement.InnerText;
                string[] partsStr = matrixStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string[] part1Str = partsStr[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] part2Str = partsStr[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double vert = double.Parse(part1Str[0]);
                double gor = double.Parse(part2Str[1]);
                double k21 = double.Parse(part1Str[1]);
                double k12 = double.Parse(part2Str[0]);
                // vert -1 flips left-right and gor -1 flips up-down. Off-diagonal pairs -1/1 and
                // 1/-1 rotate by plus and minus π/2. Each test is independent, so several
                // transforms can apply, in this order.
                if (vert == -1)
                {
                    strokes.FlipLR();
                }
                if (gor == -1)
                {
                    strokes.FlipUD();
                }
                if(k21==-1 && k12==1)
                {
                    strokes.Rotate(Math.PI/2);
                }
                if (k21 == 1 && k12 == -1)
                {
                    strokes.Rotate(-Math.PI / 2);
                }
            }
            return strokes;
        }

        public static Strokes LoadStrokesLib(string filePath)
        {
            Strokes strokes = new Strokes();
            global::InkML.InkInterpreter interpreter = new global::InkML.InkInterpreter();
            var xmlDoc =XmlUtils.ReadXmlDocumentFromFile(filePath);
            XmlNodeList traceList = xmlDoc.GetElementsByTagName("ink");
            XmlElement rootElement = (XmlElement)traceList[0];
            global::InkML.Definitions defs = new global::InkML.Definitions();
            ((global::InkML.InkElement)defs).ToInkML(xmlDoc);

            interpreter.ParseInk(rootElement, true);
            interpreter.LoadInkFile(filePath);

            return strokes;
        }
        #endregion parsing
    }
}
