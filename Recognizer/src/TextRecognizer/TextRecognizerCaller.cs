/*
 * Exposes two native text recognizer functions through P/Invoke with the stdcall convention.
 */
using System.Runtime.InteropServices;

namespace Recognizer.TextRecognizer
{
    public static class TextRecognizerCaller
    {        
        /// <summary>
        /// Binds by the exact export name given in EntryPoint, not the method name.
        /// </summary>
        [DllImport("recognizer_dll.dll", EntryPoint = "?InitTextRecognizer@@YAXXZ", CallingConvention = CallingConvention.StdCall)]
        public static extern void InitTextRecognizer();
        
        [DllImport("recognizer_dll.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ResetIncrementalInfo();
    }

}
