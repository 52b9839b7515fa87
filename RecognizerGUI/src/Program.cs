using System;
using System.Windows.Forms;

namespace RecognizerGUI
{
    static class Program
    {
        /// <summary>
        /// Starts the GUI; an optional argument names a folder of InkML diagrams to load.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
        }
    }
}
