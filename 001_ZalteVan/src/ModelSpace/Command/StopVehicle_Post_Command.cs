/*
 * Immobilizes the vehicle held as the pick piece and reports it on a card. It then cleans up the
 * card and passes play to the next player.
 */
using System;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command {
    [Serializable]
    class StopVehicle_Post_Command : ICommand {
        public StopVehicle_Post_Command() {
            Executor = new Invoker(() => {
                var pickPiece = Context.Machine.PickSomethingState.PickPiece;
                if (pickPiece != null) {
                    var cohPiece = pickPiece as
                        ModelSpace.Conflict_of_Heroes.CohPiece;
                    if (cohPiece != null) {
                        // Keeps a longer existing immobilization: 0 becomes 1, while 3 stays 3.
                        cohPiece.ImmobilizedTurns = Math.Max(1,
                            cohPiece.ImmobilizedTurns);
                        var s = string.Format(Resources.
                            StopVehicle_Post_Command_StopVehicle_Post_Command__0__is_immobilized,
                            cohPiece.GetName());
                        CardSubject.Report(s);
                    }
                }

                // Cleanup and the turn change run even when nothing was picked or the pick is not
                // a CohPiece.
                new CardCleanup_Command().Execute();
                new NextPlayer_Command().Execute();
            } );
        }
    }
}
