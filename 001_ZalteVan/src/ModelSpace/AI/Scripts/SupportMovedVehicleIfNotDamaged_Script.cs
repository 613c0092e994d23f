/*
 * Uses the base vehicle-support behaviour only for a piece at full hit points; any damage makes it
 * return without acting.
 */
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts {
	public class SupportMovedVehicleIfNotDamaged_Script : SupportMovedVehicle_Script {

		#region Overrides of SupportMovedVehicle_Script

		public override void Execute(Piece piece, ref bool isDone, ref bool happyHere) {
			if (piece.Hp() < piece.MaxHp()) return;
			base.Execute(piece, ref isDone, ref happyHere);
		}

		#endregion
	}
}
