/*
 * Spends one action point to stall, then passes play to the next player. During a group activation
 * the whole group is charged.
 */
using System;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command {
    [Serializable]
    public class Stall_Command : ICommand {
        /// <summary>
        /// Instantiate a Stall Command
        /// </summary>
        /// <param name="piece">Can be null</param>
        public Stall_Command(Piece piece) {
            CanDo = new Permitter(() => {
                // The command is disabled when the piece is null or a cost of 1 cannot be paid.
                if (piece == null) {
                    return false;
                }
                if (!Context.OrderMode.CanPayCost(Context, 1)) {
                    return false;
                }
                return true;
            } );
            Executor = new Invoker(() => {
                if (Context.IsGroupActivation()) {
                    Context.OrderMode.PayCostForGroup(Context, 1);
                    // Raises the group's AP spend to at least 1 without lowering it: 0 becomes 1
                    // while 3 stays 3.
                    Context.GroupMoveSpendingAPs = Math.Max(
                        Context.GroupMoveSpendingAPs, 1);
                } else {
                    Context.OrderMode.PayCost(Context, 1);
                }

                new NextPlayer_Command().Execute();
            } );
        }
    }
}
