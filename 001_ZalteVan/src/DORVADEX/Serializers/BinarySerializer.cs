/*
 * Writes any object to a file with BinaryFormatter, and reads it back as T using a GameFileBinder
 * on the formatter.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZalteVan.DORVADEX.Serializers
{
    internal class BinarySerializer<T> where T : class
    {
        public void Write(string filename, object obj)
        {
            using (Stream stream = File.Open(filename, FileMode.Create))
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Close();
            }
        }

        public T Read(string filename)
        {
            try
            {
                using (Stream stream = File.Open(filename, FileMode.Open))
                {
                    // Only reading sets a binder; writing uses the default type resolution.
                    var formatter = new BinaryFormatter { Binder = new GameFileBinder() };
                    var container = formatter.Deserialize(stream) as T;
                    stream.Close();
                    return container;
                }
            }
            catch( FileNotFoundException )
            {
            }
            // Reached when the file does not exist; the `as` cast also yields null when the stored
            // object is not a T.
            return null;
        }
    }
}
