using System;
using System.Collections.Generic;
using System.Linq;


namespace Recognizer.ModeDetetion
{
    /// <summary>
    /// Normalized automata classifier, initialized here and released in the finalizer of the last
    /// live instance.
    /// </summary>
    public class ModeDetectionGALSAZAAutomataNormalized
    {
        // Instances alive; the classifier is shared, so only the last one releases it.
        private static int instances = 0;

        public ModeDetectionGALSAZAAutomataNormalized(double thresh)
        {
            System.Threading.Interlocked.Increment(ref instances);
            GalsazaDllCaller.InitAutomataNormalized(thresh);
        }

        ~ModeDetectionGALSAZAAutomataNormalized()
        {
            if (System.Threading.Interlocked.Decrement(ref instances) == 0)
                GalsazaDllCaller.DoneAutomataNormalized();
        }

        /// <summary>
        /// Detect modes in the given strokes using GALSAZA library.
        /// </summary>
        /// <param name="strokes">Input strokes.</param>
        /// <param name="apply">Whether the detected modes are assigned to the strokes.</param>
        public int[] ModeDetectionAutomataNormalized(Strokes strokes, bool apply = false)
        {
            int[] labels = new int[strokes.Count];

            List<System.Drawing.Point> points = new List<System.Drawing.Point>(); // The sinals for execution
            List<int> imsize = new List<int>(); // To distinguish between strokes concatenate int the points list
            // One entry per stroke: the rounded distance from the previous stroke's last point to
            // this stroke's first point, measured from the origin for the first stroke.
            List<int> distances = new List<int>();

            Point prev = new Point(0,0);
            int cont = 0;
            imsize.Add(cont);

            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Length; j++)
                    points.Add(new System.Drawing.Point((int)strokes[i][j].X, (int)strokes[i][j].Y));

                cont += strokes[i].Length;
                imsize.Add(cont);
                distances.Add((int)Math.Round(strokes[i].First().Distance(prev)));
                prev = strokes[i].Last();
            }

            // A lone stroke is labelled text without classification; an empty input gives no
            // labels.
            if (labels.Length > 1)
                GalsazaDllCaller.ClassifyAutomataNormalized(points, imsize, distances, labels);
            else if (labels.Length == 1)
                labels[0] = 1; //Text

            if (apply)
                for (int i = 0; i < strokes.Count; i++)
                    strokes[i].mode = 1 - labels[i];

            return labels;
        }
    }
}
