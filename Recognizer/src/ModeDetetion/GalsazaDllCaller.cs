/*
 * Exposes four native stroke classifiers through P/Invoke, each with Init, Classify and Done entry
 * points, and wraps each Classify in a list-based overload. A wrapper turns the point,
 * stroke-index and optional off-stroke-time lists into arrays. It asks the library to classify
 * strkIdxs.Count - 1 strokes, then copies that many ints from the returned native pointer into the
 * caller's isFigure array. None of the wrappers calls Init or Done, so setting up and shutting
 * down a library is left to the caller.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Recognizer.ModeDetetion
{
    /// <summary> Handles the loading of the three possible DLL based testing libraries for TNT, FreeArchi and FreeArchi normalized, as well as
    /// loading strokes in the adequate formats and obtaining results from the DLL 
    /// FAO: IMPORTANT, ENSURE THAT IN CASE YOU ARE LOADING THE .NET INTERFACE (FreeArchi Normalized), ALL OF THE REQUIRED DLLS ARE IN THE Debug 
    /// FOLDER.</summary>
    /// <remarks> For more information and library details check the csharpInterface.cc on the TNT_FreeArchi_12-13_Galsaza_Csvn folder </remarks>
    public static class GalsazaDllCaller
    {

        // Different implementations or interfaces provided for TNT and Words&Shapes.
        #region Initialization methods
        [DllImport("GalsazaTntClassifier.dll", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InitTNT([In, MarshalAs(UnmanagedType.LPStr)] string dicName, double threshold);


        /// <summary>
        /// Points are passed as System.Drawing.Point structs, each a pair of ints, and [In, Out]
        /// lets values the library writes into the array show up in the managed copy. result
        /// receives a native pointer to the per-stroke output.
        /// </summary>
        [DllImport("GalsazaTntClassifier.dll", EntryPoint = "Classify", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClassifyTNT([In, Out] System.Drawing.Point[] points, [In] int[] strkIdxs, [In] int[] offStrokeTime, int strkCnt, out System.IntPtr result);


        [DllImport("GalsazaTntClassifier.dll", EntryPoint = "Done", CallingConvention = CallingConvention.StdCall)]
        public static extern void DoneTNT();

        /// <summary>
        /// Same three entry points as the TNT library, but Init takes a method number instead of a
        /// dictionary name, and Classify takes no off-stroke times.
        /// </summary>
        [DllImport("GalsazaDll.dll", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Init(int method, double threshold);


        [DllImport("GalsazaDll.dll", EntryPoint = "Classify", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Classify([In, Out] System.Drawing.Point[] points, [In] int[] strkIdxs, int strkCnt, out System.IntPtr result);

        [DllImport("GalsazaDll.dll", EntryPoint = "Done", CallingConvention = CallingConvention.StdCall)]
        public static extern void Done();



        [DllImport("FAGalsazaDll.dll", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InitAutomata(int method, double threshold);

        [DllImport("FAGalsazaDll.dll", EntryPoint = "Classify", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClassifyAutomata([In, Out] System.Drawing.Point[] points, [In] int[] strkIdxs, int strkCnt, out System.IntPtr result);

        [DllImport("FAGalsazaDll.dll", EntryPoint = "Done", CallingConvention = CallingConvention.StdCall)]
        public static extern void DoneAutomata();

        /// <summary>
        /// The library name includes a subfolder, so the loader looks for GalsazaTNTEngine.dll
        /// under TNT-FA1.1_norm; its Init takes only the threshold.
        /// </summary>
        [DllImport("TNT-FA1.1_norm\\GalsazaTNTEngine.dll", EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InitAutomataNormalized(double threshold);

        [DllImport("TNT-FA1.1_norm\\GalsazaTNTEngine.dll", EntryPoint = "Classify", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClassifyAutomataNormalized([In, Out] System.Drawing.Point[] points, [In] int[] strkIdxs, [In] int[] offStrokeTime, int strkCnt, out System.IntPtr result);

        [DllImport("TNT-FA1.1_norm\\GalsazaTNTEngine.dll", EntryPoint = "Done", CallingConvention = CallingConvention.StdCall)]
        public static extern void DoneAutomataNormalized();
        #endregion

        #region High level methods for classification in Recognizer format

        /// <summary>
        /// strkIdxs holds one more entry than there are strokes, so a three-entry list classifies
        /// two strokes and copies two ints. isFigure must hold at least that many elements or
        /// Marshal.Copy throws; an empty strkIdxs gives a count of -1, which also makes it throw.
        /// </summary>
        public static void ClassifyTNT(List<System.Drawing.Point> points, List<int> strkIdxs, List<int> offStrokeTime, int[] isFigure)
        {
            System.IntPtr ret;
            ClassifyTNT(points.ToArray(), strkIdxs.ToArray(), offStrokeTime.ToArray(), (strkIdxs.Count - 1), out ret);
            Marshal.Copy(ret, isFigure, 0, (strkIdxs.Count - 1));
        }

        /// <summary>
        /// Same list-to-array and copy steps as the TNT wrapper, without off-stroke times, against
        /// GalsazaDll.dll.
        /// </summary>
        public static void Classify(List<System.Drawing.Point> points, List<int> strkIdxs, int[] isFigure)
        {
            System.IntPtr ret;
            Classify(points.ToArray(), strkIdxs.ToArray(), (strkIdxs.Count - 1), out ret);
            Marshal.Copy(ret, isFigure, 0, (strkIdxs.Count - 1));
        }

        public static void ClassifyAutomata(List<System.Drawing.Point> points, List<int> strkIdxs, int[] isFigure)
        {
            System.IntPtr ret;
            ClassifyAutomata(points.ToArray(), strkIdxs.ToArray(), (strkIdxs.Count - 1), out ret);
            Marshal.Copy(ret, isFigure, 0, (strkIdxs.Count - 1));
        }
        public static void ClassifyAutomataNormalized(List<System.Drawing.Point> points, List<int> strkIdxs, List<int> offStrokeTime, int[] isFigure)
        {
            System.IntPtr ret;
            ClassifyAutomataNormalized(points.ToArray(), strkIdxs.ToArray(), offStrokeTime.ToArray(), (strkIdxs.Count - 1), out ret);
            Marshal.Copy(ret, isFigure, 0, (strkIdxs.Count - 1));
        }

        #endregion
    }
}
