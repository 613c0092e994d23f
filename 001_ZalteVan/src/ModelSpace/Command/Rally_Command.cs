/*
 * Rallies damaged units with a two-dice roll against each unit's rally requirement. CanDo rejects
 * pieces that are undamaged, not a CohPiece, at distance zero from an enemy or sharing a hex with
 * one, in a group that has already moved, or unable to pay the cost. It accepts only when the
 * requirement lies strictly between zero and the infinite cost. Execution rolls for the given
 * piece, or for the whole active group when the piece belongs to it, adds bonuses and heals on
 * success. It then pays the cost once and may hand over the turn.
 */
#region

using System;
using System.Linq;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.StringStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Controllers;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.ModelSpace.Info;
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Map;

#endregion

namespace ZalteVan.ModelSpace.Command
{
    [Serializable]
    public class Rally_Command : ICommand
    {
        #region Delegates and Events

        public delegate void Executing(Context context);

        /// <summary>
        /// Static event shared by all instances, raised once for each piece that actually rolls.
        /// </summary>
        public static event Executing ExecutingHandler;

        #endregion

        /// <summary>
        /// Holds the text last written by CanDo for the piece it checked.
        /// </summary>
        public string FailMessage;

        /// <summary>
        /// freeCost skips both the cost check and the payment; endTurn passes play to the next
        /// player after all rolls.
        /// </summary>
        public Rally_Command(Random rand, Piece piece, bool freeCost, bool endTurn)
        {
            CanDo = () =>
            {
                if (piece == null)
                    return false;
                // A piece at full health, or any piece that is not a CohPiece, falls through to
                // the final false.
                if (piece.Hp() < piece.MaxHp())
                    if (piece is CohPiece)
                    {
                        // cannot rally in a hex with enemy units...
                        if (AI.Scripts.ScriptBase.GetPieceDistToEnemy(piece, Context.PieceManager) == 0f ||
                                Info.Info.IsEnemyHere(Context, Context.PlayerManager[piece.PlayerName], piece.MapPos))
                        {
                            FailMessage = String.Format(Properties.Resources.Rally_Command_Rally_Command__0___Units_in_hexes_with_enemies_cannot_rally, piece.GetName());
                            return false;
                        }

                        // in a group, cannot rally if you have moved with the group...
                        if (Context.IsGroupActivation())
                        {
                            if (Context.ActivePieces.Any(x => x.MovedWithGroupMoveThisActivation))
                            {
                                FailMessage = String.Format(Properties.Resources.Rally_Command_Rally_Command__0___Units_in_groups_cannot_rally_after_any_unit_in_the_group_moves, piece.GetName());
                                return false;
                            }
                        }

                        // can it pay the cost?
                        if (!freeCost)
                        {
                            int rallyCost = CohConstants.RallyCost;
                            if (!Context.OrderMode.CanPayCost(Context, rallyCost))
                            {
                                FailMessage = String.Format(Properties.Resources.Rally_Command_Rally_Command__0___Unit_cannot_pay_cost_to_rally, piece.GetName());
                                return false;
                            }
                        }

                        int rollReqd = GetRollReqd(piece);
                        // Only a requirement strictly between zero and CohConstants.InfiniteCost
                        // lets the rally go ahead; any other value falls through to false.
                        if (rollReqd > 0 && rollReqd < CohConstants.InfiniteCost)
                        {
                            FailMessage = String.Format(Properties.Resources.Rally_Command_Rally_Command__0___Unit_has_no_chance_to_rally, piece.GetName());
                            return true;
                        }
                    }
                return false;
            };
            Executor = () =>
            {

                // If the piece is in the active group, every group member gets a roll; the loop
                // walks an array copy of ActivePieces.
                foreach (Piece pc in Context.ActivePieces.Contains(piece) ? Context.ActivePieces.ToArray() : new[] { piece })
                {
                    var cPiece = pc as CohPiece;
                    if (cPiece != null && cPiece.Hp() < cPiece.MaxHp())
                    {
                        int rollReqd = GetRollReqd(pc);
                        // Each Next(6) gives 0 to 5, so the sum plus 2 is a two-dice roll from 2
                        // to 12.
                        int roll = rand.Next(6) + rand.Next(6) + 2;
                        var roll2 = roll;
                        // Each member is rechecked with its own command, so members next to
                        // enemies or unable to roll are skipped without stopping the others.
                        if (new Rally_Command(rand,pc,freeCost,endTurn).CanDo())
                        {
                            int capsBonus = Context.NextRollBonus;
                            roll2 += capsBonus;
                            // The CAPS bonus is consumed by the first piece that rolls; later
                            // group members get none.
                            Context.NextRollBonus = 0;
                            // Counts undamaged pieces of the same team in the same hex, not
                            // counting the rallying piece.
                            int stackingBonus = Context.PieceManager.GetPiecesOnTeam(pc.TeamName).
                                Count(p => p != pc && p.MapPos == pc.MapPos && p.IsUndamaged());
                            roll2 += stackingBonus;
                            // Terrain adds at most 1, whenever the hex has any positive defense
                            // modifier.
                            int terrain = CohAttacker.GetTotalDefenseModf(Context.HexMap, pc.MapPos)>0?1:0;
                            roll2 += terrain;
                            int qualityMod = cPiece.RallyBonus;
                            roll2 += qualityMod;
                            var bonusDesc = "";
                            if (capsBonus > 0) bonusDesc += String.Format(Properties.Resources.Rally_Command_Rally_Command____0__CAPS_Bonus, capsBonus);
                            if (stackingBonus > 0) bonusDesc += String.Format(Properties.Resources.Rally_Command_Rally_Command____0__Friendly_Units, stackingBonus);
                            if (terrain != 0) bonusDesc += String.Format(Properties.Resources.Rally_Command_Rally_Command____0__Terrain, terrain);
                            if (qualityMod != 0) bonusDesc += String.Format(Properties.Resources.Rally_Command_Rally_Command____0__Unit_Quality, qualityMod);
                            string rep;
                            // Example: a roll of 7 with a CAPS bonus of 1, two undamaged friends,
                            // defensive terrain and quality 0 gives 11. That rallies against a
                            // requirement of 9, while the report still shows the raw 7 with the
                            // bonus text.
                            if (roll2 >= rollReqd)
                            {
                                cPiece.HealDamage();
                                rep = String.Format(Properties.Resources.Rally_Command_Rally_Command__0__rallies_____1__2_____3__, cPiece.GetName(), roll, bonusDesc,
                                    rollReqd);
                                EmitterLibrary.RallySucceeds(Context.GameTime, pc.MapPos);
                                CommandSubject.Voice(Context.PlayerManager[cPiece.PlayerName], "RallySucceed");
                                FlyingTextManager.AddFloatFade(Context.GameTime, Properties.Resources.Rally_Command_Rally_Command_Rally_Success_, Color.Yellow, pc, new Vector2(-50, 0));
                                ReplayManager.Instance.AddState(Context.PieceManager, string.Format(Properties.Resources.Rally_Command_Rally_Command__0__rallies_, pc.UnitName.StripUnderscores()));
                                CommandSubject.Report(rep, ReportColors.RallyColor);
                            }
                            else
                            {
                                rep = String.Format(Properties.Resources.Rally_Command_Rally_Command__0__fails_to_rally_____1__2_____3__, cPiece.GetName(), roll, bonusDesc,
                                    rollReqd);
                                CommandSubject.Voice(Context.PlayerManager[cPiece.PlayerName], "RallyFail");
                                FlyingTextManager.AddFloatFade(Context.GameTime, Properties.Resources.Rally_Command_Rally_Command_Rally_Fails, Color.LightGray, pc, new Vector2(-50, 0));
                                ReplayManager.Instance.AddState(Context.PieceManager, string.Format(Properties.Resources.Rally_Command_Rally_Command__0__fails_to_rally_, pc.UnitName.StripUnderscores()));
                                CommandSubject.Report(rep);
                            }
                            pc.Hider.Unhide();
                            if (ExecutingHandler != null)
                                ExecutingHandler(Context);

                        }
                    }
                }

                // The cost is paid once for the whole group after the loop, whatever the rolls
                // were.
                if (!freeCost)
                {
                    int rallyCost = CohConstants.RallyCost;
                    Context.OrderMode.PayCostForGroup(Context, rallyCost);
                }

                if (endTurn) new NextPlayer_Command().Execute();
                return;
            };
        }

        public int GetRollReqd(Piece piece)
        {
            var cPiece = piece as CohPiece;
            // The piece must be a CohPiece; the callers here pass only pieces already checked as
            // CohPiece.
            return cPiece.GetRallyReq();
        }
    }
}
