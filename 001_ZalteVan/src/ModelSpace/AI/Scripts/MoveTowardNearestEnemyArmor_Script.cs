/*
 * Narrows the inherited enemy-approach script to enemy vehicles: after the same early exit when
 * the piece has cover and a good target, it replaces EnemyCoordList with vehicle positions,
 * recomputes the best target, then moves.
 */
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardNearestEnemyArmor_Script : MoveTowardNearestEnemy_Script
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
                return;
            EnemyCoordList = GetEnemyVehicleCoordList(Context.PieceManager, piece.TeamName);
            CalcBestFromEnemyCoordList(piece);
            MoveTowardBest(piece, ref isDone);
        }
    }
}
