/*
 * Flattens strokes into one point list with boundary offsets and pen-up jump lengths, and hands
 * these to a native classifier set up by the constructor. It can also write the inverse of each
 * result into the stroke's mode. Native state is released only by Close, since the finalizer does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Recognizer.ModeDetetion
{
    public class ModeDetectionTNT
    {
        //constracter
        public ModeDetectionTNT(string dicName, double thresh)
        {
            //初期化処理の呼び出し
            GalsazaDllCaller.InitTNT(dicName, thresh);
        }
        //terminator
        public void Close()
        {
            //終了処理の呼び出し
            GalsazaDllCaller.DoneTNT();
        }
        ~ModeDetectionTNT()//destructor
        {
        }

        public int[] ModeDetection(Strokes strokes, bool apply = false)
        {
            int[] MD_result = new int[strokes.Count];
            List<System.Drawing.Point> pts = new List<System.Drawing.Point>();
            List<int> indices = new List<int>();
            List<int> lengths = new List<int>();
            Point lastpt = new Point(0, 0);
            int ptnums = 0;
            // Starts at 0 and gains each stroke's end offset, giving Count+1 boundaries; strokes
            // of 3 and 5 points give 0, 3, 8.
            indices.Add(ptnums);
            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Length; j++)
                {
                    pts.Add(new System.Drawing.Point((int)strokes[i][j].X, (int)strokes[i][j].Y));
                }
                ptnums = ptnums+strokes[i].Length;
                indices.Add(ptnums);
                // Rounded jump from the previous stroke's last point to this stroke's first; the
                // first stroke is measured from the origin.
                lengths.Add((int)Math.Round(strokes[i].First().Distance(lastpt)));
                lastpt = strokes[i].Last();
            }
            // One stroke skips the classifier and gets 1; no strokes leave an empty array.
            if (MD_result.Length > 1)
            {
                GalsazaDllCaller.ClassifyTNT(pts, indices, lengths, MD_result);
            }
            else if (MD_result.Length == 1)
            {
                MD_result[0] = 1;
            }

            if (apply)
            {
                for (int i = 0; i < strokes.Count; i++)
                {
                    // Stores the complement, so result 1 gives mode 0.
                    strokes[i].mode = 1-MD_result[i];
                }
            }
            return MD_result;
        }
    }
}
