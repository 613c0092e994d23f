/*
 * Places an AnyMine on the hex stored by the pick state, tagged with the active player's team and
 * name, when a hex is set and not clear. It then reports the deployment, runs card cleanup and
 * passes to the next player. Invalid-hex marks are cleared first, and line of sight is rebuilt at
 * the end in every case.
 */
using System;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Command {
	[Serializable]
	class LayLandMine_Post_Command : ICommand {
		static Invoker executor;

		public LayLandMine_Post_Command() {
			Executor = new Invoker(() => {
				Context.GameScene.LineOfSight.InvalidHexes.Clear();

				MapCoord? mine = Context.Machine.PickSomethingState.PickHex;

				if (mine.HasValue) {
					if (!mine.Value.IsClear()) {
						Context.HexMap.SetProp(mine.Value, HexProperty.Types.AnyMine,
											   Context.ActivePlayer.TeamName,
											   Context.ActivePlayer.Name);
						CardSubject.Report(String.Format(Resources.LayLandMine_Post_Command_LayLandMine_Post_Command__0___Mine_successfully_deployed, Context.ActivePlayer.DisplayName));
						HeadlineSubject.Report(Resources.LayLandMine_Post_Command_LayLandMine_Post_Command_Mine_Deployed);
						new CardCleanup_Command().Execute();
						new NextPlayer_Command().Execute();
					}
				}
				Context.RebuildLOS();
			});
		}
	}
}
