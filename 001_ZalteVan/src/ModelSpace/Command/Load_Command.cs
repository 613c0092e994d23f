/*
 * Loads a piece into a carrier piece. It charges the piece's base move cost and makes the carrier
 * the moving piece, with both left at the lower of their two AP counts. Can holds the checks that
 * CanDo and Executor share.
 */
using System;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    /// <summary>
    /// Loads pieces into vehicles.
    /// Uses no context menu.
    /// </summary>
    [Serializable]
    public class Load_Command : ICommand
    {
        /// <summary>
        /// The loading cost is the loading piece's own base move cost.
        /// </summary>
        private static int CalcCost(Piece piece)
        {
            return piece.Mover.GetBaseMoveCost();
        }

        public Load_Command(Piece piece, Piece container)
        {
            CanDo = () => Can(piece, container);
            Executor = new Invoker(() =>
            {
                if (piece != null &&
                    container != null)
                {
                    // Checked again here, so running the executor when loading is not allowed does
                    // nothing.
                    if (!Can(piece, container))
                        return;

                    new MarkDisconnectedGroup_Command(piece).Execute();
                    container.Carrier.LoadPiece(piece);

                    Context.MovingPiece = container;
                    Context.MovingPiece.MovedWithGroupMoveThisActivation = true;
                    piece.MovedWithGroupMoveThisActivation = true;
                    // The cost is paid before the AP counts are matched.
                    Context.OrderMode.PayCost(Context, CalcCost(piece));

                    // Both end with the smaller AP count: a piece at 3 and a carrier at 5 both
                    // become 3.
                    var n = Math.Min(piece.Mover.GetAPs(), container.Mover.GetAPs());
                    piece.Mover.SetAPs(n);
                    container.Mover.SetAPs(n);
                    piece.Hider.Unhide();
                    CommandSubject.Voice(piece.PlayerName, "LoadVehicle");
                    Context.ClearMoveAndRebuildLOS(piece);
                    // The turn passes only when IsPlayerDone reports that the player has finished.
                    if (Context.IsPlayerDone())
                    {
                        new NextPlayer_Command().Execute();
                    }
                }
            });
        }

        private static bool Can(Piece piece, Piece container)
        {
            if (!container.Carrier.CanLoad(piece, false))
                return false;

            var cost = CalcCost(piece);
            // The piece and the carrier must each be able to pay the same cost.
            if (!Context.OrderMode.CanPayCost(piece, Context, cost))
                return false;

            if (!Context.OrderMode.CanPayCost(container, Context, cost))
                return false;

            return true;
        }
    }
}
