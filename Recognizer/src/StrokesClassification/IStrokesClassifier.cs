using System.Collections.Generic;
using System.Linq;

namespace Recognizer.StrokesClassification
{
    /// <summary>
    /// stroke classifier interface
    /// </summary>
    public interface IStrokesClassifier
    {
        /// <summary>
        /// classify stroke
        /// </summary>
        /// <param name="stroke"></param>
        /// <returns>entity derived from IDiagramEntity</returns>
        Recognizer.DiagramEntities.IDiagramEntity Classify(Stroke stroke);
        /// <summary>
        /// classify strokes
        /// </summary>
        /// <param name="strokes"></param>
        /// <returns>return list of entities derived from IDiagramEntity</returns>
        List<Recognizer.DiagramEntities.IDiagramEntity> Classify(Strokes strokes);
    }
}
