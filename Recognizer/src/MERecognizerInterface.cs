/*
 * Sends strokes to a native recognizer through P/Invoke and returns its first result label.
 * Recognizer copies each stroke into an array of integer point structs, then pins those arrays and
 * an array of pattern structs that point at them. It passes the pattern array to MERecognize,
 * which sets a pointer to its result array and returns that array's length. The results are then
 * read one struct at a time.
 */
using System;
using System.Runtime.InteropServices;

namespace Recognizer
{
    class MERecognizerInterface
    {
        /// <summary>
        /// The field layout mirrors the struct passed to the native side; stroke X, Y, T and P are
        /// truncated to int.
        /// </summary>
        public struct Point_ex
        {
            public int x;
            public int y;
            public int t;
            public int p;
        };

        public struct Pattern_ex
        {
            /// <summary>
            /// n is the number of point structs at the address held in points.
            /// </summary>
            public int n;
            public IntPtr points;
        };

        public struct Result_ex
        {
            public double confidence;
            /// <summary>
            /// The label arrives as a pointer to a null-terminated ANSI string, which the
            /// marshaller turns into a managed string.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string result;
        };

        /// <summary>
        /// Cdecl matches the native export; results is passed by reference so the native side can
        /// set it to its result array.
        /// </summary>
        [DllImport("meRecognizer", CallingConvention = CallingConvention.Cdecl, EntryPoint = "MERecognize")]
        public static extern int MERecognize(IntPtr patterns, int n, ref IntPtr results);

        public string Recognizer(Strokes strokes)
        {
            Pattern_ex[] p = new Pattern_ex[strokes.Count];
            GCHandle[] pointPins = new GCHandle[strokes.Count];

            for (int i = 0; i < strokes.Count; ++i)
            {
                Pattern_ex p1 = new Pattern_ex();

                Point_ex[] points = new Point_ex[strokes[i].Length];

                for (int j = 0; j < points.Length; ++j)
                {
                    Point_ex p2 = new Point_ex();
                    p2.x = (int)strokes[i][j].X;
                    p2.y = (int)strokes[i][j].Y;
                    p2.t = (int)strokes[i][j].T;
                    p2.p = (int)strokes[i][j].P;
                    points[j] = p2;
                }

                // Each point array stays pinned so its address remains valid while the native call
                // reads it; the handles are freed once it returns.
                GCHandle ptspin = GCHandle.Alloc(points, GCHandleType.Pinned);
                pointPins[i] = ptspin;

                p1.points = ptspin.AddrOfPinnedObject();
                p1.n = points.Length;
                p[i] = p1;
            }

            // The pattern array is pinned as well, since the native code reads it by address.
            GCHandle pin = GCHandle.Alloc(p, GCHandleType.Pinned);

            IntPtr results = IntPtr.Zero;

            Int32 resLen = MERecognizerInterface.MERecognize(pin.AddrOfPinnedObject(), p.Length, ref results);
            pin.Free();
            foreach (GCHandle ptspin in pointPins)
                ptspin.Free();

            Result_ex[] res = new Result_ex[resLen];

            for (int i = 0; i < resLen; ++i)
            {
                Result_ex currRes = (Result_ex)Marshal.PtrToStructure(results, typeof(Result_ex));
                res[i] = currRes;
                // Steps the pointer by one struct's unmanaged size to reach the next result.
                results += Marshal.SizeOf(currRes);
            }

            // Only the first result is returned; with no result there is none.
            return resLen > 0 ? res[0].result : null;
        }
    }
}
