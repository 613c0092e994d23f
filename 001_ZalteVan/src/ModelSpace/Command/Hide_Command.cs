/*
 * Command that hides every active piece that qualifies, then pays the hide cost once for the group
 * and passes the turn. CanDo checks a single piece. Executor builds a new Hide_Command for each
 * active piece to run those same checks, so the constructor's piece only decides whether the
 * executor does anything.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.DORVADEX.StringStuff;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class Hide_Command : ICommand
    {
        /// <summary>
        /// Raised once for each piece that hides, after that piece's targets are cleared.
        /// </summary>
        public delegate void Executing(Context context);
        public static event Executing ExecutingHandler;

        public Hide_Command(Piece piece)
        {
            CanDo = () =>
                {
                    var pieceAsCoh = piece as CohPiece;
                    if (piece == null || pieceAsCoh == null) return false;
                    if (!piece.IsSquad) return false;
                    if (piece.Hp() < piece.MaxHp()) return false;
                    if (pieceAsCoh.Hider.Hidden) return false;
                    var cost = CohConstants.HideCost;
                    if (Context.OrderMode.GetAPsAvailable(piece) < cost) return false;
                    if (!piece.Hider.CanHide(Context)) return false;

                    // Fails when there are no active pieces, because the executor works on
                    // Context.ActivePieces rather than on this piece alone.
                    if (Context.ActivePieces.Count <= 0)
                        return false;

                    return true;
                };

            Executor = new Invoker(() =>
                {
                    if (piece != null)
                    {
                        if (Context.ActivePieces.Count > 0)
                        {
                            // The array has one slot more than there are active pieces. The last
                            // slot stays null, and CanDo returns false for a null piece, so that
                            // slot is skipped.
                            var list = new Piece[Context.ActivePieces.Count + 1];
                            Context.ActivePieces.CopyTo(list, 0);
                            foreach (var piece1 in list)
                            {
                                // Each candidate is checked on its own. With three active squads,
                                // one of them damaged, two hide and the damaged one stays visible.
                                if (new Hide_Command(piece1).CanDo())
                                {
                                    piece1.Hider.Hide();
                                    CommandSubject.Report(
                                        string.Format(Resources.Hide_Command_Hide_Command__0__unit_hides_,
                                                      Context.PlayerManager[piece1.PlayerName].Adjective), Color.GreenYellow);
                                    piece1.Attacker.ClearTargets();
                                    piece1.Attacker.ClearTargetsOnMap(Context.HexMap);
                                    if (ExecutingHandler != null)
                                    {
                                        ExecutingHandler(Context);
                                    }

                                    CommandSubject.Voice(piece1.PlayerName, "Hide");
                                    // Adds one replay state for each hidden piece, labelled with
                                    // the unit name with its underscores stripped.
                                    ReplayManager.Instance.AddState(Context.PieceManager,
                                                                    String.Format(Resources.Hide_Command_Hide_Command__0__hides_,
                                                                                  piece1.UnitName.StripUnderscores()));
                                }
                            }
                            
                            // Paid once after the loop through PayCostForGroup, and the turn then
                            // passes even if no piece hid.
                            var cost = CohConstants.HideCost;
                            Context.OrderMode.PayCostForGroup(Context, cost);

                            new NextPlayer_Command().Execute();
                        }
                    }
                });
        }

    }
}
