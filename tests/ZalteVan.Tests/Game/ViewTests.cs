/*
 * Exercises view-side pieces: the in-game console driven by simulated key presses, removal of
 * billboards by radius and by predicate, tank-track decals saved and restored through
 * BinaryFormatter, number images on piece chits, reading the scenery-density option under a
 * comma-decimal culture, and equality of ribbon segments. Each fact builds its own objects, and
 * the chit fact loads its images relative to the working directory, which it sets to the test
 * assembly's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.Controllers;
using ZalteVan.DORVADEX._3DConstruction;
using ZalteVan.DORVADEX.XNA.Console;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.ViewSpace.Drawers;
using ZalteVan.ViewSpace.Models3d;
using Xunit;

namespace ZalteVan.Tests
{
	public class ViewTests
	{
		[Fact]
		public void ConsoleRunsATypedCommandAndPrintsTheAnswer()
		{
			using (var game = new Game())
			{
				// The interpreter is built with a null second argument; its console font comes
				// through the game's content manager.
				var interpreter = new ZalteVanConsoleInterpreter(game, null, game.Content.Load<SpriteFont>("Fonts/ConsoleFont"));
				var console = interpreter.Console;
				var time = new GameTime();
				// Tilde opens the console; then "help" and "x" are typed, each ended by Enter.
				foreach (var key in new[] { Keys.OemTilde, Keys.H, Keys.E, Keys.L, Keys.P, Keys.Enter, Keys.X, Keys.Enter })
				{
					console.Update(time, new KeyboardState(key));
					// An empty state after each key releases it, so the next state reads as a
					// fresh key press.
					console.Update(time, new KeyboardState());
				}
				Assert.True(console.IsOpen);
				Assert.Equal(">>help", console.Lines[0]);
				Assert.Equal("     help - Shows this help list", console.Lines[1]);
				// An unknown command is echoed and followed by an error, and these are the last
				// two lines.
				Assert.Equal(new[] { ">>x", "ERROR: Unrecognized command." }, console.Lines.Skip(console.Lines.Count - 2));
			}
		}

		[Fact]
		public void BillboardsAreRemovedByRadiusAndByPredicate()
		{
			var manager = new BillboardManager(null);
			manager.AddBillboardByOptions(new Vector3(0, 0, 0));
			manager.AddBillboardByOptions(new Vector3(1, 0, 1));
			manager.AddBillboardByOptions(new Vector3(9, 0, 0), new MapViewAssociation());
			manager.AddBillboardByOptions(new Vector3(20, 0, 0), new MapViewAssociation());
			Assert.Equal(4, manager.Count());

			// Points within 2 units of the origin are (0,0,0) at 0 and (1,0,1) at about 1.41;
			// (9,0,0) lies outside, so 2 are removed and the count is returned.
			Assert.Equal(2, manager.Remove(Vector3.Zero, 2f));
			Assert.Equal(new[] { 9f, 20f }, manager.Select(b => b.Position.X));
			// Only the billboard at x = 20 matches the predicate, so 1 is removed and x = 9 is
			// left.
			Assert.Equal(1, manager.Remove(b => b.Position.X > 10));
			Assert.Equal(9f, manager.Single().Position.X);
		}

		[Fact]
		public void TankTracksSavedAndRestoredKeepTheHexThatHidesThemInFogOfWar()
		{
			var saved = new PersistentDecals();
			// The decal's VisibleCoord (3,4) names the hex that hides the track under fog of war;
			// the decal is stored into saved under "TankTrack".
			new DecalManager().AddPersistentDecal("TankTrack", new DecalObject(new WorldCoord(5, 0, -7), 1f) { VisibleCoord = new MapCoord(3, 4) }, saved);
			var stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, saved); // as SaveMapData and SaveGameData store them
			stream.Position = 0;

			var restored = new DecalManager();
			((PersistentDecals)new BinaryFormatter().Deserialize(stream)).Restore(restored);

			// The restored manager holds one TankTrack decal, and its hex survives the binary
			// round trip.
			Assert.Equal(new MapCoord(3, 4), restored.DecalDict["TankTrack"].DecalList.Single().VisibleCoord);
		}

		[Fact]
		public void ChitNumbersFromFortyUpShowTheDoubleDash()
		{
			// the chit reads Data\UnitDecals\... relative to the working directory, i.e. next to the game
			Environment.CurrentDirectory = Path.GetDirectoryName(typeof(PiecePrototype).Assembly.Location);
			var chit = new PieceChit(new ModelManager(), new ContentManager(null), null);

			Assert.Same(chit.BlkNumbers[39], chit.GetNumber(PieceChit.Colors.Black, 39));
			// Any number from 40 up gives the same double-dash image, shown for 40 and 41.
			Assert.Same(chit.BlkNumbers[PieceChit.DoubleDashIndex], chit.GetNumber(PieceChit.Colors.Black, 40));
			Assert.Same(chit.BlkNumbers[PieceChit.DoubleDashIndex], chit.GetNumber(PieceChit.Colors.Black, 41));
			// The double-dash image must be loaded as well, so the sameness checks above do not
			// pass on two nulls.
			Assert.NotNull(chit.BlkNumbers[PieceChit.DoubleDashIndex]);
		}

		[Fact]
		public void SceneryDensityChosenAsPointNineIsReadAsNinetyPercentWhereTheDecimalMarkIsAComma()
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			try
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				// In de-DE the decimal mark is a comma, yet ".9" must still read as 0.9.
				OptionManager.Instance.Set(OptionManager.PrefTypes.SceneryDensity, ".9");
				Assert.Equal(0.9, OptionManager.Instance.SceneryDensity);
			}
			finally
			{
				// The culture is restored in finally, so a failing assert does not leave de-DE on
				// this thread.
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void RibbonSegmentsAreEqualByHexAndDirectionOnly()
		{
			// The two extra flags differ from those of reverse, so equality has to ignore them.
			var segment = new RibbonSeg(new MapCoord(2, 3), Directions.ne, true, false);
			var list = new List<RibbonSeg> { segment, new RibbonSeg(new MapCoord(2, 3), Directions.s) };
			var reverse = new RibbonSeg(new MapCoord(2, 3), Directions.ne);

			Assert.True(reverse == segment);
			Assert.False(reverse != segment);
			Assert.Contains(reverse, list);
			// The segment to the south differs by direction, so only the first entry is removed.
			Assert.Equal(1, list.RemoveAll(x => x == reverse));
			// Comparing a segment with null gives false instead of throwing.
			Assert.False(list[0] == null);
		}
	}
}
