/*
 * Runs the hide-from-enemies behaviour only while the turn number is at most TurnCriteria, which
 * is 1 here; subclasses can override it to use a later turn.
 */
using ZalteVan.ModelSpace.Pieces;
using System.Linq;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    /// <summary>
    /// Moves the piece toward the closest hex hidden from enemies, but only up to the criteria turn.
    /// </summary>
    public class MoveToClosestHexThatCannotBeSeenByEnemiesIfTurnLTOE1_Script : MoveToClosestHexThatCannotBeSeenByEnemies_Script
    {
        protected virtual int TurnCriteria()
        {
            return 1;
        }

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            // After the criteria turn the script does nothing and leaves isDone and happyHere
            // unchanged.
            if (Context.TurnNumber > TurnCriteria())
                return;

            base.Execute(piece, ref isDone, ref happyHere);
        }
    }
}
