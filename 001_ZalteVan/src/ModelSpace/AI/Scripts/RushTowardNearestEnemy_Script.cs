/*
 * An AI script that steers a piece toward the best enemy coordinate, using the scoring and
 * movement it inherits. It leaves the piece where it is if an enemy already shares its hex.
 */
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts {
    public class RushTowardNearestEnemy_Script : MoveTowardNearestEnemy_Script {
        #region Overrides of ScriptBase

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere) {
            EnemyCoordList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
            // The enemy list is rebuilt on each call, so an enemy that just moved is counted
            // before the choice to stay or move.
            if (EnemyCoordList.Any(x => x == piece.MapPos)) {
                return;
            }
            CalcBestFromEnemyCoordList(piece);
            MoveTowardBest(piece, ref isDone);
        }

        #endregion
    }
}
