namespace ZalteVan.DORVADEX.Serializers {
    using System.IO;
    using System.Xml.Serialization;

    class XmlSerializer<T> where T: class  {

        public void Write(string filename, object obj) {
            using(var stream = File.Open(filename, FileMode.Create)) {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                serializer.Serialize(stream, obj);
                stream.Close();
            }
        }

        public T Read(string filename) {
            T it = null;
            try {
                using(var stream = File.Open(filename, FileMode.Open)) {
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                    it = serializer.Deserialize(stream) as T;
                    stream.Close();
                }
            } catch(System.InvalidOperationException) {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.XmlSerializer_Read_Scenario_card_list_file_error_ + filename);
            } catch(FileNotFoundException) {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.XmlSerializer_Read_Scenario_card_list_file_not_found_ + filename);
            } catch(System.IO.DirectoryNotFoundException) {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.XmlSerializer_Read_Scenario_card_list_directory_not_found_ + filename);
            }
            return it;
        }
    }
}
