/*
 * AI move script that heads a piece toward the farthest of its side's victory hexes that no own
 * piece holds and that is not on its avoid list. It does nothing when the piece already has cover
 * and a good target.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts {
	public class MoveTowardFarthestUnclaimedOurVictoryHex_Script : ScriptBase {

		#region Overrides of ScriptBase

		public override void Execute(Piece piece, ref bool isDone, ref bool happyHere) {
			if (HasCover(piece) && HasGoodTarget(piece)) return;
			IEnumerable<MapCoord> avoidSet = GetAbsoluteAvoidList(piece);
			IEnumerable<MapCoord> victorySet = GetOurVictoryHexList(piece, Context.GameScene.Scenario);
			IEnumerable<MapCoord> pieceSet = GetOurPieceCoordList(piece, Context.PieceManager);
			IEnumerable<MapCoord> victoryPieceSet = victorySet.Where(c => !pieceSet.Contains(c));
			IEnumerable<MapCoord> testSet = victoryPieceSet.Except(avoidSet);
			// No value passes between these two calls, so MoveTowardBest acts on whatever the
			// previous call recorded, and they must stay in this order.
			FindFarthestCoordFromPiece(testSet, piece);
			MoveTowardBest(piece, ref isDone);
		}

		public override bool IsMove() {
			return true;
		}

		#endregion
	}
}
