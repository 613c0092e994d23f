/*
 * An AI script that leaves a piece waiting while its carrier holds anything. Once the carrier
 * count is zero, it queues a pass-and-end-activation command and reports done.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class WaitToBeLoaded_Script : ScriptBase
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (piece.Carrier.CountCarrying() == 0)
            {
                ICommand.AddAi(new PassAndEndActivation_Command());
                isDone = true;
            }
        }

    }
}
