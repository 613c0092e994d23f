/*
 * A serializable command that turns a piece to a new facing. Its permission check refuses the turn
 * in three cases: the piece is a CohPiece whose move cost is infinite, the piece is in a bunker,
 * or the starting face already equals the target. The executor turns the piece through its Mover
 * on the hex map, then raises the static ExecutingHandler event.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command

{
    [Serializable]
    public class PivotPiece_Command : ICommand
    {
        public delegate void Executing(Context context);

        /// <summary>
        /// Stored for debugging. Nothing in this class reads it.
        /// </summary>
        private readonly string CallerDebug;
        /// <summary>
        /// When set, the check compares against this face instead of piece.Face.
        /// </summary>
        public int? StartFaceOverride;

        public PivotPiece_Command(Piece piece, Directions newFace) : this(piece, newFace, null)
        {
            
        }
        public PivotPiece_Command(Piece piece, Directions newFace, string callerDebug)
        {
            CallerDebug = callerDebug;
            CanDo = new Permitter(() =>
                                      {
                                          var cohPiece = piece as CohPiece;
                                          if (cohPiece != null)
                                          {
                                              // A move cost at or above InfiniteCost blocks
                                              // pivoting.
                                              if (cohPiece.MoveCost >= CohConstants.InfiniteCost) return false;
                                          }
                                          if (piece.InBunker) return false;
                                          // Read when the check runs, not at construction, so
                                          // setting StartFaceOverride later still takes effect.
                                          int startFace = StartFaceOverride ?? piece.Face;
                                          // The enum is compared by its integer value. If face 2
                                          // equals newFace's value 2, the pivot is refused as a
                                          // no-op.
                                          if (startFace == Convert.ToInt32(newFace)) return false;
                                          return true;
                                      });
            Executor = new Invoker(() =>
                                       {
                                           piece.Mover.PivotPiece(Context.HexMap, newFace);
                                           // The event is static, so its subscribers hear pivots
                                           // from every instance.
                                           if (ExecutingHandler != null)
                                               ExecutingHandler(Context);
                                       });
        }

        public static event Executing ExecutingHandler;
    }
}
