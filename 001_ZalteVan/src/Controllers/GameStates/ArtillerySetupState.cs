/*
 * Runs the artillery planning phase of a turn. It walks the scenario's ArtilleryList and, for each
 * plan scheduled on the current turn, makes the plan's owner the active player, marks the allowed
 * target hexes and collects up to NumberOfStrikes hexes in HexMap.ArtillerySelection. Local humans
 * toggle hexes with right-click and finish with the Done button. Computer players pick hexes
 * through their AI inside Update, and non-local humans only get a wait cursor. PlanIndex is the
 * shared cursor into the list: SwitchTo resets it, NextPlanThisTurn advances it, and passing the
 * end switches the machine to ReinforcementSetup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.DORVADEX.Keyboards;

namespace ZalteVan.Controllers.GameStates
{
    public class ArtillerySetupState : GameSceneState
    {
        /// <summary>
        /// Index in Scenario.ArtilleryList of the plan being edited; -1 before the first advance,
        /// and at or past Count once every plan has been passed.
        /// </summary>
        int PlanIndex;
        /// <summary>
        /// Null when no plan is current, either before the first advance or after the last one;
        /// Update reacts to null by calling NextPlanThisTurn.
        /// </summary>
        ArtilleryScenarioData PlanData;
        /// <summary>
        /// Attack or Smoke; set from the plan's permissions in NextPlanThisTurn and flipped only by
        /// the toggle button in RefreshButtons.
        /// </summary>
        ArtilleryType TypeOfPlan;

        public ArtillerySetupState(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine, int nextState)
            : base(gameScene, context, machine, nextState)
        {
            // The subscription is made once, here, and each raise of this event advances to the
            // next plan for this turn.
            Controllers.Network.UserInterface.ArtilleryStrikeNextingHandler += UserInterface_ArtilleryStrikeNextingHandler;
        }

        void UserInterface_ArtilleryStrikeNextingHandler()
        {
            NextPlanThisTurn();
        }

        public override void SwitchTo()
        {
            // Builds the buttons before any plan is chosen; NextPlanThisTurn rebuilds them again
            // when it finds a plan, so the type toggle matches that plan.
            RefreshButtons();
            
            Context.RebuildLOS();
            // Player 0 is only a default; NextPlanThisTurn replaces it with the owner of the first
            // plan it finds.
            Context.ActivePlayer = GameScene.PlayerManager[0];

            // Starting at -1 makes the increment at the top of NextPlanThisTurn land on index 0.
            PlanIndex = -1;
            NextPlanThisTurn();

            // Drops every key binding from the previous state, leaving only PrintScreen to save
            // the next render.
            KeyboardManager.Clear();
            KeyboardManager.Add(new PressAction(Keys.PrintScreen, new SaveNextRenderToDisk_Command(GameScene)));

            Controllers.GameStates.Machine.GameSceneStateMachine.StateSubject.Report("");
            CursorStuff.CursorManager.Instance.ClearAll();
        }

        /// <summary>
        /// Clears and rebuilds all buttons from scratch. Plan buttons stack down from (5,325), 30
        /// px apart. For an Attack plan with CanSmoke, the smoke toggle sits at y=325 and Done at
        /// y=355; with no toggle, Done takes y=325.
        /// </summary>
        private void RefreshButtons()
        {
            Button4 b;
            GameScene.Button4Manager.Clear();
            #region plan
            Vector2 p = new Vector2(5, 325);
            Vector2 YStep = new Vector2(0,   30);

            // make button selects
            if (PlanData != null)
            {
                // The toggle is offered only when the plan also permits the other type, so a plan
                // limited to one type gets no toggle.
                if (TypeOfPlan==ArtilleryType.Attack && PlanData.CanSmoke)
                {
                    b = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", p, 1);
                    b.ButtonText = Properties.Resources.ArtillerySetupState_RefreshButtons_Plan_Artillery_Smoke;
                    b.ButtonPressHandler += delegate(DORVADEX.Buttons.ButtonPressData data)
                    {
                        TypeOfPlan = ArtilleryType.Smoke;
                        RefreshButtons();
                    };
                    p += YStep;
                }
                else if (TypeOfPlan == ArtilleryType.Smoke && PlanData.CanAttack)
                {
                    b = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", p, 1);
                    b.ButtonText = Properties.Resources.ArtillerySetupState_RefreshButtons_Plan_Artillery_Attack;
                    b.ButtonPressHandler += delegate(DORVADEX.Buttons.ButtonPressData data)
                    {
                        TypeOfPlan = ArtilleryType.Attack;
                        RefreshButtons();
                    };
                    p += YStep;
                }
            }

            b = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", p, 1);
            b.ButtonText = Properties.Resources.ArtillerySetupState_RefreshButtons_Done_Planning;
            // The Done button exists even when PlanData is null, so the handler checks PlanIndex
            // against the list bounds before issuing a command.
            b.ButtonPressHandler += delegate(DORVADEX.Buttons.ButtonPressData data)
            {
                // create request to issue command
                if (PlanIndex >= 0 && PlanIndex < Context.GameScene.Scenario.ArtilleryList.Count)
                {
                    // PlanData is reread from the list at press time, so the command uses the
                    // entry at the current PlanIndex.
                    PlanData = Context.GameScene.Scenario.ArtilleryList[PlanIndex];
                    // Turns the hexes currently in ArtillerySelection into strikes of the chosen
                    // type for the active player, passing the plan's ChanceOfDelay.
                    new GetArtilleryStrikesFromMap_Command(Context.HexMap.ArtillerySelection, TypeOfPlan, PlanData, (PlayerName)Context.ActivePlayer, PlanData.ChanceOfDelay).Execute();
                }

                // then next plan
                GameScene.UserInterface.NextArtilleryPlan(null);
                RefreshButtons();
            };

            p += YStep;
            #endregion

            #region Map Show
            // manage player stuff
            GraphicsDevice device = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;

            #region advance button
            // Map-toggle column at the right edge, starting at y=170. On a 1280x720 viewport x is
            // 1180 and the region is 100 wide and 320 tall; GroupStepLeftOrUp makes any overflow
            // column open to the left.
            Vector2 v = new Vector2(device.Viewport.Width - 100, 170);
            ButtonPos pos = new ButtonPos(50, 50, v, ButtonPos.LayoutType.Vertical, new Rectangle(device.Viewport.Width - 100, 170, 100, device.Viewport.Height - 400));
            pos.GroupStepLeftOrUp = true;

            b = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\ShowMap", pos, 1);
            b.TooltipText = Properties.Resources.PlayerInputState_RefreshGameButtons_Display_Firefight_Map;
            b.ButtonPressHandler += delegate(ButtonPressData a) { ShouldDrawIntroMap = !ShouldDrawIntroMap; };
            pos.Step();
            #endregion
            #endregion
        }

        /// <summary>
        /// Loops forward from PlanIndex, skipping plans whose PlanOnTurn is not the current turn.
        /// With PlanOnTurn values 1, 2, 1 on turn 1 and PlanIndex at 0, the loop passes index 1 and
        /// stops at 2. Running off the end clears the invalid hexes and the selection, switches to
        /// ReinforcementSetup and leaves PlanData null.
        /// </summary>
        private void NextPlanThisTurn()
        {
            while (true)
            {
                PlanIndex++;
                if (PlanIndex >= Context.GameScene.Scenario.ArtilleryList.Count)
                {
                    // ok, start shooting!
                    Context.GameScene.LineOfSight.InvalidHexes.Clear();
                    Context.HexMap.ArtillerySelection.Clear();
                    Context.Machine.SwitchCommand((int)CohMachineFactory.States.ReinforcementSetup).Execute();
                    PlanData = null;
                    return;
                }

                PlanData = Context.GameScene.Scenario.ArtilleryList[PlanIndex];
                if (PlanData.PlanOnTurn != Context.TurnNumber)
                    continue;

                // The plan's owner becomes the active player before the target area is built,
                // because both the region and the LOS rebuild below depend on that player.
                Context.ActivePlayer = GameScene.PlayerManager[PlanData.PlayerName];
                // Clears hexes left over from the previous plan so the strike count starts at
                // zero.
                Context.HexMap.ArtillerySelection.Clear();

                MapSelect rnf = BuildRegionForAllReinforcements();
                Context.RebuildLOS(Context.ActiveTeam);
                // Applies the region's "ArtilleryStrikes" placement script with the
                // enemy-reinforcement area as an extra list.
                PlanData.Region.ApplyRnfPlacementScript(Context, null, "ArtilleryStrikes", new List<MapSelect>() { rnf });

                // Defaults to Attack when the plan allows it, otherwise Smoke.
                TypeOfPlan = PlanData.CanAttack ? ArtilleryType.Attack : ArtilleryType.Smoke;
                RefreshButtons();
                break;
            }
        }

        /// <summary>
        /// Collects the placement hexes of every reinforcement arriving this turn for a player who
        /// is an enemy of the active player, all read with the active player's default
        /// reinforcement script. The union is shaded orange as an extra list.
        /// </summary>
        private MapSelect BuildRegionForAllReinforcements()
        {
            string script = GameScene.Scenario.GetDefaultReinforcementScriptFilename((PlayerName)Context.ActivePlayer);

            MapSelect select = new MapSelect(GameScene.HexMap);
            select.TextureShadeColorForExtraList = Color.Orange;

            foreach (CohReinforcements cohReinforcements in GameScene.Scenario.ReinforcementList)
            {
                if (cohReinforcements.ForTurn != Context.TurnNumber)
                    continue;
                if (!GameScene.PlayerManager.AreEnemies(Context.ActivePlayer, GameScene.PlayerManager[cohReinforcements.PlayerName]))
                    continue;

                MapSelect mapSelect = cohReinforcements.Region.RnfPlacementScriptToMapSelect(Context, script);
                foreach (MapCoord mapCoord in mapSelect)
                    select.Select(mapCoord);
            }

            return select;
        }

        public override void Update(GameTime gameTime, XnaInput input)
        {
            GameScene.ZalteVan.UserInterfaceReceiver.Update();
            TimeSpan? leftClickElapsedTime;
            TimeSpan? rightClickElapsedTime;
            // Fills the click timings used by the right-click test further down.
            UpdateDetermineClicks(gameTime, input, out leftClickElapsedTime, out rightClickElapsedTime);

            QuakeCamera fpsCam = GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            GraphicsDevice device = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            base.Update(gameTime, input);

            UpdateTooltips(input, device, fpsCam);

            // Null here means no plan is current, so the call either finds the next plan or ends
            // the phase.
            if (PlanData == null)
            {
                NextPlanThisTurn();
                return;
            }

            // Re-asserts the plan owner as active player in case something else changed it during
            // the frame.
            if ((PlayerName)Context.ActivePlayer != PlanData.PlayerName)
            {
                Context.ActivePlayer = GameScene.PlayerManager[PlanData.PlayerName];
            }

            // The computer picks at most one hex per frame, so a plan with three strikes takes at
            // least three updates.
            if (Context.ActivePlayer.IsComputer)
            {
                MapCoord? a;
                if (TypeOfPlan==ArtilleryType.Attack)
                    a = Context.ActivePlayer.AI.PickArtilleryStrike(Context);
                else if (TypeOfPlan==ArtilleryType.Smoke)
                    a = Context.ActivePlayer.AI.PickArtilleryStrikeSmoking(Context);
                else
                {
                    throw new ApplicationException("undeveloped artillery type error");
                }


                if (a.HasValue)
                {
                    // A new hex is added only while under the strike limit; an already selected
                    // hex is toggled off.
                    if ((Context.HexMap.ArtillerySelection.Count < PlanData.NumberOfStrikes) || Context.HexMap.ArtillerySelection.IsSelected(a.Value))
                        Context.HexMap.ArtillerySelection.Toggle(a.Value);
                }

                // Once the limit is reached, the strikes are issued at once and the next plan is
                // loaded.
                if (Context.HexMap.ArtillerySelection.Count >= PlanData.NumberOfStrikes)
                {
                    new GetArtilleryStrikesFromMap_Command(Context.HexMap.ArtillerySelection, TypeOfPlan, PlanData, (PlayerName)Context.ActivePlayer, PlanData.ChanceOfDelay).Execute();
                    NextPlanThisTurn();
                }

                CursorStuff.CursorManager.Instance.Wait = true;
                return;
            }

            // Remote players' choices are not gathered here; the local player only sees a wait
            // cursor.
            if (Context.ActivePlayer.IsNonLocalHuman)
            {
                CursorStuff.CursorManager.Instance.Wait = true;
                return;
            }

            CursorStuff.CursorManager.Instance.Wait = false;
            KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);
            // A button press consumes this frame's input, so a click on a button does not also
            // toggle a hex.
            if (GameScene.Button4Manager.WasButtonPressedThisUpdate)
            {
                return;
            }
            else if (DidWeRightClick(rightClickElapsedTime))
            {
                // A hex can be toggled only if it is not in InvalidHexes and lies inside the map,
                // and only if there is room for one more strike or the hex is already selected,
                // which allows deselecting at the limit.
                if (!Context.GameScene.LineOfSight.InvalidHexes.Contains(GameScene.Terrain.PointerMapCoord) &&
                    Context.GameScene.HexMap.IsWithinMapLimits(GameScene.Terrain.PointerMapCoord) &&
                    ((Context.HexMap.ArtillerySelection.Count < PlanData.NumberOfStrikes) ||
                     Context.HexMap.ArtillerySelection.IsSelected(GameScene.Terrain.PointerMapCoord)))
                {
                    Context.HexMap.ArtillerySelection.Toggle(GameScene.Terrain.PointerMapCoord);

                    return;
                }
            }
            else
            {
                {
                    // Repeats the right-click conditions to show hover feedback: a select cursor
                    // where a click would toggle, an invalid cursor otherwise.
                    if (!Context.GameScene.LineOfSight.InvalidHexes.Contains(GameScene.Terrain.PointerMapCoord) &&
                    Context.GameScene.HexMap.IsWithinMapLimits(GameScene.Terrain.PointerMapCoord) &&
                        ((Context.HexMap.ArtillerySelection.Count < PlanData.NumberOfStrikes) ||
                         Context.HexMap.ArtillerySelection.IsSelected(GameScene.Terrain.PointerMapCoord)))
                    {
                        CursorStuff.CursorManager.Instance.Select = true;
                        CursorStuff.CursorManager.Instance.Invalid = false;
                        return;
                    }
                }
                CursorStuff.CursorManager.Instance.Select = false;
                CursorStuff.CursorManager.Instance.Invalid = true;
            }
        }

        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);

            #region local draw interface
            DrawLocalPlayerInterface(gameTime, spriteBatch, device, false, null);
            #endregion

            #region context info
            spriteBatch.Begin();
            float y = 5;
            string s = Properties.Resources.ArtillerySetupState_Draw_Plan_Artillery_Strikes;
            Vector2 v = FontManager.StencilLarge.MeasureString(s);
            spriteBatch.DrawStringOutline(FontManager.StencilLarge, s, new Vector2((device.Viewport.Width - v.X)/2, y), Color.AntiqueWhite);
            y += v.Y;
            if (Context.ActivePlayer != null)
            {
                // Background panel behind the player symbol and plan details, drawn only when
                // there is an active player.
                SimpleMsgBoxDrawer.Instance.Draw(spriteBatch, new Color(Color.White, 0.8f), new Vector2(0, 0), new Vector2(450, 350));

                y += 30;
                Context.ActivePlayer.DrawSymbol(true, spriteBatch, new Vector2(5, 5));
                y += 30;
                if (PlanData != null)
                {
                    // Shows selected versus allowed strikes, such as "2/3".
                    spriteBatch.DrawStringOutline(FontManager.StencilMedium, string.Format("{0}{1}/{2}", Properties.Resources.ArtillerySetupState_Draw_Number_of_Strikes__, Context.HexMap.ArtillerySelection.Count, PlanData.NumberOfStrikes), new Vector2(25, y), Color.White);
                    y += 25;
                    spriteBatch.DrawStringOutline(FontManager.StencilMedium, string.Format("{0}{1}", Properties.Resources.ArtillerySetupState_Draw_Planned_For_Turn_Number__, PlanData.PlanForTurn), new Vector2(25, y), Color.White);
                    y += 25;
                    spriteBatch.DrawStringOutline(FontManager.StencilMedium, string.Format("{0}{1}", Properties.Resources.ArtillerySetupState_Draw_Strike_Strength___, PlanData.StrikeStrength), new Vector2(25, y), Color.White);
                    y += 25;
                    spriteBatch.DrawStringOutline(FontManager.StencilMedium, string.Format("{0}{1}%", Properties.Resources.ArtillerySetupState_Draw_Chance_of_Delay__, PlanData.ChanceOfDelay), new Vector2(25, y), Color.White);
                    y += 25;
                    switch (TypeOfPlan)
                    {
                        case ArtilleryType.Smoke:
                            spriteBatch.DrawStringOutline(FontManager.StencilMedium, Properties.Resources.ArtillerySetupState_Draw_Type__Smoke, new Vector2(25, y), Color.White);
                            break;
                        case ArtilleryType.Attack:
                            spriteBatch.DrawStringOutline(FontManager.StencilMedium, Properties.Resources.ArtillerySetupState_Draw_Type__Attack, new Vector2(25, y), Color.White);
                            break;
                    }
                    y += 25;
                }
            }
            spriteBatch.End();
            #endregion

            GameScene.GameObserverManager.Draw(gameTime);
        }
    }
}
