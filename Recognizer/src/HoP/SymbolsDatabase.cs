/*
 * Keeps a dictionary of named handwritten-symbol classes, each holding instances with strokes and
 * a shape descriptor, and classifies new strokes by nearest neighbours over all stored instances.
 * The loaders read several on-disk sources, give each instance a descriptor through
 * ComputeDescriptor with the type code fixed at construction, and group instances by name with
 * per-class IDs. FindNNs, Classify and EvaluateDatabase compare a query descriptor with every
 * stored one, sort by distance and vote among the nearest. The Export methods read a list of InkML
 * files or CSV folders and write feature and label text files for outside training. The arrow
 * methods estimate each arrow's direction from its shaft and describe nearby strokes relative to
 * its tip. Stored and query descriptors must be of one type, which EvaluateDatabase restores by
 * re-describing when the two databases differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Recognizer.InkML;
using Recognizer.StrokesFilters;
using Recognizer.OfflineFeatures;
using Recognizer.StrokesClassification;
using Recognizer.Clustering;
using Recognizer.Distance;

namespace Recognizer.HoP
{
    /// <summary>
    /// All symbol data lives in the symbols dictionary. The int indexer, Symbols, SymbolInstances,
    /// GetInstance and Export all read it in dictionary enumeration order, so instance positions
    /// depend on the order in which classes were first added. The loaders and AddSymbol add to the
    /// dictionary rather than replacing it. Only Load clears it first. Queries such as Classify,
    /// FindNNs and EvaluateDatabase scan every stored instance, so their cost grows linearly with
    /// the number of instances.
    /// </summary>
    public class SymbolsDatabase
    {
        /// <summary>
        /// Result row of a nearest-neighbour scan: the stored instance and its descriptor distance
        /// to the query. FindNNs, Classify and EvaluateDatabase sort lists of these with
        /// CompareByDistance, so index 0 is the closest stored instance.
        /// </summary>
        public struct NNResult
        {
            public SymbolInstance symbol;
            public double dist;

            public NNResult(SymbolInstance symbol, double dist)
            {
                this.symbol = symbol;
                this.dist = dist;
            }
        }

        /// <summary>
        /// Tally for one class during a k-nearest-neighbour vote. While neighbours are counted,
        /// confidence holds the sum of their raw distances and occurences holds their number.
        /// Classify later rewrites confidence into a probability-like score, while EvaluateDatabase
        /// leaves it as the sum.
        /// </summary>
        public struct ClassifficationResult
        {
            public string symbolName;
            public double confidence;
            public int occurences;

            /// <summary>
            /// The constructor stands for the first neighbour seen of a class, so occurences starts
            /// at 1 and confidence at that neighbour's distance. Later neighbours of the same class
            /// increment the count and add to the sum.
            /// </summary>
            public ClassifficationResult(string symbolName, double confidence)
            {
                occurences = 1;
                this.symbolName = symbolName;
                this.confidence = confidence;
            }

            public override string ToString()
            {
                // Example: name "data" with 3 occurrences and confidence 0.5 gives "data (03) -
                // 0.500". The count is zero-padded to two digits, and the decimal separator
                // follows the current culture.
                return symbolName + " (" + occurences.ToString("00") + ") - " + confidence.ToString("0.000");
            }
        }

        /// <summary>
        /// Pairs an integer index with a distance. The DistResult overload of CompareByDistance
        /// orders values of this type by ascending distance.
        /// </summary>
        private struct DistResult
        {
            public double dist;
            public int id;
            public DistResult(int id, double dist)
            {
                this.id = id;
                this.dist = dist;
            }
        }

        public const string SYMBOL_ELEMENT = "Symbol";
        public const string NAME_ELEMENT = "Name";
        public const string ID_ATTRIBUTE = "Id";
        public const string COUNT_ATTRIBUTE = "Count";
        public const string DESCRIPTOR_ELEMENT = "Descriptor";
        public const string STROKES_ELEMENT = "Strokes";
        public const string INSATNCE_ELEMENT = "SymbolInstance";
        public const string INSTANCES_ELEMENT = "Instances";

        public const string DESCRIPTOR_ATTRIBUTE = "Descriptor";
        public const string STROKES_ATTRIBUTE = "Strokes";

        /// <summary>
        /// Descriptor type codes. The value given to the constructor is stored in usedDescriptors,
        /// selects the descriptor class in ComputeDescriptor, and is compared through
        /// DescriptorType when EvaluateDatabase tests another database.
        /// </summary>
        public const int DESCRIPTOR_SIMPLE_XY = 0;
        public const int DESCRIPTOR_SIMPLE_T = 1;
        public const int DESCRIPTOR_COMPOSED_XYT = 2;
        public const int DESCRIPTOR_EXHAUSTIVE_XY = 3;
        public const int DESCRIPTOR_EXHAUSTIVE_A = 4;
        public const int DESCRIPTOR_COMPOSED = 5;
        public const int DESCRIPTOR_SPECIFIC = 6;
        public const int DESCRIPTOR_MASS = 7;
        public const int DESCRIPTOR_COMPOSITIONS = 8;
        public const int DESCRIPTOR_ARROWS = 9;
        public const int DESCRIPTOR_ANGLES = 10;
        public const int DESCRIPTOR_LOOP = 11;
        public const int DESCRIPTOR_COMPOSED2 = 12;
        public const int DESCRIPTOR_Text1 = 13;
        public const int DESCRIPTOR_COMPOSED2_AUGMENTED = 14;
        public const int DESCRIPTOR_OFFLINE = 15;

        /// <summary>
        /// Returns a display name for a type code, or "Descriptor" for an unknown code. Each of the
        /// sixteen codes has its own name here, but ComputeDescriptor builds a DescriptorXY for
        /// DESCRIPTOR_ANGLES, DESCRIPTOR_Text1 and DESCRIPTOR_OFFLINE. For those three codes, the
        /// name and the descriptor actually built differ.
        /// </summary>
        public static string GetDescriptorName(int type)
        {
            switch (type)
            {
                case DESCRIPTOR_SIMPLE_XY:
                    return "DescriptorXY";
                case DESCRIPTOR_SIMPLE_T:
                    return "DescriptorT";
                case DESCRIPTOR_COMPOSED_XYT:
                    return "DescriptorXYT";
                case DESCRIPTOR_EXHAUSTIVE_XY:
                    return "DescriptorExhaustiveXY";
                case DESCRIPTOR_EXHAUSTIVE_A:
                    return "DescriptorExhaustiveA";
                case DESCRIPTOR_COMPOSED:
                    return "DescriptorComposed";
                case DESCRIPTOR_SPECIFIC:
                    return "DescriptorSpecific";
                case DESCRIPTOR_MASS:
                    return "DescriptorMass";
                case DESCRIPTOR_COMPOSITIONS:
                    return "DescriptorCompositions";
                case DESCRIPTOR_ARROWS:
                    return "DescriptorArrows";
                case DESCRIPTOR_ANGLES:
                    return "DescriptorAngles";
                case DESCRIPTOR_LOOP:
                    return "DescriptorLoop";
                case DESCRIPTOR_COMPOSED2:
                    return "DescriptorComposed2";
                case DESCRIPTOR_Text1:
                    return "DescriptorText1";
                case DESCRIPTOR_COMPOSED2_AUGMENTED:
                    return "DescriptorComposed2_Augmented";
                case DESCRIPTOR_OFFLINE:
                    return "DescriptorOffline";
                default:
                    return "Descriptor";
            }
        }

        /// <summary>
        /// Descriptor type code fixed at construction. ComputeDescriptor and AddSymbol both use it,
        /// so every descriptor this database produces itself is of one type.
        /// </summary>
        private int usedDescriptors;

        /// <summary>
        /// Passed unchanged to HoPSymbol.Save for each class, and exposed through SaveStrokes.
        /// </summary>
        private bool saveStrokes;

        /// <summary>
        /// Directory that Load reads from and Save writes to. The constructor creates it when it
        /// does not exist.
        /// </summary>
        private DirectoryInfo databaseDirectory;

        /// <summary>
        /// Maps a class name to its class. Every entry added in this class uses the class's own
        /// Name as the key, so the key and HoPSymbol.Name agree and a name occurs only once.
        /// </summary>
        private Dictionary<string, HoPSymbol> symbols;

        /// <summary>
        /// Class names in the order first met, rebuilt from scratch by CreateTestDatabase and by
        /// most loaders. AddSymbol, Load, LoadInkmlNegative and LoadInkmlText do not touch it, so
        /// after those it keeps an earlier value or stays null.
        /// </summary>
        List<string> symbolNames;

        public delegate void StrokesVisualizationCallback(Strokes strokes, int count, Point t1, Point t2, string cls);
        public event StrokesVisualizationCallback VisualizeStrokes;

        char[] pointsSeparator = new char[] { ',' };

        /// <summary>
        /// Running total of the time spent inside ComputeDescriptor during loading. LoadNicIcon
        /// adds to whatever it already holds. LoadInkml resets it before adding, so after LoadInkml
        /// it covers that call alone.
        /// </summary>
        public TimeSpan timeMeasure = new TimeSpan(0);

        DateTime start, end;
        TimeSpan cvTime, accTime;
        double[,] W;
        double[] W0;
        
        /// <summary>
        /// Only stores settings and prepares the directory. No data is read here, so the symbol map
        /// stays empty until Load, AddSymbol or a loader fills it. Constructing the object can
        /// therefore create a directory on disk as a side effect.
        /// </summary>
        public SymbolsDatabase(string dir, int usedDescriptors, bool saveStrokes)
        {
            this.usedDescriptors = usedDescriptors;

            this.saveStrokes = saveStrokes;

            databaseDirectory = new DirectoryInfo(dir);

            if (!databaseDirectory.Exists)
                databaseDirectory.Create();

            symbols = new Dictionary<string, HoPSymbol>();
        }

        /// <summary>
        /// Creates the class on its first instance. The descriptor is computed with this database's
        /// descriptor type.
        /// </summary>
        public void AddSymbol(string name, Strokes strokes)
        {
            if (!symbols.ContainsKey(name))
            {
                HoPSymbol hopsymbol = new HoPSymbol(name);

                // The instance is added before the new class enters the dictionary. If AddInstance
                // throws, the name is not registered, and a later call starts the class afresh.
                hopsymbol.AddInstance(strokes, usedDescriptors);

                symbols.Add(name, hopsymbol);
            }
            else
            {
                // The string indexer is a plain dictionary lookup. ContainsKey has just confirmed
                // the name, so KeyNotFoundException cannot occur here.
                HoPSymbol hopsymbol = this[name];

                hopsymbol.AddInstance(strokes, usedDescriptors);
            }
        }
        /// <summary>
        /// Builds this database as the test split. For each class of trainDatabase, its last 30% of
        /// instances are moved here. This mutates trainDatabase, so call it only once per loaded
        /// training set.
        /// </summary>
        public void CreateTestDatabase(SymbolsDatabase trainDatabase)
        {
            // symbolNames lists every train class in the train dictionary's order, including
            // classes that end up with no test instances.
            symbolNames = new List<string>();

            string[] names = trainDatabase.symbols.Keys.ToArray();

            for (int ii = 0; ii < names.Length; ii++)
            {
                HoPSymbol temp = trainDatabase.symbols[names[ii]];

                // A new class with the same name collects the moved instances, while the original
                // class object stays in trainDatabase with its first 70% left. A class with a
                // single instance gives a split of (int)(1 * 0.7) = 0, so its only instance moves
                // and the train side keeps an empty class.
                HoPSymbol train = new HoPSymbol(temp.Name);

                symbolNames.Add(train.Name);

                // Split point. Example: 10 instances gives (int)(10 * 0.7) = 7, so indices 7, 8
                // and 9 move and 7 stay.
                int i = (int)(temp.Instances.Count * 0.7);

                // RemoveAt(i) shifts the next instance into slot i, so i never changes. The loop
                // ends when the count drops to i.
                while(i != temp.Instances.Count)
                {
                    // Reading index i on every pass takes the next instance to move, because the
                    // previous RemoveAt shifted that instance into slot i.
                    SymbolInstance instance = temp.Instances[i];

                    // Test IDs are renumbered from 0 within each class, in the order they are
                    // moved.
                    instance.ID = train.Count;

                    // The same SymbolInstance object moves, so the ID just assigned is the one it
                    // carries from now on. No descriptor is computed for it in this method.
                    train.AddInstance(instance);

                    temp.Instances.RemoveAt(i);
                }

                // Dictionary.Add throws on a name already present, so this database must not hold
                // any of the train class names before the call. The usual case is a freshly
                // constructed, empty database.
                symbols.Add(train.Name, train);
            }
        }

        /// <summary>
        /// Replaces everything in memory with the contents of the database directory. Duplicate
        /// symbol names there throw.
        /// </summary>
        public void Load()
        {
            // Clearing comes first. If LoadMany or a later Add throws, the map holds only the
            // classes added before the failure.
            symbols.Clear();

            // ToList().ToArray() reads the LoadMany sequence into an array once, before any entry
            // is added.
            HoPSymbol[] temp = HoPSymbol.LoadMany(databaseDirectory).ToList().ToArray();

            for (int i = 0; i < temp.Length; i++)
            {
                symbols.Add(temp[i].Name, temp[i]);
            }
        }

        /// <summary>
        /// Reads the .up files in dir and gives every instance a descriptor of this database's
        /// type, with preprocessing. It then groups the instances by name into classes. A missing
        /// directory returns with nothing changed. Classes already in the map are kept, and new
        /// instances are appended to them with IDs continuing from each class's current count.
        /// </summary>
        public void LoadNicIcon(string dir, string file)
        {
            DirectoryInfo nic = new DirectoryInfo(dir);

            if (!nic.Exists)
                return;

            // Only files directly inside dir are searched, not its subdirectories.
            FileInfo[] files = nic.GetFiles("*.up");

            List<SymbolInstance> symbolInstances = new List<SymbolInstance>();

            for (int i = 0; i < files.Length; i++)
            {
                // "all" loads every .up file. Otherwise only the file with exactly this name is
                // loaded.
                if ((file.CompareTo("all") == 0) || (file.CompareTo(files[i].Name) == 0))
                {
                    // Every instance the loader returns for the file is kept, whatever its name.
                    List<SymbolInstance> nicIcons = NicIconLoader.LoadSymbols(files[i].FullName);

                    for (int j = 0; j < nicIcons.Count; j++)
                    {
                        SymbolInstance temp = nicIcons[j];

                        // Only descriptor computation is timed, using wall-clock DateTime.Now
                        // readings, so file parsing is not counted in timeMeasure.
                        DateTime s = DateTime.Now;
                        temp.Descriptor = ComputeDescriptor(temp.Strokes, true);
                        DateTime e = DateTime.Now;

                        TimeSpan temp2 = e - s;
                        timeMeasure += temp2;

                        nicIcons[j] = temp;

                        symbolInstances.Add(temp);
                    }
                }
            }

            // symbolNames is rebuilt from this call's instances only. Classes still in the
            // dictionary from earlier loads are then missing from it.
            symbolNames = new List<string>();

            for (int i = 0; i < symbolInstances.Count; i++)
            {
                SymbolInstance pi = symbolInstances[i];

                if (!symbolNames.Contains(pi.Name))
                    symbolNames.Add(pi.Name);

                // The first instance of a class gets ID 0. Later ones get the class count before
                // insertion, so IDs run 0..n-1 within each class.
                if (!symbols.ContainsKey(pi.Name))
                {
                    HoPSymbol hopsymbol = new HoPSymbol(symbolInstances[i].Name);

                    pi.ID = 0;

                    hopsymbol.AddInstance(pi);

                    symbols.Add(pi.Name, hopsymbol);
                }
                else
                {
                    HoPSymbol hopsymbol = this[pi.Name];

                    pi.ID = hopsymbol.Count;

                    hopsymbol.AddInstance(pi);
                }
            }
        }

        /// <summary>
        /// Reads samples from the data/1a folder under dir. Every .dat file in each of its
        /// immediate subdirectories goes to NicIconLoader.LoadAlphabet, together with dir and the
        /// subdirectory and file names. Each instance is described with preprocessing, but unlike
        /// LoadNicIcon the time is not added to timeMeasure. Grouping into classes and ID numbering
        /// follow the same rules as LoadNicIcon.
        /// </summary>
        public void LoadUnipen(string dir)
        {
            DirectoryInfo unipen = new DirectoryInfo(Path.Combine(dir, "data", "1a"));

            // A missing data/1a folder returns silently, leaving the database and symbolNames
            // unchanged.
            if (!unipen.Exists)
                return;

            List<SymbolInstance> symbolInstances = new List<SymbolInstance>();

            DirectoryInfo[] dirs = unipen.GetDirectories();

            for (int i = 0; i < dirs.Length; i++)
            {
                FileInfo[] files = dirs[i].GetFiles("*.dat");

                for (int j = 0; j < files.Length; j++)
                {
                    List<SymbolInstance> nicIcons = NicIconLoader.LoadAlphabet(files[j], dir, dirs[i].Name, files[j].Name);

                    for (int t = 0; t < nicIcons.Count; t++)
                    {
                        SymbolInstance temp = nicIcons[t];

                        temp.Descriptor = ComputeDescriptor(temp.Strokes, true);

                        nicIcons[t] = temp;

                        symbolInstances.Add(temp);
                    }
                }
            }

            symbolNames = new List<string>();

            for (int i = 0; i < symbolInstances.Count; i++)
            {
                SymbolInstance pi = symbolInstances[i];

                if (!symbolNames.Contains(pi.Name))
                    symbolNames.Add(pi.Name);

                // Example: instances named a, b, a in a fresh database give the first a ID 0, b ID
                // 0, and the second a ID 1.
                if (!symbols.ContainsKey(pi.Name))
                {
                    HoPSymbol hopsymbol = new HoPSymbol(symbolInstances[i].Name);

                    pi.ID = 0;

                    hopsymbol.AddInstance(pi);

                    symbols.Add(pi.Name, hopsymbol);
                }
                else
                {
                    HoPSymbol hopsymbol = this[pi.Name];

                    pi.ID = hopsymbol.Count;

                    hopsymbol.AddInstance(pi);
                }
            }
        }

        /// <summary>
        /// Reads a list file found in dir and loads every listed InkML file through
        /// InkmlLoader.LoadSymbols. Every symbol is described, and all except those named "text"
        /// are added to the class map. Listed files that do not exist are skipped without notice.
        /// </summary>
        public void LoadInkml(string dir, string listFile)
        {
            DirectoryInfo di = new DirectoryInfo(dir);

            // listFile is a GetFiles search pattern, so it may hold wildcards. Only the first
            // returned match is read, and no match returns with nothing changed.
            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
            {
                return;
            }

            // One entry per line. A blank line yields the directory path itself, which
            // FileInfo.Exists reports as false, so it is skipped.
            string[] files = File.ReadAllLines(infos[0].FullName);

            List<SymbolInstance> symbolInstances = new List<SymbolInstance>();

            double sum = 0;
            // Reset here, so after this call timeMeasure holds only this call's descriptor time.
            timeMeasure = new TimeSpan();

            for (int i = 0; i < files.Length; i++)
            {
                // Each list line is appended to the directory path as is, so list entries are
                // relative names.
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    List<SymbolInstance> nicIcons = InkmlLoader.LoadSymbols(temp2.FullName);

                    for (int t = 0; t < nicIcons.Count; t++)
                    {
                        SymbolInstance temp = nicIcons[t];
                        // Stroke.Length is the number of points, since it bounds point indexing
                        // elsewhere in this class. sum therefore totals the points of all loaded
                        // symbols.
                        for (int j = 0; j < temp.Strokes.Count; j++)
                            sum += temp.Strokes[j].Length;

                        DateTime s = DateTime.Now;

                        temp.Descriptor = ComputeDescriptor(temp.Strokes, true);

                        DateTime e = DateTime.Now;

                        TimeSpan elapsed = e - s;
                        timeMeasure += elapsed;

                        nicIcons[t] = temp;

                        // Instances named "text" are described (and timed) but not stored.
                        if (String.Compare(temp.Name, "text") != 0)
                            symbolInstances.Add(temp);
                    }
                }
            }

            // Both averages divide by the kept instances only, while sum and time include the
            // "text" instances too.
            double avgLength = sum / symbolInstances.Count;
            double avgtime = ((double)timeMeasure.TotalMilliseconds) / symbolInstances.Count;

            symbolNames = new List<string>();

            for (int i = 0; i < symbolInstances.Count; i++)
            {
                SymbolInstance pi = symbolInstances[i];

                if (!symbolNames.Contains(pi.Name))
                    symbolNames.Add(pi.Name);

                if (!symbols.ContainsKey(pi.Name))
                {
                    HoPSymbol hopsymbol = new HoPSymbol(symbolInstances[i].Name);

                    pi.ID = 0;

                    hopsymbol.AddInstance(pi);

                    symbols.Add(pi.Name, hopsymbol);
                }
                else
                {
                    HoPSymbol hopsymbol = this[pi.Name];

                    // If the class already held 4 instances from an earlier load, the next
                    // instance gets ID 4, so IDs stay unique within a class across several loads.
                    pi.ID = hopsymbol.Count;

                    hopsymbol.AddInstance(pi);
                }
            }
        }

        /// <summary>
        /// Loads the listed files through InkmlLoader.LoadSymbolsNegative and hands the negative
        /// samples back to the caller. No descriptor is computed, and neither the class map nor
        /// symbolNames changes. If listFile has no match, the result is null. If every listed file
        /// is missing, the result is an empty list.
        /// </summary>
        public List<SymbolInstance> LoadInkmlNegative(string dir, string listFile)
        {
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return null;

            string[] files = File.ReadAllLines(infos[0].FullName);

            List<SymbolInstance> symbolInstances = new List<SymbolInstance>();
            List<SymbolInstance> symbolNegatives = new List<SymbolInstance>();

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    List<SymbolInstance> nicIcons = InkmlLoader.LoadSymbolsNegative(temp2.FullName);

                    for (int t = 0; t < nicIcons.Count; t++)
                    {
                        SymbolInstance temp = nicIcons[t];

                        nicIcons[t] = temp;

                        // Only instances named "nothing" are returned. The positives are collected
                        // but not stored.
                        if (String.Compare(temp.Name, "nothing") != 0)
                            symbolInstances.Add(temp);
                        else symbolNegatives.Add(temp);
                    }
                }
            }
            return symbolNegatives;
        }

        /// <summary>
        /// Loads positives and negatives from each listed file with
        /// InkmlLoader.LoadSymbolsNegativeWithText, describes all of them, and stores both kinds in
        /// the class map. The "nothing" samples thus form an ordinary class that Classify and
        /// FindNNs can return like any other.
        /// </summary>
        public void LoadInkmlNegativeWithTextNewDescriptor(string dir, string listFile)
        {
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);

            List<SymbolInstance> symbolInstances = new List<SymbolInstance>();
            List<SymbolInstance> symbolNegatives = new List<SymbolInstance>();

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    List<SymbolInstance> nicIcons = InkmlLoader.LoadSymbolsNegativeWithText(temp2.FullName);

                    for (int t = 0; t < nicIcons.Count; t++)
                    {
                        SymbolInstance temp = nicIcons[t];

                        // Negatives get a descriptor too, because they are stored and compared
                        // like every other instance.
                        temp.Descriptor = ComputeDescriptor(temp.Strokes, true);

                        nicIcons[t] = temp;

                        if (String.Compare(temp.Name, "nothing") != 0)
                            symbolInstances.Add(temp);
                        else symbolNegatives.Add(temp);
                    }
                }
            }
            
            symbolNames = new List<string>();

            for (int i = 0; i < symbolInstances.Count; i++)
            {
                SymbolInstance pi = symbolInstances[i];

                if (!symbolNames.Contains(pi.Name))
                    symbolNames.Add(pi.Name);

                if (!symbols.ContainsKey(pi.Name))
                {
                    HoPSymbol hopsymbol = new HoPSymbol(symbolInstances[i].Name);

                    pi.ID = 0;

                    hopsymbol.AddInstance(pi);

                    symbols.Add(pi.Name, hopsymbol);
                }
                else
                {
                    HoPSymbol hopsymbol = this[pi.Name];

                    pi.ID = hopsymbol.Count;

                    hopsymbol.AddInstance(pi);
                }
            }

            // Negatives are added after all positives, so their classes come later in symbolNames
            // and in ID numbering.
            for (int i = 0; i < symbolNegatives.Count; i++)
            {
                SymbolInstance pi = symbolNegatives[i];

                if (!symbolNames.Contains(pi.Name))
                    symbolNames.Add(pi.Name);

                // Negatives are grouped by the same rule as the positives, so their IDs run 0..n-1
                // within the "nothing" class, continuing from any instances it already holds.
                if (!symbols.ContainsKey(pi.Name))
                {
                    HoPSymbol hopsymbol = new HoPSymbol(symbolNegatives[i].Name);

                    pi.ID = 0;

                    hopsymbol.AddInstance(pi);

                    symbols.Add(pi.Name, hopsymbol);
                }
                else
                {
                    HoPSymbol hopsymbol = this[pi.Name];

                    pi.ID = hopsymbol.Count;

                    hopsymbol.AddInstance(pi);
                }
            }
        }

        /// <summary>
        /// Same flow as LoadInkml, with four differences. The instances come from
        /// InkmlLoader.LoadSymbolsText, none are filtered by name, no time is measured, and
        /// symbolNames is left untouched.
        /// </summary>
        public void LoadInkmlText(string dir, string listFile)
        {
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
            {
                return;
            }

            string[] files = File.ReadAllLines(infos[0].FullName);

            List<SymbolInstance> symbolInstances = new List<SymbolInstance>();

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    List<SymbolInstance> nicIcons = InkmlLoader.LoadSymbolsText(temp2.FullName);

                    for (int t = 0; t < nicIcons.Count; t++)
                    {
                        SymbolInstance temp = nicIcons[t];

                        temp.Descriptor = ComputeDescriptor(temp.Strokes, true);

                        nicIcons[t] = temp;

                        symbolInstances.Add(temp);
                    }
                }
            }

            for (int i = 0; i < symbolInstances.Count; i++)
            {
                SymbolInstance pi = symbolInstances[i];

                if (!symbols.ContainsKey(pi.Name))
                {
                    HoPSymbol hopsymbol = new HoPSymbol(symbolInstances[i].Name);

                    pi.ID = 0;

                    hopsymbol.AddInstance(pi);

                    symbols.Add(pi.Name, hopsymbol);
                }
                else
                {
                    HoPSymbol hopsymbol = this[pi.Name];

                    pi.ID = hopsymbol.Count;

                    hopsymbol.AddInstance(pi);
                }
            }
        }

        /// <summary>
        /// Each class writes itself into the database directory in dictionary order, receiving the
        /// saveStrokes flag given at construction.
        /// </summary>
        public void Save()
        {
            foreach (HoPSymbol hopsymbol in symbols.Values)
            {
                hopsymbol.Save(databaseDirectory.FullName, saveStrokes);
            }
        }

        /// <summary>
        /// For every listed InkML file, writes the resampled points to a numbered text file in the
        /// working directory. It also writes counts.txt with each file's annotated symbol count.
        /// The list file is found in dir the same way as in LoadInkml.
        /// </summary>
        public void ExportPoints(string dir, string listFile)
        {
            // Sets the thread culture to en-US so that coordinates are written with '.' decimals.
            // The change remains in effect after this method returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);

            List<string> perFileSymbols = new List<string>();

            int ii = 1;
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Strokes strokes = InkmlLoader.LoadStrokes(temp2.FullName);
                    // Points are written after Preprocessing.Resample, so their number and spacing
                    // are those of the resampled strokes, not of the recorded ink.
                    strokes = Preprocessing.Resample(strokes);

                    // This local list hides the symbols field inside this method. Only its Count
                    // is read.
                    List<SymbolInstance> symbols = InkmlLoader.LoadSymbols(temp2.FullName);

                    perFileSymbols.Add("" + symbols.Count);

                    List<string> lines = new List<string>();
                    for (int j = 0; j < strokes.Count; j++)
                    {
                        Stroke stroke = strokes[j];
                        for (int k = 0; k < stroke.Length; k++)
                        {
                            Point temp = stroke[k];
                            // Each line holds x, y and the stroke's index within the file, e.g.
                            // "12,34,0" for a point of the first stroke. The index is the position
                            // in the resampled Strokes, not a stored stroke Id.
                            lines.Add(temp.X + "," + temp.Y + "," + j);
                        }
                    }
                    // Output files go to the working directory, numbered from 0001 by existing
                    // list entry only, so a missing file does not use up a number.
                    File.WriteAllLines(ii.ToString("0000") + ".txt", lines.ToArray());
                    ii++;
                }
            }
            // counts.txt holds one line per exported file, with its annotated symbol count, in the
            // same order as the numbered files.
            File.WriteAllLines("counts.txt", perFileSymbols.ToArray());
        }

        /// <summary>
        /// Loads each listed file with per-stroke modes and hands the strokes to
        /// ModeDetectionFeatures.GetFeaturesStringsSuperultra, which fills the features and labels
        /// lists. Both lists are held in memory for all files and written at the end to
        /// exportFile.txt and exportFile_labels.txt.
        /// </summary>
        public static void ExportStrokesFeaturesSuperultra(string dir, string listFile, string exportFile)
        {
            List<string> features = new List<string>();
            List<string> labels = new List<string>();
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);
            int n = 0;
            int m = 0;
            int f = 0;

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Strokes strokes = Recognizer.InkML.InkmlLoader.LoadStrokesMode(temp2.FullName);
                    f++;
                    for (int j = 0; j < strokes.Count; j++)
                    {
                        if (strokes[j].mode == 0)
                        {
                            m++;
                        }
                        else n++;
                    }
                    ModeDetectionFeatures.GetFeaturesStringsSuperultra(strokes, features, labels);
                }
            }
            // WriteAllLines replaces existing files, so no earlier deletion is needed, unlike the
            // append-based exports.
            File.WriteAllLines(exportFile + ".txt", features);
            File.WriteAllLines(exportFile + "_labels.txt", labels);
        }

        /// <summary>
        /// Collects ModeDetectionFeatures.GetFeaturesString lines for the strokes of every listed
        /// file. They are written to exportFile exactly as named, with no suffix, replacing any
        /// existing file.
        /// </summary>
        public static void ExportStrokesFeatures(string dir, string listFile, string exportFile)
        {
            List<string> features = new List<string>();
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Strokes strokes = Recognizer.InkML.InkmlLoader.LoadStrokesMode(temp2.FullName);

                    ModeDetectionFeatures.GetFeaturesString(strokes, features);
                }
            }
            File.WriteAllLines(exportFile, features);
        }

        /// <summary>
        /// Same as ExportStrokesFeatures, except that each file's lines come from
        /// GetFeaturesSuperLocalString.
        /// </summary>
        public static void ExportStrokesFeatures2(string dir, string listFile, string exportFile)
        {
            List<string> features = new List<string>();
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Strokes strokes = Recognizer.InkML.InkmlLoader.LoadStrokesMode(temp2.FullName);

                    ModeDetectionFeatures.GetFeaturesSuperLocalString(strokes, features);
                }
            }
            File.WriteAllLines(exportFile, features);
        }

        /// <summary>
        /// Same as ExportStrokesFeatures, except that strokes are read with
        /// InkmlLoader.LoadStrokesIAMonDo instead of LoadStrokesMode.
        /// </summary>
        public static void ExportStrokesFeaturesIAMonDo(string dir, string listFile, string exportFile)
        {
            List<string> features = new List<string>();
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Strokes strokes = Recognizer.InkML.InkmlLoader.LoadStrokesIAMonDo(temp2.FullName);

                    ModeDetectionFeatures.GetFeaturesString(strokes, features);
                }
            }
            File.WriteAllLines(exportFile, features);
        }
        
        /// <summary>
        /// Writes two parallel files: line n of exportFile_Features.txt and line n of
        /// exportFile_Labels.txt describe the same symbol. Features come from DescriptorComposed2
        /// built directly on each symbol's strokes, without the Preprocessing step that
        /// ComputeDescriptor applies, so the database's descriptor type plays no part.
        /// </summary>
        public static void ExportSymbolFeaturesOffline(string dir, string listFile, string exportFile)
        {
            // Existing outputs are deleted first because every row below is appended.
            FileInfo featFile = new FileInfo(exportFile + "_Features.txt");
            if (featFile.Exists)
                featFile.Delete();

            FileInfo fileLabels = new FileInfo(exportFile + "_Labels.txt");
            if (fileLabels.Exists)
                fileLabels.Delete();

            List<string> perFileSymbols = new List<string>();

            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            // The old outputs are already deleted at this point, so when listFile has no match the
            // call leaves no output files at all.
            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);
            OfflineFeatureExtractor off = new OfflineFeatureExtractor();

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Strokes allStrokes;
                    List<SymbolInstance> symbols = InkmlLoader.LoadSymbols(temp2.FullName, out allStrokes);

                    // Arrow symbols are left out of this export.
                    symbols.RemoveAll(item => item.Name.CompareTo("arrow") == 0);
                    
                    for (int j = 0; j < symbols.Count; j++)
                    {
                        DescriptorComposed2 d = new DescriptorComposed2(symbols[j].Strokes);
                        double[] feature = d.Values;

                        StringBuilder sb = new StringBuilder();

                        for (int k = 0; k < feature.Length; k++)
                        {
                            // Doubles are written with ToString, so the decimal separator follows
                            // the current thread culture. ExportPoints sets that culture to en-US
                            // for the thread.
                            sb.Append(feature[k].ToString());
                            if (k != feature.Length - 1)
                            {
                                sb.Append(" ");
                            }
                        }
                        // Each row is the values joined by single spaces and closed by ";". Under
                        // en-US, values 1, 2.5 and 0 give "1 2.5 0;".
                        sb.Append(";");
                        // Both files are opened and appended once per symbol. The two appends run
                        // back to back, which keeps the line counts of the two files equal.
                        File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                        File.AppendAllLines(fileLabels.FullName, new string[] { symbols[j].Name });
                    }
                }
            }
        }

        /// <summary>
        /// Writes OfflineFeatureExtractor features for each annotated symbol except text and
        /// arrows. It then writes negative samples built from the strokes that mode detection marks
        /// as mode 0. The output layout matches ExportSymbolFeaturesOffline, but the values are
        /// short integers.
        /// </summary>
        public static void ExportSymbolFeaturesOfflineFC_Norm(string dir, string listFile, string exportFile)
        {
            FileInfo featFile = new FileInfo(exportFile + "_Features.txt");
            if (featFile.Exists)
                featFile.Delete();

            FileInfo fileLabels = new FileInfo(exportFile + "_Labels.txt");
            if (fileLabels.Exists)
                fileLabels.Delete();

            List<string> perFileSymbols = new List<string>();

            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            // Runs before any file is read; Close at the end releases it. An exception inside the
            // loop skips Close.
            ModeDetetion.ModeDetectionTNT mode = new ModeDetetion.ModeDetectionTNT("GalsazaTntFCinkML", 0.99);
            string[] files = File.ReadAllLines(infos[0].FullName);
            OfflineFeatureExtractor off = new OfflineFeatureExtractor();

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    // Diagram.Load supplies both the file's strokes and its annotated symbols, so
                    // the positives and the noise pool come from the same ink.
                    Diagram diagram = Diagram.Load(temp2.FullName);
                    Strokes allStrokes = diagram.Strokes;
                    List<SymbolInstance> symbols = diagram.AnnotatedSymbols;
                    symbols.RemoveAll(item => item.Name.CompareTo("text") == 0);
                    symbols.RemoveAll(item => item.Name.CompareTo("arrow") == 0);

                    // Runs before the filter below, which reads the mode this call sets.
                    mode.ModeDetection(allStrokes, true);
                    Strokes noiseStrokes = new Strokes();

                    int cNS = 0;
                    for (int j = 0; j < allStrokes.Count; j++)
                    {
                        // Strokes left in mode 0 after detection form the pool the negative
                        // samples are built from. Strokes in other modes are ignored here.
                        if (allStrokes[j].mode == 0)
                        {
                            noiseStrokes.AddStroke(allStrokes[j]);
                            noiseStrokes[cNS].ManagedId = cNS;
                            cNS++;
                        }
                    }

                    // Builds negative samples from noise strokes around the given symbols. Their
                    // features are written after the positives of the same diagram.
                    List<SymbolInstance> symbolsSym = InkmlLoader.LoadSymbolsNegativeStrokesSymbolsGiven(noiseStrokes, symbols, 4, 0.35, null);

                    for (int j = 0; j < symbols.Count; j++)
                    {
                        // Pattern wraps the symbol for the extractor. The features are shorts
                        // written as plain integers, so the thread culture does not affect them.
                        Pattern pat = new Pattern(symbols[j]);
                        short[] feature = off.ExtractOfflineFeatures(pat);

                        StringBuilder sb = new StringBuilder();

                        for (int k = 0; k < feature.Length; k++)
                        {
                            sb.Append(feature[k]);
                            if (k != feature.Length - 1)
                            {
                                sb.Append(" ");
                            }
                        }
                        sb.Append(";");
                        File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                        File.AppendAllLines(fileLabels.FullName, new string[] { symbols[j].Name });
                    }

                    for (int j = 0; j < symbolsSym.Count; j++)
                    {
                        Pattern pat = new Pattern(symbolsSym[j]);
                        short[] feature = off.ExtractOfflineFeatures(pat);

                        StringBuilder sb = new StringBuilder();

                        for (int k = 0; k < feature.Length; k++)
                        {
                            sb.Append(feature[k]);
                            if (k != feature.Length - 1)
                            {
                                sb.Append(" ");
                            }
                        }
                        sb.Append(";");
                        File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                        // Negative rows take their labels from the names the generated instances
                        // carry.
                        File.AppendAllLines(fileLabels.FullName, new string[] { symbolsSym[j].Name });
                    }
                }
            }
            // Close runs once, after every listed file. The early return for a missing list
            // happens before the detector is created, so nothing is open at that point.
            mode.Close();
        }

        /// <summary>
        /// For each listed diagram, writes rows in three groups: annotated symbols, arrows that
        /// have a source symbol, and negative samples from mode-0 strokes. Before that, each
        /// diagram is rescaled to a fixed mean stroke length and its label symbols are dropped.
        /// Mode detection runs through a static call rather than a detector object.
        /// </summary>
        public static void ExportSymbolFeaturesOfflineFA(string dir, string listFile, string exportFile)
        {
            FileInfo featFile = new FileInfo(exportFile + "_Features.txt");
            if (featFile.Exists)
                featFile.Delete();

            FileInfo fileLabels = new FileInfo(exportFile + "_Labels.txt");
            if (fileLabels.Exists)
                fileLabels.Delete();

            List<string> perFileSymbols = new List<string>();

            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);
            OfflineFeatureExtractor off = new OfflineFeatureExtractor();

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Diagram diagram = Diagram.Load(temp2.FullName);
                    Strokes allStrokes = diagram.Strokes;
                    

                    // Total drawn length over all strokes: the average step times the step count
                    // is the sum of the steps. Strokes with no steps add 0.
                    double avgLength = 0;

                    for (int j = 0; j < diagram.Strokes.Count; j++)
                        avgLength += diagram.Strokes[j].Distances.Count == 0 ? 0 : (diagram.Strokes[j].Distances.Average() * diagram.Strokes[j].Distances.Count);

                    // Dividing by the stroke count gives the mean drawn length per stroke.
                    // Example: two strokes with steps 3, 4 and 5 give (7 + 5) / 2 = 6.
                    avgLength /= diagram.Strokes.Count;

                    // Scales the diagram so its mean stroke length becomes this fixed value, which
                    // makes features comparable across diagrams. Example: a mean of 1281.34 gives
                    // sc of about 2.0. A diagram with no strokes divides by zero here.
                    double sc = 2562.6766042398026 / avgLength;

                    // Scaling is about the centre of the stroke bounds, so the diagram keeps its
                    // centre while its size changes. Both centre values are computed before the
                    // call, so they come from the unscaled bounds.
                    diagram.Strokes.Scale(sc, Utils.CenterX(diagram.Strokes.Bounds), Utils.CenterY(diagram.Strokes.Bounds));

                    List<SymbolInstance> symbols = diagram.AnnotatedSymbols;
                    // Label symbols leave the output entirely, while arrows move to connections.
                    symbols.RemoveAll(item => item.Name.CompareTo("label") == 0);
                    List<SymbolInstance> connections = symbols.FindAll(item => item.Name.CompareTo("arrow") == 0);
                    symbols.RemoveAll(item => item.Name.CompareTo("arrow") == 0);

                    // Arrows with no source symbol are treated as ordinary symbols rather than
                    // connections. j-- revisits the index after RemoveAt shifts the list.
                    for (int j = 0; j < connections.Count; j++)
                    {
                        if (connections[j].fromSymbol == null)
                        {
                            symbols.Add(connections[j]);
                            connections.RemoveAt(j);
                            j--;
                        }
                    }
                    // Mode detection must run before the filter below, because it sets the mode
                    // that picks the noise strokes.
                    ModeDetetion.ModeDetectionTUATstatic.ModeDetectionAutomata(
                                                allStrokes, 3, 0.6, true);

                    Strokes noiseStrokes = new Strokes();

                    int cNS = 0;
                    for (int j = 0; j < allStrokes.Count; j++)
                    {
                        if (allStrokes[j].mode == 0)
                        {
                            noiseStrokes.AddStroke(allStrokes[j]);
                            // Noise strokes are renumbered 0..n-1 in the order collected, which is
                            // the indexing the negative-sample builder receives.
                            noiseStrokes[cNS].ManagedId = cNS;
                            cNS++;
                        }
                    }

                    // The symbols list passed here already includes arrows without a source, so
                    // negatives are built around those arrows as well.
                    List<SymbolInstance> symbolsSym = InkmlLoader.LoadSymbolsNegativeStrokesSymbolsGiven(noiseStrokes, symbols, 2, 0.35, null);

                    for (int j = 0; j < symbols.Count; j++)
                    {
                        Pattern pat = new Pattern(symbols[j]);
                        short[] feature = off.ExtractOfflineFeatures(pat);

                        StringBuilder sb = new StringBuilder();

                        for (int k = 0; k < feature.Length; k++)
                        {
                            sb.Append(feature[k]);
                            if (k != feature.Length - 1)
                            {
                                sb.Append(" ");
                            }
                        }
                        sb.Append(";");
                        File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                        File.AppendAllLines(fileLabels.FullName, new string[] { symbols[j].Name });
                    }

                    // Connection rows follow all symbol rows of the same diagram.
                    for (int j = 0; j < connections.Count; j++)
                    {
                        Pattern pat = new Pattern(connections[j]);
                        short[] feature = off.ExtractOfflineFeatures(pat);

                        StringBuilder sb = new StringBuilder();

                        for (int k = 0; k < feature.Length; k++)
                        {
                            sb.Append(feature[k]);
                            if (k != feature.Length - 1)
                            {
                                sb.Append(" ");
                            }
                        }
                        sb.Append(";");
                        File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                        // Arrows that have a source are all labelled "arrow_connection", whatever
                        // their annotated name.
                        File.AppendAllLines(fileLabels.FullName, new string[] { "arrow_connection" });
                    }

                    // A negative sample that contains all strokes of a "final state" symbol is
                    // skipped, so it is not written as a negative.
                    for (int j = 0; j < symbolsSym.Count; j++)
                    {
                        bool bft = false;
                        // Example: a final_state made of strokes 5 and 6 and a negative made of
                        // strokes 4, 5 and 6 give IsSubset true, so that negative is dropped.
                        for (int t1 = 0; t1 < symbols.Count; t1++)
                        {
                            if (symbols[t1].Name.CompareTo("final_state") == 0 && symbols[t1].Strokes.IsSubset(symbolsSym[j].Strokes))
                            {
                                bft = true;
                                break;
                            }
                        }
                        if (bft)
                        {
                            continue;
                        }
                        Pattern pat = new Pattern(symbolsSym[j]);
                        short[] feature = off.ExtractOfflineFeatures(pat);

                        StringBuilder sb = new StringBuilder();

                        for (int k = 0; k < feature.Length; k++)
                        {
                            sb.Append(feature[k]);
                            if (k != feature.Length - 1)
                            {
                                sb.Append(" ");
                            }
                        }
                        sb.Append(";");
                        File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                        File.AppendAllLines(fileLabels.FullName, new string[] { symbolsSym[j].Name });
                    }
                }
            }
        }

        /// <summary>
        /// Follows ExportSymbolFeaturesOfflineFA, except that diagrams are not rescaled. Modes come
        /// from one ModeDetectionTNT object created before the loop and closed after it.
        /// </summary>
        public static void ExportSymbolFeaturesOfflineFA_Norm(string dir, string listFile, string exportFile)
        {
            FileInfo featFile = new FileInfo(exportFile + "_Features.txt");
            if (featFile.Exists)
                featFile.Delete();

            FileInfo fileLabels = new FileInfo(exportFile + "_Labels.txt");
            if (fileLabels.Exists)
                fileLabels.Delete();

            List<string> perFileSymbols = new List<string>();

            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            ModeDetetion.ModeDetectionTNT mode = new ModeDetetion.ModeDetectionTNT("GalsazaTntFA", 0.7);
            string[] files = File.ReadAllLines(infos[0].FullName);
            OfflineFeatureExtractor off = new OfflineFeatureExtractor();

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Diagram diagram = Diagram.Load(temp2.FullName);
                    Strokes allStrokes = diagram.Strokes;
                    List<SymbolInstance> symbols = diagram.AnnotatedSymbols;
                    symbols.RemoveAll(item => item.Name.CompareTo("label") == 0);
                    List<SymbolInstance> connections = symbols.FindAll(item => item.Name.CompareTo("arrow") == 0);
                    symbols.RemoveAll(item => item.Name.CompareTo("arrow") == 0);

                    // Same split as in the FA export. Arrows without a source become symbols, and
                    // j-- compensates for RemoveAt.
                    for (int j = 0; j < connections.Count; j++)
                    {
                        if (connections[j].fromSymbol == null)
                        {
                            symbols.Add(connections[j]);
                            connections.RemoveAt(j);
                            j--;
                        }
                    }
                    // Detection runs before the noise filter below, which reads the mode it sets
                    // on each stroke.
                    mode.ModeDetection(allStrokes, true);
                    Strokes noiseStrokes = new Strokes();

                    int cNS = 0;
                    for (int j = 0; j < allStrokes.Count; j++)
                    {
                        if (allStrokes[j].mode == 0)
                        {
                            noiseStrokes.AddStroke(allStrokes[j]);
                            noiseStrokes[cNS].ManagedId = cNS;
                            cNS++;
                        }
                    }

                    // Here the connections are passed in as well, unlike the FA export above,
                    // which passes null.
                    List<SymbolInstance> symbolsSym = InkmlLoader.LoadSymbolsNegativeStrokesSymbolsGiven(noiseStrokes, symbols, 2, 0.35, connections);

                    for (int j = 0; j < symbols.Count; j++)
                    {
                        Pattern pat = new Pattern(symbols[j]);
                        short[] feature = off.ExtractOfflineFeatures(pat);

                        StringBuilder sb = new StringBuilder();

                        for (int k = 0; k < feature.Length; k++)
                        {
                            sb.Append(feature[k]);
                            if (k != feature.Length - 1)
                            {
                                sb.Append(" ");
                            }
                        }
                        sb.Append(";");
                        File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                        File.AppendAllLines(fileLabels.FullName, new string[] { symbols[j].Name });
                    }

                    for (int j = 0; j < connections.Count; j++)
                    {
                        Pattern pat = new Pattern(connections[j]);
                        short[] feature = off.ExtractOfflineFeatures(pat);

                        StringBuilder sb = new StringBuilder();

                        for (int k = 0; k < feature.Length; k++)
                        {
                            sb.Append(feature[k]);
                            if (k != feature.Length - 1)
                            {
                                sb.Append(" ");
                            }
                        }
                        sb.Append(";");
                        File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                        File.AppendAllLines(fileLabels.FullName, new string[] { "arrow_connection" });
                    }

                    for (int j = 0; j < symbolsSym.Count; j++)
                    {
                        bool bft = false;
                        for (int t1 = 0; t1 < symbols.Count; t1++)
                        {
                            if (symbols[t1].Name.CompareTo("final_state") == 0 && symbols[t1].Strokes.IsSubset(symbolsSym[j].Strokes))
                            {
                                bft = true;
                                break;
                            }
                        }
                        if (bft)
                        {
                            continue;
                        }
                        Pattern pat = new Pattern(symbolsSym[j]);
                        short[] feature = off.ExtractOfflineFeatures(pat);

                        StringBuilder sb = new StringBuilder();

                        for (int k = 0; k < feature.Length; k++)
                        {
                            sb.Append(feature[k]);
                            if (k != feature.Length - 1)
                            {
                                sb.Append(" ");
                            }
                        }
                        sb.Append(";");
                        File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                        File.AppendAllLines(fileLabels.FullName, new string[] { symbolsSym[j].Name });
                    }
                }
            }
            // Reached only after every listed file has been processed.
            mode.Close();
        }

        /// <summary>
        /// Turns synthetic symbol files into feature rows. Each subdirectory of dir is a class, and
        /// each of its CSV files whose name contains "synth" becomes one symbol whose strokes are
        /// parsed from the file. Rows and labels go to exportFile_Features.txt and
        /// exportFile_Labels.txt, in the same layout as the other offline exports.
        /// </summary>
        public static void ExportArtificialSymbols_Norm(string dir, string exportFile)
        {
            FileInfo featFile = new FileInfo(exportFile + "_Features.txt");
            if (featFile.Exists)
                featFile.Delete();

            FileInfo fileLabels = new FileInfo(exportFile + "_Labels.txt");
            if (fileLabels.Exists)
                fileLabels.Delete();

            OfflineFeatureExtractor off = new OfflineFeatureExtractor();
            List<string> perFileSymbols = new List<string>();

            DirectoryInfo di = new DirectoryInfo(dir);
            DirectoryInfo[] dis = di.GetDirectories();

            for (int i = 0; i < dis.Length; i++)
            {
                // Only CSV files directly inside each class subdirectory are read. Files in dir
                // itself are not.
                FileInfo[] txtFiles = dis[i].GetFiles("*.csv");

                for (int j = 0; j < txtFiles.Length; j++)
                {
                    // Contains is case-sensitive, so a name that holds "Synth" but not "synth" is
                    // skipped.
                    if (!txtFiles[j].Name.Contains("synth"))
                    {
                        continue;
                    }

                    String[] arrivedData = File.ReadAllLines(txtFiles[j].FullName);
                    Strokes strokes = new Strokes();

                    Stroke stroke = null;
                    List<Point> tempListPoints = null;
                    int prevID = -1;

                    // Starts at 1 because the first CSV line is skipped. Only lines with exactly 5
                    // space-separated fields are read, and the fifth field is ignored.
                    for (int k = 1; k < arrivedData.Length; k++)
                    {
                        String[] singlePoint = arrivedData[k].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        if (singlePoint.Length != 5)
                        {
                            continue;
                        }

                        // Int32.Parse throws on a field that is not an integer. That ends the
                        // export, and the rows already written stay in the files.
                        int id = Int32.Parse(singlePoint[0]);
                        int x = Int32.Parse(singlePoint[1]);
                        int y = Int32.Parse(singlePoint[2]);
                        int time = Int32.Parse(singlePoint[3]);

                        // A higher stroke id closes the current stroke and opens a new one. prevID
                        // only steps by 1, so ids must be consecutive from 0. A jump of 2 would
                        // merge two strokes under one id.
                        if (id > prevID)
                        {
                            // Example: ids 0, 0, 1 give stroke 0 with two points and stroke 1 with
                            // one point. The first id opens a list without closing anything,
                            // because tempListPoints is still null.
                            if (tempListPoints != null)
                            {
                                stroke = new Stroke(tempListPoints);
                                stroke.Id = prevID;

                                strokes.AddStroke(stroke);
                            }
                            tempListPoints = new List<Point>();
                            prevID++;
                        }

                        tempListPoints.Add(new Point(x, y, time));
                    }

                    // Flushes the last stroke, which no higher id follows.
                    if (tempListPoints != null)
                    {
                        stroke = new Stroke(tempListPoints);
                        stroke.Id = prevID;

                        strokes.AddStroke(stroke);
                    }

                    // A file with no 5-field lines leaves strokes empty. The empty Strokes is
                    // still passed to the extractor and written as a row.
                    Pattern pat = new Pattern(strokes);
                    short[] feature = off.ExtractOfflineFeatures(pat);
                    
                    StringBuilder sb = new StringBuilder();

                    for (int k = 0; k < feature.Length; k++)
                    {
                        sb.Append(feature[k]);
                        if (k != feature.Length - 1)
                        {
                            sb.Append(" ");
                        }
                    }
                    sb.Append(";");
                    File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                    // The label is the name of the class subdirectory the CSV came from.
                    File.AppendAllLines(fileLabels.FullName, new string[] { dis[i].Name });
                }
            }
        }

        /// <summary>
        /// Performs the same parsing and writes the same rows as ExportArtificialSymbols_Norm. The
        /// two methods differ only in name.
        /// </summary>
        public static void ExportArtificialSymbolsFA_Norm(string dir, string exportFile)
        {
            FileInfo featFile = new FileInfo(exportFile + "_Features.txt");
            if (featFile.Exists)
                featFile.Delete();

            FileInfo fileLabels = new FileInfo(exportFile + "_Labels.txt");
            if (fileLabels.Exists)
                fileLabels.Delete();

            OfflineFeatureExtractor off = new OfflineFeatureExtractor();
            List<string> perFileSymbols = new List<string>();

            DirectoryInfo di = new DirectoryInfo(dir);
            DirectoryInfo[] dis = di.GetDirectories();

            for (int i = 0; i < dis.Length; i++)
            {
                FileInfo[] txtFiles = dis[i].GetFiles("*.csv");

                for (int j = 0; j < txtFiles.Length; j++)
                {
                    if (!txtFiles[j].Name.Contains("synth"))
                    {
                        continue;
                    }

                    String[] arrivedData = File.ReadAllLines(txtFiles[j].FullName);
                    Strokes strokes = new Strokes();

                    Stroke stroke = null;
                    List<Point> tempListPoints = null;
                    int prevID = -1;

                    for (int k = 1; k < arrivedData.Length; k++)
                    {
                        String[] singlePoint = arrivedData[k].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        if (singlePoint.Length != 5)
                        {
                            continue;
                        }

                        int id = Int32.Parse(singlePoint[0]);
                        int x = Int32.Parse(singlePoint[1]);
                        int y = Int32.Parse(singlePoint[2]);
                        int time = Int32.Parse(singlePoint[3]);

                        // Same stroke grouping as in ExportArtificialSymbols_Norm. Ids must start
                        // at 0 and increase by 1.
                        if (id > prevID)
                        {
                            if (tempListPoints != null)
                            {
                                stroke = new Stroke(tempListPoints);
                                stroke.Id = prevID;

                                strokes.AddStroke(stroke);
                            }
                            tempListPoints = new List<Point>();
                            prevID++;
                        }

                        tempListPoints.Add(new Point(x, y, time));
                    }

                    if (tempListPoints != null)
                    {
                        stroke = new Stroke(tempListPoints);
                        stroke.Id = prevID;

                        strokes.AddStroke(stroke);
                    }

                    Pattern pat = new Pattern(strokes);
                    short[] feature = off.ExtractOfflineFeatures(pat);
                    
                    StringBuilder sb = new StringBuilder();

                    for (int k = 0; k < feature.Length; k++)
                    {
                        sb.Append(feature[k]);
                        if (k != feature.Length - 1)
                        {
                            sb.Append(" ");
                        }
                    }
                    sb.Append(";");
                    File.AppendAllLines(featFile.FullName, new string[] { sb.ToString() });
                    File.AppendAllLines(fileLabels.FullName, new string[] { dis[i].Name });
                }
            }
        }

        /// <summary>
        /// Writes one line per stroke near each annotated arrow tip, as "angle,distance;...|label".
        /// Label 1 marks the arrow's head strokes and label 0 marks foreign strokes within reach.
        /// Only arrows with both head and shaft are used.
        /// </summary>
        public void ExportArrowFeatures(string dir, string listFile, string exportFile)
        {
            // Every row is collected in memory and written at the end, after any existing
            // exportFile is deleted.
            List<string> arrowDescriptors = new List<string>();

            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            int cconn = 0, carrow = 0, poc = 0;
            int allSymbols = 0, allArrows = 0, allStrokes = 0;

            string[] files = File.ReadAllLines(infos[0].FullName);

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Diagram diagram = Diagram.Load(temp2.FullName);
                    allStrokes += diagram.Strokes.Count;
                    poc++;
                    for (int j = 0; j < diagram.AnnotatedSymbols.Count; j++)
                    {
                        // Text and label strokes get mode 1 so that the filter below keeps them
                        // out of the median size.
                        if ((diagram.AnnotatedSymbols[j].Name.CompareTo("text") == 0) || diagram.AnnotatedSymbols[j].Name.CompareTo("label") == 0)
                        {
                            for (int k = 0; k < diagram.AnnotatedSymbols[j].Strokes.Count; k++)
                                diagram.AnnotatedSymbols[j].Strokes[k].mode = 1;
                        }
                    }

                    Strokes strokes = new Strokes();
                    for(int j=0;j<diagram.Strokes.Count;j++)
                    {
                        if (diagram.Strokes[j].mode != 1)
                            strokes.AddStroke(diagram.Strokes[j]);
                    }
                    
                    List<double> diags = new List<double>();

                    for (int j = 0; j < strokes.Count; j++)
                    {
                        // Utils.Diagonal gives the diagonal of each stroke's bounding box, one
                        // value per non-text stroke.
                        diags.Add(Utils.Diagonal(strokes[j].Bounds));
                    }

                    // For an even count, the upper middle value is taken. Sorted diagonals 10, 20,
                    // 30 and 40 give index 4 / 2 = 2, so 30.
                    diags.Sort();

                    // Median bounding-box diagonal of the non-text strokes, used as the diagram's
                    // scale. A diagram made of text only leaves diags empty, and this index then
                    // throws.
                    double triIntR = diags[diags.Count / 2];
                       
                    List<SymbolInstance> symbolsI = diagram.AnnotatedSymbols;
                    List<SymbolInstance> symbols = new List<SymbolInstance>();
                    // Only symbols named "arrow" are described. Other classes serve only as source
                    // and target exclusions.
                    symbols.AddRange(symbolsI.FindAll((item) => item.Name.CompareTo("arrow") == 0));
                    
                    allArrows += symbols.Count;
                    allSymbols += symbolsI.FindAll((item) => item.Name.CompareTo("connection") == 0 || item.Name.CompareTo("data") == 0 ||
                            item.Name.CompareTo("decision") == 0 || item.Name.CompareTo("process") == 0 || item.Name.CompareTo("terminator") == 0).Count;

                    for (int j = 0; j < symbols.Count; j++)
                    {
                        // Arrows that lack either a head or a shaft produce no rows.
                        if ((symbols[j].head != null) && (symbols[j].shaft != null))
                        {
                            SymbolInstance instance = symbols[j];

                            Point tip, min;
                            Stroke referenceStroke;

                            // rot is the shaft direction found by GetArrowAngle, and tip is the
                            // shaft end next to the head. The head strokes and the nearby strokes
                            // are both rotated by rot about this tip, so both kinds of rows share
                            // one frame.
                            double rot = GetArrowAngle(instance.shaft, instance.head,out tip, out min, out referenceStroke);

                            double nu = rot;
                            Point p22 = min;

                            // Rotates the walked end point about the tip by rot, using the same
                            // integer-truncated rotation as the strokes.
                            min.X = tip.X + (int)(Math.Cos(nu) * (p22.X - tip.X) - Math.Sin(nu) * (p22.Y - tip.Y)); 
                            min.Y = tip.Y + (int)(Math.Sin(nu) * (p22.X - tip.X) + Math.Cos(nu) * (p22.Y - tip.Y));

                            Strokes arrowStrokes = instance.head.Clone(true);
                            // The head is cloned before rotating, so the diagram's own strokes
                            // stay unrotated.
                            arrowStrokes.Rotate(rot, tip.X, tip.Y);

                            int no = arrowStrokes.Count;

                            for (int k = 0; k < arrowStrokes.Count; k++)
                            {
                                List<double> data = new List<double>();
                                StringBuilder desc = new StringBuilder();

                                for (int j1 = 0; j1 < arrowStrokes[k].Length; j1++)
                                {
                                    // Each point is stored as its polar angle and distance
                                    // relative to the tip, after rotation into the arrow's frame.
                                    double dist = arrowStrokes[k][j1].Distance(tip);
                                    double deltax = arrowStrokes[k][j1].X - tip.X;
                                    // Y is taken as tip minus point, as in GetArrowAngle, so
                                    // angles grow counter-clockwise in a Y-up sense. Example: a
                                    // point 10 to the right of and 10 above the tip gives an angle
                                    // of π/4.
                                    double deltay = tip.Y - arrowStrokes[k][j1].Y;
                                    double faj = Math.Atan2(deltay, deltax);

                                    if (Double.IsNaN(faj))
                                        faj = 0;

                                    // Each point adds "angle,distance", and points of the same
                                    // stroke are separated by ";".
                                    desc.Append(faj + "," + dist);

                                    if (j1 < arrowStrokes[k].Length - 1)
                                        desc.Append(";");

                                    data.Add(faj);
                                    data.Add(dist);
                                }

                                // Label 1: this row is one of the arrow's own head strokes.
                                desc.Append("|1");

                                arrowDescriptors.Add(desc.ToString());
                            }

                            cconn += arrowStrokes.Count;
                            
                            Strokes s = new Strokes();
                            
                            for (int j1 = 0; j1 < diagram.Strokes.Count; j1++)
                            {
                                // The rotation further on works on this clone.
                                Stroke st = diagram.Strokes[j1].Clone(true);
                                // A stroke is a candidate only if it belongs to neither the arrow
                                // nor its source or target symbol. toSymbol is dereferenced
                                // without a check, so every arrow with a head and shaft must have
                                // a target.
                                if ((!instance.Strokes.Contains(st)) && 
                                    ((instance.fromSymbol == null) || (!instance.fromSymbol.Strokes.Contains(st))) && 
                                    (!instance.toSymbol.Strokes.Contains(st)))
                                {
                                    double dist;
                                    // ClosestPoint reports through dist how near the stroke comes
                                    // to the tip.
                                    st.ClosestPoint(tip, out dist);
                                    // Only strokes that come within 0.35 times the median diagonal
                                    // of the tip count as nearby. Example: with a median of 200,
                                    // the radius is 70.
                                    if (dist < triIntR * 0.35)
                                        s.AddStroke(st);
                                }
                            }
                            int ds = s.Count;
                            // Uses the same angle and centre as the head strokes, so head rows and
                            // foreign rows are comparable.
                            s.Rotate(rot, tip.X, tip.Y);

                            for (int k = 0; k < s.Count; k++)
                            {
                                List<double> data = new List<double>();
                                StringBuilder desc = new StringBuilder();

                                for (int j1 = 0; j1 < s[k].Length; j1++)
                                {  
                                        double dist = s[k][j1].Distance(tip);
                                        double deltax = s[k][j1].X - tip.X;
                                        double deltay = tip.Y - s[k][j1].Y;
                                        double faj = Math.Atan2(deltay, deltax);

                                        if (Double.IsNaN(faj))
                                            faj = 0;

                                        desc.Append(faj + "," + dist);

                                        if (j1 < s[k].Length - 1)
                                            desc.Append(";");

                                        data.Add(faj);
                                        data.Add(dist);
                                }

                                // Label 0: a stroke that is not part of the arrow or of the
                                // symbols it joins, but lies near its tip.
                                desc.Append("|0");

                                arrowDescriptors.Add(desc.ToString());
                            }

                            carrow += s.Count;
                        }
                    }
                }
            }

            // The output is rebuilt from scratch on each run.
            FileInfo fi = new FileInfo(exportFile);
            if (fi.Exists)
                fi.Delete();

            // AppendAllLines on the deleted path writes all rows at once. With no rows it still
            // creates an empty file.
            File.AppendAllLines(fi.FullName, arrowDescriptors);
        }

        /// <summary>
        /// Estimates the arrow direction from the shaft. It finds the shaft point nearest the
        /// head's bounding-box centre and takes the end of that stroke nearer to it as the tip. It
        /// then walks inward from the tip and returns the angle of the walked segment, in radians,
        /// with Y flipped to point up.
        /// </summary>
        public static double GetArrowAngle(Strokes shaft, Strokes head, out Point tip, out Point t2, out Stroke referenceStroke)
        {
            // The head's bounding-box centre stands in for the head position when choosing which
            // shaft stroke, and which end of it, to walk from.
            Point headCenter = new Point(Utils.CenterX(head.Bounds), Utils.CenterY(head.Bounds));
            int bestStroke = 0, bestId = 0;
            double minDist = double.MaxValue;

            // Only the single closest point counts. On equal distances the first stroke and point
            // found wins, because the comparison is strict.
            for (int j = 0; j < shaft.Count; j++)
            {
                for (int k = 0; k < shaft[j].Length; k++)
                {
                    double temp = headCenter.Distance(shaft[j][k]);

                    if (temp < minDist)
                    {
                        minDist = temp;
                        bestStroke = j;
                        bestId = k;
                    }
                }
            }

            
            List<Point> rs = new List<Point>();

            Stroke bestStrokeV = shaft[bestStroke];
            Point firstP = bestStrokeV[bestId];


            int li = 0, i;
            // m is the point count of the chosen stroke. Example: m = 10 and bestId = 3 give 7 >
            // 3, so the walk starts at point 0. With bestId = 5, 5 > 5 is false, so the walk
            // starts at point 9.
            int m = shaft[bestStroke].Length;

            // If the closest point lies in the first half of the stroke, the tip is point 0 and
            // the walk goes forward. Otherwise the tip is the last point and the walk goes
            // backward.
            if ((m - bestId) > bestId)
            {
                li = 0;
                i = 0;
                int t;

                double acc = 0;
                double dist = 0;
                double fal = 1;

                // rs starts with the tip itself, and t marks the current point of the walk.
                rs.Add(bestStrokeV[t = 0]);

                // The walk continues while the walked path is almost straight (fal above 0.95) or
                // its total length is still under 500. It stops at the first point where both
                // conditions fail, or at the end of the stroke.
                do
                {
                    int ti = t + 1;
                    // Reaching the end of the stroke ends the walk at its last point, so a short
                    // shaft is used over its whole length.
                    if (ti >= m)
                        break;

                    // acc is the length of the path walked so far, and dist is the straight line
                    // from the tip to the new point. Example: a step of 3 followed by a step of 4
                    // at a right angle gives acc 7 and dist 5, so fal is about 0.714.
                    acc += bestStrokeV[t].Distance(bestStrokeV[ti]);
                    dist = bestStrokeV[li].Distance(bestStrokeV[ti]);

                    // If the first steps repeat the tip, acc is 0 and dist/acc is NaN. NaN > 0.95
                    // is false, but acc < 500 keeps the loop going.
                    fal = dist / acc;

                    i = t = ti;
                    rs.Add(bestStrokeV[t]);

                } while ((fal > 0.95) || (acc < 500));
            }
            else
            {
                // Mirror of the forward case: the tip is the stroke's last point and the walk
                // moves toward index 0.
                li = m - 1;
                i = m - 1;

                int t;

                double acc = 0;
                double dist = 0;
                double fal = 1;

                rs.Add(bestStrokeV[t = li]);

                do
                {
                    int ti = t - 1;
                    if (ti < 0)
                        break;

                    acc += bestStrokeV[t].Distance(bestStrokeV[ti]);
                    dist = bestStrokeV[li].Distance(bestStrokeV[ti]);

                    fal = dist / acc;

                    i = t = ti;
                    rs.Add(bestStrokeV[t]);

                } while ((fal > 0.95) || (acc < 500));

            }

            Point lt = bestStrokeV[li];
            // The vector runs from the last walked point to the tip. Example: walked point (0,
            // 100) and tip (0, 0) give dx 0 and dy 100, so rot is π/2, pointing up in the Y-up
            // frame.
            double dx = lt.X - bestStrokeV[i].X;
            // Y is negated so the angle is measured counter-clockwise in a Y-up frame, while
            // stroke coordinates grow downward.
            double dy = bestStrokeV[i].Y - lt.Y;
            double rot = Math.Atan2(dy, dx);
            // Atan2 never returns NaN for finite input. This only guards against NaN coordinates.
            if (Double.IsNaN(rot))
                rot = 0;

            // referenceStroke holds the points walked from the tip, in walk order. t2 is the last
            // point reached.
            referenceStroke = new Stroke(rs);
            tip = bestStrokeV[li];
            // t2 is a new Point holding the walked point's coordinates. Only X and Y are copied.
            t2 = new Point(bestStrokeV[i].X, bestStrokeV[i].Y);

            return rot;
        }

        /// <summary>
        /// Writes one file per class id in a freshly emptied directory. Each symbol appends a
        /// "[id]" header and then one line per point.
        /// </summary>
        public static void ExportSymbolFeaturesMRF(string dir, string listFile, string exportDirectory)
        {
            // The whole export directory is deleted with its contents and recreated before
            // listFile is checked, so a missing list still leaves an empty directory.
            DirectoryInfo di_ = new DirectoryInfo(exportDirectory);

            if (di_.Exists)
                di_.Delete(true);

            di_.Create();

            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    // Symbols are taken straight from the annotations, without preprocessing or
                    // descriptors.
                    List<SymbolInstance> symbols = InkmlLoader.LoadSymbols(temp2.FullName);

                    for (int j = 0; j < symbols.Count; j++)
                    {
                        // One file per class id, e.g. "[3].txt" for decision symbols. Names that
                        // nametoid does not know go to "[0].txt", together with arrows.
                        FileInfo fi = new FileInfo(di_.FullName + "[" + nametoid(symbols[j].Name) + "].txt");

                        List<string> iscont = new List<string>();
                        // Each symbol starts with its "[id]" header line, and several symbols then
                        // follow one another in the same class file.
                        iscont.Add("[" + nametoid(symbols[j].Name) + "]");

                        for (int k = 0; k < symbols[j].Strokes.Count; k++)
                        {
                            for (int k2 = 0; k2 < symbols[j].Strokes[k].Length; k2++)
                            {
                                // Point codes: 2 for a stroke's first point, 4 for its last, 0 in
                                // between. A one-point stroke gets only 2.
                                if (k2 == 0)
                                    iscont.Add("2 " + symbols[j].Strokes[k][k2].X + " " + symbols[j].Strokes[k][k2].Y);
                                else if (k2 == symbols[j].Strokes[k].Length - 1)
                                    iscont.Add("4 " + symbols[j].Strokes[k][k2].X + " " + symbols[j].Strokes[k][k2].Y);
                                else iscont.Add("0 " + symbols[j].Strokes[k][k2].X + " " + symbols[j].Strokes[k][k2].Y);
                            }
                        }

                        // Appending keeps the earlier symbols of the same class in the file.
                        File.AppendAllLines(fi.FullName, iscont);
                    }
                }
            }
        }

        /// <summary>
        /// Maps class names to ids. Unknown names map to 0, the same id as "arrow".
        /// </summary>
        private static int nametoid(string name)
        {
            switch (name)
            {
                case "arrow":
                    return 0;
                case "connection":
                    return 1;
                case "data":
                    return 2;
                case "decision":
                    return 3;
                case "process":
                    return 4;
                case "terminator":
                    return 5;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Deletes exportFile first. For each listed file it then appends the
        /// GetFeaturesSuperLocalString lines for the strokes read with LoadStrokesIAMonDo.
        /// </summary>
        public static void ExportStrokesFeaturesSuperLocalIAMonDo(string dir, string listFile, string exportFile)
        {
            FileInfo fi = new FileInfo(exportFile);

            if (fi.Exists)
                fi.Delete();

            List<string> features = new List<string>();
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    Strokes strokes = Recognizer.InkML.InkmlLoader.LoadStrokesIAMonDo(temp2.FullName);

                    ModeDetectionFeatures.GetFeaturesSuperLocalString(strokes, features);
                    // Features are appended and cleared per input file, so memory holds only one
                    // file's lines at a time.
                    File.AppendAllLines(fi.FullName, features);
                    features.Clear();
                }
            }
        }

        /// <summary>
        /// Deletes exportFile first. For each listed file it then appends the lines
        /// GetSymbolFeaturesOtteString produces from the annotated symbols, clearing the buffer
        /// after each file.
        /// </summary>
        public static void ExportSymbolFeaturesLSTM(string dir, string listFile, string exportFile)
        {
            FileInfo fi = new FileInfo(exportFile);

            if (fi.Exists)
                fi.Delete();

            List<string> features = new List<string>();
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    List<SymbolInstance> symbols = Recognizer.InkML.InkmlLoader.LoadSymbols(temp2.FullName);

                    ModeDetectionFeatures.GetSymbolFeaturesOtteString(symbols, features);
                    File.AppendAllLines(fi.FullName, features);
                    features.Clear();
                }
            }
        }

        /// <summary>
        /// Gathers one sequence per annotated symbol from every listed file and splits them by
        /// class. Each class is clustered with ClusterSequences, and all members are written
        /// labelled by class and cluster index.
        /// </summary>
        public static void ExportSymbolFeaturesLSTMClustered(string dir, string listFile, string exportFile)
        {
            List<ModeDetectionFeatures.SymbolSequence> sequences = new List<ModeDetectionFeatures.SymbolSequence>();
            DirectoryInfo di = new DirectoryInfo(dir);

            FileInfo[] infos = di.GetFiles(listFile);

            if (infos.Length == 0)
                return;

            string[] files = File.ReadAllLines(infos[0].FullName);

            for (int i = 0; i < files.Length; i++)
            {
                FileInfo temp2 = new FileInfo(di.FullName + files[i]);

                if (temp2.Exists)
                {
                    List<SymbolInstance> symbols = Recognizer.InkML.InkmlLoader.LoadSymbols(temp2.FullName);

                    ModeDetectionFeatures.GetSymbolFeaturesOtteStruct(symbols, sequences);
                }
            }

            List<ModeDetectionFeatures.SymbolSequence> ARROWS = new List<ModeDetectionFeatures.SymbolSequence>();
            List<ModeDetectionFeatures.SymbolSequence> CONNECTIONS = new List<ModeDetectionFeatures.SymbolSequence>();
            List<ModeDetectionFeatures.SymbolSequence> DATAS = new List<ModeDetectionFeatures.SymbolSequence>();
            List<ModeDetectionFeatures.SymbolSequence> DECISIONS = new List<ModeDetectionFeatures.SymbolSequence>();
            List<ModeDetectionFeatures.SymbolSequence> PROCESSED = new List<ModeDetectionFeatures.SymbolSequence>();
            List<ModeDetectionFeatures.SymbolSequence> ENDPOINTS = new List<ModeDetectionFeatures.SymbolSequence>();
            
            for (int i = 0; i < sequences.Count; i++)
            {
                ModeDetectionFeatures.SymbolSequence temp = sequences[i];

                // Each class gets its own running id from 0 and is normalized before clustering.
                // Names other than these six are dropped.
                if (sequences[i].name.CompareTo("arrow") == 0)
                {
                    // id equals the sequence's index in its class list, which is also its row and
                    // column in the distance matrix ClusterSequences builds.
                    temp.id = ARROWS.Count;
                    temp.Normalize();
                    ARROWS.Add(temp);
                }

                if (sequences[i].name.CompareTo("connection") == 0)
                {
                    temp.id = CONNECTIONS.Count;
                    temp.Normalize();
                    CONNECTIONS.Add(temp);
                }

                if (sequences[i].name.CompareTo("data") == 0)
                {
                    temp.id = DATAS.Count;
                    temp.Normalize();
                    DATAS.Add(temp);
                }

                if (sequences[i].name.CompareTo("decision") == 0)
                {
                    temp.id = DECISIONS.Count;
                    temp.Normalize();
                    DECISIONS.Add(temp);
                }

                if (sequences[i].name.CompareTo("process") == 0)
                {
                    temp.id = PROCESSED.Count;
                    temp.Normalize();
                    PROCESSED.Add(temp);
                }

                if (sequences[i].name.CompareTo("terminator") == 0)
                {
                    temp.id = ENDPOINTS.Count;
                    temp.Normalize();
                    ENDPOINTS.Add(temp);
                }
            }

            // Cluster counts per class are fixed: 16 for arrows, 3 to 5 for the others.
            List<IEnumerable<ModeDetectionFeatures.SymbolSequence>> ARROW_CLUSTERS = ClusterSequences(ARROWS, 16);

            List<IEnumerable<ModeDetectionFeatures.SymbolSequence>> CONNECTION_CLUSTERS = ClusterSequences(CONNECTIONS, 3);

            List<IEnumerable<ModeDetectionFeatures.SymbolSequence>> DATA_CLUSTERS = ClusterSequences(DATAS, 5);

            List<IEnumerable<ModeDetectionFeatures.SymbolSequence>> DECISION_CLUSTERS = ClusterSequences(DECISIONS, 5);

            List<IEnumerable<ModeDetectionFeatures.SymbolSequence>> PROCESSED_CLUSTERS = ClusterSequences(PROCESSED, 5);

            List<IEnumerable<ModeDetectionFeatures.SymbolSequence>> ENDPOINT_CLUSTERS = ClusterSequences(ENDPOINTS, 4);

            // The output is deleted only after clustering has finished, so a failure during
            // clustering leaves any earlier file in place.
            FileInfo fi = new FileInfo(exportFile);

            if (fi.Exists)
                fi.Delete();

            // Classes are written in a fixed order, arrow first and terminator last, with each
            // cluster's members together.
            AppendSequenceClustered(ARROW_CLUSTERS, "arrow", fi);
            AppendSequenceClustered(CONNECTION_CLUSTERS, "connection", fi);
            AppendSequenceClustered(DATA_CLUSTERS, "data", fi);
            AppendSequenceClustered(DECISION_CLUSTERS, "decision", fi);
            AppendSequenceClustered(PROCESSED_CLUSTERS, "process", fi);
            AppendSequenceClustered(ENDPOINT_CLUSTERS, "terminator", fi);
        }

        /// <summary>
        /// Clusters by k-means over pairwise DTW distances. The matrix is symmetric with a zero
        /// diagonal. It is also written to a file named after the first sequence, so an empty list
        /// throws there.
        /// </summary>
        public static List<IEnumerable<ModeDetectionFeatures.SymbolSequence>> ClusterSequences(List<ModeDetectionFeatures.SymbolSequence> symbols, int k)
        {
            // Only the upper triangle is computed and then mirrored, so n sequences need n(n-1)/2
            // DTW calls, e.g. 6 for n = 4. The diagonal keeps its default of 0.
            double[,] distances = new double[symbols.Count, symbols.Count];

            for (int i = 0; i < symbols.Count; i++)
            {
                for (int j = i + 1; j < symbols.Count; j++)
                {
                    distances[i, j] = SimpleDTW.DistanceDTW(symbols[i].sequence, symbols[j].sequence);
                    distances[j, i] = distances[i, j];
                }
            }
            string[] lines = new string[distances.GetLength(0)];

            for (int i = 0; i < distances.GetLength(0); i++)
            {
                StringBuilder sb = new StringBuilder();

                for (int j = 0; j < distances.GetLength(1); j++)
                {
                    // Row i of the dump lists the distances from sequence i to every sequence,
                    // separated by ", ".
                    sb.Append(distances[i, j]);

                    if (j != distances.GetLength(1) - 1)
                        sb.Append(", ");
                }
                lines[i] = sb.ToString();
            }
            // Debug dump of the distance matrix into the working directory, overwritten for each
            // class.
            File.WriteAllLines("distances_" + symbols[0].name + ".txt", lines);

            // The precomputed matrix is wrapped in a DTWDistance, and the clusterer is asked for k
            // clusters.
            DistanceBasedKmeans<ModeDetectionFeatures.SymbolSequence> kMeans = new DistanceBasedKmeans<ModeDetectionFeatures.SymbolSequence>(
                                                                        new DTWDistance(distances), k);

            // The result is copied into a list holding the member sequences of each cluster.
            // AppendSequenceClustered indexes this list by cluster number.
            return kMeans.Cluster(symbols).ToList();
        }

        /// <summary>
        /// Appends one line per clustered sequence to output, cluster by cluster.
        /// </summary>
        private static void AppendSequenceClustered(List<IEnumerable<ModeDetectionFeatures.SymbolSequence>> clusters, string className, FileInfo output)
        {
            for (int i = 0; i < clusters.Count; i++)
            {
                List<ModeDetectionFeatures.SymbolSequence> temp = clusters[i].ToList();

                for (int j = 0; j < temp.Count; j++)
                {
                    StringBuilder sb = new StringBuilder();

                    // Writes each time step as the comma-joined values of the first dimension,
                    // with steps separated by ';'. The label is the class name plus the cluster
                    // index, e.g. "data_2".
                    for (int k = 0; k < temp[j].sequence.GetLength(1); k++)
                    {
                        // Example: a sequence with 2 rows and 3 columns, rows [1, 2, 3] and [4, 5,
                        // 6], in cluster 0 of class data gives "1,4;2,5;3,6|data_0".
                        for (int h = 0; h < temp[j].sequence.GetLength(0); h++)
                        {
                            sb.Append(temp[j].sequence[h, k]);

                            if (h != temp[j].sequence.GetLength(0) - 1)
                                sb.Append(",");
                        }

                        if (k != temp[j].sequence.GetLength(1) - 1)
                            sb.Append(";");
                    }
                    sb.Append("|" + className + "_" + i);

                    // Each line is a separate append, so the file is reopened every time, and the
                    // lines accumulate after those of earlier classes.
                    File.AppendAllLines(output.FullName, new string[] { sb.ToString() });
                }
            }
        }

        /// <summary>
        /// Orders clusters largest first.
        /// </summary>
        private static int CompareBySize(IEnumerable<ModeDetectionFeatures.SymbolSequence> a, IEnumerable<ModeDetectionFeatures.SymbolSequence> b)
        {
            // Example: sizes 3 and 5 make a.Count() < b.Count() and return 1, so the larger
            // cluster sorts first. Count() may enumerate each sequence up to twice per comparison.
            if (a.Count() == b.Count())
                return 0;

            if (a.Count() < b.Count())
                return 1;

            return -1;
        }

        /// <summary>
        /// Writes descriptors and labels line by line in SymbolInstances order. Each descriptor
        /// line except the last ends with ";".
        /// </summary>
        public void Export(string databaseName)
        {
            // Classes follow dictionary order and instances follow their order within each class.
            // This is the same flat order GetInstance uses.
            List<SymbolInstance> symbols = SymbolInstances;

            string[] descs = new string[symbols.Count];
            string[] lables = new string[symbols.Count];

            for (int i = 0; i < symbols.Count; i++)
            {
                string temp = "";

                // Example: values 1 and 2 give "1 2;" on every line except the last, which gets "1
                // 2".
                for (int j = 0; j < symbols[i].Descriptor.Values.Length; j++)
                {
                    temp += symbols[i].Descriptor.Values[j].ToString();

                    if (j != symbols[i].Descriptor.Values.Length - 1)
                        temp += " ";
                }

                if (i != symbols.Count - 1)
                    temp += ";";

                descs[i] = temp;
                lables[i] = symbols[i].Name;
            }

            // Both files are overwritten. Their names are "Descriptors.txt" and "Labels.txt"
            // appended to databaseName with no separator.
            File.WriteAllLines(databaseName + "Descriptors.txt", descs);
            File.WriteAllLines(databaseName + "Labels.txt", lables);
        }

        public NNResult[] FindNNs(Strokes strokes)
        {
            // Descriptors are compared with each stored one, and the result is sorted nearest
            // first.
            IDescriptor descriptor = ComputeDescriptor(strokes, true);

            // One entry per stored instance, so the array length equals the total instance count,
            // and an empty database returns an empty array.
            List<NNResult> dists = new List<NNResult>();
            foreach (SymbolInstance hs in SymbolInstances)
            {
                // The stored descriptor computes the distance, with the query descriptor as the
                // argument.
                dists.Add(new NNResult(hs, hs.Descriptor.Distance(descriptor)));
            }
            dists.Sort(CompareByDistance);
            return dists.ToArray();
        }

        public string[] FindNNString(Strokes strokes)
        {
            IDescriptor descriptor = ComputeDescriptor(strokes, true);

            // FindNNs computes the descriptor again, so preprocessing runs twice per call.
            NNResult[] results = FindNNs(strokes);

            // Each line holds the instance text, the distance, and the query descriptor's
            // Dist2Prob of that distance, both numbers to three decimals.
            string[] listres = new string[results.Length];
            for (int i = 0; i < results.Length; i++)
                listres[i] = results[i].symbol.ToString() + " - " + results[i].dist.ToString("0.000") + " - " + descriptor.Dist2Prob(results[i].dist).ToString("0.000");
            return listres;
        }

        /// <summary>
        /// Classifies strokes by a k-nearest-neighbour vote over every stored instance. The
        /// descriptor is computed with this database's descriptor type, so the stored descriptors
        /// must be of the same type.
        /// </summary>
        public List<ClassifficationResult> Classify(Strokes strokes, int countBest, int countFinal)
        {
            // A countBest of 0 means no votes and an empty result. A countFinal of 0 returns an
            // empty list, and a negative countFinal makes GetRange throw.
            IDescriptor descriptor = ComputeDescriptor(strokes, true);

            List<NNResult> dists = new List<NNResult>();
            foreach (SymbolInstance hs in SymbolInstances)
            {
                dists.Add(new NNResult(hs, hs.Descriptor.Distance(descriptor)));
            }

            // After this sort, the first countBest entries are the nearest neighbours.
            dists.Sort(CompareByDistance);

            int di = 0;

            Dictionary<string, ClassifficationResult> cres = new Dictionary<string, ClassifficationResult>();

            // Only the countBest nearest instances vote. Each class keeps one entry whose
            // confidence accumulates its raw distances.
            for (int i = 0; i < dists.Count && i < countBest; i++)
            {
                // Example: with countBest 5 and neighbour classes A, B, A, A, C at distances 1, 2,
                // 3, 4 and 5, A gets 3 votes summing 8, B gets 1 vote of 2, and C gets 1 vote of
                // 5.
                if (!cres.ContainsKey(dists[i].symbol.Name))
                {
                    di++;
                    cres.Add(dists[i].symbol.Name, new ClassifficationResult(dists[i].symbol.Name, dists[i].dist));
                }
                else
                {
                    ClassifficationResult cr = cres[dists[i].symbol.Name];
                    cr.occurences++;
                    cr.confidence += dists[i].dist;
                    cres[dists[i].symbol.Name] = cr;
                }
            }

            // Continuing the example, the sort yields A first, then B before C, because 2 is less
            // than 5.
            List<ClassifficationResult> set = cres.Values.ToList();

            // Sorting happens before the division below, so ties in occurrence count are broken by
            // the summed distance rather than the average.
            set.Sort(CompareByOccuranceAndDistance);
            double acc = 0;
            for (int i = 0; i < set.Count; i++)
            {
                ClassifficationResult temp = set[i];

                // Converts the summed distance to an average, then to a probability. The root by
                // occurrence count then raises it. Example: 2 occurrences with Dist2Prob of 0.25
                // gives 0.25^(1/2) = 0.5.
                temp.confidence /= set[i].occurences;
                // For A, the average 8 / 3 ≈ 2.667 goes through Dist2Prob, and the result is
                // cube-rooted because A has 3 votes.
                temp.confidence = descriptor.Dist2Prob(temp.confidence);
                temp.confidence = Math.Pow(temp.confidence, 1 / (double)temp.occurences);

                acc += temp.confidence;

                // The struct copy is written back, because changing temp alone would leave the
                // list element unchanged.
                set[i] = temp;
            }

            // Truncates to at most countFinal classes. The order set by the sort above is kept.
            return set.GetRange(0, Math.Min(set.Count, countFinal));
        }

        public List<string> EvaluateDatabase(SymbolsDatabase database)
        {
            // When the tested database was built with another descriptor type, its stored
            // descriptors are not comparable with ours. Each instance is then re-described with
            // this database's type.
            bool eitherWay = database.DescriptorType != DescriptorType;

            // Each instance of the tested database is classified against this database, and three
            // hit counts are kept.
            List<SymbolInstance> instances = database.SymbolInstances;

            List<string> descriptions = new List<string>();
            int rightBestFirst = 0;
            int rightOccurenceN = 0;
            int rightInFive = 0;
            // Both limits are 5, and at most 5 neighbours vote, so the voted set never holds more
            // than 5 classes. rightInFive therefore counts every test whose true class appears
            // among the 5 nearest neighbours.
            int RIGHT_AMONG_FIVE = 5;
            int MAX_REGARD_OCCURENCES = 5;

            foreach (SymbolInstance inst in instances)
            {
                IDescriptor descriptor = inst.Descriptor;

                if (eitherWay)
                    descriptor = ComputeDescriptor(inst.Strokes, true);

                List<NNResult> dists = new List<NNResult>();
                // SymbolInstances builds a fresh list on every pass of the outer loop.
                foreach (SymbolInstance hs in SymbolInstances)
                {
                    dists.Add(new NNResult(hs, hs.Descriptor.Distance(descriptor)));
                }

                dists.Sort(CompareByDistance);

                // Takes dists[0] without a check, so this database must hold at least one
                // instance.
                if (dists[0].symbol.Name.CompareTo(inst.Name) == 0)
                {
                    // rightBestFirst counts the tests whose single nearest neighbour has the right
                    // name, before any voting.
                    rightBestFirst++;
                }

                int di = 0;

                Dictionary<string, ClassifficationResult> cres = new Dictionary<string, ClassifficationResult>();

                for (int i = 0; i < dists.Count && i < MAX_REGARD_OCCURENCES; i++)
                {
                    if (!cres.ContainsKey(dists[i].symbol.Name))
                    {
                        di++;
                        cres.Add(dists[i].symbol.Name, new ClassifficationResult(dists[i].symbol.Name, dists[i].dist));
                    }
                    else
                    {
                        ClassifficationResult cr = cres[dists[i].symbol.Name];
                        cr.occurences++;
                        cr.confidence += dists[i].dist;
                        cres[dists[i].symbol.Name] = cr;
                    }
                }

                List<ClassifficationResult> set = cres.Values.ToList();

                // Same ordering as in Classify: most votes first, then the smaller summed
                // distance. Unlike Classify, no probability conversion follows.
                set.Sort(CompareByOccuranceAndDistance);

                // Any instance whose top voted class is wrong is listed in the returned
                // descriptions after the summary line.
                if (set[0].symbolName.CompareTo(inst.Name) == 0)
                {
                    rightOccurenceN++;
                }
                else
                {
                    // The instance's own ToString text records the miss.
                    descriptions.Add(inst.ToString());
                }

                for (int i = 0; i < set.Count && i < RIGHT_AMONG_FIVE; i++)
                {
                    if (set[i].symbolName.CompareTo(inst.Name) == 0)
                    {
                        rightInFive++;
                        break;
                    }
                }
            }

            // Each rate is a count divided by the number of tested instances. An empty test
            // database gives NaN.
            string text = "Results of database testing: \n\n Correct answer on the first place: " + ((double)rightBestFirst / (double)instances.Count).ToString("0.000") + "\n Correct answer when occurances" + MAX_REGARD_OCCURENCES + " counted: " + ((double)rightOccurenceN / (double)instances.Count).ToString("0.000") + "\n Correct answer among " + RIGHT_AMONG_FIVE + " best matches: " + ((double)rightInFive / (double)instances.Count).ToString("0.000");
            // Example: 40 tests with 30 correct at first place are reported as 0.750.
            Utils.Prepend<string>(descriptions, text);
            return descriptions;
        }

        /// <summary>
        /// Maps this database's descriptor type to an implementation. DESCRIPTOR_ANGLES,
        /// DESCRIPTOR_Text1, DESCRIPTOR_OFFLINE and any unknown value fall back to DescriptorXY.
        /// </summary>
        public IDescriptor ComputeDescriptor(Strokes strokes, bool preprocess)
        {
            // Preprocessing may return a new Strokes object. Only the local reference is
            // reassigned.
            if (preprocess)
                strokes = Preprocessing.Preprocess(strokes, false);

            // Every call in this class passes preprocess as true, so stored and query descriptors
            // both come from preprocessed strokes.
            switch (usedDescriptors)
            {
                case DESCRIPTOR_SIMPLE_XY:
                    return new DescriptorXY(strokes);
                case DESCRIPTOR_SIMPLE_T:
                    return new DescriptorT(strokes);
                case DESCRIPTOR_COMPOSED_XYT:
                    return new DescriptorXYT(strokes);
                case DESCRIPTOR_EXHAUSTIVE_XY:
                    return new DescriptorExhaustiveXY(strokes);
                case DESCRIPTOR_EXHAUSTIVE_A:
                    return new DescriptorExhaustiveA(strokes);
                case DESCRIPTOR_COMPOSED:
                    return new DescriptorComposed(strokes);
                case DESCRIPTOR_SPECIFIC:
                    return new DescriptorSpecific(strokes);
                case DESCRIPTOR_MASS:
                    return new DescriptorMass(strokes);
                case DESCRIPTOR_COMPOSITIONS:
                    return new DescriptorCompositions(strokes);
                case DESCRIPTOR_ARROWS:
                    return new DescriptorArrows(strokes);
                case DESCRIPTOR_LOOP:
                    return new DescriptorLoop(strokes);
                case DESCRIPTOR_COMPOSED2:
                    return new DescriptorComposed2(strokes);
                case DESCRIPTOR_COMPOSED2_AUGMENTED:
                    return new DescriptorComposed2_Augmented(strokes);
                default:
                    return new DescriptorXY(strokes);
            }
        }

        /// <summary>
        /// Orders ascending by distance, so after a sort the nearest match is at index 0. Equal
        /// distances compare as 0, so their relative order after List.Sort is not fixed.
        /// </summary>
        private static int CompareByDistance(DistResult a, DistResult b)
        {
            if (a.dist == b.dist)
                return 0;

            if (a.dist > b.dist)
                return 1;

            return -1;
        }

        /// <summary>
        /// Same ascending order for NNResult. FindNNs, Classify and EvaluateDatabase sort with this
        /// overload.
        /// </summary>
        private static int CompareByDistance(NNResult a, NNResult b)
        {
            if (a.dist == b.dist)
                return 0;

            if (a.dist > b.dist)
                return 1;

            return -1;
        }

        /// <summary>
        /// Orders classes by occurrence count, highest first. Ties go to the smaller confidence
        /// value, which at sort time still holds a distance sum, so smaller means closer.
        /// </summary>
        private static int CompareByOccuranceAndDistance(ClassifficationResult a, ClassifficationResult b)
        {
            // Example: 3 votes beat 2 votes. Between two classes with 1 vote each and sums of 2.0
            // and 5.0, the 2.0 class comes first.
            if (a.occurences == b.occurences)
            {
                if (a.confidence == b.confidence)
                    return 0;

                if (a.confidence > b.confidence)
                    return 1;

                return -1;
            }

            if (a.occurences < b.occurences)
                return 1;

            return -1;
        }

        /// <summary>
        /// Indexes values in dictionary enumeration order, and copies the whole array on every
        /// call.
        /// </summary>
        public HoPSymbol this[int i]
        {
            get
            {
                // An index outside 0..Count-1 throws from the array access.
                return symbols.Values.ToArray()[i];
            }
        }

        public HoPSymbol this[string name]
        {
            get
            {
                // An unknown name throws KeyNotFoundException, so callers check ContainsKey first,
                // as the loaders do.
                return symbols[name];
            }
        }

        public HoPSymbol[] Symbols
        {
            get
            {
                // Returns a new array on every call, so replacing its elements does not change the
                // dictionary.
                return symbols.Values.ToArray();
            }
        }

        public List<SymbolInstance> SymbolInstances
        {
            get
            {
                // Builds a fresh list on each access. The list is new, but the instances in it are
                // the stored objects, so changing their fields changes the database.
                List<SymbolInstance> temp = new List<SymbolInstance>();
                foreach (HoPSymbol hs in symbols.Values)
                {
                    temp.AddRange(hs.Instances);
                }
                return temp;
            }
        }

        public int Count
        {
            get
            {
                // Counts classes, not instances. SymbolInstances.Count gives the instance total.
                return symbols.Count;
            }
        }

        /// <summary>
        /// Treats the symbols as one flat list in dictionary order. Example: classes holding 3 and
        /// 5 instances map id 4 to the second class's index 1. An id past the total returns null.
        /// </summary>
        public SymbolInstance GetInstance(int id)
        {
            // The loop subtracts each class's instance count from id until id falls inside a
            // class.
            for (int i = 0; i < symbols.Count; i++)
            {
                if (id >= this[i].Count)
                {
                    id -= this[i].Count;
                }
                else return this[i][id];
            }

            return null;
        }

        public int DescriptorType
        {
            get
            {
                // EvaluateDatabase compares this value between two databases to decide whether
                // stored descriptors can be reused.
                return usedDescriptors;
            }
        }

        public bool SaveStrokes { get { return saveStrokes; } }
    }
}
