/*
 * Moves a piece toward the closest enemy victory hex exactly as the base script does, but only
 * while CanSeeEnemies reports that the piece sees none.
 */
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardClosestEnemyVictoryHexIfSeeNoEnemies_Script : MoveTowardClosestEnemyVictoryHex_Script
    {
        #region ScriptBase Members

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            // Returning here leaves isDone and happyHere as they were passed in.
            if (CanSeeEnemies(piece))
            {
                return;
            }
            base.Execute(piece, ref isDone, ref happyHere);
        }

        public override bool IsMove()
        {
            return true;
        }

        #endregion
    }
}
