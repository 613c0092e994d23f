/*
 * Reveals a hidden piece. CanDo allows it only for a CohPiece that is currently hidden. Executor
 * unhides the piece and rebuilds its movement and line of sight. It then clears its targets, both
 * its own list and those marked on the map, records a replay state and raises the static event.
 */
using System;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.StringStuff;
using ZalteVan.ModelSpace.Conflict_of_Heroes;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class Unhide_Command : ICommand
    {
        public Unhide_Command(Piece piece)
        {
            this.CanDo = new Permitter(() =>
            {
                var cohPiece = piece as CohPiece;

                if (piece == null || cohPiece == null)
                    return false;

                if (cohPiece.Hider.Hidden == false)
                    return false;

                return true;
            });

            this.Executor = new Invoker(() =>
            {
                // Only the null check is repeated here; the hidden state and piece type are left
                // to CanDo.
                if (piece == null)
                    return;

                piece.Hider.Unhide();
                ICommand.Context.RebuildMoveAndLOSForPiece(piece);
                piece.Attacker.ClearTargets();
                piece.Attacker.ClearTargetsOnMap(ICommand.Context.HexMap);
                // The replay entry uses the unit name with underscores stripped.
                ReplayManager.Instance.AddState(ICommand.Context.PieceManager, string.Format(Resources.Unhide_Command_Unhide_Command__0__unhides_, piece.UnitName.StripUnderscores()));

                if (ExecutingHandler != null)
                    ExecutingHandler(ICommand.Context);
            });
        }

        public delegate void Executing(Context context);

        /// <summary>
        /// Static, so subscribers hear every unhide from any instance; they receive the shared
        /// context after the piece is revealed.
        /// </summary>
        public static event Executing ExecutingHandler;
    };
}
