/*
 * Serves as the shared base for the game scene's states: it reads input each frame, runs the
 * scene's managers, renders the 3D board and its overlays, and hosts a stack of modal gizmos that
 * take over input while open. Update handles key toggles, gizmo closing and throttled tooltip
 * picking. Draw renders water maps, sky, terrain, decals, scenery and pieces in a fixed order,
 * clears depth, then draws active and tooltip pieces on top before the particles and the 2D
 * overlays. Shadows are rebuilt lazily from a dirty flag set by static piece and turn events that
 * the constructor subscribes to and ReleaseHandlers removes. Network ping problems are gathered
 * into a text list that Draw shows and that lets Escape end the game.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.ViewSpace.COHGizmos;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.XNA;
using ZalteVan.DORVADEX.Fonts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Pieces;
using NetworkGame;
using ZalteVan.DORVADEX.Keyboards;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.Controllers.Network;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Reports;
using ZalteVan.Properties;

namespace ZalteVan.Controllers.GameStates.Machine {
    /// <summary>
    /// All the Game states derive from this guy.
    /// </summary>	
    public class GameSceneState {
        /// <summary>
        /// Horizontal offset, in pixels, from the mouse to the victory hex tooltip; DrawIntroMap
        /// also adds it below the intro image frame.
        /// </summary>
        protected const int ButtonMarginX = 100;
        protected const int ButtonMarginY = 170;
        /// <summary>
        /// UpdateTooltips re-picks the piece under the mouse at most once per this many seconds of
        /// real time.
        /// </summary>
        private const float UpdateTooltipsEverySeconds = 0.75f;
        /// <summary>
        /// DrawPingProblems rebuilds BadGamerList only after more than this many seconds of real
        /// time have passed since its last rebuild.
        /// </summary>
        private const float UpdateBadGamerEverySeconds = 15.0f;
        /// <summary>
        /// A gamer whose ping interval exceeds this many seconds gets a warning line, and while one
        /// does, Escape ends the game.
        /// </summary>
        private const int TimeoutSecondsForBadGamer = 40;
        /// <summary>
        /// Longest press-to-release time, in milliseconds, that DidWeLeftClick and DidWeRightClick
        /// still accept as a click.
        /// </summary>
        private const double DoubleClickTime = 500.0;

        protected bool DrawInterface = true;
        protected GameScene.GameScene GameScene;
        protected Context Context;
        protected GameSceneStateMachine Machine;
        /// <summary>
        /// Kept for derived states; nothing in this class reads it.
        /// </summary>
        protected int NextStateWhenDone;
        protected KeyboardManager KeyboardManager;
        protected Subject GameHeadline = new Subject();

        /// <summary>
        /// Lines of warning text drawn centred on screen by DrawPingProblems; kept between
        /// rebuilds, so a warning stays up until the next 15-second rebuild.
        /// </summary>
        private readonly List<string> BadGamerList = new List<string>();
        /// <summary>
        /// The top of the stack is the active gizmo; while the stack is non-empty, Update skips the
        /// scene managers and Draw paints the gizmo last.
        /// </summary>
        private readonly Stack<IModalGizmo> ModalGizmoStack = new Stack<IModalGizmo>();

        /// <summary>
        /// Piece found under the mouse by the last tooltip pick; compared with the next pick to
        /// detect a change and passed to piece and AP drawing.
        /// </summary>
        protected Piece LastPickedPiece;
        /// <summary>
        /// Its default of 0 selects the first bloom preset in the constructor.
        /// </summary>
        int BloomSettingsIndex;
        /// <summary>
        /// Time of the last tooltip pick; null until the first UpdateTooltips call seeds it.
        /// </summary>
        GameTime LastTooltipUpdateTime;
        /// <summary>
        /// Start of the current ping-rebuild window; null makes the next DrawPingProblems call
        /// start a fresh window.
        /// </summary>
        GameTime LastBadGamerUpdateTime;
        /// <summary>
        /// The camera matrix and mouse position at the last pick; if none of them has changed,
        /// UpdateTooltips skips picking.
        /// </summary>
        Matrix LastTooltipUpdateMatrix;
        float LastTooltipMouseX;
        float LastTooltipMouseY;

        /// <summary>
        /// Toggled by the T key; gates scenery, dead pieces and the first AP marker pass in Draw.
        /// </summary>
        bool DrawTerrain = true;

        /// <summary>
        /// Side panels that DrawLocalPlayerInterface draws behind the buttons and scores.
        /// </summary>
        private readonly Texture2D PanelRightTall;
        private readonly Texture2D PanelLeftTall;

        /// <summary>
        /// Full-screen frames DrawLocalPlayerInterface draws in CAP and Command order modes.
        /// </summary>
        private readonly Texture2D CAPsModeFrameTexture;
        private readonly Texture2D CommandModeFrameTexture;
        /// <summary>
        /// Static, so every state shares one tooltip, built by whichever constructor runs first.
        /// </summary>
        protected static IUnitTooltip UnitTooltip;

        /// <summary>
        /// The other way to quit the game session.
        /// </summary>
        private bool GamerQuitSessionSoGameIsOver;

        /// <summary>
        /// Loads this state's textures and measures ScoreRect from the viewport at construction
        /// time. It also subscribes instance handlers to four static events, so each instance stays
        /// hooked until ReleaseHandlers runs.
        /// </summary>
        public GameSceneState(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine, int nextState) {
            GameScene = gameScene;
            Context = context;
            Machine = machine;
            NextStateWhenDone = nextState;
            KeyboardManager = new KeyboardManager();
            var graphics = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            // Covers both score rows drawn by DrawLocalPlayerInterface (y 135 and 155); on a
            // 1280-wide viewport it spans x 1185 to 1280 and y 135 to 175.
            ScoreRect = new Rectangle(graphics.Viewport.Width - 95, 135, 95, 40);
            var content = gameScene.ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;
            PanelRightTall = content.Load<Texture2D>("Textures\\System\\PanelRightTall");
            PanelLeftTall = content.Load<Texture2D>("Textures\\System\\PanelLeftTall");
            CAPsModeFrameTexture = content.Load<Texture2D>("Backgrounds\\CAPsModeFrame");
            CommandModeFrameTexture = content.Load<Texture2D>("Backgrounds\\CommandModeFrame");
            // Only the first state built creates the shared tooltip; later states reuse it with
            // the content and device it was given.
            if (UnitTooltip == null) {
                UnitTooltip = new UnitTooltip(content, graphics);
            }
            // These events are static, so they fire for every piece manager and command; without
            // ReleaseHandlers, a discarded state would keep receiving them.
            PieceManager.PieceAddingHandler += PieceManager_PieceAddingHandler;
            PieceManager.PieceDyingHandler += PieceManager_PieceDyingHandler;
            NextPlayer_Command.ExecutingHandler += NextPlayer_Command_ExecutingHandler;
            UserInterface.GamerLeavingHandler += UserInterface_GamerLeavingHandler;
            // Bloom is turned on for the scene here; whether it is actually drawn is decided in
            // Draw by the Bloom option.
            GameScene.GameWorld.Bloom.Settings = ZalteVan.ViewSpace.Bloom.BloomSettings.PresetSettings[BloomSettingsIndex];
            GameScene.GameWorld.Bloom.Visible = true;
        }

        /// <summary>
        /// Static and shared by all states; UpdateTooltips sends it clear, position and text
        /// messages for the score and victory hex hovers.
        /// </summary>
        public static Subject MouseOverSubject = new Subject(); // subject that gets the bulk of the mouse-overs
        public static Subject UIHintSubject = new Subject();

        /// <summary>
        /// Set by the piece-add, piece-death and next-player events, by the V toggle, and whenever
        /// any piece is flying; BuildShadows clears it when it rebuilds.
        /// </summary>
        private bool ShadowListIsDirty;

        /// <summary>
        /// Fired by CloseModalGizmo with the closed gizmo's result; AddModalGizmo resets it, so
        /// subscribe after pushing.
        /// </summary>
        public event GizmoChanging GizmoClosingHandler;

        /// <summary>
        /// A delegate with a funky name, but it does the job.
        /// </summary>
        /// <param name="choice"></param>
        ///
        public delegate void GizmoChanging(string choice);

        /// <summary>
        /// These guys just say the ShadowList needs updating.
        /// </summary>
        /// <param name="context"></param>
        private void NextPlayer_Command_ExecutingHandler(Context context) {
            ShadowListIsDirty = true;
        }

        private void PieceManager_PieceDyingHandler(Piece piece) {
            ShadowListIsDirty = true;
        }

        private void PieceManager_PieceAddingHandler(Piece piece) {
            ShadowListIsDirty = true;
        }

        /// <summary>
        /// After this, DrawPingProblems shows only the ESC line every frame, and DoWeHaveABadGamer
        /// returns true until Clear resets the flag.
        /// </summary>
        private void UserInterface_GamerLeavingHandler(string gamerName) {
            GamerQuitSessionSoGameIsOver = true;
        }

	    /// <summary>
	    /// Pushing drops every subscriber to GizmoClosingHandler, because there is one handler slot
	    /// for the whole stack rather than one per gizmo.
	    /// </summary>
	    public void AddModalGizmo(IModalGizmo mg) {
            this.ModalGizmoStack.Push(mg);
            this.GizmoClosingHandler = null;
        }

	    /// <summary>
	    /// Pops the top gizmo before notifying, so the handler already sees the next gizmo, or
	    /// none, as active; Pop throws on an empty stack, and Update only calls this when a gizmo
	    /// is active.
	    /// </summary>
	    protected void CloseModalGizmo(string choice) {
            this.ModalGizmoStack.Pop();
            if (this.GizmoClosingHandler != null) {
                this.GizmoClosingHandler(choice);
            }
        }

        /// <summary>
        /// Null when no gizmo is open; otherwise the most recently pushed gizmo that has not been
        /// closed.
        /// </summary>
        protected IModalGizmo ActiveModalGizmo {
            get {
                return (this.ModalGizmoStack.Count == 0) ? null : this.ModalGizmoStack.Peek();
            }
        }
        /// <summary>
        /// Yields true if the game is in a game state that draws selections and coordinates.
        /// </summary>
        /// <returns></returns>
        public virtual bool DrawSelections() {
            return true;
        }

        /// <summary>
        /// Sequential.  Call this if you are coming from some other state.  Call 
        /// Clear() if you are switching out.
        /// </summary>
        public virtual void SwitchTo() {
        }

        /// <summary>
        /// Call when you want to recalulate pretty much everything.
        /// </summary>
        public virtual void Refresh() {
        }

        /// <summary>
        /// Nulling the time makes DrawPingProblems start a fresh 15-second window on its next call.
        /// </summary>
        private void ClearBadGamerInfo() {
            BadGamerList.Clear();
            LastBadGamerUpdateTime = null;
        }

	    /// <summary>
	    /// Clears the ping warnings before leaving, so no stale list is shown if this state is used
	    /// again.
	    /// </summary>
	    protected void EndGameAndReturnToMainMenu() {
            // Clear the indicators
            GameScene.TutorManager.EndTutorial();
            ClearBadGamerInfo();
            this.Context.GameScene.ZalteVan.StartMainMenu();
        }

        /// <summary>
        /// Update is a virtual method that gets called at different rates, so stick 
        /// anything you need to update into it.  By default, it checks for keyboard 
        /// presses and changes certain values.  If you over-ride it, don't forget 
        /// to call the base version.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="input"></param>
        public virtual void Update(GameTime gameTime, XnaInput input) {
            var fpsCam = GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            var flyCam = GameScene.ZalteVan.Services.GetService(typeof(FlyCamera)) as FlyCamera;
            // Escape fires only on its press edge, and the ping query runs only then because of
            // short-circuiting; returning skips the rest of this frame's update.
            if (input.KeyState.IsKeyDown(Keys.Escape) && !input.LastKeyState.IsKeyDown(Keys.Escape) && DoWeHaveABadGamer()) {
                EndGameAndReturnToMainMenu();
                return;
            }

            // A closed gizmo is popped before the branch below, so when the last gizmo closes, the
            // scene managers resume in the same frame.
            if (this.ActiveModalGizmo != null && this.ActiveModalGizmo.IsClosed()) {
                CloseModalGizmo(ActiveModalGizmo.GetResult());
            }

            // Scene managers and cameras advance only while no modal gizmo is open; the key
            // toggles and terrain below run in both cases.
            if (this.ActiveModalGizmo == null) {
                if (DrawInterface) {
                    GameScene.Button4Manager.Update(gameTime, input);
                }
                GameScene.GameWorld.BillboardManagerManager.Update(gameTime, GameScene.LineOfSight);
                GameScene.GameWorld.ActiveBillboardManager.Update(gameTime);
                GameScene.GameWorld.SceneryManager.Update(gameTime);

                var graphics = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
                FlyingTextManager.Update(gameTime, graphics, fpsCam);
                GameScene.PieceManager.Update(gameTime, Context);
                GameScene.DeadPieceManager.Update(gameTime, Context);
                // Runs after both piece managers update, so the side-by-side spread uses this
                // frame's positions.
                GameScene.PieceDrawer.SpreadPiecePositionsForStackingSideBySide(GameScene.Terrain, GameScene.PieceManager, GameScene.HexMap.Measure);
                UnitTooltip.Update(gameTime, graphics, input);
                DrawTutor(gameTime, input);

                if (fpsCam != null) {
                    // The fps camera is given the full report's height.
                    fpsCam.Update(gameTime, GameScene.GameObserverManager.GetFullReportHeight());
                }
                if (flyCam != null) {
                    flyCam.Update(gameTime);
                }
            } else {
                // While a gizmo holds input, the camera drops its saved mouse state and the button
                // manager's pressed flag is cleared every frame.
                if (fpsCam != null) {
                    fpsCam.ForgetLastMouseState();
                }
                GameScene.Button4Manager.WasButtonPressedThisUpdate = false;
            }

            // V toggles piece drawing. Turning it off removes the shadow decals at once, because
            // BuildShadows returns early while pieces are hidden; turning it on marks them dirty
            // for the next Draw.
            if (input.KeyState.IsKeyDown(Keys.V) && !input.LastKeyState.IsKeyDown(Keys.V)) {
                GameScene.PieceManager.AreDrawingPieces = !GameScene.PieceManager.AreDrawingPieces;
                if (GameScene.PieceManager.AreDrawingPieces == false) {
                    ClearShadows();
                } else {
                    ShadowListIsDirty = true;
                }
            }
            if (input.KeyState.IsKeyDown(Keys.T) && !input.LastKeyState.IsKeyDown(Keys.T)) {
                DrawTerrain = !DrawTerrain;
            }
            if (input.KeyState.IsKeyDown(Keys.N) && !input.LastKeyState.IsKeyDown(Keys.N)) {
                GameScene.PieceManager.DrawNames = !GameScene.PieceManager.DrawNames;
            }
            if (input.KeyState.IsKeyDown(Keys.I)) {
                if (!input.LastKeyState.IsKeyDown(Keys.I)) {
                    DrawInterface = !DrawInterface;
                }
            }

            GameScene.Terrain.Update(gameTime);
        }

        /// <summary>
        /// Gives the active gizmo this frame's input and clears all cursors; the return value tells
        /// the caller whether a gizmo took the input.
        /// </summary>
        protected bool UpdateModalGizmo(GameTime gameTime, XnaInput input) {
            if (this.ActiveModalGizmo != null) {
                ZalteVan.Controllers.CursorStuff.CursorManager.Instance.ClearAll();
                ActiveModalGizmo.Update(gameTime, input);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops early when the mouse is on a shown button, a tutor button was pressed, the mouse
        /// is on a tooltip icon, the 0.75-second throttle has not elapsed, or neither the camera
        /// nor the mouse has moved.
        /// </summary>
        protected void UpdateTooltips(XnaInput input, GraphicsDevice device, QuakeCamera fpsCam) {
            if (GameScene.Button4Manager.WasMouseOverButtonThisUpdate && DrawInterface) {
                return;
            }
            if (GameScene.TutorManager.ButtonManager != null && GameScene.TutorManager != null &&
                GameScene.TutorManager.ButtonManager.WasButtonPressedThisUpdate) {
                return;
            }
            if (UnitTooltip.WasMouseOverIconThisUpdate()) {
                return;
            }
            // Seeding with the current time means the first real pick happens at least 0.75
            // seconds after the first call.
            if (LastTooltipUpdateTime == null) {
                LastTooltipUpdateTime = new GameTime(Context.GameTime.TotalRealTime, Context.GameTime.ElapsedRealTime,
                                                     Context.GameTime.TotalGameTime, Context.GameTime.ElapsedGameTime);
            }
            // Example: last pick at 10.0 s and now 10.5 s gives 0.5 < 0.75, so it returns; at 10.8
            // s it goes on.
            if (Context.GameTime.TotalRealTime.TotalSeconds - LastTooltipUpdateTime.TotalRealTime.TotalSeconds < UpdateTooltipsEverySeconds) {
                return;
            }
            // The throttle time is not refreshed on this return, so the first movement after a
            // still period is picked immediately.
            if (fpsCam.ViewMatrix == LastTooltipUpdateMatrix && input.MouseState.X == LastTooltipMouseX && input.MouseState.Y == LastTooltipMouseY) {
                return;
            }
            LastTooltipUpdateTime = new GameTime(Context.GameTime.TotalRealTime, Context.GameTime.ElapsedRealTime,
                                                 Context.GameTime.TotalGameTime, Context.GameTime.ElapsedGameTime);


            // Carried pieces are left out, so only pieces standing on the map can be picked.
            var pieces = GameScene.PieceManager.GetPieces(x => !x.Carrier.IsCarried());
            var pickedPiece = ZalteVan.ViewSpace.Models3d.ModelCollider.PickPieceFromList(pieces, input.MouseState, device, fpsCam);

            // Any change of hovered piece, including moving off a piece, clears the mouse-over
            // text first.
            if (pickedPiece != LastPickedPiece) {
                MouseOverSubject.Report(new ObserverMsg { DoClear = true });
            }
            // The tooltip piece is reassigned only when the pick changes, so a piece chosen
            // through the fallback below is not overwritten while the same piece stays hovered.
            if (pickedPiece != null) {
                if (pickedPiece != LastPickedPiece) {
                    UnitTooltip.Piece = pickedPiece;
                }
            } else {
                // With nothing under the mouse, the tooltip shows the moving piece, or nothing if
                // there is none; if the moving piece belongs to a player who is not human and
                // local, the tooltip keeps its previous piece.
                if (Context.MovingPiece == null || Context.PlayerManager[Context.MovingPiece.PlayerName].IsHumanAndLocal) {
                    UnitTooltip.Piece = Context.MovingPiece;
                }

                // Hovering ScoreRect shows the score breakdown 200 pixels left of and 10 pixels
                // above the cursor, each team's total in yellow.
                if (ScoreRect.Contains(input.MouseState.X, input.MouseState.Y)) {
                    MouseOverSubject.Report(new ObserverMsg { DoClear = true });
                    MouseOverSubject.Report(new ObserverMsg { SetPosition = new Vector2(input.MouseState.X - 200, input.MouseState.Y - 10) });
                    // Axis scores are labelled with the German strings and Allies scores with the
                    // Russian ones.
                    var germanTotal = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis);
                    var russianTotal = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies);
                    var germanKills = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Kills);
                    var russianKills = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Kills);
                    var germanVictoryHex = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.VictoryHex);
                    var russianVictoryHex = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.VictoryHex);
                    var germanSpecial = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Special);
                    var russianSpecial = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Special);

                    MouseOverSubject.Report(Resources.GameSceneState_UpdateTooltips_Current_Score);
                    MouseOverSubject.Report("-------------");
                    MouseOverSubject.Report(Resources.GameSceneState_UpdateTooltips_German_Total + ": " + germanTotal, Color.Yellow);
                    MouseOverSubject.Report(Resources.GameSceneState_UpdateTooltips_German_Kills + ": " + germanKills);
                    MouseOverSubject.Report(Resources.GameSceneState_UpdateTooltips_Germans_Hex + ": " + germanVictoryHex);
                    MouseOverSubject.Report(Resources.GameSceneState_UpdateTooltips_Germans_Special + ": " + germanSpecial);
                    MouseOverSubject.Report(" ");
                    MouseOverSubject.Report(Resources.GameSceneState_UpdateTooltips_Russian_Total + ": " + russianTotal, Color.Yellow);
                    MouseOverSubject.Report(Resources.GameSceneState_UpdateTooltips_Russian_Kills + ": " + russianKills);
                    MouseOverSubject.Report(Resources.GameSceneState_UpdateTooltips_Russians_Hex + ": " + russianVictoryHex);
                    MouseOverSubject.Report(Resources.GameSceneState_UpdateTooltips_Russians_Special + ": " + russianSpecial);
                } else {
                    // Anywhere else, the victory hex under the pointer is described beside the
                    // cursor; a return of 0 sends ClearMessage instead.
                    MouseOverSubject.Report(new ObserverMsg { DoClear = true });
                    MouseOverSubject.Report(new ObserverMsg { SetPosition = new Vector2(input.MouseState.X + ButtonMarginX, input.MouseState.Y - 200) });
                    if (Context.GameScene.Scenario.VictoryData.DescribeVictoryHex(GameScene.Terrain.PointerMapCoord, MouseOverSubject) == 0) {
                        MouseOverSubject.Report(ObserverMsg.ClearMessage);
                    }
                }
            }
            // These are recorded only when a pick ran, which keeps the change checks above
            // consistent with the throttle.
            LastPickedPiece = pickedPiece;
            LastTooltipUpdateMatrix = fpsCam.ViewMatrix;
            LastTooltipMouseX = input.MouseState.X;
            LastTooltipMouseY = input.MouseState.Y;
        }

        /// <summary>
        /// The base Draw() function.  Calls the other version without any 
        /// additional items to draw.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="device"></param>
        /// <param name="fpsCam"></param>
        /// <param name="spriteBatch"></param>
        /// <param name="billboardManagerManager"></param>
        /// <param name="drawUnitTooltip"></param>
        public virtual void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch,
                                 BillboardManagerManager billboardManagerManager, bool drawUnitTooltip) {
            // Same drawing with no extra items.
            Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, null, drawUnitTooltip);
        }

        /// <summary>
        /// The main Draw() function that gets called with quite by almost everything.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="device"></param>
        /// <param name="fpsCam"></param>
        /// <param name="spriteBatch"></param>
        /// <param name="billboardManagerManager"></param>
        /// <param name="drawMoreItems"></param>
        /// <param name="drawUnitTooltip"></param>
        public virtual void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch,
                                 BillboardManagerManager billboardManagerManager, DrawMoreItems drawMoreItems, bool drawUnitTooltip) {
            // May be null; it is only passed on to the piece managers.
            var flyCam = Context.GameScene.ZalteVan.Services.GetService(typeof(FlyCamera)) as FlyCamera;

            // draw the reflection and refraction stuff
            if (GameScene.Scenario.HasWaterPlane && !OptionManager.Instance.SimplerWater()) {
                // The water maps are rendered before the main Clear, and only when the scenario
                // has water and simpler water is off.
                GameScene.Terrain.DrawRefractionMap(gameTime, Matrix.Identity, fpsCam.ViewMatrix, fpsCam.ProjectionMatrix, device, fpsCam);
                GameScene.Terrain.DrawReflectionMap(
                        gameTime, Matrix.Identity, fpsCam.ViewMatrix, fpsCam.ProjectionMatrix, device, fpsCam,
                        GameScene.GameWorld.SkyBox, billboardManagerManager);
            }
            // Only target and depth are cleared; the sky box is drawn first so later layers cover
            // it.
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);
            GameScene.GameWorld.SkyBox.Draw(gameTime, fpsCam.ViewMatrix);

            // Rebuilt before the terrain and decal passes, because shadows are LargeShadow decals
            // that DecalManager.Draw renders below.
            BuildShadows();

            // draw the terrain
            device.RenderState.DepthBufferEnable = true;
            GameScene.Terrain.Draw(gameTime, Matrix.Identity, fpsCam.ViewMatrix, fpsCam.ProjectionMatrix, device, fpsCam, null);
            // draw the ribbons
            if (GameScene.Terrain.UsingPaperMap() == false) {
                GameScene.GameWorld.RibbonManager.Draw(device, gameTime, fpsCam, GameScene.Scenario.SkyLightDirection);
            }
            // draw the decals (LonewolvesHexes, etc.)
            device.RenderState.DepthBufferEnable = true;
            GameScene.GameWorld.DecalManager.Draw(
                    GameScene.Terrain, gameTime, Matrix.Identity, fpsCam.ViewMatrix, fpsCam.ProjectionMatrix, device, fpsCam,
                    GameScene.LineOfSight);

            // draw the map drawn stuff
            GameScene.MapDrawer.Draw(GameScene.HexMap, gameTime, Matrix.Identity, fpsCam, DrawSelections());

            // the units
            device.RenderState.DepthBufferWriteEnable = true;
            // The option decides whether non-active pieces go before scenery and water or after
            // them; exactly one of the two DrawDrawPieces calls runs.
            if (!OptionManager.Instance.DrawUnitsAboveTerrain()) {
                DrawDrawPieces(gameTime, device, fpsCam, spriteBatch, flyCam);
            }

            if (DrawTerrain) {
                device.RenderState.DepthBufferEnable = true;
                // The active player's name is passed only for a human, local player; otherwise
                // null is passed.
                GameScene.GameWorld.SceneryManager.Draw(
                        GameScene.LineOfSight, null, gameTime, fpsCam, Context.ActiveTeam,
                        Context.ActivePlayer != null && Context.ActivePlayer.IsHumanAndLocal ? (PlayerName?)Context.ActivePlayer.Name : (PlayerName?)null,
                        GameScene.Scenario.SkyLightDirection, device);

                // draw the transparent models used to obscure buildings based on Line of Sight
                device.RenderState.SourceBlend = Blend.One;
                device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                GameScene.GameWorld.InstancedSceneryManagerManager.Draw(gameTime, fpsCam, device, GameScene.Scenario.SkyLightDirection);
            }

            // draw the water
            if (GameScene.Scenario.HasWaterPlane) {
                GameScene.Terrain.DrawWater(gameTime, Matrix.Identity, fpsCam.ViewMatrix, fpsCam.ProjectionMatrix, device, fpsCam);
            }

            if (OptionManager.Instance.DrawUnitsAboveTerrain()) {
                DrawDrawPieces(gameTime, device, fpsCam, spriteBatch, flyCam);
            }

            // draw the 3d Billboards overtop the units
            device.RenderState.DepthBufferEnable = true;
            GameScene.GameWorld.BillboardManagerManager.Draw(gameTime);

            device.RenderState.DepthBufferEnable = true;

            device.RenderState.DepthBufferEnable = true; // should have been set earlier, but just in case

            // First AP marker pass, with no highlighted piece; a second pass after the particles
            // passes LastPickedPiece.
            if (DrawTerrain) {
                GameScene.PieceManager.DrawAps(device, fpsCam, spriteBatch, Context, null);
            }

            if (drawMoreItems != null) {
                // Extra items are drawn with depth testing off, so everything drawn before them
                // cannot hide them.
                device.RenderState.DepthBufferEnable = false;
                drawMoreItems(gameTime, device, spriteBatch);
            }

            // Clearing only depth lets the active pieces and the tooltip piece below draw over
            // terrain and scenery; the colour argument has no effect without the Target option.
            device.Clear(ClearOptions.DepthBuffer, Color.Red, 1.0f, 0);
            device.RenderState.DepthBufferWriteEnable = true;
            device.RenderState.DepthBufferEnable = true;
            // Active pieces first, then pieces whose container is active, so units carried by an
            // active piece appear with it.
            GameScene.PieceManager.Draw(
                    gameTime, GameScene.LineOfSight, GameScene.PieceDrawer, GameScene.Scenario.SkyLightDirection, device, fpsCam, spriteBatch,
                    new PieceManager.PieceFiltering(IsActive), null, flyCam, GameScene.PlayerManager);
            GameScene.PieceManager.Draw(
                    gameTime, GameScene.LineOfSight, GameScene.PieceDrawer, GameScene.Scenario.SkyLightDirection, device, fpsCam, spriteBatch,
                    new PieceManager.PieceFiltering(x => x.Carrier.GetContainer() != null && IsActive(x.Carrier.GetContainer())), null, flyCam, GameScene.PlayerManager);

            // A tooltip piece that is not active is drawn in the same top layer with its contents.
            // DrawDrawPieces left it out earlier, so each piece is drawn in one layer only.
            if (UnitTooltip.Piece != null && !IsActive(UnitTooltip.Piece)) {
                GameScene.PieceManager.Draw(
                    gameTime, GameScene.LineOfSight, GameScene.PieceDrawer, GameScene.Scenario.SkyLightDirection, device, fpsCam, spriteBatch,
                    new PieceManager.PieceFiltering(x => x == UnitTooltip.Piece), UnitTooltip.Piece, flyCam, GameScene.PlayerManager);
                GameScene.PieceManager.Draw(
                    gameTime, GameScene.LineOfSight, GameScene.PieceDrawer, GameScene.Scenario.SkyLightDirection, device, fpsCam, spriteBatch,
                    new PieceManager.PieceFiltering(x => x.Carrier.GetContainer() == UnitTooltip.Piece), null, flyCam, GameScene.PlayerManager);
            }

            // set up for transparent stuff using parameters that look good
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.AlphaTestEnable = false; // changed (5.8.14) so smoke wouldnt look weird
            device.RenderState.ReferenceAlpha = 0xfa;     // changed from 7f to fa (5.8.14)
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            device.RenderState.BlendFunction = BlendFunction.Add;

            // Particles test against depth but do not write it, so overlapping emitters do not cut
            // each other out.
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.DepthBufferWriteEnable = false;
            GameScene.GameWorld.EmitterManager.Draw(gameTime);

            device.RenderState.DepthBufferEnable = true; // should have been set earlier, but just in case

            GameScene.PieceManager.DrawAps(device, fpsCam, spriteBatch, Context, LastPickedPiece);

            if (DrawInterface) {
                // Keeps the tooltip above the full report; for example, a 720-pixel viewport with
                // a 200-pixel report gives 720 − 245 = 475.
                var heightOffset = device.Viewport.Height - (GameScene.GameObserverManager.GetDisplayFullReport() ? GameScene.GameObserverManager.GetFullReportHeight() + 45 : 0);
                UnitTooltip.Draw(gameTime, (PlayerName) Context.ActivePlayer, device, fpsCam, spriteBatch, billboardManagerManager, Context.PlayerManager, heightOffset);
            }

            FlyingTextManager.Draw(gameTime, spriteBatch, device);

            // The 2D overlays follow in order: fade-out, ping warnings, tutor, bloom, intro map,
            // and the active gizmo last so it sits on top.
            if (GameScene.Fadeout != null) {
                GameScene.Fadeout.Draw(device, spriteBatch, gameTime);
            }
            DrawPingProblems(spriteBatch, device);
            GameScene.TutorManager.Draw(gameTime, device, spriteBatch);
            if (OptionManager.Instance.Bloom()) {
                GameScene.GameWorld.Bloom.Draw(gameTime, device, GameScene.ZalteVan.PrintScreenRenderTarget);
            }

            // Set by derived states; DrawIntroMap does nothing when the scenario has no intro
            // textures.
            if (ShouldDrawIntroMap) {
                DrawIntroMap(device, spriteBatch);
            }

            if (this.ActiveModalGizmo != null) {
                this.ActiveModalGizmo.Draw(spriteBatch, device, gameTime);
            }
        }

        /// <summary>
        /// For ease of readability
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="device"></param>
        /// <param name="fpsCam"></param>
        /// <param name="spriteBatch"></param>
        /// <param name="flyCam"></param>
        private void DrawDrawPieces(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam,
            SpriteBatch spriteBatch, FlyCamera flyCam) {
            // Draws every piece that is neither active nor the tooltip piece, since those go in
            // Draw's top layer; dead pieces are drawn only while DrawTerrain is on.
            device.RenderState.DepthBufferEnable = true;
            GameScene.PieceManager.Draw(
                gameTime, GameScene.LineOfSight, GameScene.PieceDrawer, GameScene.Scenario.SkyLightDirection, device, fpsCam,
                spriteBatch,
                new PieceManager.PieceFiltering(IsNotActiveOrTooltipPiece), LastPickedPiece, flyCam, GameScene.PlayerManager);
            if (DrawTerrain) {
                GameScene.DeadPieceManager.Draw(
                    gameTime, GameScene.LineOfSight, GameScene.PieceDrawer, GameScene.Scenario.SkyLightDirection, device,
                    fpsCam, spriteBatch,
                    new PieceManager.PieceFiltering(IsNotActiveOrTooltipPiece), null, flyCam, GameScene.PlayerManager);
            }
            device.RenderState.DepthBufferEnable = true;
        }

        /// <summary>
        /// build the shade list from pieces in the game.
        /// We're gonna cache the coordinates though, so don't think we really need to 
        /// requeue the shadow list ALL the time.
        /// </summary>
        private void BuildShadows() {
            // Returns without touching the dirty flag, so a pending rebuild still happens once
            // pieces are shown again.
            if (!GameScene.PieceManager.AreDrawingPieces) {
                return;
            }
            // Any flying piece forces a rebuild every frame it moves, because its shadow follows
            // the FlyPiece matrix.
            foreach (var piece in from p in GameScene.PieceManager.PieceList
                                  where p.FlyPiece.IsMoving
                                  select p) {
                ShadowListIsDirty = true;
            }
            if (!ShadowListIsDirty) {
                return;
            }
            // The flag is cleared before rebuilding; events raised during the rebuild would set it
            // again for the next frame.
            ShadowListIsDirty = false;
            ClearShadows();
            foreach (Piece piece in GameScene.PieceManager.PieceList) {
                // Pieces that are not visible to humans, carried or hidden cast no shadow.
                if (!piece.HumanVisible || piece.Carrier.IsCarried() || piece.Hider.Hidden) {
                    continue;
                }

                float sx;
                float sz;
                float radius;
                // sx and sz scale the sun-direction offset, and radius sets the decal size, for
                // models that give no ShadowSize of their own; guns and vehicles get larger values
                // than other pieces.
                if (piece.IsGun) {
                    sx = 0.15f;
                    sz = 0.15f;
                    radius = 1.25f;
                } else if (piece.IsVehicle) {
                    sx = 0.2f;
                    sz = 0.2f;
                    radius = 2.25f;
                } else {
                    sx = 0.01f;
                    sz = 0.01f;
                    radius = 0.45f;
                }

                // all the models in a multipart piece, basically.
                foreach (FlavorModel model in piece.FlavorHolder.FlavorModelList) {
                    // Models marked NoShadow, and models whose animator reports them dead, add no
                    // decal.
                    if (model.SuperModel.NoShadow || (model.SuperModel.ModelAnimator != null && model.SuperModel.ModelAnimator.IsDead())) {
                        continue;
                    }
                    WorldCoord offset;
                    if (model.SuperModel.ShadowSize > 0.0f) {
                        // The offset's x comes from hex size times light X and its z from hex size
                        // times light Z, each scaled by ShadowSize × 0.1; y is zero. For example,
                        // hex x 10, light X 0.5 and ShadowSize 2 give x = 10 × 0.5 × 2 × 0.1 = 1.
                        offset = GameScene.HexMap.Measure.HexSizeInWorldCoord*GameScene.Scenario.SkyLightDirection.X*
                                 model.SuperModel.ShadowSize*0.1f;
                        var x = offset.x;
                        var y = 0.0f;
                        offset = GameScene.HexMap.Measure.HexSizeInWorldCoord*GameScene.Scenario.SkyLightDirection.Z*
                                 model.SuperModel.ShadowSize*0.1f;
                        offset = new WorldCoord(x, y, offset.z);
                    } else {
                        offset = GameScene.HexMap.Measure.HexSizeInWorldCoord*GameScene.Scenario.SkyLightDirection.X*sx;
                        var x = offset.x;
                        var y = 0.0f;
                        offset = GameScene.HexMap.Measure.HexSizeInWorldCoord*GameScene.Scenario.SkyLightDirection.Z*sz;
                        offset = new WorldCoord(x, y, offset.z);
                    }
                    // for multipart and offset shadows
                    offset += new WorldCoord(model.SuperModel.ShadowOffset);
                    // A flying piece uses its FlyPiece matrix so the shadow tracks the animation
                    // rather than the resting position.
                    var transform = model.ParentMatrix*(piece.FlyPiece.IsMoving ? piece.FlyPiece.WorldMatrix : piece.WorldMatrix);
                    var shadowLocation = new WorldCoord(transform.Translation.X, transform.Translation.Y, transform.Translation.Z);
                    shadowLocation += offset;
                    var siz = (model.SuperModel.ShadowSize > 0.0f) ? model.SuperModel.ShadowSize : radius;
                    // Each model adds one LargeShadow decal, tagged with the piece's map position
                    // as its VisibleCoord.
                    GameScene.GameWorld.DecalManager.AddDecal("LargeShadow", new DecalObject(shadowLocation, siz){VisibleCoord = piece.MapPos});
                }
            }
        }

	    /// <summary>
	    /// Removes every LargeShadow decal, both on a rebuild and when pieces are hidden.
	    /// </summary>
	    private void ClearShadows() {
            GameScene.GameWorld.DecalManager.ClearDecals("LargeShadow");
        }

        private void DrawPingProblems(SpriteBatch spriteBatch, GraphicsDevice device) {
            // Once a gamer has left, the list is replaced each frame by the single ESC line,
            // whatever the network state.
            if (GamerQuitSessionSoGameIsOver) {
                BadGamerList.Clear();
                BadGamerList.Add(Resources.GameSceneState_DrawPingProblems_Press__ESC__to_cancel_the_game_and_return_to_the_Main_Menu);
            } else {
                if (!NetworkFacade.Game.IsActiveGame) {
                    return;
                }
                // The first call only seeds the window, so the first ping check comes 15 seconds
                // later.
                if (LastBadGamerUpdateTime == null) {
                    LastBadGamerUpdateTime = new GameTime(Context.GameTime.TotalRealTime, Context.GameTime.ElapsedRealTime,
                                                          Context.GameTime.TotalGameTime, Context.GameTime.ElapsedGameTime);
                }
                if (Context.GameTime.TotalRealTime.TotalSeconds - LastBadGamerUpdateTime.TotalRealTime.TotalSeconds > UpdateBadGamerEverySeconds) {
                    LastBadGamerUpdateTime = new GameTime(Context.GameTime.TotalRealTime, Context.GameTime.ElapsedRealTime,
                                                          Context.GameTime.TotalGameTime, Context.GameTime.ElapsedGameTime);
                    BadGamerList.Clear();
                    foreach (var gamer in NetworkFacade.Game.GetGamerList()) {
                        var interval = NetworkFacade.Game.IGamerManager.GetPingInterval(gamer.GamerName);
                        if (interval.HasValue) {
                            // Each gamer over the limit adds two lines: an intervals above 900000
                            // seconds gets the waiting-to-load text, while anything between 40 and
                            // that gets the not-responded text with whole seconds; a gamer with no
                            // interval adds nothing.
                            if (interval.Value.TotalSeconds > 900000) {
                                BadGamerList.Add(string.Format(Resources.GameSceneState_DrawPingProblems_Waiting_for__0__to_load_the_game___, gamer.GamerName));
                                BadGamerList.Add(Resources.GameSceneState_DrawPingProblems_Press__ESC__to_cancel_the_game_and_return_to_the_Main_Menu);
                            } else if (interval.Value.TotalSeconds > TimeoutSecondsForBadGamer) {
                                BadGamerList.Add(string.Format(Resources.GameSceneState_DrawPingProblems__0__has_not_responded_in__1__seconds, gamer.GamerName,
                                                               (int)interval.Value.TotalSeconds));
                                BadGamerList.Add(Resources.GameSceneState_DrawPingProblems_Press__ESC__to_cancel_the_game_and_return_to_the_Main_Menu);
                            }
                        }
                    }
                }
            }
            // Each line is centred horizontally, starting at y 300 and moving down by its measured
            // height; a 400-pixel line on a 1280-wide viewport starts at x 440.
            if (BadGamerList.Count > 0) {
                var pos = new Vector2(200, 300);
                spriteBatch.Begin();
                foreach (var str in BadGamerList) {
                    var font = FontManager.StencilMedium;
                    float x;
                    float y;
                    {
                        var measureString = font.MeasureString(str);
                        x = (device.Viewport.Width - measureString.X)/2;
                        y = measureString.Y;
                    }
                    spriteBatch.DrawStringOutline(font, str, new Vector2(x, pos.Y), Color.Yellow, Color.Black);
                    pos.Y += y;
                }
                spriteBatch.End();
            }
        }

	    /// <summary>
	    /// Checks pings fresh on each call rather than reading the cached list, so Escape works
	    /// even between 15-second rebuilds.
	    /// </summary>
	    private bool DoWeHaveABadGamer() {
            return GamerQuitSessionSoGameIsOver || 
                (from g in NetworkFacade.Game.GetGamerList() select NetworkFacade.Game.IGamerManager.GetPingInterval(g.GamerName)).Any(span => span.HasValue && span.Value.TotalSeconds > TimeoutSecondsForBadGamer);
        }

        /// <summary>
        /// Draws only for a local active player who is not passing the whole turn. Panels and
        /// scores appear when gameButtonPanel is set, CAPs only with a texture and a non-computer
        /// player; buttons come next and the order mode frame last.
        /// </summary>
        protected void DrawLocalPlayerInterface(GameTime gameTime, SpriteBatch spriteBatch, GraphicsDevice device,
            bool gameButtonPanel, Texture2D capsTexture) {
            if (Context.ActivePlayer != null && Context.ActivePlayer.IsLocal) {
                if (Context.ActivePlayer.PassEntireTurn) {
                    return;
                }
                if (gameButtonPanel) {
                    spriteBatch.Begin();
                    spriteBatch.Draw(
                        PanelRightTall,
                        new Vector2(device.Viewport.Width - PanelRightTall.Width, 0),
                        Color.White);
                    spriteBatch.Draw(PanelLeftTall, new Vector2(0, 0), Color.White);
                    var germanTotal = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis);
                    var russianTotal = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies);
                    // The symbols and totals sit at y 135 and 155 at the viewport's right edge,
                    // the same area ScoreRect covers for the hover breakdown.
                    spriteBatch.Draw(Context.PlayerManager[PlayerName.Germans].SmallSymbol, new Vector2(device.Viewport.Width - 95, 135), Color.White);
                    spriteBatch.Draw(Context.PlayerManager[PlayerName.Russians].SmallSymbol, new Vector2(device.Viewport.Width - 95, 155), Color.White);
                    spriteBatch.DrawStringOutline(FontManager.Numbers, $"{germanTotal}", new Vector2(device.Viewport.Width - 95 + 35, 135), Color.Yellow, Color.Black);
                    spriteBatch.DrawStringOutline(FontManager.Numbers, $"{russianTotal}", new Vector2(device.Viewport.Width - 95 + 35, 155), Color.Yellow, Color.Black);

                    if (capsTexture != null && !Context.ActivePlayer.IsComputer) { 
                        var caps = Context.Caps;
                        spriteBatch.Draw(
                            capsTexture,
                            new Vector2(0,125),
                            Color.White);
                        spriteBatch.DrawStringOutline(FontManager.Numbers, string.Format(Resources.Player_Draw_CAPs___0_, caps), new Vector2(50, 135), Color.Cyan, Color.Black);
                    }
                    spriteBatch.End();
                }
                GameScene.Button4Manager.Draw(gameTime, spriteBatch, device);
                // Command mode and CAP mode each add a full-screen frame and a caption; other
                // modes draw neither.
                if (Context.OrderMode.orderMode == OrderMode.Type.Command) {
                    spriteBatch.Begin();
                    spriteBatch.Draw(CommandModeFrameTexture, Vector2.Zero, Color.White);
                    spriteBatch.DrawStringOutline(FontManager.Numbers, "Opportunity Action", new Vector2(220, 30), new Color(236,17,143), Color.Black);
                    spriteBatch.End();
                } else if (Context.OrderMode.orderMode == OrderMode.Type.CAP) {
                    spriteBatch.Begin();
                    spriteBatch.Draw(CAPsModeFrameTexture, Vector2.Zero, Color.White);
                    spriteBatch.DrawStringOutline(FontManager.Numbers, "Command (CAPs) Action", new Vector2(220, 30), Color.Cyan, Color.Black);
                    spriteBatch.End();
                }
            }
        }

        /// <summary>
        /// Resets the shared tooltip and the quit flag so the next game starts without the ESC-only
        /// warning.
        /// </summary>
        public virtual void Clear() {
            UnitTooltip.Clear();
            GamerQuitSessionSoGameIsOver = false;
        }

        /// <summary>
        /// Undoes the four static subscriptions from the constructor; call it when the state is
        /// discarded.
        /// </summary>
        internal void ReleaseHandlers() {
            PieceManager.PieceAddingHandler -= PieceManager_PieceAddingHandler;
            PieceManager.PieceDyingHandler -= PieceManager_PieceDyingHandler;
            NextPlayer_Command.ExecutingHandler -= NextPlayer_Command_ExecutingHandler;
            UserInterface.GamerLeavingHandler -= UserInterface_GamerLeavingHandler;
        }

        private bool IsActive(Piece piece) {
            return Context.ActivePieces.Contains(piece);
        }

        /// <summary>
        /// The complement of the top-layer passes in Draw: a piece that is active or is the tooltip
        /// piece is drawn there instead.
        /// </summary>
        private bool IsNotActiveOrTooltipPiece(Piece piece) {
            return !Context.ActivePieces.Contains(piece) && UnitTooltip.Piece != piece;
        }

        /// <summary>
        /// A press edge records the start time; a release edge returns the held duration, and every
        /// other frame returns null. Pressing at 12.0 s and releasing at 12.3 s yields 300 ms.
        /// </summary>
        protected void UpdateDetermineClicks(GameTime gameTime, XnaInput input, out TimeSpan? leftClickTime, out TimeSpan? rightClickTime) {
            if (input.MouseState.LeftButton == ButtonState.Pressed && input.LastMouseState.LeftButton != ButtonState.Pressed) {
                LeftClickStartTime = gameTime.TotalGameTime;
            }
            if (input.MouseState.LeftButton != ButtonState.Pressed && input.LastMouseState.LeftButton == ButtonState.Pressed) {
                leftClickTime = gameTime.TotalGameTime - LeftClickStartTime;
            } else {
                leftClickTime = null;
            }
            if (input.MouseState.RightButton == ButtonState.Pressed && input.LastMouseState.RightButton != ButtonState.Pressed) {
                RightClickStartTime = gameTime.TotalGameTime;
            }
            if (input.MouseState.RightButton != ButtonState.Pressed && input.LastMouseState.RightButton == ButtonState.Pressed) {
                rightClickTime = gameTime.TotalGameTime - RightClickStartTime;
                return;
            }
            rightClickTime = null;
        }

        /// <summary>
        /// True only on the release frame of a press held under 500 ms: 300 ms counts, 600 ms does
        /// not.
        /// </summary>
        protected static bool DidWeRightClick(TimeSpan? rightClickTime) {
            return rightClickTime != null && rightClickTime.Value.TotalMilliseconds < DoubleClickTime;
        }

        protected static bool DidWeLeftClick(TimeSpan? leftClickTime) {
            return leftClickTime != null && leftClickTime.Value.TotalMilliseconds < DoubleClickTime;
        }

        /// <summary>
        /// Despite its name, this advances the tutor; Update calls it only while no modal gizmo is
        /// open.
        /// </summary>
        protected virtual void DrawTutor(GameTime gameTime, XnaInput input) {
            GameScene.TutorManager.Update(gameTime, input);
        }

        /// <summary>
        /// Kept across frames between a press and its release; they are measured in game time, not
        /// real time.
        /// </summary>
        TimeSpan LeftClickStartTime;
        TimeSpan RightClickStartTime;

        protected bool ShouldDrawIntroMap;

        /// <summary>
        /// Fits the first intro texture, keeping its aspect, inside half the viewport less 50
        /// pixels on each axis, framed by a message box and shifted 125 pixels right. On a 1280×720
        /// viewport an 800×600 image scales by 0.5167 to 413×310 and is drawn at (238, 205).
        /// </summary>
        protected void DrawIntroMap(GraphicsDevice device, SpriteBatch spriteBatch) {
            if (GameScene.Scenario.Intros != null && GameScene.Scenario.Intros.Count > 0) {
                var tex = GameScene.Scenario.Intros[0];
                if (tex != null) {
                    var originalSizeW = (float)tex.Width;
                    var originalSizeH = (float)tex.Height;
                    var maxSizeW = (float)(device.Viewport.Width / 2 - 50);
                    var maxSizeH = (float)(device.Viewport.Height / 2 - 50);
                    var widthRatio = maxSizeW / originalSizeW;
                    var heightRatio = maxSizeH / originalSizeH;
                    var newRatio = Math.Min(widthRatio, heightRatio);
                    var newPosX = (int)(device.Viewport.Width / 4 - originalSizeW * newRatio / 2);   // interface is now on the right; use one-half width *(using 2 halves)* margin on each side
                    var newPosY = (int)(device.Viewport.Height / 2 - originalSizeH * newRatio / 2);
                    spriteBatch.Begin();
                    SimpleMsgBoxDrawer.Instance.Draw(
                        spriteBatch,
                        Color.White,
                        new Vector2(125 + Math.Max(0, newPosX - 50), newPosY - 50),
                        new Vector2(125 + Math.Min(device.Viewport.Width / 2, newPosX + (int)(originalSizeW * newRatio) + 50), newPosY + (int)(originalSizeH * newRatio) + ButtonMarginX)
                        );
                    spriteBatch.Draw(
                        tex,
                        new Rectangle(125 + newPosX, newPosY, (int)(originalSizeW * newRatio), (int)(originalSizeH * newRatio)),
                        Color.White);
                    spriteBatch.End();
                }
            }
        }

        #region Gizmo stuff

        /// <summary>
        /// Callback for the longer Draw overload; it runs with depth testing off, after the first
        /// AP markers and before the top-layer pieces.
        /// </summary>
        public delegate void DrawMoreItems(GameTime gameTime, GraphicsDevice device, SpriteBatch spriteBatch);

		/// <summary>
		/// Set once in the constructor from the viewport width.
		/// </summary>
		private Rectangle ScoreRect;

		#endregion
    }
}
