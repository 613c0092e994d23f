/*
 * Heals the damage of the picked piece, or of every active piece when the picked one is in the
 * active group. It reports the action and unhides each affected piece. It then runs card cleanup
 * and passes the turn to the next player, in that order.
 */
using System;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    class AutoRally_Post_Command : ICommand
    {
        #region Event Definitions And Constructors

        public
        AutoRally_Post_Command()
        {
            Executor = new Invoker(
                delegate
                {
                    var p = Context.Machine.PickSomethingState.PickPiece;

                    // Membership of the picked piece decides between rallying the whole active
                    // group and rallying just that piece.
                    if (Context.ActivePieces.Contains(p))
                    {
                        foreach (var o in Context.ActivePieces)
                        {
                            DoRally(o);
                        }
                    }
                    else
                    {
                        DoRally(p);
                    }

                    new CardCleanup_Command().Execute();
                    new NextPlayer_Command().Execute();
                    return;
                });
        }

        private static
        void DoRally(Pieces.Piece piece)
        {
            // A null pick is ignored, but cleanup and the turn change still run afterwards.
            if (piece != null)
            {
                piece.HealDamage();
                CardSubject.Report(string.Format(Resources.AutoRally_Post_Command_AutoRally_Post_Command__0___Auto_Rally_on__1_, Context.ActivePlayer.DisplayName, piece.GetName()));
                piece.Hider.Unhide();
            }
        }
        #endregion
    }
}
