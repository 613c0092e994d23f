/*
 * Runs the inherited infantry-support behavior only when the piece is at full hit points.
 * Otherwise it does nothing.
 */
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class SupportMovedInfantryIfNotDamaged_Script : SupportMovedInfantry_Script

    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (piece.Hp() >= piece.MaxHp()) base.Execute(piece, ref isDone, ref happyHere);
        }
    }
}
