/*
 * Converts characters to and from escapes made of a prefix (by default a backslash and "u") and
 * four hexadecimal digits of the UTF-16 code unit. The string methods escape everything outside
 * printable ASCII, and ParseUnicodeString turns the escapes back into characters.
 */
using System;
using System.Linq;
using System.Text;

namespace Recognizer
{
    public static class UnicodeUtils
    {
        private const string UNICODE_PREFIX = "\\u";
        private const int DIGITS_COUNT = 4;        

        public static string PrintUnicodeChar(char c)
        {
            return PrintUnicodeChar(c, UNICODE_PREFIX);
        }

        public static string PrintUnicodeChar(char c, string prefix)
        {
            string s = new string(c, 1);
            // UTF-16 little-endian puts the low byte first, so b[0] is the low byte and b[1] the
            // high byte.
            byte[] b = Encoding.Unicode.GetBytes(s);
            
            if (b.Length != 2)
            {
                throw new ArgumentException(String.Format("Expected 2 bytes but were {0}.", b.Length));
            }

            return String.Format("{0}{1:x2}{2:x2}", prefix, b[1], b[0]);
        }

        public static string PrintUnicodeString(string str)
        {
            return PrintUnicodeString(str, UNICODE_PREFIX);
        }

        public static string PrintUnicodeString(string str, string prefix)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in str)
            {
                if (c >= ' ' && c <= '~' && c != prefix[0])
                {
                    builder.Append(c);
                }
                else
                {
                    builder.Append(PrintUnicodeChar(c, prefix));
                }
            }
            return builder.ToString();
        }

        public static char ParseUnicodeChar(string unicode)
        {
            return ParseUnicodeChar(unicode, UNICODE_PREFIX);
        }

        public static char ParseUnicodeChar(string unicode, string prefix)
        {
            if (prefix.Length + DIGITS_COUNT != unicode.Length || !unicode.StartsWith(prefix))
            {
                throw new ArgumentException(String.Format("Expected unicode string in format {0}xxxx.", prefix));
            }

            byte[] b = new byte[2];
            // The last two digits give the low byte and the first two the high byte, mirroring
            // PrintUnicodeChar; Convert.ToByte throws FormatException on non-hex digits.
            b[0] = Convert.ToByte(unicode.Substring(prefix.Length + 2, 2), 16);
            b[1] = Convert.ToByte(unicode.Substring(prefix.Length, 2), 16);

            return Encoding.Unicode.GetString(b)[0];
        }

        public static string ParseUnicodeString(string unicode)
        {
            return ParseUnicodeString(unicode, UNICODE_PREFIX);
        }

        public static string ParseUnicodeString(string unicode, string prefix)
        {
            StringBuilder builder = new StringBuilder();
            int prefixLength = prefix.Length;
            int totalLength = prefixLength + DIGITS_COUNT;

            int i = 0;
            while (i < unicode.Length)
            {
                bool isUnicodeChar = i <= unicode.Length - totalLength
                                        && String.Compare(unicode, i, prefix, 0, prefixLength) == 0
                                        && unicode.Substring(i + prefixLength, DIGITS_COUNT).ToCharArray().All(c => IsHexadecimalDigit(c));
                if (isUnicodeChar)
                {
                    string utf16char = unicode.Substring(i, totalLength);
                    builder.Append(ParseUnicodeChar(utf16char, prefix));
                    i += totalLength;
                }
                else
                {
                    builder.Append(unicode[i]);
                    i++;
                }
            }

            return builder.ToString();
        }

        private static bool IsHexadecimalDigit(char c)
        {
            // Lowercasing first lets both cases of A to F count as digits.
            c = char.ToLower(c);
            return '0' <= c && c <= '9' || 'a' <= c && c <= 'f';
        }
    }
}
