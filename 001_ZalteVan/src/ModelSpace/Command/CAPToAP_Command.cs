/*
 * Converts up to amt caps into action points for the active pieces. It then rebuilds their
 * movement and line of sight, shows effects for visible pieces, plays voice for a local human, and
 * notifies subscribers.
 */
using System;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.Controllers;

namespace ZalteVan.ModelSpace.Command {
    [Serializable]
    public class CAPToAP_Command : ICommand {
        public delegate void Executing(Context context);
        /// <summary>
        /// The event is static, so one subscription hears every instance of this command execute.
        /// </summary>
        public static event Executing ExecutingHandler;

        public CAPToAP_Command(int amt) {
            Executor = new Invoker(() => {
                // Clamps the spend to the caps on hand: amt 5 with 3 caps spends 3 and leaves 0.
                // The clamped value is what gets bumped into APs.
                amt = Math.Min(amt, Context.Caps);
                Context.Caps -= amt;
                Context.CapBumpToApsForActivePieces(amt);
                foreach (var piece in Context.ActivePieces) {
                    Context.RebuildMoveAndLOSForPiece(piece);
                    if (piece.HumanVisible) {
                        EmitterLibrary.CapsBonus(Context.GameTime, piece.MapPos);
                    }
                }
                if (Context.ActivePlayer.IsHumanAndLocal) {
                    CommandSubject.Voice(Context.ActivePlayer, "CapToAp");
                }
                if (ExecutingHandler != null) {
                    ExecutingHandler(Context);
                }
            } );
        }
    }
}
