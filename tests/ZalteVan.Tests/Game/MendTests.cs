using System.Reflection;
using System.Runtime.Serialization;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using Xunit;

namespace ZalteVan.Tests
{
	public class MendTests
	{
		[Fact]
		public void EditorHeightClickRaisesTheHexByOneHeightMapLevel()
		{
			var map = new HexMap(null, null);
			MapCoord.InitMapAndTerrain(map, null);
			WorldCoord.hexMap = map;
			TexCoord.hexMap = map;
			// Terrain's constructor needs the game; the editor's change reads the height data and size, the mesh rebuild the water too.
			var terrain = (Terrain)FormatterServices.GetUninitializedObject(typeof(Terrain));
			typeof(Terrain).GetProperty("HeightData").SetValue(terrain, new float[128, 128]);
			typeof(Terrain).GetField("m_HeightMapWidth", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, 128);
			typeof(Terrain).GetField("m_HeightMapHeight", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, 128);
			typeof(Terrain).GetField("WaterProperty", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, new WaterProperty());
			var hex = new MapCoord(4, 4);

			MapHeightManager.Instance.ModfHeight(hex, 50);
			MapHeightManager.Instance.BuildTerrain(terrain, null, hex);

			WorldCoord centre = hex.ToCenterOfHexWorldCoord();
			Assert.Equal(50, terrain.HeightData[(int)centre.x, (int)-centre.z] / Terrain.HeightScale, 3);
			Assert.Equal(0f, terrain.HeightData[0, 0]);
		}
	}
}
