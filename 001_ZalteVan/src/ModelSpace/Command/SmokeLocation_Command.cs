/*
 * A serializable command for a piece to fire smoke at a hex. Its permission check does three
 * things. For a CohPiece with a target, it checks range. It requires a finite cost from CalcCost.
 * It requires that the order mode can pay that cost. The executor fires smoke and pays the
 * attacker's attack cost for the group. It unhides the piece, reports and voices the shot, and
 * rebuilds movement and line of sight. It then clears targets, raises the static event, and passes
 * play with a NextPlayer command.
 */
using System;
using ZalteVan.Properties;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command

{
    [Serializable]
    public class SmokeLocation_Command : ICommand

    {
        public SmokeLocation_Command(Random rand, Piece piece, MapCoord? coord)
        {
            CanDo = new Permitter(() =>
                                      {
                                          float distToTarget;
                                          // With no target the range check is skipped, but
                                          // CalcCost still runs.
                                          if (coord != null)
                                          {
                                              distToTarget = MapCoord.Dist(piece.MapPos, (MapCoord) coord);
                                              var cohPiece = piece as CohPiece;
                                              if (cohPiece != null)
                                              {
                                                  // Both ends of the range are inclusive. With
                                                  // MinRange 1 and Range 4, distance 4 passes and
                                                  // distance 5 is refused.
                                                  if (!(cohPiece.MinRange <= distToTarget &&
                                                        distToTarget <= cohPiece.Range))
                                                      return false;
                                              }
                                          }
                                          // CalcCost calls FindTargets, so evaluating this check
                                          // also refreshes the piece's target list.
                                          int smokeCost = CalcCost(rand, piece, coord);
                                          if (smokeCost >= CohConstants.InfiniteCost)
                                              return false;
                                          // This checks the CalcCost value. The executor pays
                                          // GetAttackCost.
                                          if (!Context.OrderMode.CanPayCost(Context, smokeCost)) return false;
                                          return true;
                                      });
            Executor = new Invoker(() =>
                                       {
                                           // Without a target the executor does nothing: it
                                           // reports nothing, charges nothing and does not pass
                                           // the turn.
                                           if (coord == null)
                                               return;
                                           piece.Attacker.SmokeLocation(Context.GameTime, Context, (MapCoord) coord, rand);
                                           var attackCost = piece.Attacker.GetAttackCost();
                                           Context.OrderMode.PayCostForGroup(Context, attackCost);
                                           piece.Hider.Unhide();
                                           // Formats the localized report with the piece's name.
                                           string str = string.Format(Resources.SmokeLocation_Command_SmokeLocation_Command__0__fires_smoke_, piece.GetName());
                                           CommandSubject.Report(str);
                                           CommandSubject.Voice(Context.ActivePlayer, "FireSmoke");
                                           // Movement and line of sight are rebuilt, then both
                                           // target lists are cleared.
                                           Context.ClearMoveAndRebuildLOS(piece);
                                           piece.Attacker.ClearTargets();
                                           piece.Attacker.ClearTargetsOnMap(Context.HexMap);
                                           if (ExecutingHandler != null)
                                               ExecutingHandler(Context);
                                           // Hands play to the next player as the final step.
                                           new NextPlayer_Command().Execute();
                                       });
        }

        public delegate void Executing(Context context);

        public static event Executing ExecutingHandler;

        /// <summary>
        /// Returns InfiniteCost as the marker for "cannot smoke". Callers compare against it.
        /// </summary>
        public int CalcCost(Random rand, Piece piece, MapCoord? coord)
        {
            var cohPiece = piece as CohPiece;
            // A null piece, or one that is not a CohPiece, cannot fire smoke.
            if (piece == null || cohPiece == null) return CohConstants.InfiniteCost;
            int fireCost = cohPiece.SmokeFireCost;
            // A smoke fire cost of 0 means the piece has no smoke.
            if (fireCost == 0) return CohConstants.InfiniteCost;
            if (coord != null)
            {
                // Targets are found again before the check, so IsTarget sees the current board.
                piece.Attacker.FindTargets(Context);
                if (!piece.Attacker.IsTarget((MapCoord) coord))
                    return CohConstants.InfiniteCost;
                if (piece.Attacker.IsIndirectTargetOnly((MapCoord) coord)) // indirect fire cost
                {
                    // Indirect fire uses the larger of the two costs. Indirect 3 and smoke 2 gives
                    // 3.
                    fireCost = Math.Max(cohPiece.IndirectFireCost, cohPiece.SmokeFireCost);
                }
            }

            // A target outside the forward arc adds 1: a base of 2 becomes 3. With no target, the
            // plain smoke cost is returned.
            if (coord != null && !piece.InForwardArc((MapCoord) coord))
                    fireCost++;
            return fireCost;
        }
    }
}
