/*
 * Queues a rally command for the piece through ICommand.AddAi and sets isDone, but only when a
 * probe command built with the same arguments reports CanDo.
 */
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class Rally_Script : ScriptBase
    {
        #region ScriptBase Members

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            var rally_Command = new Rally_Command(RandGen.GetRandom(), piece, false, true);
            // When the rally cannot be done, nothing is queued and isDone and happyHere stay
            // unchanged.
            if (!rally_Command.CanDo()) return;
            ICommand.AddAi(new Rally_Command(RandGen.GetRandom(), piece, false, true));
            isDone = true;
        }

        #endregion
    }
}
