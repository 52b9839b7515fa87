using System.Collections.Generic;

namespace Recognizer.StrokeSegmentation
{
    /// <summary>
    /// Chooses indices of points along a stroke, by a distance or time step.
    /// </summary>
    public interface IStrokeSegmentor
    {
        /// <summary>
        /// generates points along stroke according to i.e distance/time step
        /// </summary>
        /// <param name="stroke">input stroke</param>
        /// <returns>list of points along stroke old stroke points are replaced by current list </returns>
        IList<int> Segment(Stroke stroke);
    
    }
}
