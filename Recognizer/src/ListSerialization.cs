/*
 * Writes and reads sequences of T as XML arrays whose root element is named after T plus "List".
 * The file overloads create or open the file and hand the stream to the stream-based methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace Recognizer
{
    public static class ListSerialization
    {
        public static void XmlSerialize<T>(IEnumerable<T> list, Stream stream)
        {
            XmlRootAttribute rootAttribute = GetRootAttribute<T>();
            // Serializing as T[] under this root turns items of a type named Pattern into a
            // PatternList element, so XmlDeserialize must be called with the same T for the root
            // name to match.
            XmlSerializer serializer = new XmlSerializer(typeof(T[]), rootAttribute);
            XmlSerializerNamespaces emptyNamespace = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from writing
            // its default xsi and xsd namespace declarations on the root.
            emptyNamespace.Add(string.Empty, string.Empty);
            serializer.Serialize(stream, list.ToArray(), emptyNamespace);
        }

        public static void XmlSerialize<T>(IEnumerable<T> list, string filePath)
        {
            using (FileStream fileStream = File.Create(filePath))
            {
                XmlSerialize(list, fileStream);
                fileStream.Close();
            }
        }

        public static IList<T> XmlDeserialize<T>(Stream stream)
        {
            XmlRootAttribute rootAttribute = GetRootAttribute<T>();
            XmlSerializer serializer = new XmlSerializer(typeof(T[]), rootAttribute);
            return (T[])serializer.Deserialize(stream);
        }

        public static IList<T> XmlDeserialize<T>(string filePath)
        {
            IList<T> deserialized = null;
            using (FileStream fileStream = File.OpenRead(filePath))
            {
                deserialized = XmlDeserialize<T>(fileStream);
                fileStream.Close();
            }
            return deserialized;
        }

        private static XmlRootAttribute GetRootAttribute<T>()
        {
            return new XmlRootAttribute(typeof(T).Name + "List");
        }
    }
}
