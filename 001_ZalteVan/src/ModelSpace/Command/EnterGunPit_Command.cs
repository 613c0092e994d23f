/*
 * Puts a gun piece into the gun pit on its current hex. The CanDo check requires a non-null piece
 * that is not already in something and is a gun, standing on a hex with a positive gun-pit count.
 * Unless the entry is free, the player must also be able to pay CohConstants.CostToEnterGunPit.
 * The executor sets the flag, plays a voice cue and pays the cost. Unless the command was built
 * with noUpdate, it then clears the piece's targets, raises the static ExecutingHandler event and
 * passes the turn through NextPlayer_Command.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class EnterGunPit_Command : ICommand
    {
        public delegate void Executing(Context context);

        /// <summary>
        /// Static, so subscribers hear executions from every instance; it is raised only when
        /// NoUpdate is false.
        /// </summary>
        public static event Executing ExecutingHandler;

        /// <summary>
        /// When true, the executor only sets the flag and pays, skipping target clearing, the event
        /// and the player change.
        /// </summary>
        private readonly bool NoUpdate;

        public EnterGunPit_Command(Piece piece, bool freeCost)
            : this(piece, freeCost, false)
        {
        }

        /// <summary>
        /// Both lambdas capture piece and freeCost, so the check and the action work on the values
        /// given here.
        /// </summary>
        public EnterGunPit_Command(Piece piece, bool freeCost, bool noUpdate)
        {
            NoUpdate = noUpdate;
            CanDo = new Permitter(() =>
                                      {
                                          if (piece == null)
                                          {
                                              return false;
                                          }
                                          if (piece.InSomething)
                                          {
                                              return false;
                                          }
                                          if (!piece.IsGun)
                                          {
                                              return false;
                                          }
                                          if (!freeCost)
                                          {
                                              int cost = CohConstants.CostToEnterGunPit;
                                              if (!Context.OrderMode.CanPayCost(Context, cost))
                                              {
                                                  return false;
                                              }
                                          }
                                          // A count of zero or below rejects the command, so the
                                          // hex must carry at least one GunPit property.
                                          if (Context.HexMap.GetPropNumber(piece.MapPos, HexProperty.Types.GunPit) <= 0)
                                          {
                                              return false;
                                          }
                                          return true;
                                      });
            // The executor repeats only the null and InSomething checks; gun type, affordability
            // and pit presence are not checked again here.
            Executor = new Invoker(() =>
                                       {
                                           if (piece == null)
                                           {
                                               return;
                                           }
                                           if (piece.InSomething)
                                           {
                                               return;
                                           }
                                           piece.InGunPit = true;
                                           CommandSubject.Voice(piece.PlayerName, "EnterStructure");
                                           if (!freeCost)
                                           {
                                               int cost = CohConstants.CostToEnterGunPit;
                                               // The cost is paid after the flag is set, and only
                                               // when the entry is not free.
                                               Context.OrderMode.PayCost(Context, cost);
                                           }
                                           if (!NoUpdate)
                                           {
                                               // Targets are cleared on both the attacker and the
                                               // hex map.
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
