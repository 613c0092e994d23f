/*
 * Tests the hex map model: coordinate conversion and directions, tile and property storage with
 * the static events that announce changes, map limits and neighbour lists, and line of sight
 * through wood and smoke. NewMap and ContextOn serve the other test classes too: NewMap makes a
 * map without terrain and points the coordinate classes' static map fields at it, so each test
 * calls it first, and ContextOn wraps a map in an uninitialised scene and context. Tests that
 * change static handlers or the sight table put them back in finally blocks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework.Content;
using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Models3d;
using Xunit;

namespace ZalteVan.Tests
{
	public class MapTests
	{
		// A map without terrain (terrain and Context's constructor need WPF); the coordinate statics point at it.
		internal static HexMap NewMap()
		{
			var map = new HexMap(null, null);
			// MapCoord, WorldCoord and TexCoord convert through these static fields, so all three
			// must point at the new map.
			MapCoord.InitMapAndTerrain(map, null);
			WorldCoord.hexMap = map;
			TexCoord.hexMap = map;
			return map;
		}

		// A context whose scene holds only the map (Context's and GameScene's constructors need WPF and the game).
		internal static Context ContextOn(HexMap map)
		{
			// Only the scene's map field is set; code reading any other scene field finds null
			// there.
			var scene = (GameScene)FormatterServices.GetUninitializedObject(typeof(GameScene));
			typeof(GameScene).GetField("m_HexMap", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scene, map);
			var context = (Context)FormatterServices.GetUninitializedObject(typeof(Context));
			typeof(Context).GetField("GameScene").SetValue(context, scene);
			return context;
		}

		[Fact]
		public void NeighbourInEachDirectionRoundTripsThroughWorldCoordAndFacesItsSide()
		{
			var map = NewMap();
			var c = new MapCoord(10, 5);
			for (Directions d = Directions.n; d < Directions.endOf; d++)
			{
				MapCoord n = c + d;
				WorldCoord centre = n.ToCenterOfHexWorldCoord();
				// The neighbour's centre converts back to the neighbour, it lies one hex from c,
				// and it is in c's forward arc for d but not for the reverse direction.
				Assert.Equal(n, (MapCoord)centre);
				Assert.Equal(1f, MapCoord.Dist(c, n));
				Assert.True(c.InForwardArc(n, (int)d));
				Assert.False(c.InForwardArc(n, (int)HexDir.GetReverse(d)));
				// A point 30% of the way from c's centre to the neighbour's lies nearest the edge
				// of c facing d.
				WorldCoord towards = c.ToCenterOfHexWorldCoord() * 0.7f + centre * 0.3f;
				Assert.Equal(d, map.Measure.WorldCoordToNearestEdge(towards, out _));
			}
		}

		[Fact]
		public void TilesAndPropertiesAreKeptAndAnnounced()
		{
			var map = NewMap();
			var c = new MapCoord(12, 10);
			// A new map holds clear tiles and no trenches.
			Assert.IsType<ClearTile>(map.GetTile(c));
			Assert.Equal(0, map.GetPropNumber(c, HexProperty.Types.Trench));

			var tileEvents = new List<IMapTile>();
			var propEvents = new List<int>();
			// The handlers record the replaced tile and the property's number at the moment of
			// each call.
			HexMap.ModifyingTile onTile = (coord, oldTile, tile) => tileEvents.Add(oldTile);
			HexMap.ModifyingProperty onProp = (coord, prop, type, player, team) => propEvents.Add(prop[type].Number);
			// The events are static, so they are removed in finally to keep other tests' map
			// changes out of these lists.
			HexMap.ModifyingTileHandler += onTile;
			HexMap.ModifyingPropertyHandler += onProp;
			try
			{
				var forest = new ForestTile();
				map.SetTile(c, forest);
				// Both SetProp overloads announce the trench with number 2, the second setting
				// only its visibility to Allies; ClearProp then announces 0, giving 2, 2, 0.
				map.SetProp(c, HexProperty.Types.Trench, default(HexDir), 2, null, null);
				map.SetProp(c, HexProperty.Types.Trench, TeamName.Allies, null);
				Assert.Same(forest, map.GetTile(c));
				Assert.Equal(2, map.GetPropNumber(c, HexProperty.Types.Trench));
				Assert.Equal(TeamName.Allies, map.GetProp(c, HexProperty.Types.Trench).OnlyVisibleToTeamName);
				map.ClearProp(c, HexProperty.Types.Trench);
				// One tile event, carrying the ClearTile the forest replaced.
				Assert.IsType<ClearTile>(Assert.Single(tileEvents));
				Assert.Equal(new[] { 2, 2, 0 }, propEvents);
			}
			finally
			{
				HexMap.ModifyingTileHandler -= onTile;
				HexMap.ModifyingPropertyHandler -= onProp;
			}
		}

		[Fact]
		public void NeighboursAndLimitsFollowTheMapLimits()
		{
			var map = NewMap();
			var c = new MapCoord(12, 10);
			Assert.True(map.IsWithinMapLimits(new MapCoord(50, 40)));
			int all = map.GetNumberCoords();

			// The two corners cut the map down to the rectangle from 10,9 to 16,12, which holds c
			// but not 50,40; coordinates outside get index -1.
			map.Save.SetMapLimitUpperRight(new MapCoord(10, 9), map);
			map.Save.SetMapLimitBottomLeft(new MapCoord(16, 12), map);
			Assert.False(map.IsWithinMapLimits(new MapCoord(50, 40)));
			Assert.True(map.IsWithinMapLimits(c));
			Assert.InRange(map.GetNumberCoords(), 1, all - 1);
			Assert.Equal(-1, map.GetIndexForCoord(new MapCoord(50, 40)));

			// Radius 1 gives the hex itself and its ring, 7 in all; radius 0 gives only the hex.
			var around = map.GetNeighborList(c, 1).ToList();
			Assert.Contains(c, around);
			Assert.Equal(7, around.Count);
			Assert.Equal(new[] { c }, map.GetNeighborList(c, 0));
		}

		[Fact]
		public void LineOfSightCrossesOpenGroundButNotAWood()
		{
			var map = NewMap();
			map.Save.SetMapLimitUpperRight(new MapCoord(10, 9), map);
			map.Save.SetMapLimitBottomLeft(new MapCoord(16, 12), map);
			MapCoord a = new MapCoord(12, 10), between = a + Directions.s, far = between + Directions.s;

			// The table builder's steps are private and reached only through BuildLOSTable, which writes a file.
			var context = ContextOn(map);
			var los = new LineOfSight();
			MethodInfo build = typeof(LineOfSight).GetMethod("BuildFromScratch", BindingFlags.NonPublic | BindingFlags.Instance);
			// Fills the index-to-coordinate lookup on this instance before BuildFromScratch runs.
			typeof(LineOfSight).GetMethod("BuildIndexToMapCoord", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(los, new object[] { map });

			// Over open ground the hex two south of a is visible.
			build.Invoke(los, new object[] { context, a });
			Assert.True(los.VisibleHexes.ContainsKey(far));

			map.SetTile(between, new ForestTile());
			// Clears the previous result before rebuilding with the wood between; the wood hex
			// itself stays visible, the one behind it doesn't.
			los.Clear();
			build.Invoke(los, new object[] { context, a });
			Assert.False(los.VisibleHexes.ContainsKey(far));
			Assert.True(los.VisibleHexes.ContainsKey(between));
		}

		[Fact]
		public void SmokeBlocksASightLineOnlyWhereItLiesBetweenTheTwoHexes()
		{
			var map = NewMap();
			map.Save.SetMapLimitUpperRight(new MapCoord(10, 9), map);
			map.Save.SetMapLimitBottomLeft(new MapCoord(16, 14), map);
			// Registers the property types that SetProp needs for Smoke2.
			HexProperty.InitTypeDictionary(new ContentManager(null), new ModelManager()); // as GameScene.LoadContent does
			// Bottom limit at row 14 leaves room for a target two hexes south of the viewer.
			MapCoord viewer = new MapCoord(12, 11), target = viewer + Directions.s + Directions.s;
			var context = ContextOn(map);
			var los = new LineOfSight();
			// CanSee asks the table only once one is read; an empty one lets every pair through
			FieldInfo table = typeof(LineOfSight).GetField("_coordSightTable", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo width = typeof(LineOfSight).GetField("_coordSightTableWidth", BindingFlags.NonPublic | BindingFlags.Static);
			table.SetValue(null, new byte[0]);
			width.SetValue(null, 0); // another test may have read a table
			try
			{
				// Smoke behind the viewer neither blocks the sight line nor adds a combat
				// modifier; only smoke in the hex between them blocks.
				map.SetProp(viewer + Directions.n, HexProperty.Types.Smoke2); // behind the viewer
				Assert.True(los.CanSee(context, viewer, target));
				Assert.Empty(los.GetCombatAlongModifiersBetweenCoordinates(context, viewer, target)); // nor does it count against a shot
				map.SetProp(viewer, HexProperty.Types.Smoke2); // in the viewer's own hex, which Build leaves out too
				Assert.True(los.CanSee(context, viewer, target));
				map.SetProp(viewer + Directions.s, HexProperty.Types.Smoke2);
				Assert.False(los.CanSee(context, viewer, target));
			}
			finally
			{
				// Leaves no table behind, so later tests start as if none had been read.
				table.SetValue(null, null);
				width.SetValue(null, 0);
			}
		}
	}
}
