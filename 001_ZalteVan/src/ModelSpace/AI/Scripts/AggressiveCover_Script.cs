/*
 * AI move script that sends a piece to defensive terrain from which some enemy would be closer
 * than it is now. It does nothing when the piece already has cover and a good target. Candidate
 * hexes exclude those holding other pieces and those on the piece's absolute avoid list.
 */
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts {
	public class AggressiveCover_Script : ScriptBase {

		#region Overrides of ScriptBase

		public override void Execute(Piece piece, ref bool isDone, ref bool happyHere) {
			if (HasCover(piece) && HasGoodTarget(piece)) return;
			var coverEnumerable = GetDefensiveTerrainList(Context.HexMap);
			var enemyCoordEnumerable = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
			var pieceCoordEnumerable = GetPieceCoordListExcept(Context.PieceManager, piece);
			var avoidCoordEnumerable = GetAbsoluteAvoidList(piece);

			var testEnemeratable = from co in coverEnumerable.Except(pieceCoordEnumerable) select co;
			var myDistToEnemy = GetPieceDistToEnemy(piece, Context.PieceManager);
			// A cover hex qualifies when at least one enemy coordinate is strictly closer to it
			// than myDistToEnemy.
			var moveableEnemeratble = testEnemeratable.Where(co => enemyCoordEnumerable.Any(x => MapCoord.Dist(x, co) < myDistToEnemy)).Except(avoidCoordEnumerable);

			if (!moveableEnemeratble.Any()) return;

			// The score is the distance plus 1 outside the forward arc. A hex 2 away behind the
			// piece scores 3, tying with a hex 3 away in front, and First takes whichever comes
			// earlier in the sequence.
			var bestDist = moveableEnemeratble.Min(x => MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1));
			var dest = moveableEnemeratble.First(x => MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1) == bestDist);

			// isDone is set only when the chosen hex is not clear and MoveToward reports success.
			if (!dest.IsClear() && MoveToward(piece, dest)) isDone = true;
		}

		public override bool IsMove() {
			return true;
		}

		#endregion
	}
}
