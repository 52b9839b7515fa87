/*
 * Checks the utility helpers: XML documents written to a file and read back, list XML
 * serialization, Unicode escaping, index-of-min/max on lists, and WeightedValue sums and
 * formatting.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

namespace Recognizer.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void XmlDocumentWrittenAndReadBack()
        {
            XmlDocument document = XmlUtils.CreateUtfDocument();
            XmlElement root = XmlUtils.AppendElement(document, "diagram");
            // The ampersand and angle bracket check that markup characters survive the write and
            // read as plain text.
            XmlUtils.AppendTextElement(root, "name", "flow & <text>");
            // The third argument gives this element a namespace, so it is read back through
            // LastChild rather than by name.
            XmlUtils.AppendTextElement(root, "note", "a < b", "urn:notes");
            string path = Path.GetTempFileName();
            XmlUtils.WriteXmlDocumentToFile(document, path, false);

            XmlDocument read = XmlUtils.ReadXmlDocumentFromFile(path);
            Assert.Equal("flow & <text>", XmlUtils.GetTextElement(read.DocumentElement, "name"));
            Assert.Equal("a < b", read.DocumentElement.LastChild.InnerText);
        }

        [Fact]
        public void ListSerializationRoundTrip()
        {
            MemoryStream stream = new MemoryStream();
            ListSerialization.XmlSerialize(new[] { 1.5, 2.5 }, stream);
            // Rewind before reading, because serializing leaves the stream at its end.
            stream.Position = 0;
            Assert.Contains("<DoubleList>", new StreamReader(stream).ReadToEnd());
            // Rewind again, since ReadToEnd consumed the stream.
            stream.Position = 0;
            Assert.Equal(new[] { 1.5, 2.5 }, ListSerialization.XmlDeserialize<double>(stream));
        }

        [Fact]
        public void UnicodeEscapeAndParse()
        {
            string escaped = UnicodeUtils.PrintUnicodeString("a\u010d\\u0041");
            Assert.Equal("a\\u010d\\u005cu0041", escaped);
            Assert.Equal("a\u010d\\u0041", UnicodeUtils.ParseUnicodeString(escaped));
            // An escape with only two hex digits is left unchanged.
            Assert.Equal("\\u12", UnicodeUtils.ParseUnicodeString("\\u12"));
        }

        [Fact]
        public void IndexOfMinAndMaxFollowTheComparisonSign()
        {
            // char comparison gives the difference of the codes, not just -1 or 1
            Assert.Equal(1, new List<char> { 'c', 'a', 'b' }.IndexOfMin());
            Assert.Equal(1, new List<char> { 'a', 'c', 'b' }.IndexOfMax());
        }

        [Fact]
        public void WeightedValueIsWeightedMeanAndPrintsInvariant()
        {
            // This culture writes decimals with a comma, so the expected "14.000" shows that
            // ToString ignores the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
            WeightedValue value = new WeightedValue();
            value.Add(2, 1);
            value.Add(4, 3);
            // Value is 2×1 + 4×3 = 14 and Weight is 1 + 3 = 4, so the mean is 3.5.
            Assert.Equal(3.5, value.Value / value.Weight);
            Assert.Equal("(14.000, 4.000)", value.ToString());
        }
    }
}
