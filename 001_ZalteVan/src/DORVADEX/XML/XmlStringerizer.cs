/*
 * Converts an object to an XML string and back with XmlSerializer, through an in-memory stream
 * each way; ToObject must be given the type the text was written from.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ZalteVan.DORVADEX.XML
{
	public static class XmlStringerizer
	{
		public static string ToXmlString(object thing)
		{
			MemoryStream stream = new MemoryStream();
			XmlSerializer serializer = new XmlSerializer(thing.GetType());
			XmlWriter writer = XmlWriter.Create(stream);
			serializer.Serialize(writer, thing);
			stream.Flush();
			stream.Seek(0, SeekOrigin.Begin);
			StreamReader reader = new StreamReader(stream);
			string s = reader.ReadToEnd();
			// Reparsing into an XDocument and calling ToString yields indented XML without the XML
			// declaration.
			XDocument doc = XDocument.Load(new StringReader(s));
			string b = doc.ToString();
			stream.Close();
			
			return b;
		}

		public static object ToObject(string str, System.Type thingType)
		{
			XmlSerializer serializer = new XmlSerializer(thingType);
			MemoryStream stream = new MemoryStream();
			StreamWriter writer = new StreamWriter(stream);
			writer.WriteLine(str);
			writer.Flush();
			stream.Flush();
			// Rewind so deserializing starts at the text just written.
			stream.Seek(0, SeekOrigin.Begin);
			object thing = serializer.Deserialize(stream);
			return thing;
		}
	}
}
