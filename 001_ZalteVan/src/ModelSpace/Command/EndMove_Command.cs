/*
 * A command that ends movement for every active piece and then for the moving piece, if there is
 * one. It then creates an end-activation command only to call Execute on it right away.
 */
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using System;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class EndMove_Command : ICommand
    {
        public EndMove_Command()
        {
            Executor = () =>
            {
                foreach (Piece piece in Context.ActivePieces)
                {
                    piece.Mover.EndMove();
                }
                if (Context.MovingPiece != null)
                    Context.MovingPiece.Mover.EndMove();

                // ReSharper disable once ObjectCreationAsStatement
                new EndActivation_Command().Execute();
            };
        }
    }
}
