/*
 * Adds a piece to the active group by marking it selected and adding it to the context's active
 * pieces if it is not already there, so adding it twice does not duplicate it.
 */
using System;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class GroupAddUnit_Command : ICommand
    {
        public GroupAddUnit_Command(Context context, Piece piece)
        {
            Executor = new Invoker(() =>
                                       {
                                           // With classic APs and a piece already moving, the
                                           // newly added piece is given the context's current AP
                                           // count before it joins the group.
                                           if (OptionManager.Instance.ClassicAps() && context.MovingPiece != null)
                                           {
                                               piece.Mover.SetAPs(context.APs);
                                           }

                                           piece.Selected = true;
                                           if (!context.ActivePieces.Contains(piece))
                                           {
                                               context.AddActivePiece(piece);
                                           }
                                       });
        }
    }
}
