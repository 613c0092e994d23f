using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Conflict_of_Heroes;

namespace ZalteVan.ModelSpace.AI.Scripts {
    /// <summary>
    /// A sample ZalteVan.ModelSpace.AI.IAbstractController
    /// This controller unhides any hidden piece when half of the turns for the scenario are done.  
    /// ie. if the game length is 10 turns, then this controller will unhide the pieces after turn 5.  
    /// This can also be considered a scripted controller in that it has a switch based on the current turn number.
    /// </summary>
    public class UnhideHalfWayThroughScenario_Script : ScriptBase {

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere) {

            if (!piece.Hider.Hidden)
                return;

            if (Context.TurnNumber >= Context.GameScene.Scenario.GameLengthInTurns / 2) {
                ICommand.AddAi(new Unhide_Command(piece));
                isDone = true;
            }
            //otherwise we are not doing anything and not setting isDone, so when this method returns the AI code will just revert back to Default behavior (or another controller)

        }
    }
}
