/*
 * Builds a command that reads the hex chosen in the pick state and asks the user interface to lay
 * smoke there. It passes the moving piece's unit name and the hex U and V as strings, and does
 * nothing when no hex has been picked.
 */
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Network;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using System;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class DropSmokeFromPickState_Command : ICommand
    {
        public DropSmokeFromPickState_Command(UserInterface userInterface)
        {
            Invoker exeInvoker = new Invoker(() =>
            {
                MapCoord? coord = Context.Machine.PickSomethingState.PickHex;
                if (coord != null)
                    userInterface.LaySmoke(new string[]{Context.MovingPiece.UnitName, 
                Convert.ToString(coord.Value.U), Convert.ToString(coord.Value.V)});
            });
            Executor = exeInvoker;
        }
    }
}
