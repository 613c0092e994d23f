/*
 * Command that switches orders to command mode and rebuilds movement and line of sight for the
 * moving piece so they reflect the new mode.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class SwitchToCommandOrders_Command : ICommand
    {
        public SwitchToCommandOrders_Command()
        {
            Invoker executor = () =>
                                   {
                                       Context.OrderMode.SwitchOrderMode(OrderMode.Type.Command);
                                       Context.RebuildMoveAndLOSForPiece(Context.MovingPiece);
                                   };
            Executor = executor;
        }
    }
}
