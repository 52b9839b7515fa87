using System;
using System.Globalization;

namespace Recognizer
{
    /// <summary>
    /// Formats values with the invariant culture, so debug output reads the same everywhere.
    /// </summary>
    public class DebugFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            IFormattable formattable = arg as IFormattable;
            if (formattable != null)
                return formattable.ToString(format, CultureInfo.InvariantCulture);
            return arg == null ? "" : arg.ToString();
        }
    }
}
