/*
 * Looks up display text for keys through a lazily created StringManager singleton. An ss value
 * keeps its raw key and registers that key as mapping to itself. It converts implicitly to the
 * table's text for that key, while ToString returns the key unchanged. Creating the singleton
 * immediately runs LoadStringTable for LanguageName, which replaces the dictionary with
 * english-to-localized pairs when the language file exists. LoadStringTable turns off
 * CanAddNewEntries whether or not that file exists, and from then on Add ignores new keys and
 * SaveStringTableTemplate writes nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ZalteVan.DORVADEX.StringStuff
{
    [Serializable]
    public class ss
    {
        string StringData;
        public ss(string _StringData)
        {
            StringData = _StringData;
            StringManager.Instance.Add(StringData, StringData);
        }

        /// <summary>
        /// Returns the table text for lookup, or lookup itself when there is no entry; the Add call
        /// records the key only while adding is still allowed.
        /// </summary>
        public static string Get(string lookup) { StringManager.Instance.Add(lookup, lookup); return StringManager.Instance.Lookup(lookup); }

        /// <summary>
        /// Assigning an ss to a string goes through Lookup and yields the table text; ToString
        /// below returns the untranslated key.
        /// </summary>
        public static implicit operator string(ss item) { return StringManager.Instance.Lookup(item.StringData); }
        public override string ToString()
        {
          return  StringData;
        }


    }
    /// <summary>
    /// This should really be trough Localization.  This is for me to use
    /// so that strings always work.
    /// </summary>
    [Serializable]
    public class StringManager
    {
        private static StringManager m_Instance;
        public static StringManager Instance
        {
            get
            {
                if (m_Instance == null )
                {
                    m_Instance = new StringManager();
                    // m_Instance is already set at this point, so reading Instance here returns
                    // the new object instead of recursing.
                    Instance.LoadStringTable(Instance.LanguageName);
                }
                return m_Instance;
            }
        }
        public string LanguageName = "English";
        public StringManager() {}
        readonly Dictionary<string, string> StringDict = new Dictionary<string,string>();
        /// <summary>
        /// XmlSerializer writes only public fields, so LanguageName and StringTable make up the
        /// file's content; the private dictionary is rebuilt from StringTable on load.
        /// </summary>
        public List<StringTableEntry> StringTable = new List<StringTableEntry>();
        
        [Serializable]
        public class StringTableEntry
        {
            public StringTableEntry() { }
            public StringTableEntry(string _a, string _b)
            {
                english = _a;
                localized = _b;
            }

            public string english, localized;
        }
        private bool CanAddNewEntries = true;
        public string Lookup(string str)
        {
            if (StringDict.ContainsKey(str))
            {
                return StringDict[str];
            }
            return str;
        }
        public void LoadContent()
        {}
        public void Add(string key, string entry)
        {
            if (CanAddNewEntries)
            {
                StringDict[key] = entry;
            }
        }
        
        public  void LoadStringTable(string languageName)
        {
            CanAddNewEntries = false;
            // For example, "English" gives Data\StringTable.English.xml, a path resolved against
            // the current working directory.
            string stringTableFilename = String.Format("Data\\StringTable.{0}.xml", languageName);
            if (!File.Exists(stringTableFilename))
                return;
            using (FileStream fin = File.Open(stringTableFilename, FileMode.Open))
            {
                var ser = new XmlSerializer(GetType());
                var manager = ser.Deserialize(XmlReader.Create(fin, new XmlReaderSettings { XmlResolver = null })) as StringManager;
                fin.Close();
                StringTable = manager.StringTable;
                LanguageName = manager.LanguageName;
                // Later entries with the same english text overwrite earlier ones; StringTable is
                // then set to null, which leaves the dictionary as the only source for Lookup.
                StringDict.Clear();
                foreach (var entry in StringTable)
                {
                    StringDict[entry.english] = entry.localized;
                }
                StringTable = null;
            }
        }

        public void SaveStringTableTemplate()
        {
            if (!CanAddNewEntries)
                return;
            // Rebuilds the table from every key in the dictionary and always writes the English
            // file, replacing any existing one.
            StringTable.Clear();
            foreach (string englishString in StringDict.Keys)
            {
                StringTable.Add(new StringTableEntry(englishString,StringDict[englishString]));
            }
            string stringTableFilename = @"Data\StringTable.English.xml";

            using(FileStream fin = File.Open(stringTableFilename, FileMode.Create))
            {
                var ser = new XmlSerializer(GetType());
                ser.Serialize(fin,this);
                fin.Close();
            }
        }
    }

    
}
