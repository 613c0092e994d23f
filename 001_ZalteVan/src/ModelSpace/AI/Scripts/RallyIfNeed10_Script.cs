/*
 * AI rally step that first checks a rally can be done. If its required roll is no more than the
 * threshold (10, or 7 in the subclass), it queues a rally command on the AI list and marks the
 * piece done.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class RallyIfNeed10_Script : ScriptBase
    {
        protected int RallyThreshold;
        public RallyIfNeed10_Script()
        {
            RallyThreshold = 10;
        }
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            var rallycommand = new Rally_Command(RandGen.GetRandom(), piece, false, false);
            if (!rallycommand.CanDo()) return;
            // A rally that needs more than the threshold is not attempted.
            if (rallycommand.GetRollReqd(piece) > RallyThreshold) return;

            // The queued command differs from the probe only in its last flag, and it gets its own
            // random generator.
            ICommand.AddAi(new Rally_Command(RandGen.GetRandom(), piece, false, true));
            isDone = true;
        }
    }
    public class RallyIfNeed7_Script : RallyIfNeed10_Script
    {
        public RallyIfNeed7_Script()
        {
            RallyThreshold = 7;
        }
    }
}
