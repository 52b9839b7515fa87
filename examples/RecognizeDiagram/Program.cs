/*
 * Loads an InkML diagram, recognizes it as a flowchart or, when the second argument is
 * "automaton", as a finite automaton, prints the symbols with their relations and the text blocks,
 * and saves a picture. Both branches detect symbol candidates, filter them per stroke, refine text
 * confidences and find relations, then try MaxSumToulbarOffline(FA) in a temporary folder and use
 * RemoveConflicts when that returns false. After the text separator is closed, relations to
 * removed symbols are dropped, residual text blocks are read from what is left and added to the
 * diagram before it is drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Recognizer;
using Recognizer.HoP;
using Recognizer.ModeDetetion;
using Recognizer.StrokesClassification;
using Recognizer.SymbolDetection;
using Recognizer.TextRecognizer;

namespace RecognizeDiagram
{
    /// <summary>
    /// Recognizes a flowchart (or, with "automaton", a finite automaton) drawn in an InkML file,
    /// with the classifiers fitted from the CLS folder of the working directory, prints what it
    /// found and writes a picture of it as name.png.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // With no arguments it prints the usage and exits with 1; every other run returns 0.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: RecognizeDiagram diagram.inkml [automaton]");
                return 1;
            }
            // Any second argument other than "automaton" gives the flowchart branch.
            bool automaton = args.Length > 1 && args[1] == "automaton";
            Diagram diagram = Diagram.Load(args[0]);
            DiagramRecognizer recognizer = new DiagramRecognizer(diagram);
            // CLS is taken relative to the working directory, so the program must be started from
            // the folder that holds it.
            DirectoryInfo cls = new DirectoryInfo("CLS");
            ArrowDetectorPositioning arrowDetector = new ArrowDetectorPositioning("FCinkML");
            string solverFolder = Path.Combine(Path.GetTempPath(), "RecognizeDiagram");
            // CreateDirectory does nothing when the folder already exists, so repeated runs share
            // it.
            Directory.CreateDirectory(solverFolder);

            ModeDetectionTNT textSeparator;
            if (automaton)
            {
                textSeparator = new ModeDetectionTNT("GalsazaTntFA", 0.8);
                recognizer.DetectSymbolCandidatesOfflineAutomata(new MSVMRegressionClassifier(cls, "symbolsFA"), textSeparator, arrowDetector);
                recognizer.FilterSymbolsOnStrokesAdvanced(10);
                recognizer.RefineTextSymbolsConfidencesFA();
                recognizer.FindRelationsOffline();
                // A false result means the solver gave no answer; RemoveConflicts then resolves
                // overlapping symbols instead.
                if (!recognizer.MaxSumToulbarOfflineFA(solverFolder))
                    recognizer.RemoveConflicts();
            }
            else
            {
                textSeparator = new ModeDetectionTNT("GalsazaTntFCinkML", 1.3);
                recognizer.DetectSymbolCandidatesOffline(new MSVMRegressionClassifier(cls, "symbolsFC"), new MSVMRegressionClassifier(cls, "symbolsFCsimple"), textSeparator, arrowDetector);
                recognizer.FilterSymbolsOnStrokesAdvanced(10);
                recognizer.FindRelationsOffline();
                // Here relations are found before text confidences are refined; the automaton
                // branch does these two steps the other way round.
                recognizer.RefineTextSymbolsConfidences();
                if (!recognizer.MaxSumToulbarOffline(solverFolder))
                    recognizer.RemoveConflicts();
            }
            textSeparator.Close();
            recognizer.FilterRelationsWithNonExistentSymbols();
            // The text blocks are found from the final symbols and strokes but are only added to
            // diagram.Symbols later, so the symbol count and listing below leave them out and they
            // are printed on their own.
            List<SymbolInstance> texts = TextProcessor.RecognizeResidualTextBlocks(diagram.Symbols, diagram.Strokes, diagram.medianDiagonalText);

            Console.WriteLine(diagram.Name + ": " + diagram.Symbols.Count + " symbols");
            foreach (SymbolInstance symbol in diagram.Symbols)
            {
                Console.Write("  " + symbol);
                if (symbol.fromSymbol != null)
                    Console.Write("  from " + symbol.fromSymbol.Name + " " + symbol.fromSymbol.Strokes);
                if (symbol.toSymbol != null)
                    Console.Write("  to " + symbol.toSymbol.Name + " " + symbol.toSymbol.Strokes);
                Console.WriteLine();
            }
            foreach (SymbolInstance text in texts)
                Console.WriteLine("  text \"" + text.text + "\" " + text.Strokes + " of " + text.toSymbol.Name + " " + text.toSymbol.Strokes);

            // Added before drawing so the picture shows the text blocks too.
            diagram.Symbols.AddRange(texts);
            VisioWriter visio = new VisioWriter();
            System.Drawing.Bitmap picture = automaton ? visio.GetImageRepreFA(diagram, 1, false) : visio.GetImageRepre(diagram, 1, false, 1);
            // When no picture is made nothing is saved, and the exit code is still 0.
            if (picture != null)
            {
                picture.Save(diagram.Name + ".png", System.Drawing.Imaging.ImageFormat.Png);
                Console.WriteLine("picture: " + diagram.Name + ".png");
            }
            return 0;
        }
    }
}
