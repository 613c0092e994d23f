/*
 * Reveals hidden enemy units near the piece chosen in the pick state. Each hidden enemy within hex
 * distance 2 is unhidden and reported on its own. If none were revealed, one report naming the
 * active player says so. The picking piece is then unhidden too, card cleanup runs and the turn
 * passes to the next player. When no piece was picked, nothing happens, and the turn does not
 * change.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    internal class RevealHidden_Post_Command : ICommand
    {
        public RevealHidden_Post_Command()
        {
            Executor = new Invoker(() =>
                                       {
                                           Piece fromPiece = Context.Machine.PickSomethingState.PickPiece;
                                           if (fromPiece != null)
                                           {
                                               int count = 0;
                                               foreach (Piece piece in Context.PieceManager.GetEnemyPieces(fromPiece.TeamName))
                                               {
                                                   // The range is inclusive: an enemy two hexes away is
                                                   // revealed, one three away is not, and enemies
                                                   // already visible are neither unhidden nor counted.
                                                   if (MapCoord.Dist(piece.MapPos, fromPiece.MapPos) <= 2 && piece.Hider.Hidden)
                                                   {
                                                       piece.Hider.Unhide();
                                                       string msg =
                                                           String.Format(
                                                               Properties.Resources.
                                                                   RevealHidden_Post_Command_RevealHidden_Post_Command__0__is_revealed,
                                                               piece.GetName());
                                                       CardSubject.Report(msg);
                                                       count++;

                                                       // Reveal hidden things around me.
                                                   }
                                               }
                                               // count covers only enemies revealed in this pass,
                                               // so zero here triggers the single fallback report.
                                               if (count == 0)
                                               {
                                                   CardSubject.Report(
                                                       String.Format(Properties.Resources.
                                                                         RevealHidden_Post_Command_RevealHidden_Post_Command__0___No_enemy_units_revealed,
                                                                     Context.ActivePlayer.DisplayName));
                                               }
                                               // The revealing piece unhides itself whether or not
                                               // any enemy was found.
                                               fromPiece.Hider.Unhide();

                                               new CardCleanup_Command().Execute();
                                               new NextPlayer_Command().Execute();
                                           }
                                       });
        }
    }
}
