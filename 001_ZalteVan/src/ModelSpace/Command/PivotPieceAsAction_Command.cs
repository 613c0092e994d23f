/*
 * Turns a piece to a new facing as an action costing 1. CanDo refuses a CohPiece whose move cost
 * is at or above InfiniteCost. It also refuses a piece in a bunker, one already facing newFace,
 * one that moved with a group move this activation, or a move the order mode cannot pay for.
 * Executor pivots the piece, reports it and pays the cost.
 */
using System;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.Properties;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.Conflict_of_Heroes;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class PivotPieceAsAction_Command : ICommand
    {
        public PivotPieceAsAction_Command(Piece piece, Directions newFace)
        {
            this.CanDo = new Permitter(() =>
            {
                var cohPiece = piece as CohPiece;

                if (cohPiece != null && cohPiece.MoveCost >= CohConstants.InfiniteCost)
                    return false;

                if (piece.InBunker)
                    return false;

                // Face is stored as an int, so the direction is converted before comparing.
                if (piece.Face == Convert.ToInt32(newFace))
                    return false;

                if (piece.MovedWithGroupMoveThisActivation)
                    return false;

                if (ICommand.Context.OrderMode.CanPayCost(ICommand.Context, 1))
                    return true;

                return false;
            });

            // Executor does not repeat the CanDo checks; the cost is paid after the pivot and the
            // report.
            this.Executor = new Invoker(() =>
            {
                piece.Mover.PivotPiece(ICommand.Context.HexMap, newFace);
                ICommand.CommandSubject.Report(string.Format(Resources.PivotPieceAsAction_Command_PivotPieceAsAction_Command__0__pivots, piece.GetName()));
                ICommand.Context.OrderMode.PayCost(ICommand.Context, 1);
            });
        }
    }
}
