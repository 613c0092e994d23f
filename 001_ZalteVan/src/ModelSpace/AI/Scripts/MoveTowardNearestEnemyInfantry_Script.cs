/*
 * Moves a piece toward the nearest enemy infantry, unless it already has cover and a good target,
 * in which case it stays put.
 */
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardNearestEnemyInfantry_Script : MoveTowardNearestEnemy_Script
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
            {
                return;
            }

            // The enemy list is narrowed to infantry before the inherited best-coordinate
            // calculation and move.
            EnemyCoordList = GetEnemyInfantryCoordList(Context.PieceManager, piece.TeamName);
            CalcBestFromEnemyCoordList(piece);
            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
