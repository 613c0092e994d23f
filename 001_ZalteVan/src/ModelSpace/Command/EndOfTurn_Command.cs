/*
 * Command run at turn end. It scores the turn, then either switches the state machine to Victory
 * or advances the turn and switches to TurnSetup. It then notifies static ExecutingHandler
 * subscribers with the context.
 */
using ZalteVan.Controllers.GameStates.Machine;

namespace ZalteVan.ModelSpace.Command
   {


   [System.Serializable]
   public class EndOfTurn_Command : ICommand
      {
      public delegate void Executing( ZalteVan.ModelSpace.ContextSpace.Context context );
      public static event Executing ExecutingHandler;

      public EndOfTurn_Command()
         {
         Executor = ( ) =>
         {
            // Score team status for this turn
            Context.GameScene.Scenario.CohPlayerScores.ScoreTurn(Context.TurnNumber, Context.GameScene.Scenario.VictoryData, Context.GameScene.PlayerManager, Context.PieceManager);

            // With GameLengthInTurns 8, ending turn 8 goes to Victory, while ending turn 7 makes
            // the turn 8 and sets it up.
            if ( Context.TurnNumber >= Context.GameScene.Scenario.GameLengthInTurns )
            {
               Context.Machine.SwitchCommand((int)CohMachineFactory.States.Victory).Execute();
            }
            else
            {
               Context.TurnNumber++;

                  Lib.LogFile.Network.Log("TurnChange: " + Context.TurnNumber);
                  // Begin next turn
                  Context.Machine.SwitchCommand((int)CohMachineFactory.States.TurnSetup).Execute();
            }

            // Subscribers are called after either branch, so they see the already incremented turn
            // number.
            if ( ExecutingHandler != null )
               {
               ExecutingHandler( Context );
               }
         };
         }

      }
   }
