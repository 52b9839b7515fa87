using System.Collections.Generic;


namespace Recognizer.ModeDetetion
{
    /// <summary>
    /// Initializes the classifier on construction and releases it in the finalizer of the last
    /// live instance, so release happens only when the GC collects that instance.
    /// </summary>
    public class ModeDetectionGALSAZA
	{
        // Instances alive; the classifier is shared, so only the last one releases it.
        private static int instances = 0;

        public ModeDetectionGALSAZA(int method, double thresh)
        {
            System.Threading.Interlocked.Increment(ref instances);
            GalsazaDllCaller.Init(method, thresh);
        }

        ~ModeDetectionGALSAZA()
        {
            if (System.Threading.Interlocked.Decrement(ref instances) == 0)
                GalsazaDllCaller.Done();
        }

		/// <summary>
        /// Detect modes in the given strokes using GALSAZA library.
        /// </summary>
        /// <param name="strokes">Input strokes.</param>
        /// <param name="apply">Whether the detected modes are assigned to the strokes.</param>
		public int[] ModeDetection(Strokes strokes, bool apply = false)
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

            // A single stroke is labelled text without calling the classifier; an empty input
            // gives no labels.
            if (labels.Length > 1)
                GalsazaDllCaller.Classify(points, imsize, labels);
            else if (labels.Length == 1)
                labels[0] = 1; //Text

            if (apply)
                for (int i = 0; i < strokes.Count; i++)
                    strokes[i].mode = 1 - labels[i];
            
            return labels;
        }
    }
}
