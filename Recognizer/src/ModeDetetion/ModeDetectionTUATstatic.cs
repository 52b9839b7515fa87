/*
 * Runs the external stroke-mode classifier in a single static call. Each method initializes its
 * classifier, flattens every stroke's points to integer coordinates along with a table of stroke
 * start offsets, classifies them, optionally copies the result onto the strokes, and releases the
 * classifier before returning. Init and Done bracket each call, so no classifier state is kept
 * between calls.
 */
using System.Collections.Generic;


namespace Recognizer.ModeDetetion
{
    public static class ModeDetectionTUATstatic
    {
        public static int[] ModeDetection(Strokes strokes, int method, double thresh, bool apply = false)
        {
            GalsazaDllCaller.Init(method, thresh);

            int[] labels = new int[strokes.Count];

            List<System.Drawing.Point> points = new List<System.Drawing.Point>(); // The sinals for execution
            List<int> imsize = new List<int>(); // To distinguish between strokes concatenate int the points list

            int cont = 0;
            // imsize holds the running point count after a leading 0, so it has one entry more
            // than there are strokes: strokes of 3 and 5 points give 8 points and imsize [0, 3,
            // 8].
            imsize.Add(cont);

            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Length; j++)
                    points.Add(new System.Drawing.Point((int)strokes[i][j].X, (int)strokes[i][j].Y));

                cont += strokes[i].Length;
                imsize.Add(cont);
            }

            GalsazaDllCaller.Classify(points, imsize, labels);


            // The stored mode is 1 minus the label, so label 1 becomes mode 0 and label 0 becomes
            // mode 1.
            if (apply)
                for (int i = 0; i < strokes.Count; i++)
                    strokes[i].mode = 1 - labels[i];

            GalsazaDllCaller.Done();

            return labels;
        }


        public static int[] ModeDetectionAutomata(Strokes strokes, int method, double thresh, bool apply = false)
        {
            GalsazaDllCaller.InitAutomata(method, thresh);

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

            GalsazaDllCaller.ClassifyAutomata(points, imsize, labels);


            if (apply)
                for (int i = 0; i < strokes.Count; i++)
                    strokes[i].mode = 1 - labels[i];

            GalsazaDllCaller.DoneAutomata();

            return labels;
        }


    }
}
