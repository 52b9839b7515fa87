using System.Collections.Generic;


namespace Recognizer.ModeDetetion
{
    /// <summary>
    /// Automata variant; init and release follow the objects' lifetime, the release coming from the
    /// last live instance's finalizer.
    /// </summary>
    public class ModeDetectionGALSAZAAutomata
    {
        // Instances alive; the classifier is shared, so only the last one releases it.
        private static int instances = 0;

        public ModeDetectionGALSAZAAutomata(int method, double thresh)
        {
            System.Threading.Interlocked.Increment(ref instances);
            GalsazaDllCaller.InitAutomata(method, thresh);
        }

        ~ModeDetectionGALSAZAAutomata()
        {
            if (System.Threading.Interlocked.Decrement(ref instances) == 0)
                GalsazaDllCaller.DoneAutomata();
        }

        /// <summary>
        /// Detect modes in the given strokes using GALSAZA library.
        /// </summary>
        /// <param name="strokes">Input strokes.</param>
        /// <param name="apply">Whether the detected modes are assigned to the strokes.</param>
	    public int[] ModeDetectionAutomata(Strokes strokes, bool apply = false)
        {
            int[] labels = new int[strokes.Count];

            List<System.Drawing.Point> points = new List<System.Drawing.Point>(); // The sinals for execution
            List<int> imsize = new List<int>(); // To distinguish between strokes concatenate int the points list

            int cont = 0;
            imsize.Add(cont);

            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Length; j++)
                    points.Add(new System.Drawing.Point((int)strokes[i][j].X, (int)strokes[i][j].Y));

                cont += strokes[i].Length;
                imsize.Add(cont);
            }

            // A single stroke is labelled text directly; an empty input gives no labels.
            if (labels.Length > 1)
                GalsazaDllCaller.ClassifyAutomata(points, imsize, labels);
            else if (labels.Length == 1)
                labels[0] = 1; //Text

            if (apply)
                for (int i = 0; i < strokes.Count; i++)
                    strokes[i].mode = 1 - labels[i];

            return labels;
        }
    }
}
