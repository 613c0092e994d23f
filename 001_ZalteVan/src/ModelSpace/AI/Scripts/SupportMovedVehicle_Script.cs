/*
 * Narrows the moved-unit support script to vehicles: it supplies the positions of vehicles on the
 * piece's team whose mover reports done moving.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts {
	public class SupportMovedVehicle_Script : SupportMovedUnit_Script {

		#region Overrides of SupportMovedUnit_Script

		protected override IEnumerable<MapCoord> GetMovedList(Piece piece) {
			// The where and select clauses run only when the result is enumerated, so they see
			// pieces' positions and moving state at that time.
			IEnumerable<MapCoord> supporteeList = from pc in ScriptBase.Context.PieceManager.GetPiecesOnTeam(piece.TeamName)
			                                      where pc.IsVehicle && pc.Mover.IsDoneMoving()
			                                      select pc.MapPos;
			return supporteeList;
		}

		#endregion
	}
}
