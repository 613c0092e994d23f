/*
 * A serializable command whose Executor reads the hex chosen in the pick state. If a hex was
 * picked and an AttackLocation_Command for the moving piece could run there, it asks the user
 * interface to attack that hex.
 */
using System;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Network;
using ZalteVan.ModelSpace.Command;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class AttackLocationFromPickState_Command : ICommand
    {
        public AttackLocationFromPickState_Command(UserInterface userInterface)
        {
            // The lambda reads Context at execution time, not when the command is built, and
            // captures userInterface.
            Executor = () =>
                           {
                               var mapCoord = Context.Machine.PickSomethingState.PickHex;

                               // A null PickHex means nothing was picked, and the command does
                               // nothing.
                               if (mapCoord != null)
                               {
                                   // This command is only used for its CanDo check; the attack
                                   // itself is requested through userInterface.
                                   ICommand action = new AttackLocation_Command(Context.MovingPiece, mapCoord);
                                   if (action.CanDo())
                                   {
                                       // The arguments are the unit name, U and V as strings; for
                                       // example, unit "A1" at U=3, V=7 gives {"A1","3","7"}.
                                       userInterface.AttackLocation(
                                           new[]
                                           {
                                               Context.MovingPiece.UnitName, Convert.ToString(mapCoord.Value.U),
                                               Convert.ToString(mapCoord.Value.V)
                                           });
                                   }
                               }
                           };
        }
    }
}
