/*
 * Wraps a single piece move as a command: construction records the map and the piece's current
 * hex, CanDo checks that the target is reachable and affordable, and Executor performs the move
 * and its follow-up work. After moving, it rebuilds move and line-of-sight data, records a replay
 * state and notifies static subscribers. For computer players, or when IsAIFinalMove is set, it
 * then passes the turn unless a bonus move is under way.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Map;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.DORVADEX.StringStuff;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class MovePiece_Command : ICommand
    {
        private readonly IHexMap Map;
        private readonly MapCoord FromHex;
        /// <summary>
        /// When set, the turn passes after the move even if the owner is not a computer player,
        /// unless a bonus move is under way.
        /// </summary>
        public bool IsAIFinalMove;
        public delegate void Executing(Context context);
        /// <summary>
        /// Static, so subscribers hear every MovePiece_Command; add and remove are synchronized.
        /// </summary>
        private static Executing executingHandlers = null;
        public static event Executing ExecutingHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { executingHandlers = (Executing)Delegate.Combine(executingHandlers, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { executingHandlers = (Executing)Delegate.Remove(executingHandlers, value); }
        }
        #region Construction/Destruction/Initialization
        public MovePiece_Command(Piece piece, MapCoord toHex, Directions? toDir, bool cautiously, bool refreshLOS)
        {
            Map = Context.GameScene.HexMap;
            // The starting hex is fixed now, and Executor moves from here even if the piece has
            // moved since.
            FromHex = piece.MapPos;
            CanDo = delegate
            {
                // Move costs are recomputed on every check with the current map and action points;
                // a hex absent from the move list counts as infinite cost, so an unreachable
                // target fails.
                piece.Mover.CalcMove(Context.HexMap, Context.APs, cautiously);
                int cost;
                if (!piece.Mover.GetMoveList().TryGetValue(toHex, out cost))
                {
                    cost = CohConstants.InfiniteCost;
                }
                if (cost >= CohConstants.InfiniteCost)
                    return false;
                if (!Context.OrderMode.CanPayCost(Context, cost))
                    return false;
                return true;
            };
            Executor = delegate
            {
                piece.Mover.MovePiece(Map, FromHex, toHex, toDir, Context, (RandGen.GetRandom()), cautiously);
                CommandSubject.Report(string.Format(Resources.MovePiece_Command_MovePiece_Command__0__moves, piece.GetName()));

                if (piece.Mover.IsMakingBonusMove())
                {
                    Context.RebuildMoveAndLOSForPiece(piece);
                }
                if (refreshLOS)
                {
                    Context.ClearMoveAndRebuildLOS(piece);
                }
                // The replay state is recorded after the move and the LOS rebuilds, so it holds
                // the new position.
                ReplayManager.Instance.AddState(Context.PieceManager, string.Format(Resources.MovePiece_Command_MovePiece_Command__0__moves_, piece.UnitName.StripUnderscores()));
                if (executingHandlers != null)
                {
                    executingHandlers(Context);
                }
                // The bonus-move check keeps the turn with the same player while that move
                // continues.
                if (Context.PlayerManager[piece.PlayerName].IsComputer || IsAIFinalMove)
                {
                    if (!piece.Mover.IsMakingBonusMove())
                        new NextPlayer_Command().Execute();
                }
            };
        } 
        #endregion
    }
}
