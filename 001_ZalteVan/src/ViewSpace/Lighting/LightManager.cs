using ZalteVan.DORVADEX.Serializers;

namespace ZalteVan.ViewSpace.Lighting
{
	/// <summary>
	/// Holds the one set of light settings; Open reads them again from Data\LightData.xml.
	/// </summary>
	public class LightManager
	{
		private static LightManager _instance;
		public static LightManager Instance { get { return _instance ?? (_instance = new LightManager()); } }

		public LightData LightData = new LightData();

		public void Open()
		{
			LightData = new XmlSerializer<LightData>().Read("Data\\LightData.xml") ?? LightData;
		}
	}
}
