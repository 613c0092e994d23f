/*
 * Command that has a piece attack a map location: CanDo runs ordered checks and records why it
 * fails, and the executor resolves the attack, pays, clears targets, notifies listeners, records a
 * replay state and advances to the next player.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.StringStuff;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class AttackLocation_Command : ICommand
    {
        public delegate void Executing(Context context);

        /// <summary>
        /// Static, so every subscriber hears every attack from any instance; it is raised after the
        /// attack resolves and targets are cleared.
        /// </summary>
        public static event Executing ExecutingHandler;
        /// <summary>
        /// Set by subclasses to skip both the affordability check and the payment.
        /// </summary>
        protected bool IgnoreCost = false;
        /// <summary>
        /// Starts from the attacker's base cost, returns InfiniteCost for non-CohPiece pieces or
        /// non-targets, switches to IndirectFireCost for indirect-only targets, then adds one
        /// outside the forward arc; e.g. base 3 at a target behind the piece gives 4.
        /// </summary>
        public int CalcCost(GameTime gameTime, Piece piece, MapCoord? coord)
        {
            var cohPiece = piece as CohPiece;
            if (piece == null || cohPiece == null )
            {
                return CohConstants.InfiniteCost;
            }
            int cost = piece.Attacker.GetAttackCost();
            if (coord != null)
            {
                // Targets are refreshed before the target test so IsTarget reflects the current
                // board.
                piece.Attacker.FindTargets(Context);
                if (!piece.Attacker.IsTarget(coord.Value))
                {
                    return CohConstants.InfiniteCost;
                }
                if (piece.Attacker.IsIndirectTargetOnly(coord.Value))
                {
                    cost = cohPiece.IndirectFireCost;

                }
            }
            if (coord != null && !piece.InForwardArc(coord.Value) && coord.Value != piece.MapPos)
            {
                ++cost;
            }
            return cost;
        }

        /// <summary>
        /// Same arithmetic without the IsTarget rejection, so the executor gets a finite cost after
        /// CanDo has already accepted the target.
        /// </summary>
        public int CalcCostNoInfinite(GameTime gameTime, Piece piece, MapCoord? coord)
        {
            var cohPiece = piece as CohPiece;
            if (piece == null || cohPiece == null)
            {
                return CohConstants.InfiniteCost;
            }
            int cost = piece.Attacker.GetAttackCost();
            if (coord != null)
            {
                piece.Attacker.FindTargets(Context);
                if (piece.Attacker.IsIndirectTargetOnly(coord.Value))
                {
                    cost = cohPiece.IndirectFireCost;

                }
            }
            if (coord != null && !piece.InForwardArc(coord.Value) && coord.Value != piece.MapPos)
            {
                ++cost;
            }
            return cost;
        }

        /// <summary>
        /// Holds the reason for the most recent CanDo refusal; a non-CohPiece returns false without
        /// setting it.
        /// </summary>
        public string FailMessage;

        public AttackLocation_Command(Piece piece, MapCoord? coord)
        {
            // Checks run in a fixed order and the first failure wins: carried, group already
            // moved, out of range, unreachable cost, crippling damage, unaffordable.
            CanDo = delegate
                        {
                            var cohPiece = piece as CohPiece;
                            if( piece == null || cohPiece == null) return false;
                            if ( piece.Carrier.IsCarried()) 
                            { 
                                FailMessage = Resources.AttackLocation_Command_AttackLocation_Command_Loaded_Units_Cannot_Attack;
                                return false;
                            }
                            if ( Context.IsGroupActivation() )
                            {
                                if (Context.ActivePieces.Any(x=>x.MovedWithGroupMoveThisActivation))
                                {
                                    FailMessage = Resources.AttackLocation_Command_AttackLocation_Command_Groups_Cannot_Attack_After_Moving_Any_Units;
                                    return false;
                                }
                            }
                            if (coord != null && !piece.Attacker.IsInRange(coord.Value))
                            {
                                FailMessage = Resources.AttackLocation_Command_AttackLocation_Command_Target_Is_Out_Of_Range;
                                return false;
                            }
                            int actionCost = CalcCost(Context.GameTime, piece, coord);
                            
                            // Any infinite cost, including a non-target, is reported as no line of
                            // sight.
                            if (actionCost >= CohConstants.InfiniteCost)
                            {
                                FailMessage = Resources.AttackLocation_Command_AttackLocation_Command_No_Line_of_Sight_to_Target;
                                return false;
                            }
                            if (cohPiece.GetDamage() != null && cohPiece.GetDamage().FireCost >= CohConstants.InfiniteCost )
                            {
                                FailMessage = Resources.AttackLocation_Command_AttackLocation_Command_Damage_to_Attacker_Prevents_Attacker_From_Firing;
                                return false;
                            }
                            if (!IgnoreCost && !Context.OrderMode.CanPayCost(Context, actionCost))
                            {
                                FailMessage = Resources.AttackLocation_Command_AttackLocation_Command_Not_Enough_APs_to_Attack_Target;
                                return false;
                            }
                            return true;
                        };
            Invoker executor = delegate
                                   {
                                       // A null coordinate does nothing: no cost, no replay entry,
                                       // no turn change.
                                       if (coord == null) return;
                                       int cost = CalcCostNoInfinite(Context.GameTime, piece, coord);
                                       piece.Attacker.AttackLocation(Context.GameTime, Context, cost, coord.Value, RandGen.GetRandom());
                                       // Pays the same cost that was passed to the attack, charged
                                       // across the group.
                                       if( !IgnoreCost ) Context.OrderMode.PayCostForGroup(Context, cost);
                                       piece.Hider.Unhide();
                                       // Clears both the attacker's target list and the target
                                       // markings on the hex map.
                                       piece.Attacker.ClearTargets();
                                       piece.Attacker.ClearTargetsOnMap(Context.HexMap);
                                       if (ExecutingHandler != null) ExecutingHandler(Context);
                                       ReplayManager.Instance.AddState(Context.PieceManager, 
                                           string.Format(Resources.AttackLocation_Command_AttackLocation_Command__0__attacks_, piece.UnitName.StripUnderscores()));
                                       // Passing the turn comes last, after the replay state
                                       // captures the board.
                                       new NextPlayer_Command().Execute();
                                   };
            Executor = executor;
        }
    }
}
