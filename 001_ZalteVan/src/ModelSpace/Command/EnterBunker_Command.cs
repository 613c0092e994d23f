/*
 * Command that puts a squad or gun into a bunker in its own hex, turns it to face the bunker, and
 * pays the entry cost unless the entry is free. CanDo checks the preconditions and Executor
 * carries out the entry; both closures capture the constructor arguments. By default the executor
 * then clears targets, raises the static event and passes the turn. With noUpdate set it stops
 * after the voice cue and leaves those steps to the caller.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class EnterBunker_Command : ICommand
    {
        /// <summary>
        /// The event is static, so its handlers fire for entries made through any instance, after
        /// targets are cleared and before the next player is set.
        /// </summary>
        public delegate void Executing(ContextSpace.Context context);
        public static event Executing ExecutingHandler;
        /// <summary>
        /// When true, Executor skips clearing targets, the ExecutingHandler event and
        /// NextPlayer_Command.
        /// </summary>
        private readonly bool NoUpdate;

        /// <summary>
        /// Same as the three-argument constructor with noUpdate false, so the turn passes after
        /// entering.
        /// </summary>
        public EnterBunker_Command(Piece piece, bool freeCost)
            : this(piece, freeCost, false)
        {
        }

        public EnterBunker_Command(Piece piece, bool freeCost, bool noUpdate)
        {
            NoUpdate = noUpdate;
            CanDo = () =>
                        {
                            if (piece == null) return false;
                            if (piece.InSomething) return false;
                            if (!piece.IsSquad && (!piece.IsGun)) return false;

                            if (!freeCost)
                            {
                                var cost = CohConstants.CostToEnterBunker;
                                if (!Context.OrderMode.CanPayCost(Context, cost))
                                    return false;
                            }

                            // Counts all three bunker kinds in the piece's hex. A hex with one
                            // HvBunker and nothing else gives 1, which passes.
                            var bunkerCount = Context.HexMap.GetPropNumber(piece.MapPos, HexProperty.Types.Bunker) +
                                              Context.HexMap.GetPropNumber(piece.MapPos, HexProperty.Types.HvBunker) +
                                              Context.HexMap.GetPropNumber(piece.MapPos, HexProperty.Types.WoodBunker);
                            if (bunkerCount <= 0) return false;

                            return true;
                        };

            Executor = new Invoker(() =>
                                       {
                                           // Executor re-checks only null and InSomething. The
                                           // cost and bunker-count checks live in CanDo, so
                                           // calling Execute without CanDo enters and pays without
                                           // them.
                                           if (piece == null)
                                               return;

                                           if (piece.InSomething)
                                               return;

                                           var prop = Context.HexMap.GetProp(piece.MapPos);
                                           // Facing priority is Bunker, then WoodBunker, then
                                           // HvBunker. If none of them has a direction, the piece
                                           // keeps its facing but is still marked InBunker.
                                           var dir = prop[HexProperty.Types.Bunker].Dir.GetFirstDirection();
                                           var hvDir = prop[HexProperty.Types.HvBunker].Dir.GetFirstDirection();
                                           var woodDir = prop[HexProperty.Types.WoodBunker].Dir.GetFirstDirection();
                                           if(dir.HasValue)
                                           {
                                               piece.Mover.PivotPiece(Context.HexMap, dir.Value);    
                                           }
                                           else if(woodDir.HasValue)
                                           {
                                               piece.Mover.PivotPiece(Context.HexMap, woodDir.Value);
                                           }
                                           else if(hvDir.HasValue)
                                           {
                                               piece.Mover.PivotPiece(Context.HexMap, hvDir.Value);
                                           }

                                           piece.InBunker = true;

                                           if (!freeCost)
                                           {
                                               var cost = CohConstants.CostToEnterBunker;
                                               Context.OrderMode.PayCost(Context, cost);
                                           }

                                           // The voice cue plays whatever noUpdate is set to.
                                           CommandSubject.Voice(piece.PlayerName, "EnterStructure");

                                           if (!NoUpdate)
                                           {
                                               piece.Attacker.ClearTargets();
                                               piece.Attacker.ClearTargetsOnMap(Context.HexMap);
                                               if (ExecutingHandler != null)
                                               {
                                                   ExecutingHandler(Context);
                                               }
                                               new NextPlayer_Command().Execute();
                                           }
                                       });
        }
    }
}
