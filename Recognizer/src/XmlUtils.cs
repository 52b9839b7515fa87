using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace Recognizer
{
    /// <summary>
    /// Helpers for reading, writing, importing and serializing XML with consistent reader and
    /// writer settings.
    /// </summary>
    public static class XmlUtils
    {
        /// <summary>
        /// Converts an XML Document to an XML string using the specified document.
        /// </summary>
        /// <param name="document">An XML Document.</param>
        /// <param name="omitXmlDeclaration">True to omit XML declaration when converting.</param>
        /// <returns>An XML string.</returns>
        public static string WriteXmlDocumentToString(XmlDocument document, Boolean omitXmlDeclaration)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                // The string comes from a StringWriter, whose encoding is UTF-16, so a written
                // declaration names utf-16 even in a document built by CreateUtfDocument.
                WriteXmlDocumentToText(document, stringWriter, omitXmlDeclaration);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Writes (saves) an XML Document to an .xml file.
        /// </summary>
        /// <param name="document">An XML Document.</param>
        /// <param name="filePath">A path to the .xml file.</param>
        /// <param name="omitXmlDeclaration">True to omit XML declaration when converting.</param>
        public static void WriteXmlDocumentToFile(XmlDocument document, string filePath, Boolean omitXmlDeclaration)
        {
            // StreamWriter overwrites an existing file and writes UTF-8 by default.
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                WriteXmlDocumentToText(document, writer, omitXmlDeclaration);
                writer.Close();
            }
        }

        /// <summary>
        /// Writes (saves) an XML Document to an stream.
        /// </summary>
        /// <param name="document">An XML Document.</param>
        /// <param name="stream">A <see cref="Stream"/> object to write to.</param>
        /// <param name="omitXmlDeclaration">True to omit XML declaration when converting.</param>
        public static void WriteXmlDocumentToStream(XmlDocument document, Stream stream, Boolean omitXmlDeclaration)
        {
            // Disposing this writer also closes the caller's stream, so the stream cannot be used
            // afterward.
            using (StreamWriter writer = new StreamWriter(stream))
            {
                WriteXmlDocumentToText(document, writer, omitXmlDeclaration);
                writer.Close();
            }
        }

        /// <summary>
        /// Writes (saves) an XML Document to an text file.
        /// </summary>
        /// <param name="document">An XML Document.</param>
        /// <param name="textWriter">A <see cref="TextWriter"/> object to write to.</param>
        /// <param name="omitXmlDeclaration">True to omit XML declaration when converting.</param>
        public static void WriteXmlDocumentToText(XmlDocument document, TextWriter textWriter, Boolean omitXmlDeclaration)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = omitXmlDeclaration;
            // Indentation adds whitespace between elements; ReadXmlDocumentFromText ignores it
            // again when loading.
            settings.Indent = true;

            // The XmlWriter is disposed here but the TextWriter stays open for the caller.
            using (XmlWriter writer = XmlWriter.Create(textWriter, settings))
            {
                document.Save(writer);
                writer.Close();
            }
        }

        /// <summary>
        /// Loads an XML Document from an XML file.
        /// </summary>
        /// <param name="path">A path to the .xml file.</param>
        /// <returns>An XML Document.</returns>
        public static XmlDocument ReadXmlDocumentFromFile(string path)
        {
            // The file is opened read-only and is released even if parsing throws.
            using (FileStream fileStream = File.OpenRead(path))
            {
                return ReadXmlDocumentFromStream(fileStream);
            }
        }

        /// <summary>
        /// Loads an XML Document from a stream.
        /// </summary>
        /// <param name="stream">A <see cref="Stream"/> object to read from.</param>
        /// <returns>An XML Document.</returns>
        public static XmlDocument ReadXmlDocumentFromStream(Stream stream)
        {
            // Disposing the reader also closes the caller's stream.
            using (StreamReader reader = new StreamReader(stream))
            {
                return ReadXmlDocumentFromText(reader);
            }
        }

        /// <summary>
        /// Loads an XML Document from a text file.
        /// </summary>
        /// <param name="textReader">A <see cref="TextReader"/> object to read from.</param>
        /// <returns>An XML Document.</returns>
        public static XmlDocument ReadXmlDocumentFromText(TextReader textReader)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs are not fetched while the document
            // loads.
            doc.XmlResolver = null;
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            // DTDs are allowed here, so documents that carry a DOCTYPE still load.
            settings.ProhibitDtd = false;
            settings.XmlResolver = null;

            using (XmlReader xmlReader = XmlReader.Create(textReader, settings))
            {
                doc.Load(xmlReader);
                xmlReader.Close();
            }

            return doc;
        }

        /// <summary>
        /// Creates an XML Document with UTF-8 encoding.
        /// </summary>
        /// <returns>An XML Document.</returns>
        public static XmlDocument CreateUtfDocument()
        {
            XmlDocument document = new XmlDocument();
            // Only the declaration is added; the caller must append exactly one root element
            // afterward.
            XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "utf-8", null);
            document.AppendChild(declaration);
            return document;
        }

        /// <summary>
        /// Creates an XML Document with an element in it.
        /// </summary>
        /// <param name="element">An XML Element for the new Document element.</param>
        /// <returns>An XML Document.</returns>
        public static XmlDocument CreateDocumentFromElement(XmlElement element)
        {
            XmlDocument document = XmlUtils.CreateUtfDocument();
            XmlUtils.ImportElementToDocument(document, element);
            return document;
        }

        /// <summary>
        /// Imports an element with specified name from source document to new parent for the element in target document. 
        /// </summary>
        /// <param name="targetElement">A <see cref="XmlElement"/> parent of an element in target document.</param>
        /// <param name="sourceDocument">A <see cref="XmlDocument"/> containing the element to import.</param>
        /// <param name="sourceElementName">An element name which is to be imported.</param>
        public static void ImportElementToElement(XmlElement targetElement, XmlDocument sourceDocument, string sourceElementName)
        {
            XmlElement sourceElement = GetElement(sourceDocument, sourceElementName);
            // If no element has that name, GetElement returns null and nothing is appended.
            ImportElementToDocument(targetElement.OwnerDocument, targetElement, sourceElement);
        }

        /// <summary>
        /// Imports an element with specified name from source document. 
        /// </summary>
        /// <param name="targetDocument">A <see cref="XmlDocument"/> where element will be imported.</param>
        /// <param name="sourceDocument">A <see cref="XmlDocument"/> containing the element to import.</param>
        /// <param name="sourceElementName">An element name which is to be imported.</param>
        public static void ImportElementToDocument(XmlDocument targetDocument, XmlDocument sourceDocument, string sourceElementName)
        {
            XmlElement sourceElement = GetElement(sourceDocument, sourceElementName);
            ImportElementToDocument(targetDocument, targetDocument, sourceElement);
        }

        /// <summary>
        /// Imports an element with specified name from source parent element. 
        /// </summary>
        /// <param name="targetDocument">A <see cref="XmlDocument"/> where element will be imported.</param>
        /// <param name="sourceElementParent">A <see cref="XmlElement"/> containing the element to import.</param>
        /// <param name="sourceElementName">An element name which is to be imported.</param>
        public static void ImportElementToDocument(XmlDocument targetDocument, XmlElement sourceElementParent, string sourceElementName)
        {
            // GetElementsByTagName searches all descendants, not just direct children, and only
            // the first match in document order is imported.
            XmlNodeList sourceElements = sourceElementParent.GetElementsByTagName(sourceElementName);
            if (sourceElements.Count > 0)
            {
                ImportElementToDocument(targetDocument, targetDocument, (XmlElement)sourceElements[0]);
            }
        }

        /// <summary>
        /// Imports an element to target document.
        /// </summary>
        /// <param name="targetDocument">A <see cref="XmlDocument"/> where element will be imported.</param>
        /// <param name="element">XmlElement which is to be imported.</param>
        public static void ImportElementToDocument(XmlDocument targetDocument, XmlElement element)
        {
            ImportElementToDocument(targetDocument, targetDocument, element);
        }

        /// <summary>
        /// Imports an element to target document.
        /// </summary>
        /// <param name="targetDocument">A <see cref="XmlDocument"/> where element will be imported.</param>
        /// <param name="targetNode">A <see cref="XmlNode"/> where element will be attached.</param>
        /// <param name="sourceElement">A <see cref="XmlElement"/> which is to be imported.</param>
        public static void ImportElementToDocument(XmlDocument targetDocument, XmlNode targetNode, XmlElement sourceElement)
        {
            // A null source is silently ignored, so callers get no error when the element is
            // missing.
            if (sourceElement != null)
            {
                // ImportNode makes a deep copy owned by targetDocument; appending a node from
                // another document directly would throw.
                XmlNode xmlClone = targetDocument.ImportNode(sourceElement, true);
                targetNode.AppendChild(xmlClone);
            }
        }

        /// <summary>
        /// Imports an content of source document to target element.
        /// </summary>
        /// <param name="targetElement">A <see cref="XmlElement"/> where to attach.</param>
        /// <param name="sourceDocument">A <see cref="XmlDocument"/> containing the element to import.</param>
        public static void ImportDocumentToElement(XmlElement targetElement, XmlDocument sourceDocument)
        {
            // LastChild is used because the XML declaration, if present, comes first and the root
            // element usually comes last.
            XmlNode sourceChildElement = sourceDocument.LastChild;

            XmlNode xmlClone = targetElement.OwnerDocument.ImportNode(sourceChildElement, true);
            targetElement.AppendChild(xmlClone);
        }

        /// <summary>
        /// Gets the first child element with specified element name.
        /// </summary>
        /// <param name="parentElement">A parent <see cref="XmlElement"/> of a searched for element.</param>
        /// <param name="elementName">Name of a searched for element.</param>
        /// <returns>The first child element with specified element name</returns>
        public static XmlElement GetElement(XmlElement parentElement, string elementName)
        {
            // Unlike the document overload, only direct children are searched, not deeper
            // descendants.
            foreach (XmlNode xmlNode in parentElement.ChildNodes)
            {
                if (XmlNodeType.Element == xmlNode.NodeType && elementName == xmlNode.Name)
                {
                    return (XmlElement)xmlNode;
                }
            }
            
            return null;       
        }

        /// <summary>
        /// Gets the first element in the document with specified element name.
        /// </summary>
        /// <param name="document">A <see cref="XmlDocument"/> containing the element to get.</param>
        /// <param name="elementName">Name of a searched for element.</param>
        /// <returns>The first element in the document with specified element name</returns>
        public static XmlElement GetElement(XmlDocument document, string elementName)
        {
            // Searches the whole document in document order, so a nested element with the same
            // name can be returned.
            XmlNodeList elements = document.GetElementsByTagName(elementName);
            if (elements.Count != 0)
                return (XmlElement)elements[0];
            return null;       
        }

        /// <summary>
        /// Gets the text content of the only element with specified element name.
        /// </summary>
        /// <param name="parentElement">An <see cref="XmlElement"/> parent of searched for elements.</param>
        /// <param name="elementName">Name of a searchedfor elements.</param>
        /// <returns>The text content of the child element with specified element name</returns>
        public static string GetTextElement(XmlElement parentElement, string elementName)
        {
            XmlNodeList elements = parentElement.GetElementsByTagName(elementName);
            // Returns null when the name is missing or occurs more than once, counting all
            // descendants.
            if (1 != elements.Count) return null;

            return ((XmlElement)elements[0]).InnerText;
        }

        /// <summary>
        /// Appends new element to the parent element.
        /// </summary>
        /// <param name="parentElement">A parent <see cref="XmlElement"/> of an element to append.</param>
        /// <param name="name">A element name to append.</param>
        /// <returns>An appended element</returns>
        public static XmlElement AppendElement(XmlElement parentElement, string name)
        {
            return XmlUtils.AppendTextElement(parentElement, name, string.Empty);
        }

        /// <summary>
        /// Appends new element to the parent element.
        /// </summary>
        /// <param name="parentElement">A parent <see cref="XmlElement"/> of an element to append.</param>
        /// <param name="name">A element name to append.</param>
        /// <param name="xmlns">An element namespace to append.</param>
        /// <returns>An appended element</returns>
        public static XmlElement AppendElement(XmlElement parentElement, string name, string xmlns)
        {
            return XmlUtils.AppendTextElement(parentElement, name, string.Empty, xmlns);
        }

        /// <summary>
        /// Appends new element to the document.
        /// </summary>
        /// <param name="document">A <see cref="XmlDocument"/> where element will be attached.</param>
        /// <param name="name">A element name to append.</param>
        /// <returns>An appended element</returns>
        public static XmlElement AppendElement(XmlDocument document, string name)
        {
            XmlElement element = document.CreateElement(name);
            document.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Appends new element to the parent element.
        /// </summary>
        /// <param name="parentElement">A parent <see cref="XmlElement"/> of an element to append.</param>
        /// <param name="name">A element name to append.</param>
        /// <param name="text">A text of an element to append.</param>
        /// <returns>An appended element</returns>
        public static XmlElement AppendTextElement(XmlElement parentElement, string name, string text)
        {
            XmlElement element = parentElement.OwnerDocument.CreateElement(name);
            // The text is plain text, not markup; an empty text adds no text node.
            if (text.Length > 0)
                element.InnerText = text;
            parentElement.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Appends new element to the parent element.
        /// </summary>
        /// <param name="parentElement">A parent <see cref="XmlElement"/> of an element to append.</param>
        /// <param name="name">A element name to append.</param>
        /// <param name="text">A text of an element to append.</param>
        /// <param name="xmlns">An element namespace to append.</param>
        /// <returns>An appended element</returns>
        public static XmlElement AppendTextElement(XmlElement parentElement, string name, string text, string xmlns)
        {
            XmlElement element = parentElement.OwnerDocument.CreateElement(name, xmlns);
            if (text.Length > 0)
                element.InnerText = text;
            parentElement.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Serializes an object and writes it to the file.
        /// </summary>
        /// <typeparam name="T">The type of an object.</typeparam>
        /// <param name="obj">An object to serialize.</param>
        /// <param name="filePath">An output file path</param>
        public static void XmlSerializeObject<T>(T obj, string filePath) where T : IXmlSerializable
        {
            using (FileStream fileStream = File.Create(filePath))
            {
                // An XmlSerializer is built on every call; T must have a public parameterless
                // constructor.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(fileStream, obj);
            }
        }

        /// <summary>
        /// Serializes an object to the <see cref="XmlDocument"/>.
        /// </summary>
        /// <typeparam name="T">The type of an object.</typeparam>
        /// <param name="obj">An object to serialize.</param>
        /// <returns>An <see cref="XmlDocument"/> with serialized object.</returns>
        public static XmlDocument XmlSerializeObject<T>(T obj) where T : IXmlSerializable
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // The stream is rewound after writing so the document can be read from its start.
            using (Stream stream = new MemoryStream())
            {
                serializer.Serialize(stream, obj);

                // preparing for reading
                stream.Seek(0, SeekOrigin.Begin);

                // The document is fully loaded before the using block disposes the MemoryStream.
                return XmlUtils.ReadXmlDocumentFromStream(stream);
            }
        }

        /// <summary>
        /// Deserializes an object from specified xml file.
        /// </summary>
        /// <typeparam name="T">The type of a serialized object.</typeparam>
        /// <param name="filePath">A file path to read from.</param>
        /// <returns></returns>
        public static T XmlDeserializeObject<T>(string filePath) where T : IXmlSerializable
        {
            // If deserialization throws, the exception escapes and this default value is never
            // returned.
            T result = default(T);

            using (FileStream xmlFile = File.OpenRead(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                result = (T)serializer.Deserialize(xmlFile);
            }

            return result;
        }

        /// <summary>
        /// Copies the element into a fresh document as its root so the serializer sees it as a
        /// complete document.
        /// </summary>
        public static T XmlDeserializeObject<T>(XmlElement element) where T : IXmlSerializable
        {
            XmlDocument document = XmlUtils.CreateUtfDocument();
            XmlNode importedXmlNode = document.ImportNode(element, true);
            document.AppendChild(importedXmlNode);

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // The document goes through text first because this serializer call takes a reader,
            // not a node.
            string xmlString = WriteXmlDocumentToString(document, false);

            using (StringReader reader = new StringReader(xmlString))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
        /// <summary>
        /// Adds new td element with string content to the end of tr element and returns new element.
        /// </summary>
        /// <param name="content">Content of td element to add.</param>
        /// <param name="document">An xml document.</param>
        /// <param name="trElement">Element to add a new td element to.</param>
        /// <returns>New td element.</returns>
        public static XmlElement AddFieldToRow(string content, XmlDocument document, XmlElement trElement)
        {
            return XmlUtils.AddFieldToRow(document.CreateTextNode(content), document, trElement);
        }

        /// <summary>
        /// Adds new td element with xml content to the end of tr element and returns new element.
        /// </summary>
        /// <param name="content">Content of td element to add.</param>
        /// <param name="document">An xml document.</param>
        /// <param name="trElement">Element to add a new td element to.</param>
        /// <returns>New td element.</returns>
        public static XmlElement AddFieldToRow(XmlNode content, XmlDocument document, XmlElement trElement)
        {
            XmlElement newElement = document.CreateElement("td");
            trElement.AppendChild(newElement);
            // CreateElement never returns null, so content is always appended.
            if (newElement != null)
            {
                newElement.AppendChild(content);
            }
            return newElement;
        }

        /// <summary>
        /// Loads an enumerated object from an element.
        /// </summary>
        /// <typeparam name="T">The enum object type.</typeparam>
        /// <param name="parentElement">An <see cref="XmlElement"/> containing an element with enumerated value.</param>
        /// <param name="enumElementName">The name of an element with enumerated value.</param>
        /// <returns>An enumerated object of a specified type <paramref name="T"/> parsed from a specified element <paramref name="enumElementName"/>.</returns>
        public static T LoadEnum<T>(XmlElement parentElement, string enumElementName)
        {
            string enumText = XmlUtils.GetTextElement(parentElement, enumElementName);
            // A missing or repeated element gives null text, which is passed on to
            // Utils.ParseEnum.
            return Utils.ParseEnum<T>(enumText);
        }
    }
}
