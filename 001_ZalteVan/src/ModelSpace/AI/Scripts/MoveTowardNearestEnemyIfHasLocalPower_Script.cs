/*
 * Moves toward the nearest enemy only when the piece lacks cover or a good target and friendly
 * local power around it (range 10) strictly exceeds enemy power; a tie, or a covered piece with a
 * target, stays put.
 */
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardNearestEnemyIfHasLocalPower_Script : MoveTowardNearestEnemy_Script
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
            {
                return;
            }

            double localPowerFriendly = 0;
            double localPowerEnemy = 0;
            CalcLocalPower(piece.MapPos, 10, piece.TeamName, ref localPowerFriendly, ref localPowerEnemy);
            if (localPowerFriendly <= localPowerEnemy)
            {
                return;
            }

            base.Execute(piece, ref isDone, ref happyHere);
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
