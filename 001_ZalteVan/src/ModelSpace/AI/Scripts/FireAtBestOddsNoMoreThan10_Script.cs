/*
 * AI firing step that looks at every visible enemy and scores each one as tohit minus cover. It
 * keeps the lowest score that is at or below a threshold and that an attack command can carry out,
 * queues that attack on the AI list and marks the piece done. The subclasses only lower the
 * threshold, to 8 or 5.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class FireAtBestOddsNoMoreThan10_Script : ScriptBase
    {
        /// <summary>
        /// The highest tohit minus cover value that is still accepted; a lower value counts as
        /// better.
        /// </summary>
        protected int ToHitRollThreshold;

        public FireAtBestOddsNoMoreThan10_Script()
        {
            ToHitRollThreshold = 10;
        }

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            var piecelist = GetVisibleEnemyPieceList(piece.TeamName);
            Piece target = null;
            // Starts above any threshold so the first enemy that qualifies wins; since the test is
            // strict, a tie keeps the earlier enemy.
            var bestRoll = 9999;
            foreach (var enemyPiece in piecelist)
            {
                bool tobecontinued;
                int cover, tohit;
                piece.Attacker.GetAttackStats(Context, enemyPiece, 0, out tobecontinued, out cover, out tohit, true);
                // For example, tohit 9 against cover 2 gives 7, which passes a threshold of 8 but
                // not one of 5.
                var roll = tohit - cover;
                if(roll <= ToHitRollThreshold && roll < bestRoll)
                {
                    var ac = new AttackLocation_Command(piece, enemyPiece.MapPos);
                    // An enemy the attack cannot be done against is skipped and does not change
                    // the best so far.
                    if(!ac.CanDo()) continue;
                    bestRoll = roll;
                    target = enemyPiece;
                }
            }
            if(target != null)
            {
                // A fresh command is built and checked again before it is queued; if that check
                // fails nothing is queued and isDone is left unchanged.
                var atc = new AttackLocation_Command(piece, target.MapPos);
                if (atc.CanDo())
                {
                    ICommand.AddAi(atc);
                    isDone = true;
                }
            }
        }
    }
    public class FireAtBestOddsNoMoreThan8_Script : FireAtBestOddsNoMoreThan10_Script
    {
        public FireAtBestOddsNoMoreThan8_Script()
        {
            ToHitRollThreshold = 8;
        }
    }
    public class FireAtBestOddsNoMoreThan5_Script : FireAtBestOddsNoMoreThan10_Script
    {
        public FireAtBestOddsNoMoreThan5_Script()
        {
            ToHitRollThreshold = 5;
        }
    }
}
