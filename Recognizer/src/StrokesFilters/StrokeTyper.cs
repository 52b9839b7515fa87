/*
 * Declares StrokeTyper, a class with no members, in the stroke filters namespace.
 */
namespace Recognizer.StrokesFilters
{
    public class StrokeTyper
    {
   }
}
