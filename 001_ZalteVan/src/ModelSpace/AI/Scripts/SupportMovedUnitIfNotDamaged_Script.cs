/*
 * Runs the base support behaviour only for a piece at full hit points; a damaged piece does
 * nothing.
 */
namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class SupportMovedUnitIfNotDamaged_Script : SupportMovedUnit_Script
    {
        public override void Execute(Pieces.Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (piece.Hp() < piece.MaxHp())
                return;

            base.Execute(piece, ref isDone, ref happyHere);
        }
    }
}
