/*
 * Runs the local player's input phase of the hex wargame scene. Each frame, Update drops out early
 * whenever the local human may not act: during chat, tips, modal gizmos, the post-attack delay,
 * camera flybys, AI work or a remote player's turn. Otherwise it hands mouse work to the nested
 * PlayerInputStateProcessor according to InputMode. Refresh rebuilds the whole Button4 layout from
 * the current Context, and many command events subscribed in the constructor trigger it, so
 * buttons follow every executed command. Draw layers the turn clock, dot paths, centered prompts,
 * chat box and move-count number over the base scene.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using ZalteVan.Application;
using ZalteVan.Application.OptionsForms;
using ZalteVan.Controllers.CursorStuff;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Network;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Reports;
using ZalteVan.Help;

using ZalteVan.ModelSpace.AI.Scripts.Interfaces_and_Managers;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.History;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.Keyboards;
using ZalteVan.DORVADEX.XNA;
using ZalteVan.DORVADEX.XNA.Printing;
using NetworkGame;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Application = System.Windows.Application;
using KeyboardState = Microsoft.Xna.Framework.Input.KeyboardState;

namespace ZalteVan.Controllers.GameStates.PlayerInput
{
    public class PlayerInputState : GameSceneState
    {
        /// <summary>
        /// Count of FacingArrows_NN decals that DoGroundMouseover clears before adding one, so
        /// names FacingArrows_01 through FacingArrows_36 are wiped; an arrow whose built index fell
        /// outside this count would not be cleared by those loops.
        /// </summary>
        public const int NoFacingArrows = 36;

        /// <summary>
        /// Static, so every instance reports through the same subject; used for player-facing
        /// refusals such as deselecting during a bonus move and for autosave failure messages.
        /// </summary>
        public static readonly Subject ReportSubject = new Subject();

        /// <summary>
        /// Owns mouse handling, dot paths and mouseover memory; it holds a back reference to this
        /// state and reads and writes its InputMode, PerformingBonusMove, MoveDecalAt and
        /// MovesLeftForDecal.
        /// </summary>
        private readonly PlayerInputStateProcessor Processor;

        /// <summary>
        /// Clock strip pieces used by DrawTime and also by RefreshRnfAndStrikes, which repeats the
        /// same width arithmetic so reinforcement and artillery buttons sit over the drawn turn
        /// segments.
        /// </summary>
        private readonly Texture2D EmptyTimeTexture;
        private readonly Texture2D FullTimeTexture;
        private readonly Texture2D ClockEndLeft;
        private readonly Texture2D ClockEndRight;
        /// <summary>
        /// Icons placed on clock segments for turns where artillery is planned and turns where
        /// strikes land.
        /// </summary>
        private readonly Texture2D ArtilleryPlanTexture;
        private readonly Texture2D ArtilleryStrikeTexture;
        /// <summary>
        /// Overlays laid on the officer portrait button, the second one while the mouse is over it.
        /// </summary>
        private readonly Texture2D OfficerFrame;
        private readonly Texture2D OfficerFrameMouseover;

        /// <summary>
        /// Runs the computer player's turn; PerformingAICommands starts it each update while a
        /// computer is active, and StopAIThread aborts it when an end-of-turn command executes.
        /// </summary>
        private readonly AIThread AIThread = new AIThread();
        /// <summary>
        /// Holds back player actions for a configurable real-time delay after an attack or rally;
        /// Update checks it after tooltips but before any click is processed.
        /// </summary>
        private readonly TimeoutManager Timeout = new TimeoutManager();

        private readonly UserInterface UserInterface;

        /// <summary>
        /// Current mouse mode. Firing, Smoking and Loading are entered from buttons or keys and
        /// fall back to Normal after one qualifying click, while Chatting makes Update return right
        /// after chat handling.
        /// </summary>
        private InputModes InputMode;
        /// <summary>
        /// Text typed in Chatting mode; reset to empty when chat opens, is cancelled with Escape or
        /// is sent.
        /// </summary>
        private string ChatString;
        /// <summary>
        /// Built in SwitchTo from the report font and used by BuildTooltipList to wrap tile
        /// tooltips, so it is null before the first SwitchTo.
        /// </summary>
        private IFontMeasurer Measurer;
        /// <summary>
        /// Set in SwitchTo; when not null, Draw shows this player's panel every frame and tells it
        /// whether it is the active player, otherwise the active player's panel is drawn.
        /// </summary>
        private Player OnlyHuman;
        /// <summary>
        /// Set in SwitchTo; when not null and GodMode.AISpy is on, Draw prints this player's CAP
        /// count.
        /// </summary>
        private Player OnlyComputer;
        /// <summary>
        /// Ctrl state seen in the previous Update, so move costs are rebuilt only on the frame the
        /// cautious flag flips rather than every frame.
        /// </summary>
        private bool LastCautiously;
        /// <summary>
        /// Written by the turn setup event and consumed at the start of the next Update, which
        /// makes that player active, rebuilds line of sight, autosaves after turn 1 and resets it
        /// to null.
        /// </summary>
        private PlayerName? InitiativeWinner;

        /// <summary>
        /// Cached terrain lines for the hex under the pointer, drawn by DrawBottomReports; rebuilt
        /// only when TerrainTooltipCoord no longer matches the pointer hex.
        /// </summary>
        private readonly List<string> TerrainTooltipList = new List<string>();
        private MapCoord TerrainTooltipCoord;

        private readonly Texture2D ChatBoxTexture;
        private Texture2D CapsTexture;
        /// <summary>
        /// Set by SwitchTo so the first Update after entering the state only rebuilds the buttons
        /// and returns, skipping all input for that frame.
        /// </summary>
        private bool RefreshOnUpdate;
        private readonly Color TextColor = new Color(160, 160, 160);
        /// <summary>
        /// Command bound to the L key in SwitchTo; one instance is reused for every press.
        /// </summary>
        private ICommand TestLosCommand = new TestLOS_Command();

        /// <summary>
        /// Shows or hides the right-hand menu column, the CAP row and the card column; starts true
        /// and is flipped by the hide and show buttons, each of which calls Refresh to rebuild the
        /// layout.
        /// </summary>
        private bool ShowGameMenu { get; set; }

        /// <summary>
        /// World position of the facing arrow under the pointer, set by the processor's ground
        /// mouseover and cleared near the end of each normal mouse pass; Draw prints
        /// MovesLeftForDecal above it.
        /// </summary>
        protected WorldCoord? MoveDecalAt { get; set; }

        /// <summary>
        /// AP left after moving to the pointed hex: the mover's APs minus the move-list cost, for
        /// example 5 APs and a cost of 3 show 2.
        /// </summary>
        protected int MovesLeftForDecal { get; set; }

        /// <summary>
        /// True while the moving piece makes a bonus move; set by the processor after a move,
        /// cleared by the next-player event, Clear and the Space handler. While true, only the Pass
        /// button is built and deselection is refused.
        /// </summary>
        public bool PerformingBonusMove { get; private set; }

        public PlayerInputState(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine,
            int nextState)
            : base(gameScene, context, machine, nextState)
        {
            // Starts the state with the active player's unit activation not marked as finished.
            Context.ActivePlayerFinishedUnitActivation = false;
            var contentManager = this.GameScene.ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;
            // Textures stay null when no ContentManager service exists; DrawTime and
            // RefreshRnfAndStrikes read their widths, so they rely on this branch having run.
            if (contentManager != null)
            {
                EmptyTimeTexture = contentManager.Load<Texture2D>(@"Textures\System\EmptyTime");
                FullTimeTexture = contentManager.Load<Texture2D>(@"Textures\System\FullTime");
                ClockEndLeft = contentManager.Load<Texture2D>(@"Textures\System\ClockEndLeft");
                ClockEndRight = contentManager.Load<Texture2D>(@"Textures\System\ClockEndRight");
                ArtilleryPlanTexture = contentManager.Load<Texture2D>(@"Textures\System\ArtilleryPlanIcon");
                ArtilleryStrikeTexture = contentManager.Load<Texture2D>(@"Textures\System\ArtilleryStrikeIcon");
                OfficerFrame = contentManager.Load<Texture2D>(@"Textures\System\OfficerFrame");
                OfficerFrameMouseover = contentManager.Load<Texture2D>(@"Textures\System\OfficerFrameMouseover");
                ChatBoxTexture = contentManager.Load<Texture2D>(@"Textures/System/ChatBox");
                CapsTexture = contentManager.Load<Texture2D>(@"Textures\System\CAPs");
            }
            UserInterface = GameScene.UserInterface;
            // Created after UserInterface is set, because the processor reaches UserInterface only
            // through its back reference to this state.
            Processor = new PlayerInputStateProcessor(GameScene, Context, this);


            ShowGameMenu = true;
            // These events are subscribed through the command types, so any execution of these
            // commands reaches this state whoever issues it; most handlers only call Refresh so
            // buttons and mouseover match the new game state.
            NextPlayer_Command.ExecutingHandler += NextPlayer_Command_ExecutingHandler;
            QuakeCamera.CameraModeChangingHandler += QuakeCamera_CameraModeChangingHandler;
            ActivateUnit_Command.ExecutingHandler += Refresh_Handler;
            AttackLocation_Command.ExecutingHandler += Refresh_Handler;
            EndActivation_Command.ExecutingHandler += Refresh_Handler;
            EnterBunker_Command.ExecutingHandler += Refresh_Handler;
            EnterGunPit_Command.ExecutingHandler += Refresh_Handler;
            ExitDefense_Command.ExecutingHandler += Refresh_Handler;
            EnterTrench_Command.ExecutingHandler += Refresh_Handler;
            ExitDefense_Command.ExecutingHandler += Refresh_Handler;
            GroupActivateUnit_Command.ExecutingHandler += Refresh_Handler;
            GroupMovePiece_Command.ExecutingHandler += Refresh_Handler;
            GroupPivotPiece_Command.ExecutingHandler += Refresh_Handler;
            HastyDefense_Command.ExecutingHandler += Refresh_Handler;
            Hide_Command.ExecutingHandler += Refresh_Handler;
            MovePiece_Command.ExecutingHandler += Refresh_Handler;
            PivotPiece_Command.ExecutingHandler += Refresh_Handler;
            Rally_Command.ExecutingHandler += Refresh_Handler;
            SmokeLocation_Command.ExecutingHandler += Refresh_Handler;
            Unhide_Command.ExecutingHandler += Refresh_Handler;
            CAPToAP_Command.ExecutingHandler += Refresh_Handler;
            // Entering load mode through the command, from a button or elsewhere, switches
            // InputMode to Loading through the processor.
            EnterLoadMode_Command.ExecutingHandler += EnterLoadMode_Command_ExecutingHandler;
            // Stops the AI thread when a turn ends so no AI work runs on past the turn end.
            EndOfTurn_Command.ExecutingHandler += EndOfTurn_Command_ExecutingHandler;

            // Only stores the winner; Update applies it on its next pass.
            TurnSetupState.InitiativeWinningHandler += TurnSetupState_InitiativeWinningHandler;
        }

        private void EnterLoadMode_Command_ExecutingHandler(Context context)
        {
            Processor.EnterLoadMode();
        }

        private void EndOfTurn_Command_ExecutingHandler(Context context)
        {
            StopAIThread();
        }

        private void Refresh_Handler(Context context)
        {
            Refresh();
        }

        /// <summary>
        /// Camera mode changes swap which camera button RefreshGameButtons shows, so the layout is
        /// rebuilt.
        /// </summary>
        private void QuakeCamera_CameraModeChangingHandler(QuakeCamera cam, QuakeCamera.Modes oldMode)
        {
            Refresh();
        }

        private void NextPlayer_Command_ExecutingHandler(Context context)
        {
            // A new player's turn cannot still be inside a bonus move, so the flag is dropped
            // before rebuilding buttons.
            PerformingBonusMove = false;
            Refresh();
        }

        private void TurnSetupState_InitiativeWinningHandler(PlayerName winner)
        {
            InitiativeWinner = winner;
        }

        /// <summary>
        /// Drops per-activation state; ClearMouseoverTarget also resets cursor flags and dot paths
        /// so nothing from the old target remains visible.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            PerformingBonusMove = false;
            OnlyHuman = null;
            OnlyComputer = null;
            Processor.ClearMouseoverTarget();
            InputMode = InputModes.Normal;
            LastCautiously = false;
        }

        /// <summary>
        /// Runs each time the machine enters this state. Pending chat is sent first, then keys are
        /// re-registered from scratch, line of sight and move highlights are rebuilt, and every
        /// piece is registered with CombatStats.
        /// </summary>
        public override void SwitchTo()
        {
            // Clears the state machine's status text shown for the previous state.
            GameSceneStateMachine.StateSubject.Report("");
            if (InputMode == InputModes.Chatting)
                SendChat();

            InputMode = InputModes.Normal;
            Measurer = new FontMeasurer(FontManager.ReportFont);

            OnlyHuman = Context.PlayerManager.GetOnlyHumanPlayer();
            OnlyComputer = Context.PlayerManager.GetOnlyComputerPlayer();
            RefreshOnUpdate = true;

            // KeyboardManager is shared between states, so earlier bindings are removed before
            // this state's keys are added.
            KeyboardManager.Clear();
            KeyboardManager.Add(new PressAction(Keys.L, false, false, TestLosCommand));
            // Space depends on context: it passes normally, and during a bonus move it ends the
            // bonus move instead.
            KeyboardManager.Add(new PressAction(Keys.Space, SkipUnitPassOrQuitBonus, null));
            // Comma is registered twice with different flag pairs, one pair for the
            // high-definition capture command and the other for the normal capture.
            KeyboardManager.Add(new PressAction(Keys.OemComma, true, false,
                new SaveNextRenderToDiskHiDef_Command(GameScene)));
            KeyboardManager.Add(new PressAction(Keys.OemComma, false, false,
                new SaveNextRenderToDisk_Command(GameScene)));
            KeyboardManager.Add(new PressAction(Keys.C, (tokens) => UserInterface.CapToAp(tokens), null));
            // B converts one CAP into a roll bonus only when CAPs remain and the command allows
            // it, then refreshes so the CAP row and roll bonus icons update.
            KeyboardManager.Add(new PressAction(Keys.B,
                (tokens) =>
                    {
                        if (Context.Caps > 0 && new CAPToRollBonus_Command(1).CanDo())
                        {
                            UserInterface.CapToRollBonus();
                            Refresh();
                        }
                    }
                    , null));
            // Plus and minus step forwards and backwards through the player's units that still
            // have APs, in name order.
            KeyboardManager.Add(new PressAction(Keys.OemPlus,
                delegate
                    {
                        Processor.ActivateNextUnitInAlphabeticalOrderForPlayer(1);
                    }));
            KeyboardManager.Add(new PressAction(Keys.OemMinus,
                delegate
                    {
                        Processor.ActivateNextUnitInAlphabeticalOrderForPlayer(-1);
                    }));
            KeyboardManager.Add(new PressAction(Keys.F, false, false, new EnterFireMode_Command(this, UserInterface)));
            // Escape deselects all units unless a bonus move is running or a group activation has
            // already group-moved any member; the Finish Activation button in RefreshButtons
            // applies the same two refusals.
            KeyboardManager.Add(new PressAction(Keys.Escape, delegate
                {
                    if (PerformingBonusMove)
                    {
                        ReportSubject.Report(
                            Resources.PlayerInputState_SwitchTo_You_cannot_deselect_all_units_during_a_bonus_move_);
                        return;
                    }
                    if (Context.IsGroupActivation())
                    {
                        if (Context.ActivePieces.Any(x => x.MovedWithGroupMoveThisActivation))
                        {
                            ReportSubject.Report(
                                Resources.
                                    PlayerInputState_SwitchTo_You_cannot_deselect_a_group_in_the_middle_of_a_group_move_);
                            return;
                        }
                    }
                    UserInterface.ActivateUnit(UserInterface.NullString);
                    InputMode = InputModes.Normal;
                }
                                                ));
            // F is bound a second time here, to the camera flyto toward the pointer hex, without
            // the flag arguments of the fire-mode binding.
            KeyboardManager.Add(new PressAction(Keys.F, CameraFlyto));
            KeyboardManager.Add(new PressAction(Keys.Tab, false, false, new FlyToSeeMovingPiece_Command(Context)));
            // Rebuilds line of sight for everyone; then either rebuilds the mover's costs and
            // highlights, which also rebuilds LOS for its team, or clears move highlights and
            // rebuilds LOS for the active team.
            Context.RebuildLOS();
            if (Context.MovingPiece != null)
            {
                Processor.RebuildCostsAndHighlightsForMover(false);
                // Costs were just built non-cautiously, so the remembered Ctrl state must match
                // for Update's change check to work.
                LastCautiously = false;
            }
            else
            {
                GameScene.HexMap.MoveSelection.Clear();
                Context.RebuildLOS(Context.ActiveTeam);
            }
            Context.PieceManager.AllPiecesVisible = false;
            var qcam = this.GameScene.ZalteVan.Services.GetService(typeof (QuakeCamera)) as QuakeCamera;
            if (qcam != null)
            {
                // Left-drag pans the camera in this state, which is why MouseRelatedNormalInput
                // treats only short left presses as clicks.
                qcam.PanWithLeftMouseButtonDown(true);
            }
            // Every piece on the map is registered with the kill statistics shown by the combat
            // stats button.
            foreach (Piece p in Context.PieceManager)
            {
                CombatStats.Instance.AddPiece(p.UnitName, p.PlayerName);
            }
        }

        public override void Update(GameTime gameTime, XnaInput input)
        {
            // The first frame after SwitchTo only builds buttons and returns.
            if (RefreshOnUpdate)
            {
                Refresh();
                RefreshOnUpdate = false;
                return;
            }
            if (InitiativeWinner != null)
            {
                Context.ActivePlayer = Context.PlayerManager[InitiativeWinner.Value];
                Context.RebuildLOS();
                InitiativeWinner = null;
                // No autosave on turn 1; from turn 2 on, each initiative result triggers one.
                if (Context.TurnNumber > 1)
                    Autosave();
                Refresh();
            }

            // Updated before the chat check, so it still runs while the local player is typing.
            GameScene.ZalteVan.UserInterfaceReceiver.Update();
            UpdateChatting(input);
            if (InputMode == InputModes.Chatting)
            {
                return;
            }

            var qcam = this.GameScene.ZalteVan.Services.GetService(typeof (QuakeCamera)) as QuakeCamera;
            var device = this.GameScene.ZalteVan.Services.GetService(typeof (GraphicsDevice)) as GraphicsDevice;

            // After base.Update, a Button4 press this frame ends the update so the same click is
            // not also read as a map click.
            base.Update(gameTime, input);
            if (GameScene.Button4Manager.WasButtonPressedThisUpdate)
            {
                return;
            }

            CursorManager.Instance.Select = false;
            bool isTutorialRunning = GameScene.TutorManager != null && GameScene.TutorManager.IsRunning;
            // Tips are dismissed by a running tutorial, a network game, a left press, Escape or
            // Space.
            if (isTutorialRunning || NetworkGame.NetworkFacade.Game.IsActiveGame ||
                input.MouseState.LeftButton == ButtonState.Pressed || input.KeyState.IsKeyDown(Keys.Escape) ||
                input.KeyState.IsKeyDown(Keys.Space))
            {
                TipManager.Instance.KillTip();
            }
            // While a tip box shows, cursor flags are cleared and no other input is taken until
            // one of the checks above dismisses it.
            if (TipManager.Instance.IsRunning)
            {
                CursorManager.Instance.ClearAll();
                return;
            }
            // An open modal gizmo takes all input for the frame.
            if (UpdateModalGizmo(gameTime, input))
            {
                return;
            }
            // Tooltips still update during the post-attack delay, flybys and AI turns, since the
            // checks that stop those come after.
            UpdateTooltips(input, device, qcam);
            if (Timeout.AreWeInTimeout(gameTime))
            {
                return;
            }

            var cameraFlyby =
                this.GameScene.ZalteVan.Services.GetService(typeof (FlyCamera)) as FlyCamera;
            // Input waits while the flyby camera still has queued events.
            if (cameraFlyby != null && cameraFlyby.AnyEventsInQueue(gameTime))
            {
                return;
            }
            // While the AI thread runs, the wait cursor shows and nothing else is processed.
            if (AIThread.IsRunning())
            {
                CursorManager.Instance.Wait = true;
                return;
            }
            // Queued AI commands, or starting the AI for a computer player, also count as busy and
            // show the wait cursor.
            if (PerformingAICommands())
            {
                CursorManager.Instance.Wait = true;
                return;
            }
            // A local human who chose to pass the whole turn is passed automatically each time
            // control comes back to them.
            if (Context.ActivePlayer != null && Context.ActivePlayer.PassEntireTurn &&
                Context.ActivePlayer.IsHumanAndLocal)
            {
                UserInterface.Pass(null);
                return;
            }
            CursorManager.Instance.Wait = false;
            // When the game window does not have focus, no keys or clicks are handled.
            if (Context.GameScene.ZalteVan.IsActive == false)
            {
                return;
            }
            // Another player's turn, remote or computer, shows the wait cursor and blocks local
            // input.
            if (Context.ActivePlayer != null && !Context.ActivePlayer.IsHumanAndLocal)
            {
                CursorManager.Instance.Wait = true;
                return;
            }
            CursorManager.Instance.Wait = false;
            if (InputMode != InputModes.Chatting)
            {
                KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);
            }
            var cautiously = false;
            // With the cautious movement rule on, holding either Ctrl key marks moves as cautious
            // and shows the cautious cursor; turning the rule off leaves cautious false.
            if (GameScene.OptionManager.CautiousMovementRule)
            {
                if (input.KeyState.IsKeyDown(Keys.LeftControl) || input.KeyState.IsKeyDown(Keys.RightControl))
                {
                    cautiously = true;
                    CursorManager.Instance.Cautious = true;
                }
                else
                {
                    CursorManager.Instance.Cautious = false;
                }
                if (cautiously != LastCautiously)
                {
                    Processor.RebuildCostsAndHighlightsForMover(cautiously);
                }
                LastCautiously = cautiously;
            }

            // Shift decides whether a click adds a unit to a group activation.
            bool isGroupSelectKeyDown = input.IsShiftDown();
            if (GameScene.Button4Manager.WasButtonPressedThisUpdate)
            {
                return; //inside the process these buttons are evaluated; if we evaluate here we will double-pass.
            }

            if (GameScene.TutorManager != null && GameScene.TutorManager.ButtonManager != null &&
                GameScene.TutorManager.ButtonManager.WasButtonPressedThisUpdate)
            {
                return; //inside the process these buttons are evaluated; if we evaluate here we will double-pass.
            }

            // Hands mouse handling to the processor with the cameras and flags gathered above;
            // qcam and device come from the services and may be null if not registered.
            Processor.UpdateProcessTopLevel(gameTime, input, device, qcam, cautiously, isGroupSelectKeyDown);
        }

        /// <summary>
        /// The DrawMoreItems chain hands both dot path managers and the turn clock to base.Draw so
        /// they are drawn inside its pass; while a modal gizmo is open nothing after that is drawn.
        /// </summary>
        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam,
            SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            var more = new DrawMoreItems(Processor.DotPathManager.Draw);
            more += Processor.LongRangeDotPathManager.Draw;
            more += DrawTime;

            base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, more, true);
            if (ActiveModalGizmo != null)
            {
                return;
            }
            if (DrawInterface)
            {
                DrawBottomReports(gameTime, device, spriteBatch);
                DrawLocalPlayerInterface(gameTime, spriteBatch, device, ShowGameMenu, CapsTexture);

                GameScene.GameObserverManager.DrawTooltip(gameTime);
            }
            spriteBatch.Begin();
            // Prompts are centered horizontally: x is half of viewport width minus text width, so
            // a 600-pixel line on a 1920 screen starts at 660.
            if (Context.OrderMode.orderMode == OrderMode.Type.SpendCard && Context.ActivePlayer.IsHumanAndLocal)
            {
                string s = string.Format(Resources.PlayerInputState_Draw_COMMAND_ACTION);
                float x = FontManager.StencilMedium.MeasureString(s).X;
                spriteBatch.DrawStringOutline(FontManager.StencilMedium, s,
                                              new Vector2((device.Viewport.Width - x)/2.0f, 200), Color.LightYellow,
                                              Color.Black);

                s = string.Format(Resources.PlayerInputState_Draw_YOU_HAVE_ONE_FREE_ACTION);
                x = FontManager.StencilMedium.MeasureString(s).X;
                spriteBatch.DrawStringOutline(FontManager.StencilMedium, s,
                                              new Vector2((device.Viewport.Width - x)/2.0f, 225), Color.LightYellow,
                                              Color.Black);

                s =
                    string.Format(
                        Resources.
                            PlayerInputState_Draw_Click_on_other_units_you_control_to_take_the_Command_Action_with_a_different_unit);
                x = FontManager.StencilMedium.MeasureString(s).X;
                spriteBatch.DrawStringOutline(FontManager.StencilMedium, s,
                                              new Vector2((device.Viewport.Width - x)/2.0f, 250), Color.LightYellow,
                                              Color.Black);
            }
            else if (InputMode == InputModes.Loading && Context.MovingPiece != null)
            {
                string s = string.Format(Resources.PlayerInputState_Draw_LEFT_CLICK_ON_UNIT_TO_LOAD__0_,
                                         Context.MovingPiece.GetName());
                float x = FontManager.StencilMedium.MeasureString(s).X;
                spriteBatch.DrawStringOutline(FontManager.StencilMedium, s,
                                              new Vector2((device.Viewport.Width - x)/2.0f, 200), Color.LightYellow,
                                              Color.Black);
                s = string.Format(Resources.PlayerInputState_Draw_RIGHT_CLICK_TO_CANCEL_LOAD);
                x = FontManager.StencilMedium.MeasureString(s).X;
                spriteBatch.DrawStringOutline(FontManager.StencilMedium, s,
                                              new Vector2((device.Viewport.Width - x)/2.0f, 225), Color.LightYellow,
                                              Color.Black);
            }
            if (DrawInterface)
            {
                // The single human's panel is preferred so a hot-seat-free game keeps showing the
                // local player's interface during the opponent's turn.
                if (OnlyHuman != null)
                {
                    OnlyHuman.Draw(Context.ActivePlayer == OnlyHuman, Context, gameTime, device, spriteBatch);
                }
                else if (Context.ActivePlayer != null)
                {
                    Context.ActivePlayer.Draw(true, Context, gameTime, device, spriteBatch);
                }
                if (GodMode.AISpy && OnlyComputer != null)
                {
                    int caps = Context.GetPlayerContext(OnlyComputer).Caps;
                    spriteBatch.DrawStringOutline(FontManager.StencilMedium, String.Format("AI CAPS: {0}", caps),
                                                  new Vector2(200, 188), Color.Cyan, Color.Black);
                }

                // The tip box is 512 by 384 around the screen center; lines start count times 20
                // above the center and step 20 down, so five lines run from 100 above the center
                // down to it.
                if (TipManager.Instance.IsRunning)
                {
                    SimpleMsgBoxDrawer.Instance.Draw(spriteBatch, Color.ForestGreen,
                                                     new Vector2(device.Viewport.Width/2 - 256,
                                                                 device.Viewport.Height/2 - 192),
                                                     new Vector2(device.Viewport.Width/2 + 256,
                                                                 device.Viewport.Height/2 + 192));

                    Vector2 pos = new Vector2(device.Viewport.Width/2 - 210,
                                              device.Viewport.Height/2 -
                                              TipManager.Instance.CurrentTipLines.Count*20);

                    foreach (string tip in TipManager.Instance.CurrentTipLines)
                    {
                        spriteBatch.DrawString(FontManager.ReportFont, tip, pos, TextColor);
                        pos += new Vector2(0, 20);
                    }
                }

                // Hidden during bonus moves. The point two units above the decal is projected to
                // the screen, then shifted by half the size of a "0" digit so the number is
                // roughly centered there.
                if (MoveDecalAt != null &&
                    !PerformingBonusMove)
                {
                    WorldCoord moveNumberPos = new WorldCoord(0, 2, 0);
                    Vector3 screenPos = device.Viewport.Project(Vector3.Zero,
                                                                fpsCam.ProjectionMatrix, fpsCam.ViewMatrix,
                                                                Matrix.CreateTranslation(
                                                                    (Vector3) (MoveDecalAt.Value + moveNumberPos)));
                    var vect2d = new Vector2(screenPos.X, screenPos.Y);
                    Vector2 size = FontManager.Numbers.MeasureString("0")*0.5f;

                    vect2d.X = (int) (vect2d.X - size.X);
                    vect2d.Y = (int) (vect2d.Y - size.Y);
                    spriteBatch.DrawStringOutline(FontManager.Numbers, Convert.ToString(MovesLeftForDecal), vect2d,
                                                  Color.White, Color.Black);
                }
            }
            // A 50-pixel chat strip along the bottom edge with the typed text in yellow.
            if (InputMode == InputModes.Chatting)
            {
                spriteBatch.Draw(ChatBoxTexture, new Rectangle(0, device.Viewport.Height - 50,
                                                               device.Viewport.Width, 50), TextColor);
                spriteBatch.DrawString(FontManager.ReportFont, ChatString,
                                       new Vector2(0, device.Viewport.Height - 35), Color.Yellow);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Refreshes the cached terrain lines only on hex change, draws the observer reports, then
        /// lists terrain lines right-aligned 5 pixels from the right edge, starting 150 above the
        /// bottom and 20 apart, only while the full report is shown.
        /// </summary>
        private void DrawBottomReports(GameTime gameTime, GraphicsDevice device, SpriteBatch spriteBatch)
        {
            //only calculate TerrainTooltipList when we change tiles.
            if (TerrainTooltipCoord != GameScene.Terrain.PointerMapCoord)
            {
                TerrainTooltipCoord = GameScene.Terrain.PointerMapCoord;
                BuildTooltipList(device);
            }
            GameScene.GameObserverManager.Draw(gameTime);

            spriteBatch.Begin();
            var pos = new Vector2(device.Viewport.Width - 5, device.Viewport.Height - 150);
            if (GameScene.GameObserverManager.GetDisplayFullReport())
            {
                foreach (string tip in TerrainTooltipList)
                {
                    spriteBatch.DrawStringRight(FontManager.ReportFont, tip, pos, TextColor);
                    pos += new Vector2(0, 20);
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Centers a strip of one segment per scenario turn between two end caps: with 8 turns,
        /// 32-pixel segments and 16-pixel caps the strip is 288 wide, starting at 368 on a 1024
        /// screen.
        /// </summary>
        private void DrawTime(GameTime gameTime, GraphicsDevice device, SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            int clockeWidth = (Context.GameScene.Scenario.GameLengthInTurns*EmptyTimeTexture.Width +
                               ClockEndLeft.Width + ClockEndRight.Width);
            int x = (device.Viewport.Width - clockeWidth)/2;

            int work = x;
            spriteBatch.Draw(ClockEndLeft, new Vector2(work, 0), Color.White);
            work += ClockEndLeft.Width;
            for (int i = 0; i < Context.GameScene.Scenario.GameLengthInTurns; ++i)
            {
                // Segment i is full when i < TurnNumber - 1, so on turn 3 segments 0 and 1 are
                // full and the current turn's segment is empty.
                spriteBatch.Draw(i < Context.TurnNumber - 1 ? FullTimeTexture : EmptyTimeTexture,
                                 new Vector2(work, 0), Color.White);
                work = work + EmptyTimeTexture.Width;
            }
            spriteBatch.Draw(ClockEndRight, new Vector2(work, 0), Color.White);

            spriteBatch.End();
        }

        /// <summary>
        /// Rebuilds every button and forgets the mouseover target so the next mouseover pass
        /// recomputes cursors and dot paths.
        /// </summary>
        public override void Refresh()
        {
            RefreshButtons();
            Processor.ClearMouseoverTarget();
        }

        /// <summary>
        /// Rebuilds the whole button layout from scratch on each call: menu column, report
        /// controls, the action row along the bottom, the CAP row and card column when the menu is
        /// shown, and finally the clock-strip reinforcement and artillery buttons.
        /// </summary>
        protected void RefreshButtons()
        {
            var device =
                this.GameScene.ZalteVan.Services.GetService(typeof (GraphicsDevice)) as GraphicsDevice;
            if (device == null)
            {
                return;
            }

            // Buttons are cleared before the player checks, so a missing, remote, computer or
            // whole-turn-passing active player gets no buttons at all, including the game menu.
            GameScene.Button4Manager.Clear();
            if (Context.ActivePlayer == null)
            {
                return;
            }
            if (!Context.ActivePlayer.IsLocal)
            {
                return;
            }
            if (Context.ActivePlayer.IsComputer)
            {
                return;
            }
            if (Context.ActivePlayer.PassEntireTurn)
            {
                return;
            }
            // Bottom row position: 50 pixels above the bottom, or above the full report when it is
            // displayed.
            float ypos = device.Viewport.Height -
                         (GameScene.GameObserverManager.GetDisplayFullReport()
                              ? GameScene.GameObserverManager.GetFullReportHeight()
                              : 0) -
                         50;

            var scenarioButtonBounds = new Rectangle(0, (int) ypos, device.Viewport.Width, 100);

            RefreshGameButtons(scenarioButtonBounds, device, 1.0f);

            //for scaled button sizes
            float scale = device.Viewport.Width/1920f;

            //doing the officer button
            if (Context.ActivePlayer.OfficerMugshot != null)
            {
                // Officer portrait at a quarter of the mugshot size with frame overlays; clicking
                // opens the scenario description in a list box covering the middle 90% of the
                // screen.
                var officerButtonImage = new Button4(GameScene.Button4Manager, Context.ActivePlayer.OfficerMugshot,
                                                     new Vector2(
                                                         device.Viewport.Width -
                                                         Context.ActivePlayer.OfficerMugshot.Width*0.25f - 5, 0),
                                                     0.25f, "", Rectangle.Empty, false)
                                         {
                                             OverlayTexture = OfficerFrame,
                                             MouseoverOverlayTexture = OfficerFrameMouseover
                                         };
                officerButtonImage.ButtonPressHandler += delegate(ButtonPressData data)
                    {
                        IModalGizmo gizmo =
                            new ListBoxXna(
                                GameScene.Scenario.Describe(GameScene.PlayerManager,
                                                            Context.TurnNumber),
                                new Vector2(device.Viewport.Width*0.05f,
                                            device.Viewport.Height*0.05f),
                                new Vector2(device.Viewport.Width*0.9f,
                                            device.Viewport.Height*0.9f),
                                Context.GameScene.ZalteVan);
                        AddModalGizmo(gizmo);
                    };
                GameScene.Button4Manager.AddButton(officerButtonImage, new Vector2(0, device.Viewport.Height - 275));
            }

            // Report toggle placed 50 pixels above the full report's height from the bottom; its
            // texture shows hide or show depending on the current report state.
            float yPos = device.Viewport.Height - 50 -
                         GameScene.GameObserverManager.GetFullReportHeight();
            Button4 testButtonSize = GameScene.Button4Manager.MakeButton(
                GameScene.GameObserverManager.GetDisplayFullReport()
                    ? @"Buttons\\PlayerInput\\GameMenuHideToggle"
                    : @"Buttons\\PlayerInput\\GameMenuShowToggle",
                new Vector2(0, yPos), scale);

            testButtonSize.ButtonPressHandler += delegate(ButtonPressData data)
                {
                    GameScene.GameObserverManager.SetDisplayFullReport(
                        !GameScene.GameObserverManager.GetDisplayFullReport());
                    Refresh();
                };
            GameScene.Button4Manager.AddButton(testButtonSize, new Vector2(0, yPos));

            // Report paging and the size toggle exist only while the full report is displayed; the
            // toggle calls Refresh because the report height moves the other buttons.
            if (GameScene.GameObserverManager.GetDisplayFullReport())
            {
                var buttonWidth = (int) (200*scale);
                Vector2 upPos = new Vector2(device.Viewport.Width*0.5f - buttonWidth,
                                            device.Viewport.Height - GameScene.GameObserverManager.GetFullReportHeight());
                Vector2 downPos = new Vector2(device.Viewport.Width*0.5f - buttonWidth, device.Viewport.Height - 25);

                Button4 fullReportUpButton = GameScene.Button4Manager.AddButton(
                    @"Buttons\PlayerInput\ListBoxUp",
                    upPos, scale);
                fullReportUpButton.Command.AddExecutor(delegate
                                                           {
                                                               GameScene.GameObserverManager.
                                                                   FullReportPageUp();
                                                           });
                Button4 fullReportDownButton = GameScene.Button4Manager.AddButton(
                    @"Buttons\PlayerInput\ListBoxDown",
                    downPos, scale);
                fullReportDownButton.Command.AddExecutor(delegate
                                                             {
                                                                 GameScene.GameObserverManager.
                                                                     FullReportPageDown();
                                                             });

                Button4 fullReportToggleSizeButton = GameScene.Button4Manager.MakeButton(GameScene.GameObserverManager.FullReportIsBigMode()
                    ? @"Buttons\\PlayerInput\\GameMenuBigHideToggle"
                    : @"Buttons\\PlayerInput\\GameMenuBigShowToggle",
                    new Vector2(
                                                      device.Viewport.Width*0.5f,
                                                      device.Viewport.Height -
                                                      GameScene.GameObserverManager.GetFullReportHeight()), scale);

                fullReportToggleSizeButton.ButtonPressHandler += delegate(ButtonPressData data)
                                                                     {
                                                                         GameScene.GameObserverManager.
                                                                             FullReportToggleBigMode();
                                                                         Refresh();
                                                                     };
                GameScene.Button4Manager.AddButton(fullReportToggleSizeButton,
                                                   new Vector2(
                                                       device.Viewport.Width*0.5f,
                                                       device.Viewport.Height -
                                                       GameScene.GameObserverManager.GetFullReportHeight() - 24*scale));
            }

            // A Stall button is made only to measure one button's width: the action row starts so
            // 15 widths are centered, for example 64-pixel buttons on a 1920 screen start at 480.
            Button4 testButtonPos =
                GameScene.Button4Manager.MakeButton(@"Buttons\PlayerInput\Stall",
                                                    new Vector2(0, 0), 1.0f);

            var layout =
                new ButtonPos(testButtonPos, 1.0f,
                              new Vector2((device.Viewport.Width - 15*testButtonPos.Width)/2.0f,
                                          ypos),
                              ButtonPos.LayoutType.Horizontal, scenarioButtonBounds);
            // Token passed to unit commands; an empty string when no piece is moving.
            string unitNameIfAny = Context.MovingPiece != null ? Context.MovingPiece.UnitName : "";
            // During a bonus move the row has only Pass, wired to end the bonus move, and building
            // stops here.
            if (PerformingBonusMove)
            {
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\Pass", layout, 1);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Done_Moving__Space_;
                testButtonPos.ButtonPressingTokensHandler += SkipUnitPassOrQuitBonus;
                layout.Step();
                return;
            }

            // Pass Entire Turn sets up the automatic passing that Update performs on later frames.
            testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\PassAll", layout, 1);
            testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Pass_Entire_Turn;
            testButtonPos.Command = new PassEntireTurn_Command();
            layout.Step();

            testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\Pass", layout, 1);
            testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Pass__Space_;
            testButtonPos.ButtonPressingTokensHandler += UserInterface.Pass;
            layout.Step();

            testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\Stall", layout, 1);
            testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Stall;
            testButtonPos.ButtonPressingTokensHandler += UserInterface.Stall;
            testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
            // Buttons are ghosted by asking a fresh command instance whether it can run now; the
            // press itself goes through UserInterface.
            testButtonPos.IsGhosted =
                !new Stall_Command(Context.MovingPiece).CanDo();
            layout.Step();

            testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\FinishActivation", layout,
                                                               1);                           
            testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_End_Activation__Escape_;
            // Same refusals as the Escape binding; IsGhosted below greys the button out in the
            // same two cases.
            testButtonPos.ButtonPressHandler += delegate
                {
                    if (PerformingBonusMove)
                    {
                        ReportSubject.Report(
                            Resources.PlayerInputState_SwitchTo_You_cannot_deselect_all_units_during_a_bonus_move_);
                        return;
                    }
                    if (Context.IsGroupActivation())
                    {
                        if (Context.ActivePieces.Any(x => x.MovedWithGroupMoveThisActivation))
                        {
                            ReportSubject.Report(
                                Resources.
                                    PlayerInputState_SwitchTo_You_cannot_deselect_a_group_in_the_middle_of_a_group_move_);
                            return;
                        }
                    }
                    UserInterface.ActivateUnit(UserInterface.NullString);
                    InputMode = InputModes.Normal;
                };
            testButtonPos.IsGhosted = PerformingBonusMove ||
                                      (Context.IsGroupActivation() &&
                                       Context.ActivePieces.Any(x => x.MovedWithGroupMoveThisActivation));
            // Two steps leave an empty slot between activation buttons and order buttons.
            layout.Step();
            layout.Step();

            // In classic AP mode, Command or CAP orders offer a switch back to normal orders;
            // otherwise the two order-switch buttons appear, and each refreshes after its command
            // runs.
            if (OptionManager.Instance.ClassicAps())
            {
                if (Context.OrderMode.orderMode == OrderMode.Type.Command ||
                    Context.OrderMode.orderMode == OrderMode.Type.CAP)
                {
                    testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\NormalAction", layout, 1);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Normal_Orders;
                    testButtonPos.ButtonPressingTokensHandler += UserInterface.SwitchToNormalOrders;
                    testButtonPos.IsGhosted = !new SwitchToNormalOrders_Command().CanDo();
                    testButtonPos.Command.AddExecutor(() => Refresh());
                    layout.Step();
                }
                else
                {
                    testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\CommandAction", layout, 1.0f);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Opportunity_Action;
                    testButtonPos.ButtonPressingTokensHandler += UserInterface.SwitchToCommandOrders;
                    testButtonPos.Command.AddExecutor(() => Refresh());

                    layout.Step();

                    testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\CapsAction", layout, 1.0f);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Command__CAPs__Action;
                    testButtonPos.ButtonPressingTokensHandler += UserInterface.SwitchToCapOrders;
                    testButtonPos.Command.AddExecutor(() => Refresh());
                    layout.Step();
                }
                layout.Step();
            }

            // Attack enters fire mode and is ghosted when the mover cannot attack at all.
            testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\Attack", layout, 1.0f);
            testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Attack;
            testButtonPos.Command = new EnterFireMode_Command(this, UserInterface);
            testButtonPos.IsGhosted = !new AttackLocation_Command(Context.MovingPiece, null).CanDo();
            layout.Step();

            testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\FireSmoke", layout, 1.0f);
            testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Smoke;
            testButtonPos.Command = new EnterSmokeMode_Command(UserInterface);
            testButtonPos.IsGhosted = !new SmokeLocation_Command(null, Context.MovingPiece, null).CanDo();
            layout.Step();

            // Rally is offered only for CohPiece movers; a damaged piece's tooltip adds the roll
            // needed to rally.
            var pc = Context.MovingPiece as CohPiece;
            if (pc != null)
            {
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\Rally", layout, 1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Rally;
                if (pc.GetDamage() != null)
                {
                    testButtonPos.TooltipText += String.Format(Resources.PlayerInputState_RefreshButtons__Need__0__to_rally_, pc.GetDamage().Rally);
                }

                testButtonPos.ButtonPressingTokensHandler += UserInterface.Rally;
                testButtonPos.ButtonPressData.Tokens = new[] { unitNameIfAny };
                testButtonPos.IsGhosted = !new Rally_Command(null, Context.MovingPiece, false, true).CanDo();
                layout.Step();
            }

            // Exactly one of Unhide or Hide appears, depending on whether Unhide can run for the
            // mover.
            if (new Unhide_Command(Context.MovingPiece).CanDo())
            {
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\Unhide", layout, 1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Unhide;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.Unhide;
                testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
                testButtonPos.IsGhosted = !new Unhide_Command(Context.MovingPiece).CanDo();
                layout.Step();
            }
            else
            {
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\Hide", layout, 1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Hide;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.Hide;
                testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
                testButtonPos.IsGhosted = !new Hide_Command(Context.MovingPiece).CanDo();
                layout.Step();
            }

            // Exit Defense replaces the three enter buttons (bunker, gun pit, trench) whenever
            // exiting is possible.
            if (new ExitDefense_Command(Context.MovingPiece).CanDo())
            {           
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\ExitStructure", layout,
                                                                   1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Exit_Defense;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.ExitDefense;
                testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
                testButtonPos.IsGhosted = !new ExitDefense_Command(Context.MovingPiece).CanDo();
                layout.Step();
            }
            else
            {
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\EnterStructure", layout, 1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Enter_Bunker;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.EnterBunker;
                testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
                testButtonPos.IsGhosted = !new EnterBunker_Command(Context.MovingPiece, false).CanDo();
                layout.Step();

                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\EnterStructure", layout, 1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Enter_Gun_Pit;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.EnterGunPit;
                testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
                testButtonPos.IsGhosted = !new EnterGunPit_Command(Context.MovingPiece, false).CanDo();
                layout.Step();
                 

                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\EnterStructure", layout, 1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Enter_Trench;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.EnterTrench;
                testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
                testButtonPos.IsGhosted = !new EnterTrench_Command(Context.MovingPiece, false).CanDo();
                layout.Step();
            }

            testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\HastyDefense", layout, 1.0f);
            testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Hasty_Defense;
            testButtonPos.ButtonPressingTokensHandler += UserInterface.CreateHastyDefense;
            testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
            testButtonPos.IsGhosted = !new HastyDefense_Command(Context.MovingPiece).CanDo();
            layout.Step();

            // If the mover carries pieces and the first carried piece can be unloaded, the unload
            // button unloads that carried piece; otherwise it unloads the mover itself if that is
            // allowed.
            bool unloadOfCarriedPieceEmpty = false;
            if (Context.MovingPiece != null)
            {
                List<Piece> pieces = Context.MovingPiece.Carrier.GetCarryList();
                if (pieces.Count > 0)
                {
                    if (new Unload_Command(pieces[0]).CanDo())
                    {
                        unloadOfCarriedPieceEmpty = true;
                    }
                }
            }

            if (unloadOfCarriedPieceEmpty)
            {
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\UnloadVehicle", layout, 1);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Unload;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.UnloadCarriedPiece;
                testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
                testButtonPos.IsGhosted = false;
                layout.Step();
            }
            else if (new Unload_Command(Context.MovingPiece).CanDo())
            {
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\UnloadVehicle", layout, 1);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Unload;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.Unload;
                testButtonPos.ButtonPressData.Tokens = new[] {unitNameIfAny};
                testButtonPos.IsGhosted = !new Unload_Command(Context.MovingPiece).CanDo();
                layout.Step();
            }

            testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\LoadVehicle", layout, 1.0f);
            testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Load;
            testButtonPos.ButtonPressingTokensHandler += UserInterface.EnterLoadMode;
            testButtonPos.IsGhosted = !new EnterLoadMode_Command().CanDo();
            layout.Step();

            // CAP row at y 170 from the left edge; CAPs-to-APs is left out while already in CAP
            // orders.
            if (ShowGameMenu)
            {
                var capButtonPos = new ButtonPos(42, 0, new Vector2(0f, 170f),
                                                 ButtonPos.LayoutType.Horizontal,
                                                 new Rectangle(0, 0, device.Viewport.Width,
                                                               device.Viewport.Height));

                if (Context.OrderMode.orderMode != OrderMode.Type.CAP)
                {
                    testButtonPos =
                        GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\CapsToAps", capButtonPos, 1.0f);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Convert_CAPs_to_APs;
                    testButtonPos.ButtonPressingTokensHandler += UserInterface.CapToAp;
                    testButtonPos.Command.AddExecutor(() => Refresh());
                    // Ghosted when no CAPs remain or no pieces are active.
                    testButtonPos.IsGhosted = Context.Caps <= 0 || Context.ActivePieces.Count <= 0;

                    capButtonPos.Step();
                }

                testButtonPos =
                    GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\CapsToRoll", capButtonPos, 1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Convert_CAPs_to_Roll_Bonus;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.CapToRollBonus;
                testButtonPos.Command.AddExecutor(() => Refresh());
                testButtonPos.IsGhosted = Context.Caps <= 0 || !new CAPToRollBonus_Command(1).CanDo();

                capButtonPos.Step();

                testButtonPos =
                    GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\RollToCaps", capButtonPos, 1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Convert_Roll_Bonus_to_CAPs;
                testButtonPos.ButtonPressingTokensHandler += UserInterface.RollBonusToCap;
                testButtonPos.Command.AddExecutor(() => Refresh());
                testButtonPos.IsGhosted = !new RollBonusToCAP_Command(1).CanDo();

                capButtonPos.Step();

                //roll bonus texture list
                capButtonPos = new ButtonPos(testButtonPos, 1.0f, new Vector2(0, 207), ButtonPos.LayoutType.Horizontal);
                // One roll bonus icon per point of NextRollBonus on the row below, so a bonus of 3
                // shows three icons.
                for (int i = 0; i < Context.NextRollBonus; ++i)
                {
                    testButtonPos =
                        GameScene.Button4Manager.
                            AddButton(@"Textures\System\RollBonus",
                                      capButtonPos, 1.0f);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons__1_to_Next_Attack_or_Rally;
                    capButtonPos.Step();
                }

                capButtonPos = new ButtonPos(testButtonPos, 1.0f, new Vector2(0, 242), ButtonPos.LayoutType.Horizontal);
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\CapsToInitBonus",
                                                                   capButtonPos, 1.0f);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshButtons_Spend_CAPs_on_Initiative_Bonus_Next_Turn;
                // The number of CAPs already committed to next turn's initiative is printed beside
                // the button.
                if (Context.NextCapsForInit > 0)
                {
                    testButtonPos.ButtonTextToSide =
                        Convert.ToString(String.Format(Resources.PlayerInputState_RefreshButtons__0__to_Init_, Context.NextCapsForInit));
                }
                testButtonPos.ButtonPressingTokensHandler += UserInterface.CapsToInitBonus;
                testButtonPos.Command.AddExecutor(() => Refresh());

                capButtonPos.Step();
            }

            // Card column down the left side from y 275, showing every card returned for the
            // active player at a fixed scale.
            if (ShowGameMenu)
            {
                float scenarioButtonSize = 250;
                var scenarioButtonpos = new ButtonPos(200, 30, new Vector2(0, 275),
                                                      ButtonPos.LayoutType.Vertical,
                                                      new Rectangle(0, 275, 125, (int) scenarioButtonSize));

                IEnumerable<CohCards> lstCards = GameScene.CardManager.GetCardsForPlayer(Context.ActivePlayer);
                if (lstCards != null)
                {
                    float workScale = 0.5208333f;

                    scenarioButtonpos.SetScale(workScale);
                    foreach (CohCards card in lstCards)
                    {
                        Texture2D smallTexture = card.GetSmallTexture();
                        testButtonPos = GameScene.Button4Manager.AddButton(smallTexture, scenarioButtonpos, workScale);
                        testButtonPos.TooltipText = String.Format("{0}: {1}", card.Name, card.Text);
                        if (card.CapCost > 0)
                        {
                            testButtonPos.TooltipText += String.Format(" CAPs: {0}", card.CapCost);
                        }
                        if (card.APCost > 0)
                        {
                            testButtonPos.TooltipText += String.Format(" APs: {0}", card.APCost);
                        }
                        if (card.ApOrCapCost > 0)
                        {
                            testButtonPos.TooltipText += String.Format(" CAPs or APs: {0}", card.ApOrCapCost);
                        }
                        testButtonPos.TooltipTexture = card.GetTexture();
                        // PlayCard receives the owning player's name and the card name as tokens.
                        testButtonPos.ButtonPressData.Tokens = new[] {Context.ActivePlayer.Name.ToString(), card.Name};
                        testButtonPos.ButtonPressingTokensHandler += UserInterface.PlayCard;
                        if (!new PlayCard_Command(card).CanDo())
                        {
                            testButtonPos.IsGhosted = true;
                        }
                        // The layout steps by the unscaled small texture size; the overflow
                        // handling lives in ButtonPos.
                        scenarioButtonpos.Step(new Vector2(0, smallTexture.Height), new Vector2(smallTexture.Width, 0));
                    }
                } //end if no scenario cards
            }

            RefreshRnfAndStrikes(device);
        }

        /// <summary>
        /// Builds the right-hand menu column from the top-right anchor when the menu is shown, or
        /// only the show-menu toggle when it is hidden.
        /// </summary>
        private void RefreshGameButtons(Rectangle buttonRect, GraphicsDevice device, float scale)
        {            
            Button4 testButtonPos;
            if (ShowGameMenu)
            {
                var posOfTopRight = new Vector2(device.Viewport.Width - 100, 170);
                // Buttons 50-scaled apart going down from 170 pixels, inside a column 100 wide
                // that ends 400 pixels short of the screen height.
                var startButtonPos = new ButtonPos(50*scale, 50*scale, posOfTopRight,
                                                   ButtonPos.LayoutType.Vertical,
                                                   new Rectangle(device.Viewport.Width - 100, 170, 100,
                                                                 device.Viewport.Height - 400))
                                         {
                                             GroupStepLeftOrUp = true
                                         };

                //hide game menu
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\GameMenuHideToggle", startButtonPos, scale);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Hide_Game_Menu;
                testButtonPos.ButtonPressHandler += delegate
                                                        {
                                                          ShowGameMenu = false;
                                                            Refresh();
                                                        };
                startButtonPos.Step();

                //view game narrative log
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\OpenHistory", startButtonPos,
                                                                   scale);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Game_History;
                testButtonPos.ButtonPressHandler += delegate
                                                        {
                                                            IModalGizmo gizmo =
                                                                new ListBoxXna(
                                                                    GameScene.GameObserverManager.GetGameHistory(),
                                                                    new Vector2(256, 128),
                                                                    new Vector2(device.Viewport.Width - 256,
                                                                                device.Viewport.Height - 128),
                                                                    Context.GameScene.ZalteVan);
                                                            AddModalGizmo(gizmo);
                                                        };
                startButtonPos.Step();

                //view game combat stats
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\CombatStats",
                                                                   startButtonPos, scale);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Combat_Statistics;
                testButtonPos.ButtonPressHandler +=
                    delegate
                        {
                            IModalGizmo gizmo =
                                new ListBoxXna(CombatStats.Instance.KillReport(),
                                               new Vector2(256, 128),
                                               new Vector2(device.Viewport.Width - 256,
                                                           device.Viewport.Height - 128),
                                               Context.GameScene.ZalteVan);
                            AddModalGizmo(gizmo);
                        };
                startButtonPos.Step();

                
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\ShowMap", startButtonPos, scale);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Display_Firefight_Map;
                testButtonPos.ButtonPressHandler += delegate
                                                        {
                                                            ShouldDrawIntroMap = !ShouldDrawIntroMap;
                                                        };
                startButtonPos.Step();

                //save the game
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\SaveGame",
                                                                   startButtonPos, scale);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Save_Game;
                // In a network game saving goes through UserInterface so it passes through the
                // shared command path; locally a SaveGame_Command runs directly.
                if (NetworkGame.NetworkFacade.Game.IsActiveGame)
                {
                    testButtonPos.ButtonPressingTokensHandler += UserInterface.SaveGame;
                }
                else
                {
                    testButtonPos.Command = new SaveGame_Command(this.GameScene);
                }
                startButtonPos.Step();

                //open game
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\LoadGame",
                                                                   startButtonPos, scale);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Open_Game;
                testButtonPos.Command = new OpenGame_Command(this.GameScene);
                startButtonPos.Step();

                // Moves the layout cursor to 50 right and 50 below the column anchor before the
                // remaining buttons.
                startButtonPos.SetPosition(posOfTopRight.X + 50,
                                           posOfTopRight.Y + 50);

                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\GamePreferences",
                                                                   startButtonPos, scale);
                testButtonPos.TooltipText = Resources.Preferences;
                testButtonPos.ButtonPressHandler +=
                    delegate
                        {
                            // Opens the WPF preferences window as a 1024 by 768 borderless dialog
                            // centered on the display mode, so 1920 wide gives Left 448.
                            var dev =
                                this.GameScene.ZalteVan.Services.GetService(typeof (GraphicsDeviceManager)) as
                                GraphicsDeviceManager;
                            var toggler =
                                new FullscreenToggler(dev);
                            var wpfy = new Window
                                           {
                                               Title = Resources.Preferences,
                                               WindowStyle = WindowStyle.None,
                                               ResizeMode = ResizeMode.NoResize,
                                               ShowActivated = true,
                                               Height = 768,
                                               Width = 1024,
                                               Left = (device.DisplayMode.Width - 1024)/2,
                                               Top = (device.DisplayMode.Height - 768)/2,
                                               Topmost = true
                                           };
                            var shell = new OptionsWpfControl(wpfy);
                            wpfy.Content = shell;
                            // Game updates are suspended for exactly as long as the modal dialog
                            // is open, then the fullscreen toggler restores the display mode.
                            this.GameScene.ZalteVan.SuspendUpdate =
                                true;
                            wpfy.ShowDialog();
                            this.GameScene.ZalteVan.SuspendUpdate =
                                false;
                            toggler.Done();
                        };
                startButtonPos.Step();

                var cam =
                    this.GameScene.ZalteVan.Services.GetService(typeof (QuakeCamera)) as QuakeCamera;
                // The button shows the current camera mode and its command switches to the other
                // mode; the camera mode event then triggers Refresh.
                if (cam.Mode == QuakeCamera.Modes.Standard)
                {
                    testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\CameraNormal",
                                                                       startButtonPos, scale);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Change_Camera____Normal_View;
                    testButtonPos.Command =
                        new ChangeCameraMode_Command(cam, QuakeCamera.Modes.TopDown);
                    startButtonPos.Step();
                }
                else if (cam.Mode == QuakeCamera.Modes.TopDown)
                {
                    testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\CameraTopDown",
                                                                       startButtonPos, scale);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Change_Camera____Top_Down_View;
                    testButtonPos.Command =
                        new ChangeCameraMode_Command(cam, QuakeCamera.Modes.Standard);
                    startButtonPos.Step();
                }

                // Shows the option to switch to the other counter style; both branches use the
                // same toggle command.
                if (OptionManager.Instance.IsUsing2DCounters())
                {
                    testButtonPos =
                        GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\Select3DView", startButtonPos, scale);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Show_3D_Units;
                    testButtonPos.Command =
                        new ToggleChitUnitsPreference_Command();
                    startButtonPos.Step();
                }
                else
                {
                    testButtonPos =
                        GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\SelectChitView", startButtonPos,
                                                           scale);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Show_Chit_Units;
                    testButtonPos.Command =
                        new ToggleChitUnitsPreference_Command();
                    startButtonPos.Step();
                }

                // The dice camera button shows its current state and refreshes after toggling so
                // its texture changes.
                if (GameScene.PreferenceManager.AreUsingDiceCamera)
                {
                    testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\DiceCameraOn",
                                                                       startButtonPos, scale);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Turn_Dice_Camera_off_;
                    testButtonPos.ButtonPressHandler +=
                        delegate
                            {
                                GameScene.PreferenceManager.ToggleDiceCamera();
                                Refresh();
                            };
                    startButtonPos.Step();
                }
                else
                {
                    testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\DiceCameraOff",
                                                                       startButtonPos, scale);
                    testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Turn_Dice_Camera_on_;
                    testButtonPos.ButtonPressHandler +=
                        delegate
                            {
                                GameScene.PreferenceManager.ToggleDiceCamera();
                                Refresh();
                            };
                    startButtonPos.Step();
                }

                //help button
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\Help",
                                                                   startButtonPos, scale);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Open_In_Game_Help;
                testButtonPos.Command = new NoCommand();
                // Help opens a borderless, topmost modal window the size of the viewport at the
                // top-left corner.
                testButtonPos.Command.AddExecutor(() =>
                                                      {
                                                          var window = new Window
                                                                           {
                                                                               Title = Resources.
                                                                                   PlayerInputState_RefreshGameButtons_In_Game_Help,
                                                                               WindowStyle = WindowStyle.None,
                                                                               ResizeMode = ResizeMode.NoResize,
                                                                               WindowStartupLocation =
                                                                                   WindowStartupLocation.Manual,
                                                                               ShowActivated = true,
                                                                               Height = device.Viewport.Height,
                                                                               Width = device.Viewport.Width,
                                                                               Left = 0,
                                                                               Top = 0,
                                                                               Topmost = true
                                                                           };
                                                          var helpReader = new HelpReader(window, AppPath.HelpFile);
                                                          window.Content = helpReader;
                                                          window.ShowDialog();
                                                      });
                startButtonPos.Step();

                //Quit game
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\ExitIcon",
                                                                   startButtonPos, scale);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Exit_to_main_menu;
                testButtonPos.Command = new NoCommand();
                // Leaving announces our gamer name through UserInterface before ending the game
                // and returning to the main menu.
                testButtonPos.Command.AddExecutor(() =>
                                                      {
                                                          UserInterface.GamerLeaveTheGame(
                                                              NetworkFacade.Game.OurGamerName);
                                                          EndGameAndReturnToMainMenu();
                                                      });
                startButtonPos.Step();
            }
            else
            {
                // With the menu hidden, only the show toggle is built, at the same top-right
                // anchor.
                var hideOrShowButtonPos = new ButtonPos(50, 50, new Vector2(device.Viewport.Width - 100, 170),
                                                        ButtonPos.LayoutType.Vertical, buttonRect);
                testButtonPos = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\GameMenuShowToggle",
                                                                   hideOrShowButtonPos, scale);
                testButtonPos.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Show_Game_Menu;
                testButtonPos.ButtonPressHandler += delegate
                                                        {
                                                            ShowGameMenu = true;
                                                            Refresh();
                                                        };
                hideOrShowButtonPos.Step();
            }
        }

        /// <summary>
        /// Adds clock-strip buttons: per turn, one reinforcement icon per side listing that turn's
        /// arrivals, then artillery plan and strike icons for the current turn onwards. Positions
        /// repeat DrawTime's arithmetic so icons sit on their segments.
        /// </summary>
        private void RefreshRnfAndStrikes(GraphicsDevice device)
        {
            int clockeWidth = (Context.GameScene.Scenario.GameLengthInTurns*EmptyTimeTexture.Width +
                           ClockEndLeft.Width + ClockEndRight.Width);
            int x = (device.Viewport.Width - clockeWidth)/2;
            int work = x;
            work += ClockEndLeft.Width;
            for (int i = 0; i < Context.GameScene.Scenario.GameLengthInTurns; ++i)
            {
                if (this.GameScene.Scenario.ReinforcementList != null)
                {
                    var rnfToolTip = new StringBuilder();
                    var rnfToolTipRu = new StringBuilder();
                    foreach (CohReinforcements r in this.GameScene.Scenario.ReinforcementList)
                    {
                        // Scenario turns are 1-based while i is a 0-based segment index.
                        if (r.ForTurn == i + 1)
                        {
                            if (r.DetailPiece != null || !String.IsNullOrEmpty(r.MasterName) ||
                                !String.IsNullOrEmpty(r.UnitName))
                            {
                                // An entry without a usable name from either MasterName or GetName
                                // adds nothing.
                                string workName = String.IsNullOrEmpty(r.MasterName) ? r.GetName() : r.MasterName;
                                if (!String.IsNullOrEmpty(workName))
                                {
                                    if (r.PlayerName == PlayerName.Germans)
                                    {
                                        // The header and instruction lines are added once, before
                                        // the first name.
                                        if (rnfToolTip.Length == 0)
                                        {
                                            rnfToolTip.AppendLine(Resources.PlayerInputState_RefreshRnfAndStrikes_German_Reinforcements);
                                            rnfToolTip.AppendLine(Resources.PlayerInputState_RefreshRnfAndStrikes_Click_to_highlight_entry_locations_on_the_map_);
                                            rnfToolTip.AppendLine("--------------");
                                        }
                                        rnfToolTip.AppendLine(workName);
                                    }
                                    if (r.PlayerName == PlayerName.Russians)
                                    {
                                        if (rnfToolTipRu.Length == 0)
                                        {
                                            rnfToolTipRu.AppendLine(Resources.PlayerInputState_RefreshRnfAndStrikes_Russian_Reinforcements);
                                            rnfToolTipRu.AppendLine(Resources.PlayerInputState_RefreshRnfAndStrikes_Click_to_highlight_entry_locations_on_the_map_);
                                            rnfToolTipRu.AppendLine("--------------");
                                        }
                                        rnfToolTipRu.AppendLine(workName);
                                    }
                                }
                            }
                        }
                    }
                    if (rnfToolTip.Length > 0)
                    {
                        // German icon sits 3 pixels into the segment, raised by its own height;
                        // the handler captures workI, a per-iteration copy of i, so each button
                        // refers to its own turn.
                        Texture2D rnfSymbol = Context.PlayerManager[PlayerName.Germans].SmallSymbol;
                        int workY = -rnfSymbol.Height;
                        int workX = 3;
                        var pos = new Vector2(work + workX, ClockEndLeft.Height - rnfSymbol.Height/2 + workY);
                        var rnfButton = new Button4(Context.GameScene.Button4Manager, rnfSymbol, pos, 1.0f, "",
                                                    Rectangle.Empty, false)
                                            {
                                                TooltipText = rnfToolTip.ToString()
                                            };
                        // ReSharper disable AccessToModifiedClosure
                        int workI = i;
                        // ReSharper restore AccessToModifiedClosure
                        rnfButton.ButtonPressHandler +=
                          
                            delegate(ButtonPressData data)
                                {
                                    // Clicking merges every German entry region for that turn into
                                    // one selection and passes its inverse to BuildFow, so
                                    // everything except the entry hexes is fogged.
                                    string fileName =
                                        GameScene.Scenario.GetDefaultReinforcementScriptFilename(
                                            PlayerName.Germans);
                                    var sel = new MapSelect(GameScene.HexMap);
                                    foreach (
                                        CohReinforcements r in
                                            GameScene.Scenario.ReinforcementList)
                                    {
                                        if (r.ForTurn == workI + 1 && r.PlayerName == PlayerName.Germans)
                                        {
                                            MapSelect workSel =
                                                r.Region.RnfPlacementScriptToMapSelect(Context, fileName);
                                            foreach (MapCoord mapCoord in workSel)
                                            {
                                                sel.Select(mapCoord);
                                            }
                                        }
                                    }
                                    HexRegionDescription.BuildFow(Context.GameScene.Terrain,
                                                                  Context.GameScene.LineOfSight,
                                                                  new List<MapSelect>
                                                                      {sel.CalcInverseRegion(this.GameScene.HexMap)});
                                };
                        GameScene.Button4Manager.AddButton(rnfButton, pos);
                    }
                    if (rnfToolTipRu.Length > 0)
                    {
                        Texture2D rnfSymbol = Context.PlayerManager[PlayerName.Russians].SmallSymbol;
                        int workY = -rnfSymbol.Height;
                        // Russian icon is right-aligned within the segment, also 3 pixels in.
                        int workX = EmptyTimeTexture.Width - rnfSymbol.Width + 3;
                        var pos = new Vector2(work + workX, ClockEndLeft.Height - rnfSymbol.Height/2 + workY);
                        var rnfButton = new Button4(Context.GameScene.Button4Manager, rnfSymbol, pos, 1.0f, "",
                                                    Rectangle.Empty, false)
                                            {
                                                TooltipText = rnfToolTipRu.ToString()
                                            };
                        // ReSharper disable AccessToModifiedClosure
                        int workI = i;
                        // ReSharper restore AccessToModifiedClosure
                        rnfButton.ButtonPressHandler +=

                            delegate(ButtonPressData data)
                            {
                                string fileName =
                                    GameScene.Scenario.GetDefaultReinforcementScriptFilename(
                                        PlayerName.Russians);
                                var sel = new MapSelect(GameScene.HexMap);
                                foreach (
                                    CohReinforcements r in
                                        GameScene.Scenario.ReinforcementList)
                                {
                                    if (r.ForTurn == workI + 1 && r.PlayerName == PlayerName.Russians)
                                    {
                                        MapSelect workSel =
                                            r.Region.RnfPlacementScriptToMapSelect(Context, fileName);
                                        foreach (MapCoord mapCoord in workSel)
                                        {
                                            sel.Select(mapCoord);
                                        }
                                    }
                                }
                                HexRegionDescription.BuildFow(Context.GameScene.Terrain,
                                                              Context.GameScene.LineOfSight,
                                                              new List<MapSelect>
                                                                  {sel.CalcInverseRegion(this.GameScene.HexMap)});
                            };
                        GameScene.Button4Manager.AddButton(rnfButton, pos);
                    }
                }
                work = work + EmptyTimeTexture.Width;
            }
            // Artillery icons begin at the current turn's segment, skipping turns already past.
            work = x;
            work += (ClockEndLeft.Width + (Context.TurnNumber - 1)*EmptyTimeTexture.Width);

            // Centers the artillery icon in a segment and adds 2: a 32-pixel segment and 20-pixel
            // icon give 8.
            int artSize = EmptyTimeTexture.Width - ArtilleryPlanTexture.Width;
            int offset = artSize/2 + 2;
            for (int turn = Context.TurnNumber - 1; turn < Context.GameScene.Scenario.GameLengthInTurns; ++turn)
            {
                var toolTip = new StringBuilder();
                var workForTurn = new StringBuilder();
                // Every PlayerName starts at 0; one map sums strikes planned on this turn, the
                // other sums strikes landing on this turn, per player.
                var forTurn = new Dictionary<PlayerName, int>();
                var onTurn = new Dictionary<PlayerName, int>();
                foreach (PlayerName playerName in Enum.GetValues(typeof (PlayerName)))
                {
                    forTurn[playerName] = 0;
                    onTurn[playerName] = 0;
                }
                foreach (ArtilleryScenarioData artyData in GameScene.Scenario.ArtilleryList)
                {
                    if (artyData.PlanOnTurn == turn + 1)
                    {
                        forTurn[artyData.PlayerName] += artyData.NumberOfStrikes;
                    }
                    if (artyData.PlanForTurn == turn + 1)
                    {
                        onTurn[artyData.PlayerName] += artyData.NumberOfStrikes;
                    }
                }
                foreach (PlayerName playerName in forTurn.Keys)
                {
                    if (forTurn[playerName] > 0)
                    {
                        toolTip.Append(GameScene.PlayerManager[playerName].Adjective + " plans: " +
                                       forTurn[playerName].ToString(CultureInfo.InvariantCulture));
                    }
                }
                foreach (PlayerName playerName in onTurn.Keys)
                {
                    if (onTurn[playerName] > 0)
                    {
                        workForTurn.Append(GameScene.PlayerManager[playerName].Adjective + " strikes: " +
                                           onTurn[playerName].ToString(CultureInfo.InvariantCulture));
                    }
                }

                // The plan icon sits on top of the strip and the strike icon 9 pixels from its
                // bottom, each with its summary tooltip.
                if (GameScene.Scenario.ArtilleryList.Any(a => a.PlanOnTurn == turn + 1))
                {
                    var pos2 = new Vector2(work + offset, ClockEndLeft.Height - ArtilleryPlanTexture.Height);
                    var button = new Button4(Context.GameScene.Button4Manager, ArtilleryPlanTexture, pos2, 1.0f, "",
                                             Rectangle.Empty, false)
                                     {
                                         TooltipText = toolTip.ToString()
                                     };
                    GameScene.Button4Manager.AddButton(button, pos2);
                }
                if (GameScene.Scenario.ArtilleryList.Any(a => a.PlanForTurn == turn + 1))
                {
                    var pos2 = new Vector2(work + offset, ClockEndLeft.Height - 9);
                    var button = new Button4(Context.GameScene.Button4Manager, ArtilleryStrikeTexture, pos2, 1.0f, "",
                                             Rectangle.Empty, false)
                                     {
                                         TooltipText = workForTurn.ToString()
                                     };
                    GameScene.Button4Manager.AddButton(button, pos2);
                }
                work += EmptyTimeTexture.Width;
            }
        }

        /// <summary>
        /// Autosaves at most once per initiative result. Network games save through UserInterface;
        /// local games rotate ten slots and save into AutoSave1.
        /// </summary>
        private void Autosave()
        {
            if (!OptionManager.Instance.Autosave())
            {
                return;
            }
            if (NetworkGame.NetworkFacade.Game.IsActiveGame)
            {
                UserInterface.SaveGame(UserInterface.NullString);
                return;
            }
            const int slots = 10;
            string doc = AppPath.SaveGamePath;

            string first = Path.Combine(doc, "AutoSave" + slots + AppPath.SaveExtension);
            try
            {
                File.Delete(first);
            }
            catch (Exception e)
            {
                ReportSubject.Report(Resources.PlayerInputState_Autosave_Autosave_Failed_ + e.Message);
                return;
            }
            // Shifts slots up: with slots 10 the old AutoSave10 was deleted, then 9 moves to 10, 8
            // to 9 down to 1 to 2, freeing slot 1. Any IO failure reports and abandons the save.
            for (int index = slots - 1; index >= 1; --index)
            {
                int x = index + 1;
                string first1 = Path.Combine(doc, "AutoSave" + index + AppPath.SaveExtension);
                string second = Path.Combine(doc, "AutoSave" + x + AppPath.SaveExtension);
                if (File.Exists(first1))
                {
                    try
                    {
                        File.Move(first1, second);
                    }
                    catch (Exception e)
                    {
                        ReportSubject.Report(Resources.PlayerInputState_Autosave_Autosave_Failed_ + e.Message);
                        return;
                    }
                }
            }
            string second1 = Path.Combine(doc, "AutoSave" + 1 + AppPath.SaveExtension);
            this.GameScene.SaveGame(second1);
        }

        /// <summary>
        /// Handles typing while chatting and opening chat with Enter in a network game. Only keys
        /// pressed this frame and not the last are read, so holding a key adds one character.
        /// </summary>
        [Localizable(false)]
        private void UpdateChatting(XnaInput input)
        {
            if (InputMode == InputModes.Chatting)
            {
                bool shift = input.KeyState.IsKeyDown(Keys.LeftShift) || input.KeyState.IsKeyDown(Keys.RightShift);

                if (input.KeyState.IsKeyDown(Keys.Escape) && !input.LastKeyState.IsKeyDown(Keys.Escape))
                {
                    ChatString = "";
                    InputMode = InputModes.Normal;
                    return;
                }
                if (input.KeyState.IsKeyDown(Keys.Back) && !input.LastKeyState.IsKeyDown(Keys.Back))
                {
                    if (ChatString.Length > 0)
                    {
                        ChatString = ChatString.Substring(0, ChatString.Length - 1);
                    }
                    return;
                }
                // Enter sends only non-empty text; an empty line keeps chat open.
                if (input.KeyState.IsKeyDown(Keys.Enter) && ChatString.Length > 0)
                {
                    SendChat();
                    InputMode = InputModes.Normal;
                    return;
                }
                // Keys newly down this frame compared with last frame.
                IEnumerable<Keys> doNotWork = input.KeyState.GetPressedKeys().Except(input.LastKeyState.GetPressedKeys());
                foreach (Keys key in doNotWork)
                {
                    string text = key.ToString();
                    switch (key)
                    {
                        case Keys.D0:
                            text = (shift ? ")" : "0");
                            break;
                        case Keys.D1:
                            text = (shift ? "!" : "1");
                            break;
                        case Keys.D2:
                            text = (shift ? "@" : "2");
                            break;
                        case Keys.D3:
                            text = (shift ? "#" : "3");
                            break;
                        case Keys.D4:
                            text = (shift ? "$" : "4");
                            break;
                        case Keys.D5:
                            text = (shift ? "%" : "5");
                            break;
                        case Keys.D6:
                            text = (shift ? "^" : "6");
                            break;
                        case Keys.D7:
                            text = (shift ? "&" : "7");
                            break;
                        case Keys.D8:
                            text = (shift ? "*" : "8");
                            break;
                        case Keys.D9:
                            text = (shift ? "(" : "9");
                            break;
                        case Keys.Space:
                            text = " ";
                            break;
                        case Keys.OemComma:
                            text = ",";
                            break;
                        case Keys.OemPeriod:
                            text = ".";
                            break;
                        case Keys.OemQuestion:
                            text = "?";
                            break;
                        case Keys.OemQuotes:
                            text = "'";
                            break;
                        case Keys.OemSemicolon:
                            text = (shift ? ":" : ";");
                            break;
                        case Keys.OemMinus:
                            text = (shift ? "_" : "-");
                            break;
                    }
                    // Key names longer than one character, such as LeftShift or F1, add nothing;
                    // single letters from key names like "A" are lowercased unless Shift is held.
                    if (text.Length == 1)
                    {
                        if (text.All(char.IsLetter))
                        {
                            if (!input.KeyState.IsKeyDown(Keys.LeftShift) &&
                                !input.KeyState.IsKeyDown(Keys.RightShift))
                                text = text.ToLower();
                        }
                        ChatString += text;
                    }
                }

                return;
            }
            // Enter opens chat only on its first frame down, in an active network game, from
            // Normal mode.
            if (InputMode == InputModes.Normal)
            {
                if (NetworkFacade.Game.IsActiveGame)
                {
                    if (input.KeyState.IsKeyDown(Keys.Enter))
                    {
                        if (!input.LastKeyState.IsKeyDown(Keys.Enter))
                        {
                            InputMode = InputModes.Chatting;
                            ChatString = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prefixes our gamer name and "&gt; ", sends through UserInterface, then clears the
        /// buffer.
        /// </summary>
        private void SendChat()
        {
            ChatString = (NetworkFacade.Game.OurGamerName + "> " + ChatString);
            UserInterface.ChatString(ChatString);
            ChatString = "";
        }

        /// <summary>
        /// Handler for Space and the bonus-move Pass button. In a group bonus move it finishes
        /// bonus moves for the moving piece and advances only if the player is done; in a single
        /// bonus move it goes straight to the next player.
        /// </summary>
        private void SkipUnitPassOrQuitBonus(string[] tokens)
        {
            if (PerformingBonusMove)
            {
                if (Context.IsGroupActivation())
                {
                    string nameOfPiece = Context.MovingPiece != null ? Context.MovingPiece.UnitName : "";                   
                    PerformingBonusMove = false;
                    UserInterface.FinishBonusMovesInGroupActivation(nameOfPiece);
                    Processor.NextPlayerIfDone();
                    return;
                }
                UserInterface.NextPlayer(null);
                return;
            }
            UserInterface.Pass(tokens);
        }

        /// <summary>
        /// Rebuilds the terrain lines for TerrainTooltipCoord: each map tile of the hex's property
        /// is wrapped at 45% of the viewport width and its lines are added in reverse order, then
        /// the base tile's tooltip is added last.
        /// </summary>
        private void BuildTooltipList(GraphicsDevice device)
        {
            TerrainTooltipList.Clear();
            HexProperty prop = Context.GameScene.HexMap.GetProp(TerrainTooltipCoord);
            if (prop != null)
            {
                foreach (IMapTile tile in prop.ToIMapTiles())
                {
                    List<string> x = Measurer.BreakIntoStringList(tile.GetTooltip(),
                                                                  (int) ((device.Viewport.Width/2)*0.9f), "     ");
                    x.Reverse();
                    foreach (string s in x)
                    {
                        TerrainTooltipList.Add(s);
                    }
                }
            }
            IMapTile tile2 = Context.GameScene.HexMap.GetTile(TerrainTooltipCoord);
            TerrainTooltipList.Add(tile2.GetTooltip());
        }

        /// <summary>
        /// Starts a flyby to the pointer hex. The target keeps the current view direction: the
        /// reversed forward vector is normalized, then scaled by height / its Y so the camera ends
        /// exactly the current height above the hex.
        /// </summary>
        private void CameraFlyto()
        {
            var cam = this.GameScene.ZalteVan.Services.GetService(typeof (FlyCamera)) as FlyCamera;
            var qcam = this.GameScene.ZalteVan.Services.GetService(typeof (QuakeCamera)) as QuakeCamera;
            var lgp = (WorldCoord) GameScene.Terrain.PointerMapCoord;
            var lgpv = new Vector3(lgp.x, lgp.y, lgp.z);
            float height = qcam.GetHeight();
            Vector3 fwdV = qcam.Forward;
            var backward = -fwdV;
            backward.Normalize();
            // For example height 40 and a backward Y of 0.5 scale by 80, giving a Y offset of 40.
            float totaly = height/backward.Y;
            backward = backward*totaly;
            if (cam != null)
            {
                cam.StartFlyby(qcam.Position, qcam.TargetPosition, lgpv + backward, (Vector3) lgp, qcam.Forward);
            }
        }

        /// <summary>
        /// Queued AI commands run first, one whole list per call; only when none are queued does a
        /// computer player's turn start the AI thread. Both count as busy for Update.
        /// </summary>
        private bool PerformingAICommands()
        {
            if (ICommand.AICommandList.Count > 0)
            {
                var pieces = new Piece[Context.ActivePieces.Count];
                Context.ActivePieces.CopyTo(pieces, 0);

                ICommand.ExecuteAIList();
                return true;
            }
            if (Context.ActivePlayer.IsComputer)
            {
                AIThread.Execute(Context);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Aborts the AI only if it is running; called from the end-of-turn event.
        /// </summary>
        public void StopAIThread()
        {
            if (AIThread.IsRunning())
            {
                AIThread.Abort();
            }
        }

        /// <summary>
        /// Holds back input for a short delay after an attack or rally so the human can see what just happened.
        /// </summary>
        private class TimeoutManager
        {
            /// <summary>
            /// Null when no delay is active; set by an attack or rally and reset once the delay has
            /// elapsed.
            /// </summary>
            private GameTime TimeoutStarted;

            public TimeoutManager()
            {
                AttackLocation_Command.ExecutingHandler += TimeoutHandler;
                Rally_Command.ExecutingHandler += TimeoutHandler;
            }

            private void TimeoutHandler(Context context)
            {
                Start(context.GameTime);
            }

            private void Start(GameTime now)
            {
                // Stores the current times at the moment of the attack or rally.
                TimeoutStarted = new GameTime(now.TotalRealTime, now.ElapsedRealTime, now.TotalGameTime,
                                              now.ElapsedGameTime);
            }

            /// <summary>
            /// Compares real time, not game time: with a 1500 ms delay started at 10.0 s, a check
            /// at 11.2 s is 1200 ms in and returns true; the first check at or after 11.5 s clears
            /// the start and returns false.
            /// </summary>
            public bool AreWeInTimeout(GameTime now)
            {
                if (TimeoutStarted == null)
                {
                    return false;
                }
                TimeSpan diff = now.TotalRealTime.Subtract(TimeoutStarted.TotalRealTime);
                if (diff.TotalMilliseconds < OptionManager.Instance.GameDelayInMs)
                {
                    return true;
                }
                TimeoutStarted = null;
                return false;
            }
        }

        /// <summary>
        /// Handles mouse input per InputMode, mouseover cursors, hints, facing arrow decals and the
        /// two dot path managers (near and long range shots).
        /// </summary>
        internal class PlayerInputStateProcessor
        {
            public readonly DotPathManager DotPathManager;
            public readonly DotPathManager LongRangeDotPathManager;
            private readonly GameScene.GameScene GameScene;
            private readonly PlayerInputState PlayerInputState;
            private Piece LastTargetForDotManager;
            private bool LastIsGroupActivationKeyDown;
            private GameTime LastMouseoverUpdateTime;
            /// <summary>
            /// Full mouseover recomputation runs at most once every 0.75 s of real time.
            /// </summary>
            private const float UpdateMouseoverEverySeconds = 0.75f;
            /// <summary>
            /// A press released within 500 ms counts as a click; longer holds are camera drags and
            /// are ignored.
            /// </summary>
            private const float DoubleClickTime = 500; //ms
            /// <summary>
            /// Game times of the last left and right presses, used to measure how long each button
            /// was held.
            /// </summary>
            private TimeSpan LeftClickStartTime;
            private TimeSpan RightClickStartTime;

            public PlayerInputStateProcessor(GameScene.GameScene gameScene, Context context,
                                             PlayerInputState playerInputState)
            {
                DotPathManager = new DotPathManager(gameScene.ZalteVan, context.HexMap,
                                                    @"Data\Billboards\System\WhiteDot.png");
                LongRangeDotPathManager = new DotPathManager(gameScene.ZalteVan, context.HexMap,
                                                             @"Data\Billboards\System\GrayDot.png");
                var content = gameScene.ZalteVan.Services.GetService(typeof (ContentManager)) as ContentManager;
                DotPathManager.LoadContent(content);
                LongRangeDotPathManager.LoadContent(content);
                GameScene = gameScene;
                PlayerInputState = playerInputState;
            }

            #region Draw and Update

            /// <summary>
            /// Dispatches on InputMode; Chatting never reaches here because Update returns first.
            /// </summary>
            public void UpdateProcessTopLevel(GameTime gameTime, XnaInput input, GraphicsDevice device,
                                              QuakeCamera fpsCam,
                                              bool cautiously, bool isGroupSelectKeyDown)
            {
                switch (PlayerInputState.InputMode)
                {
                    // A fresh right press lays smoke if the pointer hex is a direct or indirect
                    // target, then clears targets and returns to Normal whether or not smoke was
                    // laid.
                    case InputModes.Smoking:
                        if (input.MouseState.RightButton == ButtonState.Pressed &&
                            input.LastMouseState.RightButton != ButtonState.Pressed)
                        {
                            if (PlayerInputState.Context.MovingPiece != null)
                            {
                                if (PlayerInputState.Context.HexMap.TargetSelection.IsSelected(
                                    PlayerInputState.GameScene.Terrain.PointerMapCoord) ||
                                    PlayerInputState.Context.HexMap.IndirectFireSelection.IsSelected(
                                        PlayerInputState.GameScene.Terrain.PointerMapCoord))
                                {
                                    PlayerInputState.UserInterface.LaySmoke(PlayerInputState.Context.MovingPiece.UnitName,
                                                                 Convert.ToString(PlayerInputState.GameScene.Terrain.PointerMapCoord.U),
                                                                 Convert.ToString(
                                                                     PlayerInputState.GameScene.Terrain.PointerMapCoord.V));
                                }
                            }
                            if (PlayerInputState.Context.MovingPiece != null)
                            {
                                PlayerInputState.Context.MovingPiece.Attacker.ClearTargets();
                                PlayerInputState.Context.MovingPiece.Attacker.ClearTargetsOnMap(
                                    PlayerInputState.Context.HexMap);
                            }
                            PlayerInputState.InputMode = InputModes.Normal;
                        }
                        break;
                    // Fire mode shows the attack cursor; a fresh left press attacks a valid target
                    // hex, then always clears targets and cursor flags and returns to Normal.
                    case InputModes.Firing:
                        {
                            CursorManager.Instance.Attack = true;
                            CursorManager.Instance.AttackTeam1 = false;
                            CursorManager.Instance.AttackTeam2 = false;
                            CursorManager.Instance.AttackTeam1And2 = false;
                            CursorManager.Instance.Invalid = false;
                            if (input.MouseState.LeftButton == ButtonState.Pressed &&
                                input.LastMouseState.LeftButton != ButtonState.Pressed)
                            {
                                if (PlayerInputState.Context.MovingPiece != null)
                                {
                                    if (PlayerInputState.Context.HexMap.TargetSelection.IsSelected(
                                        PlayerInputState.GameScene.Terrain.PointerMapCoord) ||
                                        PlayerInputState.Context.HexMap.IndirectFireSelection.IsSelected(
                                            PlayerInputState.GameScene.Terrain.PointerMapCoord))
                                    {
                                        ClearMouseoverTarget();
                                        PlayerInputState.UserInterface.AttackLocation(
                                            PlayerInputState.Context.MovingPiece.UnitName,
                                            Convert.ToString(PlayerInputState.GameScene.Terrain.PointerMapCoord.
                                                                 U),
                                            Convert.ToString(
                                                PlayerInputState.GameScene.Terrain.PointerMapCoord.V));
                                    }
                                }
                                if (PlayerInputState.Context.MovingPiece != null)
                                {
                                    PlayerInputState.Context.MovingPiece.Attacker.ClearTargets();
                                    PlayerInputState.Context.MovingPiece.Attacker.ClearTargetsOnMap(
                                        PlayerInputState.Context.HexMap);
                                }
                                CursorManager.Instance.Attack = false;
                                CursorManager.Instance.Invalid = false;
                                PlayerInputState.InputMode = InputModes.Normal;
                            }
                            break;
                        }
                    // A fresh left press on an uncarried piece that can load the mover loads it
                    // and leaves the mode; a fresh right press cancels. Other left clicks keep
                    // load mode on.
                    case InputModes.Loading:
                        {
                            CursorManager.Instance.Load = true;
                            if (input.MouseState.LeftButton == ButtonState.Pressed &&
                                input.LastMouseState.LeftButton != ButtonState.Pressed)
                            {
                                var pieces =
                                    GameScene.PieceManager.GetPieces(x => !x.Carrier.IsCarried());
                                Piece pickedPiece = ModelCollider.PickPieceFromList(pieces, input.MouseState,
                                                                                    device, fpsCam);
                                if (PlayerInputState.Context.MovingPiece != null && pickedPiece != null &&
                                    pickedPiece.Carrier.CanLoad(PlayerInputState.Context.MovingPiece, false))
                                {
                                    PlayerInputState.UserInterface.LoadUnit(
                                        PlayerInputState.Context.MovingPiece.UnitName,
                                        pickedPiece.UnitName);
                                    PlayerInputState.InputMode = InputModes.Normal;
                                    CursorManager.Instance.Load = false;
                                }
                            }
                            if (input.MouseState.RightButton == ButtonState.Pressed &&
                                input.LastMouseState.RightButton != ButtonState.Pressed)
                            {
                                PlayerInputState.InputMode = InputModes.Normal;
                                CursorManager.Instance.Load = false;
                            }
                            break;
                        }
                    case InputModes.Normal:
                        {
                            MouseRelatedNormalInput(gameTime, input, device, fpsCam, cautiously, isGroupSelectKeyDown);

                            break;
                        }
                }
            }

            /// <summary>
            /// Normal mode: short left release selects, attacks or deselects; short right release
            /// moves, or pivots if no move happened; otherwise mouseover runs. Returns true when a
            /// click was consumed.
            /// </summary>
            private bool MouseRelatedNormalInput(GameTime gameTime, XnaInput input, GraphicsDevice device,
                                                 QuakeCamera fpsCam,
                                                 bool cautiously, bool isGroupSelectKeyDown)
            {
                if (PlayerInputState.Context.ActivePlayer.IsComputer)
                {
                    return false;
                }
               
                PerformWheelScrollReport(input, device);
                PerformSideButtonsCycleThroughUnits(input);

                TimeSpan? leftButtonReleaseDelay = null;
                TimeSpan? rightButtonReleaseDelay = null;

                // Press and release edges are compared with the previous mouse state to time each
                // button.
                if (input.MouseState.LeftButton == ButtonState.Pressed && input.LastMouseState.LeftButton != ButtonState.Pressed)
                {
                    LeftClickStartTime = gameTime.TotalGameTime;
                }

                if (input.MouseState.LeftButton != ButtonState.Pressed && input.LastMouseState.LeftButton == ButtonState.Pressed)
                {
                    leftButtonReleaseDelay = gameTime.TotalGameTime - LeftClickStartTime;
                }

                if (input.MouseState.RightButton == ButtonState.Pressed && input.LastMouseState.RightButton != ButtonState.Pressed)
                {
                    RightClickStartTime = gameTime.TotalGameTime;
                }

                if (input.MouseState.RightButton != ButtonState.Pressed && input.LastMouseState.RightButton == ButtonState.Pressed)
                {
                    rightButtonReleaseDelay = gameTime.TotalGameTime - RightClickStartTime;
                }

                // Left release: clears the line-of-sight eyeball and picks the uncarried piece
                // under the mouse.
                if (leftButtonReleaseDelay != null && input.MouseState.LeftButton == ButtonState.Released)
                {
                    ModelSpace.Command.TestLOS_Command.ClearTheEyeball();
                    var pieces = GameScene.PieceManager.GetPieces(x => !x.Carrier.IsCarried());
                    Piece pickedPiece = ModelCollider.PickPieceFromList(pieces, input.MouseState, device, fpsCam);
                    if (!PlayerInputState.PerformingBonusMove && pickedPiece != null)
                    {
                        if (pickedPiece.TeamName == PlayerInputState.Context.ActivePlayer.TeamName)
                        {
                            // Activates a different friendly piece when activation is allowed,
                            // Shift is held, or the piece is already among the active pieces.
                            if (PlayerInputState.GameScene.Context.MovingPiece != pickedPiece &&
                                (IsActivatingForbidden() == false || isGroupSelectKeyDown ||
                                 GameScene.Context.ActivePieces.Contains(pickedPiece)))
                            {
                                if (PerformActivate(isGroupSelectKeyDown, pickedPiece))
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            if (PerformAttack(pickedPiece))
                            {
                                return true;
                            }
                        }
                    }
                    // A click on ground with visible enemies attacks that hex when the mover may.
                    MapCoord coordUnderMouse = PlayerInputState.GameScene.Terrain.PointerMapCoord;
                    if (AreVisibleEnemiesInHex(coordUnderMouse, PlayerInputState.Context.ActivePlayer.TeamName) &&
                        !PlayerInputState.PerformingBonusMove)
                    {
                        if (PerformAttack(coordUnderMouse))
                        {
                            return true;
                        }
                    }

                    // A short click that did nothing else deselects, but only outside bonus moves,
                    // when activation is allowed and at most one piece is active.
                    if (leftButtonReleaseDelay.Value.TotalMilliseconds < DoubleClickTime)
                    {
                        if (PlayerInputState.PerformingBonusMove == false && !IsActivatingForbidden() &&
                            PlayerInputState.Context.ActivePieces.Count <= 1)
                        {
                            PlayerInputState.UserInterface.ActivateUnit(UserInterface.NullString);
                            PlayerInputState.InputMode = InputModes.Normal;
                        }
                    }
                }

                // Short right release with a mover: group activation moves only if the mover has
                // not group-moved yet or is in a bonus move; otherwise a single move is tried.
                if (PlayerInputState.Context.MovingPiece != null && rightButtonReleaseDelay != null)
                {
                    if (rightButtonReleaseDelay.Value.TotalMilliseconds < DoubleClickTime &&
                        input.MouseState.RightButton == ButtonState.Released)
                    {
                        ModelSpace.Command.TestLOS_Command.ClearTheEyeball();
                        if (PlayerInputState.Context.IsGroupActivation())
                        {
                            if ((!PlayerInputState.Context.MovingPiece.MovedWithGroupMoveThisActivation ||
                                 PlayerInputState.Context.MovingPiece.Mover.IsMakingBonusMove()) &&
                                PerformGroupMove(cautiously))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (PerformSingleMove(cautiously))
                            {
                                return true;
                            }
                        }
                    }
                }

                // If no move consumed the click, the same short right release pivots toward the
                // pointer hex, except during bonus moves.
                if (PlayerInputState.PerformingBonusMove == false
                    && PlayerInputState.Context.MovingPiece != null
                    && PlayerInputState.Context.MovingPiece != null && rightButtonReleaseDelay != null
                    &&
                    rightButtonReleaseDelay.Value.TotalMilliseconds < DoubleClickTime &&
                    input.MouseState.RightButton == ButtonState.Released)
                {
                    ModelSpace.Command.TestLOS_Command.ClearTheEyeball();
                    return PerformPivot();
                }

                // The move decal is cleared on every pass that reaches here; DoGroundMouseover
                // sets it again when the pointer is over a reachable hex.
                PlayerInputState.MoveDecalAt = null;
                PieceMouseover(gameTime, input, device, fpsCam, isGroupSelectKeyDown);
                return false;
            }
            

            /// <summary>
            /// Scrolls the full report by one line when the wheel turns over its left half. Delta
            /// is last minus current, so a wheel value rising from 120 to 240 gives -120 and
            /// scrolls up.
            /// </summary>
            private void PerformWheelScrollReport(XnaInput input, GraphicsDevice device)
            {
                float wheelDelta = -input.MouseState.ScrollWheelValue + input.LastMouseState.ScrollWheelValue;
                if (wheelDelta != 0)
                {
                    if (input.MouseState.Y >
                        device.Viewport.Height - GameScene.GameObserverManager.GetFullReportHeight())
                    {
                        if (input.MouseState.X < device.Viewport.Width/2)
                        {
                            if (wheelDelta < 0)
                            {
                                GameScene.GameObserverManager.FullReportLineUp();
                            }
                            else if (wheelDelta > 0)
                            {
                                GameScene.GameObserverManager.FullReportLineDown();
                            }
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// True when the hex holds at least one piece and none belongs to testTeam; false for
            /// an empty hex.
            /// </summary>
            private bool AreOnlyEnemiesInHex(MapCoord coord, TeamName testTeam)
            {
                bool atLeastOne = false;
                foreach (Piece p in PlayerInputState.Context.PieceManager.PieceList)
                {
                    if (p.MapPos == coord)
                    {
                        if (p.TeamName == testTeam)
                            return false;
                        atLeastOne = true;
                    }
                }
                return atLeastOne;
            }

            /// <summary>
            /// True when any piece in the hex is of another team and visible to humans.
            /// </summary>
            private bool AreVisibleEnemiesInHex(MapCoord coord, TeamName testTeam)
            {
                return
                    PlayerInputState.Context.PieceManager.PieceList.Where(p => p.MapPos == coord).Any(
                        p => p.TeamName != testTeam && p.HumanVisible);
            }

            /// <summary>
            /// Counts only visible pieces of testTeam in the hex, ignoring exceptPiece; used to
            /// choose which team attack cursor flags to set.
            /// </summary>
            private bool IsVisibleTeamInHexExcept(MapCoord coord, TeamName testTeam, Piece exceptPiece)
            {
                return
                    PlayerInputState.Context.PieceManager.PieceList.Where(p => p.MapPos == coord).Any(
                        p =>
                        p.TeamName == testTeam && p != exceptPiece && p.HumanVisible);
            }

            /// <summary>
            /// Attacks the picked piece's hex when the mover exists and the attack command can run;
            /// mouseover state is cleared first so stale dot paths vanish.
            /// </summary>
            private bool PerformAttack(Piece pickedPiece)
            {
                if (PlayerInputState.Context.MovingPiece != null)
                {
                    var attackLocation = new AttackLocation_Command(PlayerInputState.Context.MovingPiece,
                                                                    pickedPiece.MapPos);
                    if (attackLocation.CanDo())
                    {
                        ClearMouseoverTarget();
                        PlayerInputState.UserInterface.AttackLocation(PlayerInputState.Context.MovingPiece.UnitName,
                                                       Convert.ToString(pickedPiece.MapPos.U),
                                                       Convert.ToString(pickedPiece.MapPos.V));
                        return true;
                    }
                }
                return false;
            }

            private bool PerformAttack(MapCoord coord)
            {
                if (PlayerInputState.Context.MovingPiece != null)
                {
                    var attackLocation = new AttackLocation_Command(PlayerInputState.Context.MovingPiece, coord);
                    if (attackLocation.CanDo())
                    {
                        ClearMouseoverTarget();
                        PlayerInputState.UserInterface.AttackLocation(PlayerInputState.Context.MovingPiece.UnitName,
                                                       Convert.ToString(coord.U), Convert.ToString(coord.V));
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Group activation is tried first. Without Shift, CAP orders always activate; in
            /// Command orders clicking the sister player's moving piece consumes the click without
            /// acting; otherwise the unit is activated. Shift with no valid group add returns
            /// false.
            /// </summary>
            private bool PerformActivate(bool isGroupSelectKeyDown, Piece pickedPiece)
            {
                String whyNot = null;
                if (GroupActivateUnit_Command.CanDoPlayerInput(pickedPiece, isGroupSelectKeyDown, ref whyNot))
                {
                    PlayerInputState.UserInterface.GroupActivateUnit(pickedPiece.UnitName);
                    return true;
                }
                if (isGroupSelectKeyDown == false)
                {
                    if (PlayerInputState.Context.OrderMode.orderMode == OrderMode.Type.CAP)
                    {
                        PlayerInputState.UserInterface.ActivateUnit(pickedPiece.UnitName);
                        return true;
                    }
                    if (PlayerInputState.Context.OrderMode.orderMode == OrderMode.Type.Command && 
                        PlayerInputState.Context.GetPlayerContext(PlayerInputState.Context.ActivePlayer).Sister.MovingPiece == pickedPiece)
                    {
                        return true;
                    }
                    PlayerInputState.UserInterface.ActivateUnit(pickedPiece.UnitName);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Direction comes from the mover's hex to the pointer hex. Returns true even when the
            /// pivot cannot run, so the right click is consumed either way.
            /// </summary>
            private bool PerformPivot()
            {
                Piece unitBeingMoved = PlayerInputState.Context.MovingPiece;
                MapCoord mapUnitIsAt = PlayerInputState.GameScene.Terrain.PointerMapCoord;
                Directions d = HexDir.CalcDir((int)(mapUnitIsAt.U - unitBeingMoved.MapPos.U),
                                              (int)(mapUnitIsAt.V - unitBeingMoved.MapPos.V));
                if (PlayerInputState.Context.IsGroupActivation())
                {
                    if (new GroupPivotPiece_Command(unitBeingMoved, d).CanDo())
                    {
                        PlayerInputState.UserInterface.GroupPivotPiece(unitBeingMoved.UnitName,
                                                        Convert.ToString(d));
                        NextPlayerIfDone();
                    }
                }
                else
                {
                    if (new PivotPieceAsAction_Command(unitBeingMoved, d).CanDo())
                    {
                        PlayerInputState.UserInterface.PivotPieceAsAction(unitBeingMoved.UnitName,
                                                          Convert.ToString(d));
                        NextPlayerIfDone();
                    }
                }
                return true;
            }

            /// <summary>
            /// Moves only to a hex in the mover's move list, facing the pointer's nearest edge. A
            /// bonus move keeps the mover active and refreshes; otherwise the turn passes to the
            /// next player.
            /// </summary>
            private bool PerformSingleMove(bool cautiously)
            {
                Directions face = PlayerInputState.GameScene.Terrain.PointerNearestEdge;
                MapCoord clickHex = PlayerInputState.GameScene.Terrain.PointerMapCoord;

                int apCost;
                if (PlayerInputState.Context.MovingPiece != null &&
                    PlayerInputState.Context.MovingPiece.Mover.GetMoveList().TryGetValue(clickHex, out apCost))
                {
                    Piece unitBeingMoved = PlayerInputState.Context.MovingPiece;
                    PlayerInputState.UserInterface.MovePiece(unitBeingMoved.UnitName,
                                              Convert.ToString(PlayerInputState.GameScene.Terrain.PointerMapCoord.U),
                                              Convert.ToString(PlayerInputState.GameScene.Terrain.PointerMapCoord.V),
                                              Convert.ToString(face), Convert.ToString(cautiously));
                    if (PlayerInputState.Context.MovingPiece != null && PlayerInputState.Context.MovingPiece.Mover.IsMakingBonusMove())
                    {
                        PlayerInputState.PerformingBonusMove = true;
                        PlayerInputState.Refresh();
                    }
                    else
                    {
                        PlayerInputState.PerformingBonusMove = false;
                        PlayerInputState.UserInterface.NextPlayer(null);
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Like a single move, but afterwards the turn passes only if the player is done, since
            /// other group members may still move.
            /// </summary>
            private bool PerformGroupMove(bool cautiously)
            {
                MapCoord clickHex = PlayerInputState.GameScene.Terrain.PointerMapCoord;

                int apCost;
                if (PlayerInputState.Context.MovingPiece != null &&
                    PlayerInputState.Context.MovingPiece.Mover.GetMoveList().TryGetValue(clickHex, out apCost))
                {
                    Directions face = PlayerInputState.GameScene.Terrain.PointerNearestEdge;
                    PlayerInputState.UserInterface.GroupMovePiece(PlayerInputState.Context.MovingPiece.UnitName,
                                                   Convert.ToString(PlayerInputState.GameScene.Terrain.PointerMapCoord.U),
                                                   Convert.ToString(PlayerInputState.GameScene.Terrain.PointerMapCoord.V),
                                                   Convert.ToString(face), Convert.ToString(cautiously));
                    if (PlayerInputState.Context.MovingPiece != null && PlayerInputState.Context.MovingPiece.Mover.IsMakingBonusMove())
                    {
                        PlayerInputState.PerformingBonusMove = true;
                        PlayerInputState.Refresh();
                    }
                    else
                    {
                        PlayerInputState.PerformingBonusMove = false;
                        NextPlayerIfDone();
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Mouse side buttons step through units like the plus and minus keys, on the press
            /// edge only.
            /// </summary>
            private void PerformSideButtonsCycleThroughUnits(XnaInput input)
            {
                if (input.MouseState.XButton1 == ButtonState.Pressed && input.LastMouseState.XButton1 != ButtonState.Pressed)
                {
                    ActivateNextUnitInAlphabeticalOrderForPlayer(1);
                }
                if (input.MouseState.XButton2 == ButtonState.Pressed && input.LastMouseState.XButton2 != ButtonState.Pressed)
                {
                    ActivateNextUnitInAlphabeticalOrderForPlayer(-1);
                }
            }

            /// <summary>
            /// Cycles through the player's units with APs, sorted by name. The mover's index comes
            /// from FindIndex and is -1 if not listed, so a +1 step then picks the first unit.
            /// </summary>
            internal void ActivateNextUnitInAlphabeticalOrderForPlayer(int indexModf)
            {
                if (IsActivatingForbidden())
                {
                    return;
                }
                var exhaustedAndStalledPieces =
                    GameScene.PieceManager.GetPiecesOfPlayer(PlayerInputState.Context.ActivePlayer)
                        .Where(p => p.Mover.GetAPs() > 0).OrderBy(p => p.UnitName).ToList();
                if (exhaustedAndStalledPieces.Count == 0)
                {
                    return;
                }
                int index = 0;
                if (PlayerInputState.Context.MovingPiece != null)
                {
                    try
                    {
                        index = exhaustedAndStalledPieces.FindIndex(x => x.UnitName == PlayerInputState.Context.MovingPiece.UnitName);
                    }
                    catch (ArgumentNullException)
                    {
                    }
                }
                // Adding the count keeps the index non-negative: with 4 units at index 0 and a
                // step of -1, (0 - 1 + 4) % 4 = 3.
                int newIndex = (index + indexModf + exhaustedAndStalledPieces.Count)%exhaustedAndStalledPieces.Count;
                PlayerInputState.UserInterface.ActivateUnit(exhaustedAndStalledPieces[newIndex].UnitName);
            }

            /// <summary>
            /// Recomputes cursors, hints, dot paths and hover text for the piece under the mouse,
            /// throttled by UpdateMouseoverEverySeconds. The first call only starts the timer, so
            /// the first full pass comes 0.75 s later.
            /// </summary>
            private void PieceMouseover(GameTime gameTime, XnaInput input, GraphicsDevice device, QuakeCamera fpsCam,
                                        bool isGroupActivationKeyDown)
            {
                if (LastMouseoverUpdateTime == null)
                {
                    LastMouseoverUpdateTime = new GameTime(gameTime.TotalRealTime, gameTime.ElapsedRealTime,
                                                           gameTime.TotalGameTime, gameTime.ElapsedGameTime);
                }

                TimeSpan now = gameTime.TotalRealTime;
                // Between full passes only the ground mouseover runs, and only when no piece is
                // the current target.
                if (now.TotalSeconds - LastMouseoverUpdateTime.TotalRealTime.TotalSeconds < UpdateMouseoverEverySeconds)
                {
                    if (LastTargetForDotManager == null)
                    {
                        MapCoord? attackHex;
                        DoGroundMouseover(fpsCam, true, out attackHex);
                    }
                    return;
                }
                LastMouseoverUpdateTime = new GameTime(gameTime.TotalRealTime, gameTime.ElapsedRealTime,
                                                       gameTime.TotalGameTime, gameTime.ElapsedGameTime);


                var pieces = GameScene.PieceManager.GetPieces(x => !x.Carrier.IsCarried());
                Piece pickedPiece = ModelCollider.PickPieceFromList(pieces, input.MouseState, device, fpsCam);
                if (PlayerInputState.PerformingBonusMove == false)
                {
                    // Work is redone only when the piece under the mouse or the Shift state
                    // changed since the last full pass.
                    if (pickedPiece != LastTargetForDotManager ||
                        isGroupActivationKeyDown != LastIsGroupActivationKeyDown)
                    {
                        CursorManager.Instance.GroupSelect = false;
                        Piece unitBeingMoved = PlayerInputState.Context.MovingPiece;
                        if (pickedPiece != null)
                        {
                            var attackLocation =
                                new AttackLocation_Command(unitBeingMoved, pickedPiece.MapPos);
                            String whyNot = "";
                            bool canGroup = GroupActivateUnit_Command.CanDoPlayerInput(pickedPiece,
                                                                                       isGroupActivationKeyDown,
                                                                                       ref whyNot);
                            if (pickedPiece.PlayerName == PlayerInputState.Context.ActivePlayer)
                            {
                                if (PieceMouseover_FriendlyUnit(fpsCam, isGroupActivationKeyDown, whyNot, canGroup, pickedPiece))
                                    return;
                            }
                            else if (PlayerInputState.Context.ActivePlayer != null &&
                                     pickedPiece.TeamName != PlayerInputState.Context.ActivePlayer.TeamName &&
                                     unitBeingMoved != null && attackLocation.CanDo())
                            {
                                PieceMouseover_EnemyUnit(device, fpsCam, unitBeingMoved, pickedPiece);
                            }
                            else
                            {
                                ClearDotPathManagers();
                                CursorManager.Instance.UnitSelect = false;
                                CursorManager.Instance.Invalid = true;
                                CursorManager.Instance.Attack = false;
                                CursorManager.Instance.AttackTeam1 = false;
                                CursorManager.Instance.AttackTeam2 = false;
                                CursorManager.Instance.AttackTeam1And2 = false;
                                GameSceneState.UIHintSubject.Report(attackLocation.FailMessage);
                                FlyingTextManager.HoverText = null;
                            }
                        }
                        else
                        {
                            ClearDotPathManagers();
                            CursorManager.Instance.UnitSelect = false;
                            CursorManager.Instance.Attack = false;
                            CursorManager.Instance.AttackTeam1 = false;
                            CursorManager.Instance.AttackTeam2 = false;
                            CursorManager.Instance.AttackTeam1And2 = false;
                            CursorManager.Instance.Invalid = false;
                            GameSceneState.UIHintSubject.Report("");
                            FlyingTextManager.HoverText = null;
                        }
                    }
                }
                else
                {
                    CursorManager.Instance.GroupSelect = false;
                    CursorManager.Instance.UnitSelect = false;
                }

                // Hover text is dropped when no piece is under the mouse or during bonus moves.
                if (pickedPiece == null || PlayerInputState.PerformingBonusMove)
                {
                    FlyingTextManager.HoverText = null;
                }

                // Ground attack highlighting applies only when the piece under the mouse is on
                // another team.
                bool doGroundAttack = pickedPiece != null && PlayerInputState.Context.ActivePlayer != null &&
                                      !(pickedPiece.TeamName == PlayerInputState.Context.ActivePlayer.TeamName);

                MapCoord? attackHex2;
                DoGroundMouseover(fpsCam, doGroundAttack, out attackHex2);
                if (pickedPiece == null && attackHex2 == null)
                {
                    CursorManager.Instance.UnitSelect = false;
                    CursorManager.Instance.Invalid = false;
                    CursorManager.Instance.Attack = false;
                    CursorManager.Instance.AttackTeam1 = false;
                    CursorManager.Instance.AttackTeam2 = false;
                    CursorManager.Instance.AttackTeam1And2 = false;
                    DotPathManager.Clear();
                }
                LastTargetForDotManager = pickedPiece;
                LastIsGroupActivationKeyDown = isGroupActivationKeyDown;
            }

            /// <summary>
            /// Sets attack cursors for the teams visible in the target hex, draws a near or long
            /// range dot path, and reports the roll needed with a hover percentage.
            /// </summary>
            private void PieceMouseover_EnemyUnit(GraphicsDevice device, QuakeCamera fpsCam,
                                                  Piece unitBeingMoved, Piece pickedPiece)
            {
                CursorManager.Instance.UnitSelect = false;
                CursorManager.Instance.Invalid = false;
                CursorManager.Instance.Attack = true;
                bool atLeastOne1 = IsVisibleTeamInHexExcept(pickedPiece.MapPos, TeamName.Axis,
                                                            unitBeingMoved);
                bool atLeastOne2 = IsVisibleTeamInHexExcept(pickedPiece.MapPos, TeamName.Allies,
                                                            unitBeingMoved);
                CursorManager.Instance.AttackTeam1 = atLeastOne1;
                CursorManager.Instance.AttackTeam2 = atLeastOne2;
                CursorManager.Instance.AttackTeam1And2 = atLeastOne1 && atLeastOne2;
                // Mortars get a parabola, others a line; beyond short range the gray long-range
                // manager draws it.
                if (unitBeingMoved.IsMortar)
                {
                    if (MapCoord.Dist(unitBeingMoved.MapPos, pickedPiece.MapPos) >
                        unitBeingMoved.Attacker.ShortRange())
                    {
                        ClearDotPathManagers();
                        LongRangeDotPathManager.PlotParabola(unitBeingMoved.WorldPos, pickedPiece.WorldPos);
                    }
                    else
                    {
                        ClearDotPathManagers();
                        DotPathManager.PlotParabola(unitBeingMoved.WorldPos, pickedPiece.WorldPos);
                    }
                }
                else
                {
                    if (MapCoord.Dist(unitBeingMoved.MapPos, pickedPiece.MapPos) >
                        unitBeingMoved.Attacker.ShortRange())
                    {
                        ClearDotPathManagers();
                        LongRangeDotPathManager.PlotLine(unitBeingMoved.WorldPos, pickedPiece.WorldPos);
                    }
                    else
                    {
                        ClearDotPathManagers();
                        DotPathManager.PlotLine(unitBeingMoved.WorldPos, pickedPiece.WorldPos);
                    }
                }
                if (PlayerInputState.Context.MovingPiece != null)
                {
                    bool isAFortification;
                    int shotStrength = 0;
                    int shotDifficulty = 0;

                    PlayerInputState.Context.MovingPiece.Attacker.GetAttackStats(PlayerInputState.Context,
                                                                                 pickedPiece,
                                                                                 PlayerInputState.Context.MovingPiece.
                                                                                     Attacker.GetAttackCost(),
                                                                                 out isAFortification,
                                                                                 out shotStrength,
                                                                                 out shotDifficulty, true);
                    // A difficulty more than 12 above strength is reported as impossible.
                    if (shotDifficulty > shotStrength + 12)
                    {
                        GameSceneState.UIHintSubject.Report(string.Format(Resources.PlayerInputStateProcessor_PieceMouseover_Left_Click_to_Attack__0___IMPOSSIBLE_SHOT_, pickedPiece.UnitName));
                        FlyingTextManager.HoverText = new FlyingText(Resources.PlayerInputStateProcessor_PieceMouseover_Impossible_Shot2,
                                                                     pickedPiece.ScreenCoord(device, fpsCam) -
                                                                     new Vector2(0, 70))
                                                          {
                                                              Color = Color.Yellow,
                                                              FinalColor = Color.Yellow,
                                                              LifeTime = new TimeSpan(1, 1, 1, 1)
                                                          };
                    }
                    else
                    {
                        GameSceneState.UIHintSubject.Report(string.Format(Resources.PlayerInputStateProcessor_PieceMouseover_Left_Click_to_Attack__0___Roll_Needed___1__, pickedPiece.UnitName,
                                                                           (shotDifficulty - shotStrength)));
                        // The needed roll is clamped to 2..12 and indexes the table from the end:
                        // a difficulty of 10 against strength 3 needs 7, index 12 - 7 = 5, showing
                        // 58%; a need of 2 shows 100%.
                        int forceIndex = (int) MathHelper.Clamp(shotDifficulty - shotStrength, 2, 12);
                        int[] hits = {2, 8, 16, 27, 41, 58, 72, 83, 91, 97, 100};
                        FlyingTextManager.HoverText = new FlyingText(string.Format("{0}%", hits[(10 - forceIndex + 2)]),
                                                                     pickedPiece.ScreenCoord(device, fpsCam) -
                                                                     new Vector2(0, 70))
                                                          {
                                                              Color = Color.Yellow,
                                                              FinalColor = Color.Yellow,
                                                              LifeTime = new TimeSpan(1, 1, 1, 1)
                                                          };
                    }
                }
                else
                {
                    GameSceneState.UIHintSubject.Report(string.Format(Resources.PlayerInputStateProcessor_PieceMouseover_Left_Click_to_Attack__0_, pickedPiece.GetName()));
                }
            }

            /// <summary>
            /// Sets the group-add or select cursor and hint for friendly pieces that are not yet
            /// active. Always returns false, so PieceMouseover continues to the ground pass.
            /// </summary>
            private bool PieceMouseover_FriendlyUnit(QuakeCamera fpsCam, bool isGroupActivationKeyDown, String groupAddError, bool canGroup, Piece pickedPiece)
            {
                CursorManager.Instance.Attack = false;
                CursorManager.Instance.AttackTeam1 = false;
                CursorManager.Instance.AttackTeam2 = false;
                CursorManager.Instance.AttackTeam1And2 = false;
                if (PlayerInputState.Context.ActivePieces.Contains(pickedPiece) == false)
                {
                    if (isGroupActivationKeyDown)
                    {
                        if (canGroup)
                        {
                            GameSceneState.UIHintSubject.Report(String.Format(Resources.PlayerInputStateProcessor_PieceMouseover_Left_Click_to_Add__0__to_Group, pickedPiece.GetName()));
                            CursorManager.Instance.GroupSelect = true;
                            CursorManager.Instance.ClearRegularMoves();
                        }
                        else
                        {
                            GameSceneState.UIHintSubject.Report(groupAddError);
                        }
                    }
                    else
                    {
                        GameSceneState.UIHintSubject.Report(string.Format(Resources.PlayerInputStateProcessor_PieceMouseover_Left_Click_to_Select__0_, pickedPiece.GetName()));
                        CursorManager.Instance.ClearRegularMoves();
                        CursorManager.Instance.UnitSelect = true;
                    }
                }
                return false;
            }

            private void ClearDotPathManagers()
            {
                DotPathManager.Clear();
                LongRangeDotPathManager.Clear();
            }

            /// <summary>
            /// For a hex in the move list, shows the move hint and cursor and a facing arrow decal
            /// with AP left. Otherwise it either flags a ground attack on visible enemies or offers
            /// a pivot toward the hex.
            /// </summary>
            private void DoGroundMouseover(QuakeCamera fpsCam, bool doGroundAttack, out MapCoord? attackHex)
            {
                MapCoord clickHex = PlayerInputState.GameScene.Terrain.PointerMapCoord;
                int apCost;
                attackHex = null;
                if (PlayerInputState.Context.MovingPiece != null &&
                    PlayerInputState.Context.MovingPiece.Mover.GetMoveList().TryGetValue(clickHex, out apCost))
                {
                    Directions face = PlayerInputState.GameScene.Terrain.PointerNearestEdge;
                    SetCursorAndReportOnFaceOfMousePos(face, fpsCam, 0);
                    if (OptionManager.Instance.ShowMoveArrows)
                    {
                        for (int i = 0; i < NoFacingArrows; ++i)
                        {
                            PlayerInputState.GameScene.GameWorld.DecalManager.ClearDecals(String.Format("FacingArrows_{0:00}",
                                                                             i + 1));
                        }
                        PlayerInputState.GameScene.GameWorld.DecalManager.ClearDecals(x =>
                                                                   x.Name.Contains("Pivot_"));
                        MapCoord srcCoord = PlayerInputState.Context.MovingPiece.MapPos;
                        Directions mouseMapFace = HexDir.CalcDir((int)(srcCoord.U - clickHex.U),
                                                                 (int)(PlayerInputState.Context.MovingPiece.MapPos.V -
                                                                 clickHex.V));
                        // Arrow index is the edge plus six times the approach direction; if those
                        // cast to 2 and 3 the decal is FacingArrows_21.
                        int actualPosition = (int) face + (int) mouseMapFace*6;
                        var posToDraw = (WorldCoord) clickHex +
                                        WorldCoord.GetHexSizeInWorldCoord()*0.5f +
                                        new WorldCoord(0, 0.5f, 0);
                        PlayerInputState.GameScene.GameWorld.DecalManager.AddDecal(String.Format("FacingArrows_{0:00}",
                                                                        (actualPosition + 1)),
                                                            new DecalObject(posToDraw, 2.5f));
                        PlayerInputState.MoveDecalAt = posToDraw;
                        PlayerInputState.MovesLeftForDecal = PlayerInputState.Context.MovingPiece.Mover.GetAPs() - apCost;
                        return;
                    }
                }
                else
                {
                    // attackHex stays null unless the attack can run, which lets PieceMouseover
                    // reset cursors when neither a piece nor a hex is targeted.
                    if (doGroundAttack && AreVisibleEnemiesInHex(PlayerInputState.GameScene.Terrain.PointerMapCoord,
                                                                 PlayerInputState.Context.ActivePlayer.TeamName)
                        )
                    {
                        var attackLocation = new AttackLocation_Command(PlayerInputState.Context.MovingPiece,
                                                                         PlayerInputState.GameScene.Terrain.
                                                                             PointerMapCoord);
                        if (attackLocation.CanDo())
                        {
                            CursorManager.Instance.Invalid = false;
                            CursorManager.Instance.Attack = true;
                            bool atLeastOne1 =
                                IsVisibleTeamInHexExcept(PlayerInputState.GameScene.Terrain.PointerMapCoord,
                                                         TeamName.Axis, PlayerInputState.Context.MovingPiece);
                            bool atLeastOne2 =
                                IsVisibleTeamInHexExcept(PlayerInputState.GameScene.Terrain.PointerMapCoord,
                                                         TeamName.Allies, PlayerInputState.Context.MovingPiece);
                            CursorManager.Instance.AttackTeam1 = atLeastOne1;
                            CursorManager.Instance.AttackTeam2 = atLeastOne2;
                            CursorManager.Instance.AttackTeam1And2 = atLeastOne1 && atLeastOne2;
                            attackHex = PlayerInputState.GameScene.Terrain.PointerMapCoord;
                            return;
                        }
                        CursorManager.Instance.Invalid = false;
                        CursorManager.Instance.Attack = false;
                        CursorManager.Instance.AttackTeam1 = false;
                        CursorManager.Instance.AttackTeam2 = false;
                        CursorManager.Instance.AttackTeam1And2 = false;
                    }
                    else
                    {
                        CursorManager.Instance.ClearRegularMoves();
                        for (int i = 0; i < NoFacingArrows; ++i)
                        {
                            PlayerInputState.GameScene.GameWorld.DecalManager.ClearDecals(String.Format("FacingArrows_{0:00}",
                                                                             i + 1));
                        }
                        PlayerInputState.GameScene.GameWorld.DecalManager.ClearDecals(x =>
                                                                   x.Name.Contains("Pivot_"));
                        // A pivot decal is placed on the neighbouring hex in that direction when a
                        // pivot action can run; the hint then mentions right-click to pivot.
                        bool canPivot = false;
                        Piece unitBeingMoved = PlayerInputState.Context.MovingPiece;
                        if (unitBeingMoved != null && clickHex != unitBeingMoved.MapPos)
                        {
                            Directions d = HexDir.CalcDir((int)(clickHex.U - unitBeingMoved.MapPos.U),
                                                          (int)(clickHex.V - unitBeingMoved.MapPos.V));
                            canPivot = new PivotPieceAsAction_Command(unitBeingMoved, d).CanDo();
                            if (canPivot)
                            {
                                PlayerInputState.GameScene.GameWorld.DecalManager.ClearDecals(x =>
                                                                           x.Name.Contains("Pivot_"));
                                MapCoord pivotTarget = unitBeingMoved.MapPos.AddDir(d);
                                PlayerInputState.GameScene.GameWorld.DecalManager.AddDecal(String.Format("Pivot_{0:00}", (int) d),
                                                                    new DecalObject(
                                                                        ((WorldCoord) pivotTarget) +
                                                                        WorldCoord.GetHexSizeInWorldCoord()*0.5f +
                                                                        new WorldCoord(0, 0.5f, 0),
                                                                        2.5f));
                            }
                        }
                        GameSceneState.UIHintSubject.Report(
                            canPivot
                                ? Resources.PlayerInputStateProcessor_DoGroundMouseover_Left_Click_and_Hold_to_Drag_Map___Right_Click_to_Pivot_Toward_This_Direction_
                                : Resources.PlayerInputStateProcessor_DoGroundMouseover_Left_Click_and_Hold_to_Drag_Map);
                    }
                }
            }

            /// <summary>
            /// Forgets the last target and Shift state so the next full mouseover pass recomputes
            /// everything, and clears attack cursors and both dot paths.
            /// </summary>
            public void ClearMouseoverTarget()
            {
                LastTargetForDotManager = null;
                LastIsGroupActivationKeyDown = false;
                CursorManager.Instance.Attack = false;
                CursorManager.Instance.AttackTeam1 = false;
                CursorManager.Instance.AttackTeam2 = false;
                CursorManager.Instance.AttackTeam1And2 = false;
                CursorManager.Instance.Invalid = false;
                DotPathManager.Clear();
                LongRangeDotPathManager.Clear();
            }

            /// <summary>
            /// Hands the turn to the next player only when the Context says this player is done;
            /// returns whether that happened.
            /// </summary>
            public bool NextPlayerIfDone()
            {
                if (PlayerInputState.Context.IsPlayerDone())
                {
                    PlayerInputState.UserInterface.NextPlayer(null);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Reports the move-and-face hint for the edge. The cursor arrow is rotated by the
            /// camera's facing so it points on screen the way the unit will face.
            /// </summary>
            private static void SetCursorAndReportOnFaceOfMousePos(Directions newFace, QuakeCamera fpsCam,
                                                                   int noPossibleRoutes)
            {
                string arrowPosText = "";
                switch (newFace)
                {
                    case Directions.n:
                        arrowPosText = Resources.PlayerInputStateProcessor_SetCursorAndReportOnFaceOfMousePos_Right_Click_to_Move_and_Face_North_;
                        break;
                    case Directions.ne:
                        arrowPosText = Resources.PlayerInputStateProcessor_SetCursorAndReportOnFaceOfMousePos_Right_Click_to_Move_and_Face_Northeast_;
                        break;
                    case Directions.se:
                        arrowPosText = Resources.PlayerInputStateProcessor_SetCursorAndReportOnFaceOfMousePos_Right_Click_to_Move_and_Face_Southeast_;
                        break;
                    case Directions.s:
                        arrowPosText = Resources.PlayerInputStateProcessor_SetCursorAndReportOnFaceOfMousePos_Right_Click_to_Move_and_Face_South_;
                        break;
                    case Directions.sw:
                        arrowPosText = Resources.PlayerInputStateProcessor_SetCursorAndReportOnFaceOfMousePos_Right_Click_to_Move_and_Face_Southwest_;
                        break;
                    case Directions.nw:
                        arrowPosText = Resources.PlayerInputStateProcessor_SetCursorAndReportOnFaceOfMousePos_Right_Click_to_Move_and_Face_Northwest_;
                        break;
                }
                if (OptionManager.Instance.ShowMoveAndPivotCursor)
                {
                    CursorDirections? caD = fpsCam.GetCursorDirectionOfForward();
                    if (caD != null)
                    {
                        CursorDirections cND = CursorManager.DirectionsToCursorDirections(newFace);
                        // Modular difference in eight steps: a unit direction of 1 seen with
                        // camera direction 6 gives (1 + 8 - 6) % 8 = 3.
                        var adjustedCND = (CursorDirections) (((int) cND + 8 - (int) caD.Value)%8);
                        CursorManager.SetCursorFromDirection(adjustedCND);
                    }
                }


                GameSceneState.UIHintSubject.Report(arrowPosText);
            }

            #endregion

            #region method tools

            /// <summary>
            /// Order matters: move costs are calculated with the APs available under the current
            /// order mode, old highlights are cleared before new ones are drawn, then LOS is
            /// rebuilt for the mover's team.
            /// </summary>
            public void RebuildCostsAndHighlightsForMover(bool cautiously)
            {
                if(PlayerInputState.Context.MovingPiece == null)
            {
                return;
            }
                int apsLeft =
                    PlayerInputState.Context.OrderMode.GetAPsAvailable(PlayerInputState.Context.MovingPiece);
                ((Piece) PlayerInputState.Context.MovingPiece).Mover.CalcMove(PlayerInputState.Context.GameScene.HexMap,
                                                               apsLeft, cautiously);
                PlayerInputState.Context.GameScene.HexMap.MoveSelection.Clear();
                PlayerInputState.Context.MovingPiece.Mover.HighlightMovementHexes(PlayerInputState.Context.GameScene.
                                                                   HexMap);
                PlayerInputState.Context.RebuildLOS(PlayerInputState.Context.MovingPiece.TeamName);
            }

            public void EnterLoadMode()
            {
                PlayerInputState.InputMode = PlayerInputState.InputModes.Loading;
            }

            /// <summary>
            /// Card spending always allows activation; in classic AP mode activation is refused
            /// while any piece is already active.
            /// </summary>
            private bool IsActivatingForbidden()
            {
                if (GameScene.Context.OrderMode.orderMode == OrderMode.Type.SpendCard)
                {
                    return false;
                }
                return OptionManager.Instance.ClassicAps() && GameScene.Context.ActivePieces.Any();
            }

            #endregion
        }

        /// <summary>
        /// Mouse modes read by the processor's dispatch; Chatting is handled only by
        /// UpdateChatting.
        /// </summary>
        private enum InputModes
        {
            Normal = 0,
            Loading = 1,
            Firing = 2,
            Smoking = 3,
            Chatting = 4,
        }
    }
}
