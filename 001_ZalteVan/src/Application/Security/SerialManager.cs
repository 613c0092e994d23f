using System.IO;

namespace ZalteVan.Application.Security
{
    /// <summary>
    /// The serial number the game was installed with, kept in Serial.txt in the game's folder.
    /// </summary>
    public static class SerialManager
    {
        public static string SerialFile { get { return Path.Combine(AppPath.BasePath, "Serial.txt"); } }

        /// <summary>
        /// Returns the first line of the serial file, or null when there is no such file.
        /// </summary>
        public static string ReadSerialNumberFromFile()
        {
            if (!File.Exists(SerialFile))
                return null;
            using (var reader = new StreamReader(SerialFile))
                return reader.ReadLine();
        }
    }
}
