/*
 * Decides, for one player's context, how a cost is charged and when an activation ends, according
 * to the current order mode. Normal charges action points to a piece or to the mover. Command
 * charges nothing and ends the active pieces' moves. CAP charges command action points only for
 * the part of a cost above the highest cost already paid this activation. SpendCard charges
 * nothing and runs card cleanup when the player is done. SwitchOrderMode copies state between the
 * player context and its Sister when Normal is left for Command, CAP or SpendCard, or is
 * re-entered.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.ContextSpace
{
    [Serializable]
    public class OrderMode
    {
        /// <summary>
        /// PickGroup has no case in the cost methods: CanPayCost returns false, GetAPsAvailable
        /// returns 0, and the PayCost methods do nothing.
        /// </summary>
        public enum Type { Normal, Command, CAP, SpendCard, PickGroup};
        public Type orderMode = Type.Normal;
        PlayerContext playerContext;
        /// <summary>
        /// Highest single cost already paid in the current CAP activation; later costs are charged
        /// only for the excess. Example: costs of 2, 3 and 1 charge 2, 1 and 0 caps. It is reset to
        /// 0 on entering CAP from Normal and by FinishBonusMove in CAP mode.
        /// </summary>
        private int CapModeMaxCost = 0;

        public OrderMode(PlayerContext _context)
        {
            playerContext = _context;
        }

        public void PayCost(Context context, int cost)
        {
            PayCost(context, cost, null);
        }

        /// <summary>
        /// forPiece only matters in Normal mode, where it picks whose APs are charged. The other
        /// modes check for a bonus move, then for the player not yet being done, then (CAP and
        /// SpendCard) for a group activation. They return early while any of these holds, leaving
        /// the mode unchanged. These checks read context.MovingPiece.Mover, so a moving piece must
        /// be set.
        /// </summary>
        public void PayCost(Context context, int cost, Piece forPiece)
        {
            switch (orderMode)
            {
                case Type.Normal:
                    // for command that use APs.
                    if (forPiece != null)
                    {
                        context.ModifyAPsForPieceAsExpense(forPiece, -cost);
                    }
                    else
                    {
                        context.ModifyAPsForMoverAsExpense(-cost);
                    }
                    break;
                case Type.Command:
                    if (context.MovingPiece.Mover.IsMakingBonusMove())
                    {
                        return;
                    }
                    if (context.IsPlayerDone() == false)
                    {
                        return;
                    }
                    // Each active piece's move is ended and flagged as part of a group move before
                    // the pieces are cleared.
                    foreach (Piece p in context.ActivePieces)
                    {
                        p.Mover.EndMove();
                        p.MovedWithGroupMoveThisActivation = true;
                    }
                    context.ClearActivePieces();
                    SwitchOrderMode(Type.Normal);
                    break;
                case Type.CAP:
                    // Charges only the excess over CapModeMaxCost, never a negative amount, then
                    // copies the new total to the active player's Sister context so the two stay
                    // equal.
                    context.Caps -= Math.Max(0, cost - CapModeMaxCost);
                    CapModeMaxCost = Math.Max(cost, CapModeMaxCost);
                    context.GetPlayerContext(context.ActivePlayer).Sister.Caps = context.Caps;
                    // For bonus move, order mode stays the same.
                    if (context.MovingPiece.Mover.IsMakingBonusMove())
                    {
                        return;
                    }
                    if (context.IsPlayerDone() == false)
                    {
                        return;
                    }
                    // Most of the time there's only one piece.
                    // When activating a group, stay in CAP mode until it's done.
                    if (context.IsGroupActivation())
                    {
                        return;
                    }
                    context.ClearActivePieces();
                    SwitchOrderMode(Type.Normal);
                    break;
                case Type.SpendCard:
                    {
                        if (context.MovingPiece.Mover.IsMakingBonusMove())
                        {
                            return;
                        }
                        if (context.IsPlayerDone() == false)
                        {
                            return;
                        }
                        {
                            if (context.IsGroupActivation())
                            {
                                return;
                            }
                            // The mode is already Normal when the cleanup command runs.
                            SwitchOrderMode(Type.Normal);
                            var cleanup = new CardCleanup_Command();
                            cleanup.Execute();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Performs the end-of-activation steps that PayCost skips during a bonus move. Command
        /// ends the active pieces' moves once the player is done. CAP returns to Normal only if the
        /// player is done, but always resets CapModeMaxCost, so the next activation pays in full.
        /// Normal and SpendCard are left untouched.
        /// </summary>
        public void FinishBonusMove(Context context)
        {
            switch (orderMode)
            {
                case Type.Command:
                    if (context.IsPlayerDone())
                    {
                        foreach (Piece p in context.ActivePieces)
                        {
                            p.Mover.EndMove();
                            p.MovedWithGroupMoveThisActivation = true;
                        }
                        context.ClearActivePieces();
                        SwitchOrderMode(Type.Normal);
                    }
                    break;
                case Type.CAP:
                    if (context.IsPlayerDone())
                    {
                        SwitchOrderMode(Type.Normal);
                    }
                    CapModeMaxCost = 0;
                    break;
            }
        }

        /// <summary>
        /// Group version of PayCost with fewer checks. Normal charges every active piece. Command
        /// and CAP end the activation and return to Normal unconditionally, CAP after charging only
        /// the excess over CapModeMaxCost. SpendCard uses the same checks as PayCost.
        /// </summary>
        public void PayCostForGroup(Context context, int cost)
        {
            switch (orderMode)
            {
                case Type.Normal:
                    context.ModifyAPsForActivePiecesAsExpense(-cost);
                    break;
                case Type.Command:
                    foreach (Piece p in context.ActivePieces)
                    {
                        p.Mover.EndMove();
                        p.MovedWithGroupMoveThisActivation = true;
                    }
                    context.ClearActivePieces();
                    SwitchOrderMode(Type.Normal);
                    break;
                case Type.CAP:
                    context.Caps -= Math.Max(0, cost - CapModeMaxCost);
                    CapModeMaxCost = Math.Max(cost, CapModeMaxCost);
                    context.GetPlayerContext(context.ActivePlayer).Sister.Caps = context.Caps;
                    context.ClearActivePieces();
                    SwitchOrderMode(Type.Normal);
                    break;
                case Type.SpendCard:
                    {
                        if (context.MovingPiece.Mover.IsMakingBonusMove())
                        {
                            return;
                        }
                        if (context.IsPlayerDone() == false)
                        {
                            return;
                        }
                        {
                            if (context.IsGroupActivation())
                            {
                                return;
                            }
                            SwitchOrderMode(Type.Normal);
                            var cleanup = new CardCleanup_Command();
                            cleanup.Execute();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Normal needs context.APs of at least cost, and Command fails if any active piece has
        /// finished moving. CAP needs caps only for the excess over CapModeMaxCost: with 3 already
        /// paid, a cost of 4 needs 1 cap. SpendCard always succeeds.
        /// </summary>
        public bool CanPayCost(Context context, int cost)
        {
            switch (orderMode)
            {
                case Type.Normal:
                    return (context.APs >= cost);
                case Type.Command:
                    foreach (Piece p in context.ActivePieces)
                    {
                        if (p.Mover.IsDoneMoving())
                        {
                            return false;
                        }
                    }
                    return true;
                case Type.CAP:
                    return (context.Caps >= Math.Max(0, cost - CapModeMaxCost));
                case Type.SpendCard:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Same rules for a single piece: Normal uses that piece's own APs, and Command checks only
        /// that piece.
        /// </summary>
        public bool CanPayCost(Piece piece, Context context, int cost)
        {
            switch (orderMode)
            {
                case Type.Normal:
                    return (piece.Mover.GetAPs() >= cost);
                case Type.Command:
                    if (piece.Mover.IsDoneMoving())
                        return false;
                    return true;
                case Type.CAP:
                    return (context.Caps >= Math.Max(0, cost - CapModeMaxCost));
                case Type.SpendCard:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Command and SpendCard report 99 rather than a real count. CAP reports the caps of the
        /// PlayerContext given to the constructor, not those of a context passed to the other
        /// methods.
        /// </summary>
        public int GetAPsAvailable(Piece piece)
        {
            switch (orderMode)
            {
                case Type.Normal:
                    if (piece == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return piece.Mover.GetAPs();
                    }
                case Type.Command:
                    return 99;
                case Type.CAP:
                    return playerContext.Caps;
                case Type.SpendCard:
                    return 99;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Does nothing when the mode is unchanged, so re-entering CAP while in CAP keeps
        /// CapModeMaxCost. Returning to Normal from any mode calls CopyFromSister and refreshes the
        /// pieces. Entering Command or CAP from Normal calls CopyFromSister on the Sister and
        /// clears the moving and active pieces. Entering SpendCard from Normal only calls the
        /// Sister's CopyFromSister and keeps the pieces. Moves between two non-Normal modes, and
        /// into PickGroup, only change the field.
        /// </summary>
        public void SwitchOrderMode(Type newMode)
        {
            if (orderMode == newMode)
                return;
            switch (newMode)
            {
                case Type.Normal:
                    if (orderMode != Type.Normal)
                    {
                        playerContext.CopyFromSister();
                        playerContext.RefreshPieces();
                    }
                    break;
                case Type.Command:
                    if (orderMode == Type.Normal)
                    {
                        playerContext.Sister.CopyFromSister();
                        playerContext.MovingPiece = null;
                        playerContext.ActivePieces.Clear();
                        playerContext.RefreshPieces();
                    }
                    break;
                case Type.CAP:
                    if (orderMode == Type.Normal)
                    {
                        CapModeMaxCost = 0;
                        playerContext.Sister.CopyFromSister();
                        playerContext.MovingPiece = null;
                        playerContext.ActivePieces.Clear();
                        playerContext.RefreshPieces();
                    }
                    break;
                case Type.SpendCard:
                    if (orderMode == Type.Normal)
                    {
                        playerContext.Sister.CopyFromSister();
                    }
                    break;
            }
            orderMode = newMode;
        }
    }
}
