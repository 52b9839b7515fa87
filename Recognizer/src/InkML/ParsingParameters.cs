namespace Recognizer.InkML
{
    /// <summary>
    /// Separators of the trace text: points are separated by ',' and their coordinates by ' '.
    /// </summary>
    public class ParsingParameters
    {
        public char[] PointsSeparator = new char[] { ',' };
        public char[] CoordinatesSeparator = new char[] { ' ' };
    }
}
