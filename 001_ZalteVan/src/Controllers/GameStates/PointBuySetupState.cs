/*
 * Runs a pre-battle point-buy phase in which each player with a positive point budget takes a turn
 * requisitioning units, within per-unit limits, and those units are then queued as scenario
 * reinforcements. SwitchTo picks the first eligible player, and RefreshButtons rebuilds both
 * button columns from UnitBuyDict. Select, unselect and done presses come back through
 * UserInterface events to handlers that change UnitBuyDict and redraw. Computer players are
 * handled in Update, which fills UnitBuyDict at random and then runs the same done handler. The
 * done handler adds reinforcements, including survivors of a prior campaign battle, then moves to
 * the next player or the next state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.Application;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Network;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.Keyboards;
using System.IO;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Campaign;
using ZalteVan.DORVADEX.Serializers;
using ZalteVan.DORVADEX.XNA;

namespace ZalteVan.Controllers.GameStates
{
    public class PointBuySetupState : GameSceneState
    {
        /// <summary>
        /// Pixel margins kept clear at the top and bottom; RefreshButtons uses them to size the
        /// button layout region and Draw uses them to place the two background panels.
        /// </summary>
        private const int TopMarginOfScreen = 200;
        private const int BottomMarginOfScreen = 200;
        /// <summary>
        /// Maps a piece master name to how many of it the active player has bought. It is recreated
        /// on each SwitchTo and cleared after each player's Done, and a key can hold zero.
        /// </summary>
        public Dictionary<string, int> UnitBuyDict;
        /// <summary>
        /// Static, so every instance reports purchase messages, warnings and AI-spy lines through
        /// the same subject.
        /// </summary>
        public static Subject PointBuySubject = new Subject();

        #region Fields

        /// <summary>
        /// Cached total shown by Draw; only the select and unselect handlers recompute it, so
        /// computer purchases do not update it.
        /// </summary>
        private float PointsSpent;
        private readonly UserInterface UserInterface;

        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Button delegates call UserInterface.PointBuySelect, PointBuyUnselect and PointBuyDone
        /// rather than the handlers below; these subscriptions are how those calls reach this
        /// state.
        /// </summary>
        public PointBuySetupState(global::ZalteVan.Controllers.GameScene.GameScene gameScene, Context context, Machine.GameSceneStateMachine machine, int nextState)
            : base(gameScene, context, machine, nextState)
        {
            UserInterface = gameScene.UserInterface;
            UserInterface.PointBuySelectHandler += UserInterface_PointBuySelect;
            UserInterface.PointBuyUnselectingHandler += UserInterface_PointBuyUnselect;
            UserInterface.PointBuyDoneingHandler += UserInterface_PointBuyDone;
        }

        #endregion // Contructors

        #region Base Overrides

        public override void Clear()
        {
            // UnitBuyDict stays null until the first SwitchTo that has point-buy data, so Clear
            // can run before it exists.
            if (UnitBuyDict != null)
            {
                UnitBuyDict.Clear();
            }
            PointsSpent = 0;
            base.Clear();
        }

        public override void SwitchTo()
        {
            // A scenario without point-buy data has no purchase phase, so control passes straight
            // on.
            if (Context.GameScene.Scenario.ScenarioPointBuyData == null)
            {
                this.SwitchToNextState();
            }
            else
            {
                UnitBuyDict = new Dictionary<string, int>();

                // Passing null makes the search start from the Germans rather than from a current
                // player.
                Context.ActivePlayer = this.NextPlayerWithPointBuy(null);
                // Null here means no player has a budget above zero, so there is nothing to buy.
                if (Context.ActivePlayer == null)
                {
                    SwitchToNextState();
                }
                else
                {
                    RefreshButtons();

                    // Resetting the keyboard bindings leaves only the PrintScreen screenshot
                    // action active during this phase.
                    KeyboardManager.Clear();
                    KeyboardManager.Add(new PressAction(Keys.PrintScreen, new SaveNextRenderToDisk_Command(GameScene)));

                    Context.RebuildLOS(null);

                    GameSceneStateMachine.StateSubject.Report("");
                }
            }
        }

        private void SwitchToNextState()
        {
            // NextStateWhenDone comes from the constructor's nextState argument through the base
            // class.
            ICommand nextSubState = Context.Machine.SwitchCommand(NextStateWhenDone);
            nextSubState.Execute();
        }

        /// <summary>
        /// Walks players starting from the Germans (null input) or the player after the given one,
        /// skipping any whose budget is zero or less. It returns null once GetNextPlayerOrEnd runs
        /// out; for example Germans with 0 points and Russians with 50 yields the Russians.
        /// </summary>
        private Player NextPlayerWithPointBuy(Player activePlayer)
        {
            Player curPlayer = activePlayer;
            do
            {
                curPlayer = curPlayer == null
                                ? GameScene.PlayerManager[PlayerName.Germans]
                                : GameScene.PlayerManager.GetNextPlayerOrEnd(curPlayer);
                if (curPlayer == null)
                {
                    return curPlayer;
                }
            } while (GetPointsForPlayer(curPlayer.Name) <= 0);

            return curPlayer;
        }

        public void RefreshButtons()
        {
            // Without a GraphicsDevice service no layout can be computed, so the old buttons are
            // left untouched.
            GraphicsDevice device = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            if (device == null)
            {
                return;
            }

            GameScene.Button4Manager.Clear();

            Button4 button4;
            // Available-units region below the top margin; on a 1280x720 viewport it starts at y
            // 200 and is 720 - 200 - 200 - 40 = 280 pixels high.
            Rectangle region = new Rectangle(0, PointBuySetupState.TopMarginOfScreen, device.Viewport.Width, device.Viewport.Height - PointBuySetupState.TopMarginOfScreen - PointBuySetupState.BottomMarginOfScreen - 40);
            // Buttons are 250x64, stacked vertically from (65, 215), and each Step moves to the
            // next slot.
            ButtonPos pos = new ButtonPos(250, 64, new Vector2(65, 215), ButtonPos.LayoutType.Vertical, region);
            foreach (string unit in PiecePrototype.GetListOfMasterNames())
            {
                Piece piece = PiecePrototype.GetPieceWithoutModel(unit);
                // The limit comes from the scenario for the piece's own side, and a button is made
                // only for the active player's pieces with a limit above zero.
                int pieceLimit = Context.GameScene.Scenario.ScenarioPointBuyData.PiecesAllowed(piece.PlayerName, piece.MasterName);
                if (piece.PlayerName == Context.ActivePlayer.Name && pieceLimit > 0)
                {
                    button4 = GameScene.Button4Manager.AddButton(piece.MugshotImage, pos, 0.25f);
                    // Local humans see limit, abbreviation and cost, for example "3 x abbr (12)",
                    // while others see only the readable name.
                    button4.ButtonTextToSide = Context.ActivePlayer.IsHumanAndLocal
                                                   ? String.Format("{0} x {1} ({2})", pieceLimit, piece.GetAbbr(), piece.PointCost)
                                                   : piece.ReadableMasterName;
                    // Copied into a local so the press delegate keeps this unit's name.
                    string masterName = unit;
                    button4.ButtonPressHandler += delegate
                    {
                        // Budget is checked before the limit; with 90 spent, a cost of 15 and a
                        // budget of 100, 105 exceeds 100 and the purchase is refused with a
                        // message.
                        float newTotalPointsSpent = CalcPointsSpent() + piece.PointCost;
                        if (newTotalPointsSpent > GetPointsForPlayer(Context.ActivePlayer.Name))
                        {
                            PointBuySubject.Report(Resources.PointBuySetupState_RefreshButtons_Not_enough_points_to_requisition_ + masterName);
                        }
                        else
                        {
                            // Blocks buying past the scenario limit once the count for this unit
                            // has reached it.
                            if (UnitBuyDict.ContainsKey(masterName) && UnitBuyDict[masterName] >= pieceLimit)
                            {
                                PointBuySubject.Report(String.Format(Resources.PointBuySetupState_RefreshButtons_You_cannot_requisition_more_than__0___1_, pieceLimit, piece.MasterName));
                            }
                            else
                            {
                                UserInterface.PointBuySelect(masterName);
                            }
                        }
                    };
                    // Ghosting marks the buttons as not for the viewer when the active player is
                    // not a local human.
                    if (!Context.ActivePlayer.IsHumanAndLocal)
                    {
                        button4.IsGhosted = true;
                    }
                    pos.Step();
                }
            }

            // The Done button appears only after at least one unit is bought, and the extra Step
            // before it leaves a gap below the unit list.
            int totalBought = UnitBuyDict.Values.Sum();
            if (totalBought > 0)
            {
                pos.Step();
                button4 = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", pos, 1f);
                button4.ButtonText = Resources.PointBuySetupState_RefreshButtons_Done;
                button4.ButtonPressHandler += delegate { UserInterface.PointBuyDone(null); };
                if (!Context.ActivePlayer.IsHumanAndLocal)
                {
                    button4.IsGhosted = true;
                }
                pos.Step();
            }

            // Units Purchased.
            if (Context.ActivePlayer.IsHumanAndLocal)
            {
                // The purchased list is a second column starting just right of screen centre,
                // matching the green panel drawn in Draw. Each button removes one unit of its
                // type.
                pos = new ButtonPos(250, 64, new Vector2(device.Viewport.Width / 2 + 40, 215), ButtonPos.LayoutType.Vertical, region);
                foreach (string unit in PiecePrototype.GetListOfMasterNames())
                {
                    if (UnitBuyDict.ContainsKey(unit) && UnitBuyDict[unit] > 0)
                    {
                        Piece piece = PiecePrototype.GetPieceWithoutModel(unit);
                        button4 = GameScene.Button4Manager.AddButton(piece.MugshotImage, pos, 0.25f);
                        button4.ButtonTextToSide = String.Format("{0} x {1}", UnitBuyDict[unit], piece.GetAbbr());
                        button4.ButtonPressHandler += delegate { UserInterface.PointBuyUnselect(piece.MasterName); };
                        pos.Step();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the active player's purchases and any campaign survivors as reinforcements, then
        /// hands over to the next player with points, or to the next state.
        /// </summary>
        private void UserInterface_PointBuyDone()
        {
            // Purchased units are "setup" in this region.
            string regionName = null;
            // The setup region name is used only if the scenario defines a region with that exact
            // name; otherwise reinforcements get a null RegionName.
            if (Context.ActivePlayer.Name == PlayerName.Germans)
            {
                if (GameScene.Scenario.RegionList.Any(x => x.Name == "GermanSetup"))
                {
                    regionName = "GermanSetup";
                }
            }
            if (Context.ActivePlayer.Name == PlayerName.Russians)
            {
                if (GameScene.Scenario.RegionList.Any(x => x.Name == "RussianSetup"))
                {
                    regionName = "RussianSetup";
                }
            }

            // Setup reinforcements.
            foreach (string unit in UnitBuyDict.Keys)
            {
                // Each unit bought becomes its own single-count reinforcement, so buying 3 of one
                // type adds 3 entries.
                for (int n = 0; n < UnitBuyDict[unit]; n++)
                {
                    Context.GameScene.Scenario.ReinforcementList.Add(new CohReinforcements(unit, 1, Context.ActivePlayer.Name, unit) { RegionName = regionName });
                }
            }
            // Emptied here so the next player starts with no purchases.
            UnitBuyDict.Clear();
            // Are we fighting in a campaign?
            if (!String.IsNullOrEmpty(GameScene.Scenario.GetPiecesFromCampaignName))
            {
                // Then add the units that survived the last battle of the campaign.
                var serializer = new BinarySerializer<CampaignResult>();
                // Reads the saved result as "<campaign name>.gameResult" inside the save-game
                // folder.
                string gameResultFileName = Path.Combine(AppPath.SaveGamePath, Context.GameScene.Scenario.GetPiecesFromCampaignName) + ".gameResult";
                var result = serializer.Read(gameResultFileName);
                // If no result is read, the player is told to play the earlier firefight first,
                // and no survivors are added, but the phase still goes on.
                if (result == null)
                {
                    System.Windows.Forms.MessageBox.Show(String.Format(Resources.PointBuySetupState_UserInterface_PointBuyDone_This_firefight_is_part_of_a_campaign___You_should_play_the_firefight_called___0___before_playing_this_firefight_, Context.GameScene.Scenario.GetPiecesFromCampaignName));
                }
                else
                {
                    foreach (Piece piece in result.PieceList)
                    {
                        // Only the active player's surviving pieces are added during that player's
                        // turn.
                        if (piece.PlayerName == Context.ActivePlayer.Name)
                        {
                            CohPiece cohPiece = piece as CohPiece;
                            PieceExperience experience = cohPiece.Experience;
                            // Gain Experience
                            float getExperienceProbability = 0.0f;
                            // Percent chances to gain experience; the greener the unit, the higher
                            // the chance. Elite stays at 0, so it never rolls a gain.
                            switch(experience)
                            {
                                case PieceExperience.Green:
                                    getExperienceProbability = 50;
                                    break;
                                case PieceExperience.Trained:
                                    getExperienceProbability = 40;
                                    break;
                                case PieceExperience.Regular:
                                    getExperienceProbability = 30;
                                    break;
                                case PieceExperience.Experienced:
                                    getExperienceProbability = 20;
                                    break;
                                case PieceExperience.Veteran:
                                    getExperienceProbability = 10;
                                    break;
                                case PieceExperience.Elite:
                                    break;
                            }

                            // Scenario may have difficulty setting that tells how easy or hard it is to gain campaign experience
                            getExperienceProbability *= GameScene.Scenario.CampaignGainExperienceFactor;
                            // Next(100) gives 0 to 99. For Regular (30) with a factor of 1.5 the
                            // threshold is 45, so rolls 0 to 44 succeed, a 45% chance, and a
                            // success adds one to the enum's underlying value.
                            if (DORVADEX.RandomNumbers.RandGen.Next(100) < getExperienceProbability)
                            {
                                // Get a little more experienced.
                                experience += 1;
                            }

                            // Survivors keep their unit name and carry the possibly raised
                            // experience into the new battle.
                            Context.GameScene.Scenario.ReinforcementList.Add(new CohReinforcements(piece.MasterName, 1, Context.ActivePlayer.Name, piece.UnitName) { RegionName = regionName, PieceExperience = experience });
                        }
                    }
                }
            }

            // Reached for both human and computer turns; a null result ends the phase.
            Context.ActivePlayer = NextPlayerWithPointBuy(Context.ActivePlayer);
            if (Context.ActivePlayer == null)
            {
                SwitchToNextState();
            }
            else
            {
                RefreshButtons();
            }
        }

        /// <summary>
        /// Takes one unit of the type off the purchase list. The unselect buttons exist only for
        /// counts above zero, and a name not yet in the dictionary is stored as zero.
        /// </summary>
        private void UserInterface_PointBuyUnselect(string masterName)
        {
            if (UnitBuyDict.ContainsKey(masterName))
            {
                UnitBuyDict[masterName] = UnitBuyDict[masterName] - 1;
                if (Context.ActivePlayer.IsHumanAndLocal)
                {
                    PointBuySubject.Report(Resources.PointBuySetupState_UserInterface_PointBuyUnselect_Unrequisition__ + masterName);
                }
            }
            else
            {
                UnitBuyDict[masterName] = 0;
            }
            RefreshButtons();
            // Recomputed after the buttons are rebuilt so Draw shows the new total.
            PointsSpent = CalcPointsSpent();
        }

        /// <summary>
        /// Adds one unit of the type without checking the limit or the budget; those checks happen
        /// in the button delegate before it calls UserInterface.PointBuySelect.
        /// </summary>
        private void UserInterface_PointBuySelect(string masterName)
        {
            if (UnitBuyDict.ContainsKey(masterName))
            {
                UnitBuyDict[masterName] = UnitBuyDict[masterName] + 1;
            }
            else
            {
                UnitBuyDict[masterName] = 1;
            }
            if (Context.ActivePlayer.IsHumanAndLocal)
            {
                PointBuySubject.Report(Resources.PointBuySetupState_UserInterface_PointBuySelect_Requisition__ + masterName);
            }
            RefreshButtons();
            PointsSpent = CalcPointsSpent();
        }

        /// <summary>
        /// Sums cost times count over the master-name list, so keys not in that list are ignored; 2
        /// units at 12 and 1 at 30 give 54.
        /// </summary>
        private float CalcPointsSpent()
        {
            // Tally Purchased.
            float tally = 0;
            foreach (string unit in PiecePrototype.GetListOfMasterNames())
            {
                if (UnitBuyDict.ContainsKey(unit) && UnitBuyDict[unit] > 0)
                {
                    var pc = PiecePrototype.GetPieceWithoutModel(unit);
                    float cost = pc.PointCost;
                    tally += cost * UnitBuyDict[unit];
                }
            }
            return tally;
        }

        /// <summary>
        /// A computer player buys and finishes within a single Update. The done handler moves
        /// ActivePlayer on, so the next frame sees the next player or the next state.
        /// </summary>
        public override void Update(GameTime gameTime, XnaInput input)
        {
            GameScene.ZalteVan.UserInterfaceReceiver.Update();

            QuakeCamera fpsCam = GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            var device = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;

            if (Context.ActivePlayer.IsComputer)
            {
                ComputerSpendPointBuy();
                UserInterface_PointBuyDone();
            }

            base.Update(gameTime, input);
            KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);
        }

        /// <summary>
        /// Buys one random unit per pass until nothing qualifies. Each pass rolls a 10% chance to
        /// allow pieces with no Attack or AttackVsArmor. Otherwise only such attackers count, and
        /// candidates must be under their limit and still affordable.
        /// </summary>
        private void ComputerSpendPointBuy()
        {
            List<string> unitsAvailableToBuy;
            while (true)
            {
                bool buyNonAttackers = DORVADEX.RandomNumbers.RandGen.Next(100) < 10;
                unitsAvailableToBuy = 
                    (from pc in PiecePrototype.GetListOfMasterNames()
                     select new { pc, piece = PiecePrototype.GetPieceWithoutModel(pc) } into both
                     select new { both, pieceLimit = Context.GameScene.Scenario.ScenarioPointBuyData.PiecesAllowed(Context.ActivePlayer.Name, both.piece.MasterName) } into onePlusLimit
                     select new { onePlusLimit, alreadyBought = UnitBuyDict.ContainsKey(onePlusLimit.both.pc) ? UnitBuyDict[onePlusLimit.both.pc] : 0 } into bothPlusLimit
                     where bothPlusLimit.alreadyBought < bothPlusLimit.onePlusLimit.pieceLimit
                     select new { bothPlusLimit, coh = bothPlusLimit.onePlusLimit.both.piece as CohPiece } into pieceRating

                     where buyNonAttackers || (pieceRating.coh != null && (pieceRating.coh.Attack > 0 || pieceRating.coh.AttackVsArmor > 0))

                     select new { pieceRating, newTotalPointsSpent = CalcPointsSpent() + pieceRating.bothPlusLimit.onePlusLimit.both.piece.PointCost } into newTot

                     where newTot.newTotalPointsSpent <= GetPointsForPlayer(Context.ActivePlayer.Name)

                     select newTot.pieceRating.bothPlusLimit.onePlusLimit.both.pc).ToList();

                // An empty list ends buying even on a pass whose roll excluded non-attackers that
                // would still fit the budget.
                if (unitsAvailableToBuy.Count == 0)
                {
                    return;
                }
                else
                {
                    // The chosen unit is counted just as a human select would count it, but no
                    // limit or budget check is repeated here because the query already applied
                    // both.
                    string s = unitsAvailableToBuy.GetSingleRandom(DORVADEX.RandomNumbers.RandGen.GetRandom());
                    if (UnitBuyDict.ContainsKey(s))
                    {
                        UnitBuyDict[s] = UnitBuyDict[s] + 1;
                    }
                    else
                    {
                        UnitBuyDict[s] = 1;
                    }
                    // With the AISpy god-mode flag on, each computer purchase is announced through
                    // the shared subject.
                    if (Application.GodMode.AISpy)
                    {
                        PointBuySubject.Report("!AISpy! " + "AI Buy: " + s);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the scene, then a white left panel and a green right panel behind the two button
        /// columns, then the buttons, headings and observer messages.
        /// </summary>
        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);

            // Safe zones
            spriteBatch.Begin();
            SimpleMsgBoxDrawer.Instance.Draw(spriteBatch, Color.White, new Vector2(0, PointBuySetupState.TopMarginOfScreen), new Vector2(device.Viewport.Width / 2 - 5, device.Viewport.Height - PointBuySetupState.TopMarginOfScreen));
            SimpleMsgBoxDrawer.Instance.Draw(spriteBatch, Color.Green, new Vector2(device.Viewport.Width / 2 + 5, PointBuySetupState.TopMarginOfScreen), new Vector2(device.Viewport.Width, device.Viewport.Height - PointBuySetupState.TopMarginOfScreen));
            spriteBatch.End();

            // Toolbar
            GameScene.Button4Manager.Draw(gameTime, spriteBatch, device);

            // Text
            spriteBatch.Begin();

            float yPos = 0+0;
            string overStr = String.Format(Resources.PointBuySetupState_Draw__0__REQUISITION_UNITS, Context.ActivePlayer.DisplayName);
            Vector2 size = FontManager.StencilLarge.MeasureString(overStr);
            // Title centred horizontally at the top; each line below starts at the previous line's
            // height.
            spriteBatch.DrawStringOutline(FontManager.StencilLarge, overStr, new Vector2((device.Viewport.Width - size.X) / 2, yPos), Color.AntiqueWhite);
            yPos += size.Y;

            // Reads as the points-spent label, then the cached spent total, then the player's
            // budget.
            overStr = String.Format("{0}{1} / {2}", Resources.PointBuySetupState_Draw_Points_Spent__, PointsSpent, GetPointsForPlayer(Context.ActivePlayer.Name));
            size = FontManager.MainMenuFont.MeasureString(overStr);
            spriteBatch.DrawStringOutline(FontManager.MainMenuFont, overStr, new Vector2((device.Viewport.Width - size.X) / 2, yPos), Color.AntiqueWhite);
            yPos += size.Y;

            overStr = Resources.PointBuySetupState_Draw_Units_Available;
            size = FontManager.MainMenuFont.MeasureString(overStr);
            // Column headings centred at one quarter and three quarters of the width, over the
            // available and requisitioned lists.
            spriteBatch.DrawStringOutline(FontManager.MainMenuFont, overStr, new Vector2(device.Viewport.Width / 4 - size.X / 2, yPos), Color.AntiqueWhite);
            overStr = Resources.PointBuySetupState_Draw_Units_Requisitioned;
            size = FontManager.MainMenuFont.MeasureString(overStr);
            spriteBatch.DrawStringOutline(FontManager.MainMenuFont, overStr, new Vector2(3 * device.Viewport.Width / 4 - size.X / 2, yPos), Color.AntiqueWhite);
            yPos += size.Y;

            spriteBatch.End();

            // Draw some observer's messages...
            GameScene.GameObserverManager.Draw(gameTime);
        }

        #endregion // Base Overrides

        #region Methods

        /// <summary>
        /// Depends on ScenarioPointBuyData, which SwitchTo has already confirmed is present before
        /// any code here calls this.
        /// </summary>
        private float GetPointsForPlayer(PlayerName player)
        {
            return GameScene.Scenario.ScenarioPointBuyData.GetPointsForPlayer(player);
        }

        #endregion // Methods

    }
}
