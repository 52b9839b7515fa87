/*
 * Turns a UNIPEN text file into labelled symbols in one pass: pen-down blocks of coordinate lines
 * become strokes numbered in reading order, and each segment line gathers already read strokes by
 * those numbers into a SymbolInstance. Both public entry points call the same Load and differ only
 * in the file name stored on each symbol.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Recognizer.HoP;

namespace Recognizer.InkML
{
    /// <summary>
    /// Reads UNIPEN files (NicIcon .up, UNIPEN .dat): the pen-down coordinate blocks are strokes
    /// and every .SEGMENT line makes a symbol of the strokes it lists, named by its label.
    /// </summary>
    public static class NicIconLoader
    {
        public static List<SymbolInstance> LoadSymbols(string upFile)
        {
            return Load(upFile, Path.GetFileName(upFile));
        }

        public static List<SymbolInstance> LoadAlphabet(FileInfo dat, string rootDir, string subDirName, string fileName)
        {
            return Load(dat.FullName, Path.Combine(subDirName, fileName));
        }

        /// <summary>
        /// A segment line reads: .SEGMENT level strokes quality "label", where strokes lists stroke
        /// numbers and ranges such as 0-2,5.
        /// </summary>
        private static List<SymbolInstance> Load(string path, string fileName)
        {
            Strokes strokes = new Strokes();
            // points is null outside a pen-down block, so coordinate lines there are dropped and a
            // .PEN_UP without a .PEN_DOWN adds no stroke.
            List<Point> points = null;
            List<SymbolInstance> symbols = new List<SymbolInstance>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == ".PEN_DOWN")
                    points = new List<Point>();
                else if (words[0] == ".PEN_UP")
                {
                    // The stroke id is the count before adding, so ids run 0, 1, 2 in file order
                    // and match the numbers segment lines use.
                    if (points != null)
                        strokes.AddStroke(new Stroke(strokes.Count, points));
                    points = null;
                }
                else if (words[0] == ".SEGMENT" && words.Length > 4)
                {
                    Strokes symbolStrokes = new Strokes();
                    // Only words[2], the stroke list, is read; the level and quality words are
                    // skipped.
                    foreach (string range in words[2].Split(','))
                    {
                        string[] ends = range.Split('-');
                        // "0-2" gives ends {0, 2} and strokes 0, 1, 2; a lone "5" gives ends {5},
                        // so both bounds are 5.
                        for (int i = int.Parse(ends[0]); i <= int.Parse(ends[ends.Length - 1]); i++)
                            symbolStrokes.AddStroke(strokes[i]);
                    }
                    SymbolInstance symbol = new SymbolInstance(symbolStrokes);
                    // The label may contain spaces: from the fifth word on the words are rejoined,
                    // so "box 2" stays box 2 after the quotes are trimmed.
                    symbol.Name = string.Join(" ", words.Skip(4)).Trim('"');
                    symbol.fileName = fileName;
                    symbols.Add(symbol);
                }
                else if (points != null && !words[0].StartsWith("."))
                    points.Add(new Point(double.Parse(words[0], CultureInfo.InvariantCulture), double.Parse(words[1], CultureInfo.InvariantCulture)));
            }
            return symbols;
        }
    }
}
