/*
 * Holds a named list of SymbolInstance objects, giving each one an ID equal to its position at the
 * moment it is added. The strokes overload of AddInstance preprocesses the strokes, builds a
 * descriptor chosen by an integer code and keeps the raw strokes on the instance. Save writes a
 * Symbol element with a Name and an Instances element, and each instance is serialized inside
 * Instances. Load reads that layout back and reassigns IDs and names. LoadMany applies the
 * file-based Load to every .xml file in a directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Recognizer.HoP
{
    /// <summary>
    /// A named symbol with its stored instances
    /// </summary>
    public class HoPSymbol
    {
        private string name;
        private List<SymbolInstance> instances;

        public HoPSymbol(string name)
        {
            this.name = name;
            instances = new List<SymbolInstance>();
        }

        public void AddInstance(SymbolInstance instance)
        {
            // The ID is taken from the count before Add, so instances added one after another get
            // IDs 0, 1, 2 and so on.
            instance.ID = instances.Count;
            instances.Add(instance);
        }

        /// <summary>
        /// Adds an instance described by the selected descriptor
        /// </summary>
        /// <param name="strokes">Strokes of the instance</param>
        /// <param name="usedDescriptor">Descriptor type, -1 for none</param>
        public void AddInstance(Strokes strokes, int usedDescriptor = -1)
        {
            // Only the descriptor is built from the preprocessed copy, while the instance keeps
            // the original strokes.
            Strokes preprocessed = StrokesFilters.Preprocessing.Preprocess(strokes, false);
            IDescriptor descriptor = null;

            // 10 and unknown codes leave the descriptor null.
            switch (usedDescriptor)
            {
                case 0:
                    descriptor = new DescriptorXY(preprocessed);
                    break;
                case 1:
                    descriptor = new DescriptorT(preprocessed);
                    break;
                case 2:
                    descriptor = new DescriptorXYT(preprocessed);
                    break;
                case 3:
                    descriptor = new DescriptorExhaustiveXY(preprocessed);
                    break;
                case 4:
                    descriptor = new DescriptorExhaustiveA(preprocessed);
                    break;
                case 5:
                    descriptor = new DescriptorComposed(preprocessed);
                    break;
                case 6:
                    descriptor = new DescriptorSpecific(preprocessed);
                    break;
                case 7:
                    descriptor = new DescriptorMass(preprocessed);
                    break;
                case 8:
                    descriptor = new DescriptorCompositions(preprocessed);
                    break;
                case 9:
                    descriptor = new DescriptorArrows(preprocessed);
                    break;
                case 11:
                    descriptor = new DescriptorLoop(preprocessed);
                    break;
                case 12:
                    descriptor = new DescriptorComposed2(preprocessed);
                    break;
            }

            // A null descriptor, from code 10 or an unknown code, is still stored.
            SymbolInstance instance = new SymbolInstance(descriptor, strokes);
            instance.ID = instances.Count;
            // Of the three AddInstance overloads, only this one sets the instance Name.
            instance.Name = Name;
            instances.Add(instance);
        }

        public void AddInstance(IDescriptor descriptor)
        {
            // The instance is built without strokes, so there are none for Save to write even when
            // saveStrokes is true.
            SymbolInstance instance = new SymbolInstance(descriptor);
            instance.ID = instances.Count;
            instances.Add(instance);
        }

        public SymbolInstance this[int i]
        {
            get { return instances[i]; }
        }

        public List<SymbolInstance> Instances
        {
            get { return instances; }
        }

        public string Name
        {
            get { return name; }
        }

        public int Count
        {
            get { return instances.Count; }
        }

        /// <summary>
        /// Serializes the symbol into an xml document
        /// </summary>
        public XmlDocument Save(bool saveStrokes)
        {
            XmlDocument doc = XmlUtils.CreateUtfDocument();
            XmlElement symbolElement = XmlUtils.AppendElement(doc, "Symbol");
            XmlUtils.AppendTextElement(symbolElement, "Name", Name);
            XmlElement instancesElement = XmlUtils.AppendElement(symbolElement, "Instances");
            // Count is written for reference only; Load rebuilds the list from the SymbolInstance
            // elements.
            instancesElement.SetAttribute("Count", instances.Count.ToString());

            for (int i = 0; i < instances.Count; i++)
            {
                // The flag is set on each instance before it is serialized, and it stays set after
                // Save returns.
                instances[i].SaveStrokes = saveStrokes;
                XmlDocument instanceDoc = XmlUtils.XmlSerializeObject<SymbolInstance>(instances[i]);
                XmlUtils.ImportDocumentToElement(instancesElement, instanceDoc);
            }

            return doc;
        }

        /// <summary>
        /// Saves the symbol into a file named after the symbol in the given directory
        /// </summary>
        public void Save(string dirPath, bool saveStrokes)
        {
            XmlDocument doc = Save(saveStrokes);
            // The file is named after the symbol, which lets Load(FileInfo) recover the name from
            // the file name.
            XmlUtils.WriteXmlDocumentToFile(doc, Path.Combine(dirPath, Name + ".xml"), false);
        }

        public void Load(XmlDocument doc)
        {
            XmlElement nameElement = XmlUtils.GetElement(doc, "Name");
            // This overwrites any name given at construction, including the name Load(FileInfo)
            // takes from the file name.
            name = nameElement.InnerText;

            XmlElement instancesElement = XmlUtils.GetElement(doc, "Instances");
            // The parsed value is discarded, but a missing or non-numeric Count attribute still
            // makes int.Parse throw.
            int.Parse(instancesElement.GetAttribute("Count"));

            // GetElementsByTagName matches SymbolInstance elements at any depth below Instances.
            XmlNodeList instanceNodes = instancesElement.GetElementsByTagName("SymbolInstance");
            for (int i = 0; i < instanceNodes.Count; i++)
            {
                SymbolInstance instance = XmlUtils.XmlDeserializeObject<SymbolInstance>((XmlElement)instanceNodes[i]);
                // IDs follow document order starting at 0, and the instances are appended to
                // whatever the list already holds.
                instance.ID = i;
                instance.Name = Name;
                instances.Add(instance);
            }
        }

        public static HoPSymbol Load(FileInfo fileInfo)
        {
            string symbolName = Path.GetFileNameWithoutExtension(fileInfo.Name);
            HoPSymbol symbol = new HoPSymbol(symbolName);
            XmlDocument doc = XmlUtils.ReadXmlDocumentFromFile(fileInfo.FullName);
            symbol.Load(doc);
            return symbol;
        }

        /// <summary>
        /// Loads all symbols stored in the directory
        /// </summary>
        public static IEnumerable<HoPSymbol> LoadMany(DirectoryInfo directoryInfo)
        {
            // Each file is read only when the enumeration reaches it.
            foreach (FileInfo file in directoryInfo.GetFiles("*.xml"))
            {
                HoPSymbol symbol = Load(file);
                if (symbol != null)
                    yield return symbol;
            }
        }

        public override string ToString()
        {
            // The count is zero-padded to three digits, so a symbol A with 7 instances prints "A
            // [007]".
            return name + " [" + instances.Count.ToString("000") + "]";
        }
    }
}
