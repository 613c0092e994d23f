/*
 * Command that makes a piece the one being moved. It clears SelectedForMoving on every piece, then
 * selects the given piece, registers it as active and rebuilds its movement and line-of-sight
 * data. With a null piece it rebuilds line of sight for the active team instead. It then plays a
 * selection voice for local human players and notifies static subscribers.
 */
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    [System.Serializable]
    public class ActivateUnit_Command : ICommand
    {
        public delegate void Executing(Context context);

        /// <summary>
        /// Static backing delegate, so subscribers are shared by every instance and stay until
        /// removed.
        /// </summary>
        private static Executing Stuff;

        public static event Executing ExecutingHandler
        {
            add { Stuff += value; }
            remove { Stuff -= value; }
        }

        public ActivateUnit_Command(Piece piece)
        {
            Executor = new Invoker(() =>
                {
                    Context.MovingPiece = piece;

                    // Clearing first leaves only the given piece marked for moving.
                    foreach (var p in Context.PieceManager)
                    {
                        p.SelectedForMoving = false;
                    }

                    if (piece != null)
                    {
                        piece.SelectedForMoving = true;
                        piece.Selected = true;
                        Context.AddActivePiece(piece);
                        Context.RebuildMoveAndLOSForPiece(piece);
                        }
                    else
                        Context.RebuildLOS(Context.ActiveTeam);
                    
                    // Tank-terrain movers get the "TankSelected" cue; all others get
                    // "UnitSelected".
                    if (piece != null && Context.PlayerManager[piece.PlayerName].IsHumanAndLocal)
                        CommandSubject.Voice(piece.PlayerName, piece.Mover.GetTerrainMoveType() == TerrainMoveType.TankTerrain
                            ? "TankSelected"
                            : "UnitSelected");
                    

                    // Subscribers run after all selection and rebuild work, so they see the
                    // updated context.
                    if (Stuff != null)
                        Stuff(Context);

                });
        }
    }
}
