using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Application.SaveGame;
using ZalteVan.Controllers.EditorForms;
using ZalteVan.Controllers.GameScene;
using ZalteVan.DORVADEX.Serializers;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Models3d;
using Xunit;

namespace ZalteVan.Tests
{
	public class DataTests
	{
		private const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;

		public DataTests()
		{
			// the game reads Data\... relative to the working directory, i.e. next to the game
			Environment.CurrentDirectory = Path.GetDirectoryName(typeof(PiecePrototype).Assembly.Location);
		}

		[Fact]
		public void ShippedUnitsPassTheUnitCheckAndReadIntoAGermanAndARussianSquad()
		{
			// PiecePrototype.LoadContent lists piece types with GetTypes, which fails on the game's WPF types under Mono,
			// so the test does its two steps: the hash check, then Piece.ReadXml for each unit folder.
			Assert.True((bool)typeof(PiecePrototype).GetMethod("VerifyUnitHashes", Statics).Invoke(null, null));
			var types = (List<Type>)typeof(PiecePrototype).GetField("_TypesOfPieces", Statics).GetValue(null);
			if (types.Count == 0)
				types.Add(typeof(CohSquad));

			var pieces = new DirectoryInfo(@"Data\Units\").GetDirectories().Select(dir =>
			{
				Piece p = Piece.NewPieceForPrototype(dir.Name);
				Piece.ReadXml(ref p, @"Data\Units\" + dir.Name);
				return (CohSquad)p;
			}).ToList();

			Assert.All(pieces, p => Assert.False(string.IsNullOrEmpty(p.ModelName))); // MakePiece places at least one model
			CohSquad german = Assert.Single(pieces, p => p.PlayerName == PlayerName.Germans);
			CohSquad russian = Assert.Single(pieces, p => p.PlayerName == PlayerName.Russians);
			Assert.Equal(TeamName.Allies, russian.TeamName);
			Assert.Equal("German Rifle Squad", german.UnitName);
			Assert.Equal(new[] { 7, 1, 2, 5, 5, 4, 3 }, new[] { german.StartingAPs, german.MoveCost, german.FireCost, german.Attack, german.Range, german.FrontDefense, german.FlankDefense });
			Assert.Equal(new[] { 4, 3 }, new[] { russian.Range, russian.FrontDefense });
		}

		[Fact]
		public void TutorialScenarioMapAndLineOfSightTableReadBackThroughTheGamesReaders()
		{
			// GameScene.OpenScenario: the binary SaveScenarioData, then the XML Scenario beside it
			const string file = @"Data\Scenarios\Tutorials\1. Partisans Tutorial.scenario";
			PieceManager pieces = new PieceManager(), dead = new PieceManager();
			Scenario scenario = null;
			using (Stream stream = File.OpenRead(file))
				((SaveScenarioData)new BinaryFormatter { Binder = new GameFileBinder() }.Deserialize(stream)).Restore(ref pieces, ref dead, ref scenario);
			using (Stream stream = File.OpenRead(file.Replace(".scenario", ".xml")))
				scenario = (Scenario)new XmlSerializer(scenario.GetType()).Deserialize(stream);
			Assert.Equal(new[] { PlayerName.Germans, PlayerName.Russians }, scenario.ReinforcementList.Select(r => r.PlayerName).ToArray());
			Assert.All(scenario.ReinforcementList, r => Assert.True(r.ForTurn == 1 && Directory.Exists("Data/Units/" + r.MasterName)));
			// CohAttacker.PerformCombatKill scores each kill by the scenario's kill values
			var scores = new CohPlayerScores(new PlayerManager(new ContentManager(null)));
			scores.ScoreKill(scenario.VictoryData, TeamName.Axis, "Russian Rifle Squad");
			Assert.Equal(new[] { 1, 0 }, new[] { scores.GetScore(TeamName.Axis), scores.GetScore(TeamName.Allies) });

			// the map, then LineOfSight.OpenLOSFile on the .los beside it
			string mapFile = @"Data\Maps\" + scenario.MapFilename;
			var map = OpenShippedMap(mapFile);
			MapCoord wood = scenario.VictoryData.HexList.Single().Coord;
			Assert.IsType<ForestTile>(map.GetTile(wood));
			Assert.Equal(80, map.GetNumberCoords());

			// Context's and GameScene's constructors need WPF; Build reads only the scene's map
			var los = new LineOfSight();
			los.OpenLOSFile(mapFile.Replace(".hexmap", ".los"), map);
			var context = MapTests.ContextOn(map);
			MapCoord north = wood + Directions.n + Directions.n + Directions.n, south = wood + Directions.s + Directions.s + Directions.s;
			los.Build(context, false, north, null, true, false, null);
			Assert.True(los.FireHexes.ContainsKey(north + Directions.se + Directions.se + Directions.se + Directions.se + Directions.s + Directions.s));
			Assert.False(los.FireHexes.ContainsKey(south));

			// a game file that names a type the game never writes is refused before that type is made
			var foreign = new MemoryStream();
			new BinaryFormatter().Serialize(foreign, new List<Uri> { new Uri("http://localhost/") });
			foreign.Position = 0;
			Assert.Throws<SerializationException>(() => new BinaryFormatter { Binder = new GameFileBinder() }.Deserialize(foreign));
		}

		[Fact]
		public void LoadingThePartisansMapPlacesBushesOnItsClearHexesAndNoneInTheWood()
		{
			var map = OpenShippedMap(@"Data\Maps\Partisans.hexmap");
			// MapController.RestoreMap's terrain (Terrain's constructor needs the game): the shipped height map and map picture
			var terrain = (Terrain)FormatterServices.GetUninitializedObject(typeof(Terrain));
			typeof(Terrain).GetField("WaterProperty", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, new WaterProperty());
			terrain.InitializeHeightMap(@"Data\Maps\Partisans_height.bmp");
			terrain.OverlayTexture = Texture2D.FromFile(null, @"Data\Maps\Partisans.png");
			TexCoord.terrain = terrain; // as GameScene's constructor does
			var scene = MapTests.ContextOn(map).GameScene;
			typeof(GameScene).GetProperty("Terrain").SetValue(scene, terrain);
			typeof(GameScene).GetField("m_Scenario", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scene, new Scenario());
			var billboards = new BillboardManagerManager(new Microsoft.Xna.Framework.Game());
			billboards.LoadContent(new ContentManager(null)); // as GameWorld.LoadContent does: each billboard in Data\Billboards\Scenery

			ShrubMaker.AddAllShrubs(scene, billboards);

			var bushes = Assert.Single(billboards.List, b => b.BillboardOptions.IsShrub).ToList();
			Assert.NotEmpty(bushes);
			Assert.All(bushes.Select(b => map.GetIMapTiles(b.MapViewAssociation.Coord)), tiles =>
			{
				Assert.Contains(tiles, t => t is ClearTile);
				Assert.DoesNotContain(tiles, t => t is ForestTile);
			});
		}

		// MapController.DoOpenMap and RestoreMap (which need the 3D world): the binary SaveMapData restored into a HexMap
		private static HexMap OpenShippedMap(string file)
		{
			HexProperty.InitTypeDictionary(new ContentManager(null), new ModelManager()); // as GameScene.LoadContent does
			var map = MapTests.NewMap();
			using (Stream stream = File.OpenRead(file))
				((SaveMapData)new BinaryFormatter { Binder = new GameFileBinder() }.Deserialize(stream)).Restore(map, null, null, null, true);
			return map;
		}
	}
}
