using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Reports;

namespace ZalteVan.ModelSpace.Command
   {
   public class Cancel_PickSomethingState_Command : ICommand
      {
      // constructor
      public Cancel_PickSomethingState_Command()
         {
         Executor = ( ) =>
         {
            // Clear the card message
            HeadlineSubject.Report( new ObserverMsg { DoClear = true } );

            // Clear the mouseover
            GameSceneState.MouseOverSubject.Report( new ObserverMsg { DoClear = true } );

            // go back to whatever state before we showed this
            new PopPickSomethingState_Command().Execute();
            };
         }

      }
   }
