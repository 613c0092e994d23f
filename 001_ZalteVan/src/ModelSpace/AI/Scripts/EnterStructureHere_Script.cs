/*
 * AI step that puts a piece into a structure. If the piece is already in a bunker, gun pit or
 * trench it sets happyHere and stops. Otherwise it tries to enter a bunker, then a gun pit, then a
 * trench, stopping at the first command ExecuteCommandIfWeCan accepts.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class EnterStructureHere_Script : ScriptBase
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            ICommand command = new EnterBunker_Command(piece, false);
            if (piece.InBunker || piece.InGunPit || piece.InTrench)
            {
                happyHere = true;
                return;
            }

            if (ExecuteCommandIfWeCan(command, piece, ref isDone)) return;

            command = new EnterGunPit_Command(piece, false);
            if (ExecuteCommandIfWeCan(command, piece, ref isDone)) return;

            command = new EnterTrench_Command(piece, false);
            // no need to exit here
            ExecuteCommandIfWeCan(command, piece, ref isDone);
        }
    }
}
