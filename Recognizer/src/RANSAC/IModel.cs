using System.Collections.Generic;

namespace Recognizer.RANSAC
{
    /// <summary>
    /// RANSAC model interface
    /// </summary>
    public interface IModel
    {
        /// <summary>
        /// returns indices of points verifing geometry constraints (e.g. first, middle, last can be three verification points) 
        /// </summary>
        /// <param name="stroke"></param>
        /// <param name="pointIndices"></param>
        /// <param name="threshold"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        List<int> VerifyModel(Stroke stroke, int[] pointIndices, double threshold,ref double err);
        /// <summary>
        /// Number of points the model needs, for example three points to fit a circle.
        /// </summary>
        int PointsNum();
    }
}
