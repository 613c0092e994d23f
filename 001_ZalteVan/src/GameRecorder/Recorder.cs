/*
 * Records commands in order and saves or loads the whole list as one BinaryFormatter stream, so
 * every recorded command must be serializable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Windows.Forms;
using ZalteVan.ModelSpace.Command;

namespace ZalteVan.GameRecorder
{
    [Serializable]
    public class Recorder
    {
        public void Clear()
        {
            List.Clear();
        }

        public void Add(ICommand com)
        {
            List.Add(com);
        }

        /// <summary>
        /// Creates or overwrites the file; serialization errors propagate to the caller.
        /// </summary>
        public void Save(string filename)
        {
            using (Stream ms = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var formatter = new BinaryFormatter();

                // Serialize, Close
                formatter.Serialize(ms, List);
                ms.Close();
            }
        }

        private List<ICommand> List = new List<ICommand>();

        /// <summary>
        /// On any failure the error text is shown and the current list is kept; a successful load
        /// replaces the list entirely.
        /// </summary>
        public void Open(string filename)
        {
            var formatter = new BinaryFormatter { Binder = new DORVADEX.Serializers.GameFileBinder() };
            try
            {
                using (Stream fs = File.OpenRead(filename))
                {
                    List = (List<ICommand>)formatter.Deserialize(fs);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
