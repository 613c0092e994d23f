/*
 * Command that finishes a hasty defense card: the piece chosen in the pick state is flagged, the
 * result is reported, the card is cleaned up and the turn passes.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    class HastyDefense_Post_Command : ICommand
    {
        public HastyDefense_Post_Command()
        {
            Invoker executor = delegate
                                   {
                                       // Reads the choice left by the pick state, so it must run
                                       // after that pick completes.
                                       Piece piece = Context.Machine.PickSomethingState.PickPiece;
                                       // With no picked piece nothing happens, including no card
                                       // cleanup or turn change.
                                       if( piece != null )
                                       {
                                           piece.HastyDefense = true;
                                           var pieceName = piece.GetName();
                                           string name = string.Format(Resources.HastyDefense_Post_Command_HastyDefense_Post_Command__0__is_protected_by_a_hasty_defense, pieceName);
                                           CardSubject.Report( name );
                                           HeadlineSubject.Report( name );
                                           piece.Hider.Unhide();
                                           new CardCleanup_Command().Execute();
                                           new NextPlayer_Command().Execute();
                                       }
                                   };
            Executor = executor;
        }
    }
}
