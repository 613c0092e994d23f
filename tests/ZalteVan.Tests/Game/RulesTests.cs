/*
 * Checks game rules of the model through xUnit facts: damage cards loaded from the data file, stat
 * sums on damaged pieces, movement costs over terrain and walls, victory-hex scoring and values,
 * AI script lists and single AI scripts, the dice generator and a smoke artillery strike. Many
 * facts reach private fields, private methods or types looked up by name through reflection, so
 * that part of the game can run without building the whole game. The AI-script facts share a
 * setup: ScriptsOnNewMap builds a map, a context and a piece manager and hands the context to
 * ScriptBase, Place then adds pieces, and each script subclass records the hex it would move to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Content;
using ZalteVan.Controllers.GameScene;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace.AI;
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Scenarios;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using ZalteVan.Controllers.GameStates;
using ZalteVan.Controllers.GameStates.Machine;
using Xunit;

namespace ZalteVan.Tests
{
	public class RulesTests
	{
		[Fact]
		public void DamageLibraryLoadsTheDataFileAndGivesAFootCard()
		{
			// the game reads Data\DamageLibrary.xml relative to the working directory, i.e. next to the game
			Environment.CurrentDirectory = Path.GetDirectoryName(typeof(CohDamageLibrary).Assembly.Location);
			// The card drawn further down is asserted to be in this instance's FootList, so the
			// attacker draws from the same library that OpenLibrary fills here.
			var library = CohDamageLibrary.UniqueInstance;
			library.OpenLibrary();
			// Both lists hold 20 cards, and the vehicle list has a "Vehicle Destroyed" card that
			// kills outright.
			Assert.Equal(20, library.FootList.Count);
			Assert.Equal(20, library.VehicleList.Count);
			Assert.Contains(library.VehicleList, d => d.Name == "Vehicle Destroyed" && d.InstantKill);

			var squad = new CohSquad();
			// The second slot stands for GiveDamage's out parameter; reflection writes the drawn
			// card back into this array once the call returns.
			var args = new object[] { squad, null };
			// CohAttacker is looked up by its full name in the model assembly, and GiveDamage is
			// called as a static method on the squad.
			var killed = (bool)typeof(CohPiece).Assembly.GetType("ZalteVan.ModelSpace.Conflict_of_Heroes.CohAttacker")
				.GetMethod("GiveDamage").Invoke(null, args);
			var card = (CohDamage)args[1];
			Assert.Contains(card, library.FootList);
			// The drawn card becomes the squad's damage, the returned kill flag equals the card's
			// InstantKill, and after this single card Hp reports 1.
			Assert.Same(card, squad.GetDamage());
			Assert.Equal(card.InstantKill, killed);
			Assert.Equal(1, squad.Hp());
		}

		[Fact]
		public void DamagedVeteranSumsCardsAndQualityAndFireCostStaysAtLeastTwo()
		{
			// Worked sums: Attack 5 - 2 - 1 + 1 for veteran quality = 3; FrontDefense 8 + 1 + 1 =
			// 10; FireCost 3 - 1 - 1 = 1, which is raised to the floor of 2.
			var squad = new CohSquad { Attack = 5, FrontDefense = 8, FireCost = 3, Experience = PieceExperience.Veteran };
			squad.AddDamage(new CohDamage { Attack = -2, FrontDefense = 1, FireCost = -1 });
			squad.AddDamage(new CohDamage { Attack = -1, FireCost = -1 });
			Assert.Equal(5 - 3 + 1, squad.Attack);
			Assert.Equal(8 + 1 + 1, squad.FrontDefense);
			Assert.Equal(2, squad.FireCost);
			// After two damage cards the squad has no hit points left.
			Assert.Equal(0, squad.Hp());
		}

		[Fact]
		public void FootPaysTwoMoreActionPointsToEnterAMarshThanOpenGround()
		{
			var map = MapTests.NewMap();
			// The open hex lies south of from and the marsh north of it, so both moves start from
			// the same hex.
			MapCoord from = new MapCoord(12, 10), open = from + Directions.s, marsh = from + Directions.n;
			map.SetTile(marsh, new SwampTile());
			var squad = new CohSquad();
			int toOpen = squad.Mover.CalcMoveCost(map, from, open, false, false);
			// The only difference between the two targets is the swamp tile, so the marsh costs
			// exactly 2 AP more for a default squad.
			Assert.Equal(toOpen + 2, squad.Mover.CalcMoveCost(map, from, marsh, false, false));
		}

		[Fact]
		public void HexHeldByOneTeamScoresItsValueForThatTeamOnly()
		{
			// A content manager with a null service provider is enough here, because the player
			// manager is used without loading content.
			var players = new PlayerManager(new ContentManager(null));
			var scores = new CohPlayerScores(players);
			var data = new CohScenarioVictoryData();
			// The hex is worth 2 to Axis and 1 to Allies, and the third argument names Axis; with
			// no pieces on the map, Axis stays the owner.
			data.HexList.Add(new VictoryHex(new MapCoord(3, 3),
				new List<TeamAndValue> { new TeamAndValue(TeamName.Axis, 2), new TeamAndValue(TeamName.Allies, 1) }, TeamName.Axis) { Name = "Hill" });
			List<TeamName> conquering, losing;
			// With an empty piece manager the update returns true and no team is reported as
			// conquering.
			Assert.True(scores.UpdateVictoryHexes(data, new PieceManager(), players, new PieceScriptManager(), out conquering, out losing));
			Assert.Empty(conquering);
			// Scoring turn 1 adds the hex's Axis value to Axis only, so Axis has 2 and Allies 0.
			scores.ScoreTurn(1, data, players, new PieceManager());
			Assert.Equal(TeamName.Axis, scores.VictoryOwnerList.Single().OwnerTeamName);
			Assert.Equal(2, scores.GetScore(TeamName.Axis));
			Assert.Equal(0, scores.GetScore(TeamName.Allies));
		}

		[Fact]
		public void HexWithNoListedTurnsIsWorthItsValueOnEveryTurn()
		{
			var hex = new VictoryHex(new MapCoord(3, 3),
				new List<TeamAndValue> { new TeamAndValue(TeamName.Axis, 2), new TeamAndValue(TeamName.Allies, 1) }, TeamName.Axis);
			// Scenario.Describe and the AI's victory-hex goals read these
			Assert.Equal(2, hex.GetValue(TeamName.Axis, 4));
			// With no listed turns, the value on or after turn 4 is the sum over both teams, 2 + 1
			// = 3.
			Assert.Equal(3, hex.GetValueOnOrAfterTurn(4));
			// The enemy of Axis is Allies, whose value is 1.
			Assert.Equal(1, hex.GetValueOnOrAfterTurnToEnemy(TeamName.Axis, 4));
			// Once turn 2 is listed, turn 4 is not a scoring turn, so both values below fall to 0.
			hex.TurnsScored.Add(2);
			Assert.Equal(0, hex.GetValue(TeamName.Axis, 4));
			Assert.Equal(0, hex.GetValueOnOrAfterTurn(4));
		}

		[Fact]
		public void TankLeavingItsHexThroughAWallPaysForTheWallOnlyOnThatSide()
		{
			var map = MapTests.NewMap();
			// The wall lies on the north side of from; back, to the south, is open ground and
			// gives the baseline cost.
			MapCoord from = new MapCoord(10, 5), to = from + Directions.n, back = from + Directions.s;
			// a wall between from and to, marked on both hexes as WallTile.SetProperty does
			map.SetWall(from, new HexDir(Directions.n));
			map.SetWall(to, new HexDir(Directions.s));
			// MoveCost 1 sets the tank's own base cost, so any extra cost comes from the wall.
			var tank = new CohTank { MoveCost = 1 };
			int open = tank.Mover.CalcMoveCost(map, from, back, false, false);
			// The move through the wall costs exactly the open-ground cost plus the wall
			// surcharge, and the open side is not charged.
			Assert.Equal(open + tank.Mover.GetAPCostToCrossAWall(), tank.Mover.CalcMoveCost(map, from, to, false, false));
		}

		[Fact]
		public void ScriptListFileIsReadInOrderAndABadLineFallsBackToTheStandardList()
		{
			// the game looks in <cwd>\Data\Scenarios\Scripts\AI_ScriptLists\ (MONO_IOMAP maps the backslashes)
			var dir = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "Data/Scenarios/Scripts/AI_ScriptLists")).FullName;
			// The good list holds two known script names, one in lower case; the bad list ends
			// with a name that matches no script.
			File.WriteAllLines(Path.Combine(dir, "RulesGood.txt"), new[] { "HideIfPossible", "rally" });
			File.WriteAllLines(Path.Combine(dir, "RulesBad.txt"), new[] { "HideIfPossible", "NoSuchScript" });
			var reinforcements = new List<CohReinforcements>
			{
				new CohReinforcements { UnitName = "good", AiScriptListFilename = "RulesGood" },
				new CohReinforcements { UnitName = "bad", AiScriptListFilename = "RulesBad" }
			};
			var scripts = new PieceScriptManager();
			// Each reinforcement names its list file without extension; the manager is passed by
			// ref to be filled.
			new ScenarioScriptManager().CreatePieceScriptManagerForScenario(new PieceManager(), new PlayerManager(new ContentManager(null)), reinforcements, ref scripts);
			// File order is kept, and "rally" is read as ScriptId.Rally even though its case
			// differs.
			Assert.Equal(new[] { ScriptId.HideIfPossible, ScriptId.Rally }, scripts["good"].List.Select(s => s.Id).ToArray());
			// One unknown name rejects the whole file: "bad" gets no custom list and is put on the
			// standard list instead.
			Assert.Null(scripts["bad"]);
			Assert.Contains(scripts.StandardScriptList, l => l.PieceName == "bad");
		}

		[Fact]
		public void DiceFromSeedZeroVaryAndAFullIntRangeIsDrawn()
		{
			// a network packet can carry seed 0 (RandGen.GetSeed draws it from 0 up)
			var dice = new MersenneTwister(0);
			// Twenty rolls of Next(6) from seed 0 must include at least one non-zero value.
			Assert.Contains(Enumerable.Range(0, 20).Select(i => dice.Next(6)), n => n != 0);
			// Asking for the full int range must not throw; the fact passes only if this call
			// returns.
			new MersenneTwister(1).Next(int.MinValue, int.MaxValue);
		}

		// The scripts' move is left out: it runs the A* search and the move command on the whole game.
		private class SupportIfNotDamaged : SupportMovedUnitIfNotDamaged_Script
		{
			/// <summary>
			/// Stays a cleared MapCoord when the script picks no hex, which the damaged-squad case
			/// checks with IsClear.
			/// </summary>
			public MapCoord Target;
			/// <summary>
			/// Records the chosen hex in place of the move.
			/// </summary>
			protected override void MoveTowardBest(Piece piece, ref bool isDone) { Target = BestCoord; }
		}

		private class FallBack : FallBackToDefensiveTerrainIfCannotFire_Script
		{
			public MapCoord Target;
			protected override void MoveTowardBest(Piece piece, ref bool isDone) { Target = BestCoord; }
		}

		private class ClosestFreeVictoryHex : MoveTowardClosestUnclaimedOurVictoryHexIfSeeNoEnemies_Script
		{
			public MapCoord Target;
			/// <summary>
			/// Gives the test a way to reach the GameScene held in the scripts' Context, so a
			/// scenario can be put into it.
			/// </summary>
			public static GameScene Scene { get { return Context.GameScene; } }
			protected override void MoveTowardBest(Piece piece, ref bool isDone) { Target = BestCoord; }
		}

		private static PieceManager ScriptsOnNewMap(out HexMap map)
		{
			map = MapTests.NewMap();
			var context = MapTests.ContextOn(map);
			var pieces = new PieceManager();
			// The scene's private piece manager is replaced, so scripts see the pieces this test
			// places.
			typeof(GameScene).GetField("m_PieceManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(context.GameScene, pieces);
			// Every script reads this shared context, so each fact that uses scripts calls this
			// helper before running one.
			ScriptBase.InitializeContext(context);
			return pieces;
		}

		// AddPiece sets MapPos, whose setter places the piece's model through the scene's drawer.
		private static void Place(PieceManager pieces, Piece piece, MapCoord at)
		{
			const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
			// Writing the backing field and the private list directly gives the piece a position
			// and a place in the manager without any drawer.
			typeof(Piece).GetField("m_MapPos", field).SetValue(piece, at);
			((List<Piece>)typeof(PieceManager).GetField("m_PieceList", field).GetValue(pieces)).Add(piece);
		}

		[Fact]
		public void SupportIfNotDamagedMovesAnUndamagedSquadNextToAMovedOneAndLeavesADamagedOne()
		{
			var pieces = ScriptsOnNewMap(out _);
			var moved = new CohSquad { TeamName = TeamName.Axis }; // no APs left: done moving
			// Seven APs let this squad move, while the moved squad has none and counts as done.
			var squad = new CohSquad { TeamName = TeamName.Axis, APs = 7 };
			Place(pieces, moved, new MapCoord(14, 10));
			Place(pieces, squad, new MapCoord(14, 7));

			bool isDone = false, happyHere = false;
			var script = new SupportIfNotDamaged();
			script.Execute(squad, ref isDone, ref happyHere);
			// The moved squad is at (14,10) and this one at (14,7); the chosen hex must be next to
			// the moved squad, distance 1.
			Assert.Equal(1f, MapCoord.Dist(script.Target, moved.MapPos));

			// One damage card is enough for the script to leave the squad where it is; a new
			// script instance starts with a cleared Target.
			squad.AddDamage(new CohDamage());
			script = new SupportIfNotDamaged();
			script.Execute(squad, ref isDone, ref happyHere);
			Assert.True(script.Target.IsClear());
		}

		[Fact]
		public void FallBackFindsAWoodFiveHexesAwayTowardTheEnemy()
		{
			var pieces = ScriptsOnNewMap(out HexMap map);
			var squad = new CohSquad { TeamName = TeamName.Axis, FireCost = 2 };
			Place(pieces, squad, new MapCoord(14, 10));
			// The enemy is six hexes north at (14,4), and the forest at (14,5) is five hexes from
			// the squad, toward it.
			Place(pieces, new CohSquad { TeamName = TeamName.Allies }, new MapCoord(14, 4));
			map.SetTile(new MapCoord(14, 5), new ForestTile());

			bool isDone = false, happyHere = false;
			var script = new FallBack();
			script.Execute(squad, ref isDone, ref happyHere);
			Assert.Equal(new MapCoord(14, 5), script.Target);
		}

		[Fact]
		public void UnseenSquadHeadsForTheClosestOfItsTeamsFreeVictoryHexes()
		{
			var pieces = ScriptsOnNewMap(out HexMap map);
			var scenario = new Scenario();
			// near is two hexes north of the squad and far four.
			MapCoord at = new MapCoord(14, 10), near = at + Directions.n + Directions.n, far = near + Directions.n + Directions.n;
			// far is added first, so picking near shows the choice goes by distance, not by list
			// order.
			foreach (var hex in new[] { far, near })
				scenario.VictoryData.HexList.Add(new VictoryHex(hex, new List<TeamAndValue> { new TeamAndValue(TeamName.Axis, 1) }, TeamName.Allies));
			typeof(GameScene).GetField("m_Scenario", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ClosestFreeVictoryHex.Scene, scenario);
			var squad = new CohSquad { TeamName = TeamName.Axis, FireCost = 2 };
			Place(pieces, squad, at);

			bool isDone = false, happyHere = false;
			var script = new ClosestFreeVictoryHex();
			script.Execute(squad, ref isDone, ref happyHere);
			Assert.Equal(near, script.Target);
		}

		[Fact]
		public void SmokeStrikeLaysSmokeOnTheTargetHexAndEveryNeighbour()
		{
			const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
			var map = MapTests.NewMap();
			var context = MapTests.ContextOn(map);
			// The strike looks the camera up in the game's services and asks the player manager who fires.
			var game = (Application.ZalteVan)FormatterServices.GetUninitializedObject(typeof(Application.ZalteVan));
			// Game.Services has no setter, so its compiler backing field is set to an empty
			// container.
			typeof(Game).GetField("<Services>k__BackingField", field).SetValue(game, new GameServiceContainer());
			typeof(GameScene).GetField("ZalteVan").SetValue(context.GameScene, game);
			typeof(GameScene).GetField("m_PlayerManager", field).SetValue(context.GameScene, new PlayerManager(new ContentManager(null)));
			var state = (TurnSetupState)FormatterServices.GetUninitializedObject(typeof(TurnSetupState));
			// The state is also built without its constructor, so the scene and context it reads
			// are set by hand.
			typeof(GameSceneState).GetField("GameScene", field).SetValue(state, context.GameScene);
			typeof(GameSceneState).GetField("Context", field).SetValue(state, context);
			var target = new MapCoord(10, 10);
			// ArtilleryStepper is looked up by name and built with two null constructor arguments;
			// only Type, Coord and PlayerName are filled.
			Type stepperType = typeof(TurnSetupState).Assembly.GetType("ZalteVan.Controllers.GameStates.ArtilleryStepper");
			object strike = Activator.CreateInstance(stepperType, new object[] { null, null });
			stepperType.GetProperty("Type").SetValue(strike, ArtilleryType.Smoke);
			stepperType.GetProperty("Coord").SetValue(strike, target);
			stepperType.GetProperty("PlayerName").SetValue(strike, PlayerName.Germans);

			// DoStrike is a private instance method, invoked with the strike and a fresh GameTime.
			var result = (int)typeof(TurnSetupState).GetMethod("DoStrike", field).Invoke(state, new[] { strike, new GameTime() });

			Assert.Equal(2, result);
			var blast = map.GetNeighborList(target, 1).ToList();
			// More than one hex checks that the list covers the neighbours too and not only the
			// target.
			Assert.True(blast.Count > 1);
			// Every hex within radius 1 of the target must carry a non-zero Smoke2 count.
			Assert.All(blast, c => Assert.NotEqual(0, map.GetPropNumber(c, HexProperty.Types.Smoke2)));
		}
	}
}
