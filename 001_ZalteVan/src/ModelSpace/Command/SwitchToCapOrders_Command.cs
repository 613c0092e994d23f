/*
 * Command that switches to CAP orders, then rebuilds movement and line of sight for the moving
 * piece after the switch.
 */
using ZalteVan.ModelSpace.ContextSpace;

namespace ZalteVan.ModelSpace.Command
{
    [System.Serializable]
    public class SwitchToCapOrders_Command : ICommand

    {
        public SwitchToCapOrders_Command()
        {
            Executor = new Invoker(() =>
                                       {
                                           Context.OrderMode.SwitchOrderMode(OrderMode.Type.CAP);
                                           Context.RebuildMoveAndLOSForPiece(Context.MovingPiece);
                                       });
        }
    }
}
