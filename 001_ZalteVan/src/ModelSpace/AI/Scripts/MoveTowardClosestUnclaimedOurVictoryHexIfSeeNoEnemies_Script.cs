/*
 * Runs the base class's move toward the closest unclaimed victory hex only when the piece sees no
 * enemies; otherwise isDone and happyHere are left untouched.
 */
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts {
	public class MoveTowardClosestUnclaimedOurVictoryHexIfSeeNoEnemies_Script : MoveTowardClosestUnclaimedOurVictoryHex_Script {
		#region Overrides of ScriptBase

		public override void Execute(Piece piece, ref bool isDone, ref bool happyHere) {
			if (CanSeeEnemies(piece)) return;
			base.Execute(piece, ref isDone, ref happyHere);
		}

		public override bool IsMove() {
			return true;
		}

		#endregion
	}
}
