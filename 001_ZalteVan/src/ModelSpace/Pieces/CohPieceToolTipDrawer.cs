/*
 * Builds a piece's tooltip by reporting one line at a time to the Subject, in a fixed order. The
 * order is owner and name, then, for a CohPiece visible to humans, damage, AP costs, fire
 * strength, defense, immobilization, reckless movement and remaining APs. In AI-spy or editor mode
 * the piece's scripts follow. Any other piece, or one that is not visible, gets only the header
 * line.
 */
using Microsoft.Xna.Framework.Input;
using ZalteVan.Application;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Pieces
{
    internal class CohPieceToolTipDrawer : IToolTipDrawer
    {
        #region Implemented Interfaces

        #region IToolTipDrawer

        public void Update(GameScene gameScene, Piece piece, Subject subject, PlayerManager playerManager, TeamName activeTeam)
        {
            // The header uses the scene's player manager, while the AP check below uses the
            // playerManager argument. A piece whose owner isn't found gets no header line.
            if (gameScene.PlayerManager[piece.PlayerName] != null)
            {
                subject.Report(string.Format("{0} {1}", gameScene.PlayerManager[piece.PlayerName].Adjective, piece.GetName()));
            }

            var cohPiece = piece as CohPiece;
            if (cohPiece != null && cohPiece.HumanVisible)
            {
                // Damage
                if (cohPiece.GetDamage() != null)
                {
                    // Hidden damage is spelled out only for pieces of the active team; pieces of
                    // other teams show it as undisclosed.
                    if (cohPiece.HiddenDamage && piece.TeamName != activeTeam)
                    {
                        subject.Report(Resources.CohPieceToolTipDrawer_Update_Damage__Undisclosed);
                    }
                    else
                    {
                        subject.Report(Resources.CohPieceToolTipDrawer_Update_Damage__ + cohPiece.GetDamage().Name);
                    }
                }

                // Costs
                subject.Report(string.Format(Resources.CohPieceToolTipDrawer_Update_Move_Cost___0__APs, cohPiece.MoveCost));
                // The fire strengths below use the format +#;-#;+0, which always shows a sign: 3
                // gives +3, -2 gives -2 and 0 gives +0.
                subject.Report(string.Format(Resources.CohPieceToolTipDrawer_Update_Fire_Cost___0__APs, cohPiece.FireCost));

                // Strength
                subject.Report(string.Format(Resources.CohPieceToolTipDrawer_Update_Fire_Strength___0__vs_Unarmored____2__vs_Armor, cohPiece.Attack.ToString("+#;-#;+0"), cohPiece.AttackVsArmor.ToString("+#;-#;+0")));

                // Defense
                subject.Report(string.Format(Resources.CohPieceToolTipDrawer_Update_Defense___0__Front____1__Flank, cohPiece.FrontDefense, cohPiece.FlankDefense));

                // Immobilized turns
                if (cohPiece.ImmobilizedTurns > 0)
                {
                    subject.Report(string.Format(Resources.CohPieceToolTipDrawer_Update_Immobilized___0__turns, cohPiece.ImmobilizedTurns));
                }

                // Reckless movement is reported only while the cautious movement rule is enabled.
                if (cohPiece.MovedUncautiously && gameScene.OptionManager.CautiousMovementRule)
                {
                    subject.Report(Resources.CohPieceToolTipDrawer_Update_Moved_Recklessly);
                }

                // Remaining APs.
                // Only for human *and local* player 
                // - ie. *not network remote*
                if (playerManager[cohPiece.PlayerName].IsHuman && playerManager[cohPiece.PlayerName].IsLocal)
                {
                    subject.Report(Resources.CohPieceToolTipDrawer_Update_APs_Remaining__ + cohPiece.Mover.GetAPs());
                }

                // The section is separated by a blank line. A script list filename takes
                // precedence over listing the inline script ids, each prefixed with *. Scripts
                // registered under the piece's name in the scene's PieceScriptManager are listed
                // after either.
                if (GodMode.AISpy || GodMode.Editor)
                {
                    subject.Report("");

                    if (!string.IsNullOrEmpty(cohPiece.ScriptListFilename))
                    {
                        subject.Report(string.Format("[{0}]", cohPiece.ScriptListFilename));
                    }
                    else if (cohPiece.ScriptList != null)
                    {
                        foreach (var info in cohPiece.ScriptList.List)
                        {
                            subject.Report("*" + info.Id);
                        }
                    }

                    // Looked up by piece name; nothing more is reported when this returns null.
                    var list = gameScene.PieceScriptManager[cohPiece.GetName()];

                    if (list != null)
                    {
                        foreach (var info in list.List)
                        {
                            subject.Report(info.Id.ToString());
                        }
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
