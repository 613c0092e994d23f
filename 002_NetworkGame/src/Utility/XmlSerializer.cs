/*
 * Saves and loads one object of type T as an XML file using the framework XmlSerializer. Read
 * turns files that cannot be read into null instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace NetworkGame.Utility
{
     class XmlSerializer<T> where T : class
    {
        public void Write(string filename, object obj)
        {
            // FileMode.Create overwrites any existing file; obj is serialized as type T.
            using (System.IO.FileStream fs = System.IO.File.Open(filename, FileMode.Create))
            {
                System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(T));
                ser.Serialize(fs, obj);
                fs.Close();
            }
        }

        public T Read(string filename)
        {
            T retObj = null;

            try
            {
                // OpenOrCreate creates a missing file empty instead of raising
                // FileNotFoundException. An empty file fails to deserialize, lands in the
                // InvalidOperationException branch, and gives null.
                using (System.IO.FileStream fs = System.IO.File.Open(filename, FileMode.OpenOrCreate))
                {
                    System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(T));
                    // DTDs are skipped and no external resources are resolved while reading.
                    XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(fs, settings))
                    {
                        retObj = ser.Deserialize(reader) as T;
                    }
                    fs.Close();
                }
            }
            catch (InvalidOperationException ioe)
            {
                // The file could not be deserialized.
                return null;
            }
            catch (FileNotFoundException fnfe)
            {
                return null;
            }
            catch (DirectoryNotFoundException dnfe)
            {
                return null;
            }
            return retObj;
        }
    }
}
