/*
 * Acts on the hex stored by the pick state. When a hex is set, not clear, and has a property, it
 * removes all three mine types, reports the defusal, runs card cleanup and passes to the next
 * player. Invalid-hex marks are cleared first, and line of sight is rebuilt at the end whether or
 * not anything was defused.
 */
using System;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Command {
	[Serializable]
	class DefuseLandMine_Post_Command : ICommand {
		static Invoker executor;

		public DefuseLandMine_Post_Command() {
			Executor = new Invoker(() => {
				Context.GameScene.LineOfSight.InvalidHexes.Clear();

				MapCoord? mine = Context.Machine.PickSomethingState.PickHex;

				if (mine.HasValue) {
					HexProperty hexMine;
					if (!mine.Value.IsClear()) {
						hexMine = Context.HexMap.GetProp(mine.Value);
						if (hexMine !=null) {
							// All three mine types are cleared, so whichever kind the hex held is
							// removed.
							Context.HexMap.ClearProp(mine.Value, HexProperty.Types.AnyMine);
							Context.HexMap.ClearProp(mine.Value, HexProperty.Types.FootMine);
							Context.HexMap.ClearProp(mine.Value, HexProperty.Types.VehicleMine);
							CardSubject.Report(String.Format(Resources.DefuseLandMine_Post_Command_DefuseLandMine_Post_Command__0___Mine_successfully_defused_, Context.ActivePlayer.DisplayName));
							HeadlineSubject.Report(Resources.DefuseLandMine_Post_Command_DefuseLandMine_Post_Command_Mine_Defused);
							// Cleanup runs before NextPlayer, so the card is finished before the
							// turn passes.
							new CardCleanup_Command().Execute();
							new NextPlayer_Command().Execute();
						}
					}
				}
				Context.RebuildLOS();
			});
		}
	}
}
