using System;
using System.IO;

namespace Recognizer.Tests
{
    /// <summary>
    /// Paths of the checkout: the sample diagrams and the CLS folder the recognizer reads from the
    /// working directory.
    /// </summary>
    static class Repo
    {
        public static readonly string Root = FindRoot();

        public static string Sample(string folder, string name)
        {
            return Path.Combine(Root, "samples", folder, name);
        }

        public static string Folder(string folder)
        {
            return Path.Combine(Root, "samples", folder) + Path.DirectorySeparatorChar;
        }

        public static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "RecognizerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Makes the checkout the working directory, where the recognizer finds CLS.
        /// </summary>
        public static void UseRootAsWorkingDirectory()
        {
            Environment.CurrentDirectory = Root;
        }

        private static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "samples")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
