/*
 * Declares a stroke-collection filter and a stroke line-count enum.
 */
using System;

namespace Recognizer.StrokesFilters
{
    public interface IStrokesFilter
    {
        Strokes Filter(Strokes strokes);
    }

    public enum StrokeLineType
    {
        Single = 0, Double = 1, Triple = 2
    };
}
