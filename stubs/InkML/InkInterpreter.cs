// Stand-in for the outside InkML library: reads the traces of an <ink> element.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace InkML
{
    /// <summary>
    /// An element of an InkML document.
    /// </summary>
    public interface InkElement
    {
        XmlElement ToInkML(XmlDocument document);
    }

    /// <summary>
    /// The definitions block of an InkML document.
    /// </summary>
    public class Definitions : InkElement
    {
        public XmlElement ToInkML(XmlDocument document)
        {
            return document.CreateElement("definitions", document.DocumentElement.NamespaceURI);
        }
    }

    /// <summary>
    /// Reads the traces of an ink element: one list of (x, y) per trace.
    /// </summary>
    public class InkInterpreter
    {
        public List<List<double[]>> Traces = new List<List<double[]>>();

        public void ParseInk(XmlElement ink, bool clear)
        {
            if (clear)
                Traces.Clear();
            foreach (XmlElement trace in ink.GetElementsByTagName("trace"))
            {
                List<double[]> points = new List<double[]>();
                foreach (string point in trace.InnerText.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] c = point.Split(new char[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    points.Add(new double[] { double.Parse(c[0], CultureInfo.InvariantCulture), double.Parse(c[1], CultureInfo.InvariantCulture) });
                }
                Traces.Add(points);
            }
        }

        public void LoadInkFile(string filePath)
        {
            XmlDocument document = new XmlDocument();
            document.Load(filePath);
            ParseInk(document.DocumentElement, true);
        }
    }
}
