/*
 * Command that turns a piece to a new facing as part of a group move. CanDo refuses when a
 * CohPiece's move cost is infinite, when the piece already has that facing, or when it has already
 * moved with a group this activation. The executor marks the group, pivots the piece, pays one
 * point, flags the piece, rebuilds line of sight and then raises the static event.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    /// <summary>
    /// This command is identical to PivotPiece_Command except that
    /// it first marks a disconnected group and pivots all the pieces
    /// in that group.
    /// </summary>
    [Serializable]
    public class GroupPivotPiece_Command : ICommand
    {
        public delegate void Executing(ContextSpace.Context context);
        /// <summary>
        /// Static, so every subscriber hears every group pivot; it is raised last, after line of
        /// sight is rebuilt.
        /// </summary>
        public static event Executing ExecutingHandler;

        public GroupPivotPiece_Command(Piece piece, Directions newFace)
        {
            CanDo = delegate
            {
                var cohPiece = piece as CohPiece;
                if(cohPiece != null && cohPiece.MoveCost >= CohConstants.InfiniteCost)
                    return false;
                // Face is stored as an int, so the direction is converted before comparing.
                if (piece.Face == Convert.ToInt32(newFace)) return false;
                if (piece.MovedWithGroupMoveThisActivation) return false;
                return true;
            };

            Executor = delegate
            {
                // this is for player group-pivot
                var mdg = new MarkDisconnectedGroup_Command(piece);
                mdg.Execute();
                piece.Mover.PivotPiece(Context.HexMap, newFace);
                Context.OrderMode.PayCost(Context, 1);
                // Once this flag is set, CanDo refuses a second group move in the same activation.
                piece.MovedWithGroupMoveThisActivation = true;
                Context.ClearMoveAndRebuildLOS(piece);
                if (ExecutingHandler != null)
                {
                    ExecutingHandler(Context);
                }
            };
        }
    }
}
