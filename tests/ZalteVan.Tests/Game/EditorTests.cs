/*
 * Checks editor features without the game window: a height edit on a terrain assembled by
 * reflection, and the AI plans the editor writes beside a scenario file and reads back. Objects
 * whose constructors need the game are made with GetUninitializedObject and given only the fields
 * the code under test reads. Each plan test sets the static GodMode.Editor flag around the write,
 * then clears it and deletes the written file in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Microsoft.Xna.Framework.Content;
using ZalteVan.Application;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.GameStates.Placement;
using ZalteVan.Controllers.GameStates.Reinforcements;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Scenarios;
using Xunit;

namespace ZalteVan.Tests
{
	public class EditorTests
	{
		[Fact]
		public void EditorHeightChangeRaisesTheHexByThatManyHeightMapLevels()
		{
			// Called for its side effect: it points the coordinate statics at a fresh map, which
			// ToCenterOfHexWorldCoord below relies on.
			MapTests.NewMap();
			// Terrain's constructor needs the game; the editor's change reads the height data and size, the mesh rebuild the water too.
			var terrain = (Terrain)FormatterServices.GetUninitializedObject(typeof(Terrain));
			// A 128 by 128 grid of zero heights; the width and height fields set next match its
			// bounds.
			typeof(Terrain).GetProperty("HeightData").SetValue(terrain, new float[128, 128]);
			typeof(Terrain).GetField("m_HeightMapWidth", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, 128);
			typeof(Terrain).GetField("m_HeightMapHeight", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, 128);
			typeof(Terrain).GetField("WaterProperty", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(terrain, new WaterProperty());
			var hex = new MapCoord(4, 4);

			// ModfHeight records a rise of 50 levels for the hex, and BuildTerrain writes it into
			// the height data the asserts read back.
			MapHeightManager.Instance.ModfHeight(hex, 50);
			MapHeightManager.Instance.BuildTerrain(terrain, null, hex);

			WorldCoord centre = hex.ToCenterOfHexWorldCoord();
			// The grid is read at world x and negated world z, and dividing by HeightScale turns
			// the stored value back into levels; the untouched corner staying zero shows the
			// change stays local.
			Assert.Equal(50, terrain.HeightData[(int)centre.x, (int)-centre.z] / Terrain.HeightScale, 3);
			Assert.Equal(0f, terrain.HeightData[0, 0]);
		}

		[Fact]
		public void ReinforcementsPlacedByHandInTheEditorAreWrittenAsThePlanTheAIReads()
		{
			const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
			var scene = (GameScene)FormatterServices.GetUninitializedObject(typeof(GameScene));
			// A fresh name in the temp folder per run, so the _AIReinf.txt file written beside it
			// can't meet another run's.
			typeof(GameScene).GetField("m_Scenario", field).SetValue(scene, new Scenario { Filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".scenario") });
			typeof(GameScene).GetField("m_PlayerManager", field).SetValue(scene, new PlayerManager(new ContentManager(null)));
			var context = (Context)FormatterServices.GetUninitializedObject(typeof(Context));
			typeof(Context).GetField("GameScene").SetValue(context, scene);
			// The state's constructor hooks the game's user interface; the plan needs the scene, the log and the plan list.
			var state = (ReinforcementSetupState)FormatterServices.GetUninitializedObject(typeof(ReinforcementSetupState));
			typeof(GameSceneState).GetField("GameScene", field).SetValue(state, scene);
			typeof(GameSceneState).GetField("Context", field).SetValue(state, context);
			var plans = new List<ReinforcementPlan>();
			typeof(ReinforcementSetupState).GetField("ReinforcementPlanList", field).SetValue(state, plans);
			// One log line, tab separated: piece name, then x and y.
			typeof(ReinforcementSetupState).GetField("ReinforcementLog", field).SetValue(state, new StringBuilder("Rifle Squad\t3\t7" + Environment.NewLine));
			GodMode.Editor = true;
			try
			{
				// Writes the log to the plan file, and the private loader then reads that file
				// into the plan list set above.
				state.WriteReinforcementLog();
				typeof(ReinforcementSetupState).GetMethod("LoadAIReinforcementPlan", field).Invoke(state, null);
			}
			finally
			{
				GodMode.Editor = false;
				File.Delete(scene.Scenario.Filename.Replace(".scenario", "_AIReinf.txt"));
			}
			var plan = Assert.Single(plans);
			Assert.Equal(new[] { "Rifle Squad", "3", "7" }, new[] { plan.PieceName, plan.X.ToString(), plan.Y.ToString() });
		}

		[Fact]
		public void APlacementUndoneInTheEditorIsLeftOutOfThePlanWritten()
		{
			// as PlaceSomethingState's place and undo handlers record them; the placer's name picks the file
			var scenarioFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".scenario");
			var plan = new PlaceSomethingAIFile(scenarioFile);
			typeof(PlaceSomethingAIFile).GetField("TileNameToPlace", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(plan, "Mines");
			// Two placements, then the second undone, so only 3,7 should reach the file.
			plan.AddToPlan(3, 7);
			plan.AddToPlan(4, 7);
			plan.RemoveFromPlan(4, 7);
			string planFile = scenarioFile.Replace(".scenario", "_" + default(PlayerName) + "Mines.txt");
			GodMode.Editor = true;
			try
			{
				plan.WritePlan(new PlayerManager(new ContentManager(null)));
				// Each kept placement is written as x, tab, y on its own line, and the plan ends
				// with an ENDPLAN line.
				Assert.Equal("3\t7" + Environment.NewLine + "ENDPLAN" + Environment.NewLine, File.ReadAllText(planFile));
			}
			finally
			{
				GodMode.Editor = false;
				File.Delete(planFile);
			}
		}
	}
}
