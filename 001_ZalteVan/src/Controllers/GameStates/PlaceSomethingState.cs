/*
 * Runs the turn-one setup placement, one job at a time. On the first update it turns the
 * scenario's place data into a queue of jobs; each job names a map-tile placer, a player, a count
 * and a region. For a human local player, a right-click or a button press goes out through the
 * network UserInterface, whose static events call back into the handlers here, so the map, the
 * undo stack and the AI plan file change together. A computer player places every entry of the
 * plan it loads in one update. When the queue is empty, the handlers are detached and the machine
 * switches to NextStateWhenDone.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.Controllers.CursorStuff;
using ZalteVan.Controllers.GameStates;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.GameStates.Placement;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.Keyboards;
using ZalteVan.DORVADEX.XNA;

namespace ZalteVan.Controllers.GameStates
{
    public class PlaceSomethingState : GameSceneState
    {
        /// <summary>
        /// Adapts a map tile to IMapPlacer: Place sets the tile's property at a coord for the
        /// stored team and player, and Unplace clears it.
        /// </summary>
        class MapTilePlacer : IMapPlacer
        {
            readonly IHexMap Map;
            readonly IMapTile Tile;
            string Name;
            readonly TeamName PlacingTeam;
            readonly PlayerName PlayerName;
            public MapTilePlacer(string name, IHexMap map, IMapTile tile, TeamName placingTeam, PlayerName playerName)
            {
                Map = map;
                PlayerName = playerName;
                PlacingTeam = placingTeam;
                Name = name;
                Tile = tile;
            }

            public  string GetName()
            {
                return Name;
            }

            public  void SetName(string name)
            {
                Name = name;
            }

            public  void Place(MapCoord c)
            {
                Tile.SetProperty(Map, c, PlacingTeam, PlayerName);
            }

            public  void Unplace(MapCoord c)
            {
                Tile.ClearProperty(Map, c);
            }

        }
        /// <summary>
        /// Placer of the current job; it is null until the first job starts, which is why Draw
        /// checks it.
        /// </summary>
        private IMapPlacer MapPlacer;
        /// <summary>
        /// Most hexes the current job allows; right-click placement stops once PlacedStack.Count
        /// reaches it.
        /// </summary>
        private int NumberToPlace;
        private Placement.PlaceSomethingAIFile PlaceSomethingAIFile;

        /// <summary>
        /// Pending placement jobs in scenario order, taken one at a time by GetNextArgsOrQuit.
        /// </summary>
        readonly Queue<PlaceSomethingStateArgs> PickArgsQueue = new Queue<PlaceSomethingStateArgs>();
        private readonly Network.UserInterface UserInterface;
        /// <summary>
        /// Set by SwitchTo so the queue is built and the first job started on the next Update.
        /// </summary>
        private bool NeedToInitialize;
        /// <summary>
        /// Hexes placed in the current job, newest on top; Undo works from the top, and Update uses
        /// it to refuse a second placement on the same hex.
        /// </summary>
        private Stack<MapCoord> PlacedStack = new Stack<MapCoord>();

        /// <summary>
        /// The events are static on Network.UserInterface; SwitchTo removes and re-adds these
        /// handlers, so each one stays attached once whether or not DoneWithState detached them
        /// earlier.
        /// </summary>
        public PlaceSomethingState(Controllers.GameScene.GameScene gameScene, ModelSpace.ContextSpace.Context context, GameSceneStateMachine machine, int nextState)
            : base(gameScene, context, machine, nextState)
        {
            UserInterface = gameScene.UserInterface;
            Network.UserInterface.SomethingPlacingHandler += UserInterface_PlaceSomething;
            Network.UserInterface.SomethingUnPlacingHandler += UserInterface_UnPlaceSomething;
            Network.UserInterface.PlacementDoneingHandler += UserInterface_PlacementDoneingHandler;
        }

        /// <summary>
        /// Makes a job current: empties the undo stack, activates the job's player, rebuilds line
        /// of sight for that player's team, runs the placement script of the job's region (or of a
        /// new HexRegionDescription when the job has none) under the placer's name, takes the job's
        /// next state and tells the AI file a new player begins.
        /// </summary>
        private void InitializeForPlacing(PlaceSomethingStateArgs args)
        {
            MapPlacer = args.MapPlacer;
            NumberToPlace = args.NumberToPlace;
            PlacedStack.Clear();
            Context.ActivePlayer = GameScene.PlayerManager[args.PlayerName];
            Context.RebuildLOS(Context.ActivePlayer.TeamName);
            if (args.Region == null)
            {
                var hrd = new ModelSpace.Conflict_of_Heroes.HexRegionDescription();
                hrd.ApplyRnfPlacementScript(Context, null, MapPlacer.GetName());
            }
            else
            {
                args.Region.ApplyRnfPlacementScript(Context, null, MapPlacer.GetName());
            }
            NextStateWhenDone = args.NextState;
            PlaceSomethingAIFile.InitForNewPlayer(args.PlayerName, MapPlacer);
        }

        public override void SwitchTo()
        {
            // Placement happens only on turn 1; on any other turn the state hands control straight
            // on.
            if (Context.TurnNumber != 1)
            {
                DoneWithState();
                return;
            }
            PlaceSomethingAIFile = new Placement.PlaceSomethingAIFile(GameScene.Scenario.Filename);
            KeyboardManager.Clear();
            // The keyboard is reset so that PrintScreen, saving the next render, is the only key
            // action while placing.
            KeyboardManager.Add(new PressAction(Keys.PrintScreen, new SaveNextRenderToDisk_Command(GameScene)));

            Network.UserInterface.SomethingPlacingHandler -= UserInterface_PlaceSomething;
            Network.UserInterface.SomethingUnPlacingHandler -= UserInterface_UnPlaceSomething;
            Network.UserInterface.PlacementDoneingHandler -= UserInterface_PlacementDoneingHandler;
            Network.UserInterface.SomethingPlacingHandler += UserInterface_PlaceSomething;
            Network.UserInterface.SomethingUnPlacingHandler += UserInterface_UnPlaceSomething;
            Network.UserInterface.PlacementDoneingHandler += UserInterface_PlacementDoneingHandler;
            Context.RebuildLOS(null);
            GameSceneStateMachine.StateSubject.Report(Resources.PlaceSomethingState_SwitchTo_Placing);
            // The queue is not built here; Update does it on its next call.
            NeedToInitialize = true;
        }

        /// <summary>
        /// Queues one job per scenario place-data entry whose tile name resolves to a tile. Other
        /// entries are skipped. A null list leaves nothing to queue, so the following
        /// GetNextArgsOrQuit ends the state at once. Each job copies the current NextStateWhenDone.
        /// </summary>
        private void InitPickArgsFromScenario()
        {
            NumberToPlace = 0;
            PlacedStack = new Stack<MapCoord>();
            if (Context.GameScene.Scenario.PlaceDataList != null)
            {
                foreach (var placeData in Context.GameScene.Scenario.PlaceDataList)
                {
                    IMapTile mapTile = GameScene.GameWorld.MapTileManager.GetTile(placeData.MapTileName);
                    if (mapTile != null)
                    {
                        var team = GameScene.PlayerManager[placeData.PlayerName].TeamName;
                        var mapTilePlacer = new MapTilePlacer(mapTile.GetName(), GameScene.HexMap, mapTile, team, placeData.PlayerName);
                        var args = new PlaceSomethingStateArgs(mapTilePlacer, NextStateWhenDone, placeData.PlayerName, placeData.Number, placeData.Region);
                        PickArgsQueue.Enqueue(args);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the AI plan, then starts the next job and returns true, so the caller must
        /// refresh the buttons. With an empty queue it leaves the state and returns false.
        /// </summary>
        private bool GetNextArgsOrQuit()
        {
            PlaceSomethingAIFile.WritePlan(GameScene.PlayerManager);
            if (PickArgsQueue.Count > 0)
            {
                InitializeForPlacing(PickArgsQueue.Dequeue());
                return true;
            }
            // done
            DoneWithState();
            return false;
        }

        /// <summary>
        /// Detaching first keeps later network placement events from reaching this state after it
        /// has handed control on.
        /// </summary>
        private void DoneWithState()
        {
            Network.UserInterface.SomethingPlacingHandler -= UserInterface_PlaceSomething;
            Network.UserInterface.SomethingUnPlacingHandler -= UserInterface_UnPlaceSomething;
            Network.UserInterface.PlacementDoneingHandler -= UserInterface_PlacementDoneingHandler;
            CursorManager.Instance.Select = false;
            CursorManager.Instance.Invalid = false;
            Context.Machine.SwitchCommand(NextStateWhenDone).Execute();
        }

        /// <summary>
        /// Rebuilds every button from scratch. Undo appears only when something has been placed,
        /// and Done sits 30 px below it. With one hex placed, Undo is at (5,325) and Done at
        /// (5,355); with none, Done is at (5,325). Both are ghosted unless the active player is
        /// human and local.
        /// </summary>
        private void RefreshButtons()
        {
            GameScene.Button4Manager.Clear();
            Vector2 buttonStep = new Vector2(5f, 325f);
            Vector2 buttonPlus = new Vector2(0, 30);
            if (PlacedStack.Count > 0)
            {
                var button = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", buttonStep, 1f);
                button.ButtonText = Resources.ReinforcementSetupState_RefreshButtons_Undo;
                // Undo and Done call UserInterface instead of the handlers, so the action takes
                // the same network path as a click and comes back through the events.
                button.Command.AddExecutor(new Invoker(() =>
                                                           {
                                                               // Undo always targets the newest placement, which
                                                               // UserInterface_UnPlaceSomething pops.
                                                               var coord = PlacedStack.Peek();
                                                               UserInterface.UnPlaceSomething(new[] { Convert.ToString(coord.U), Convert.ToString(coord.V) });
                                                           }));
                if (!Context.ActivePlayer.IsHumanAndLocal)
                {
                    button.IsGhosted = true;
                }
                buttonStep += buttonPlus;
            }
            {
                var button = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", buttonStep, 1f);
                button.ButtonText = Resources.PlaceSomethingState_RefreshButtons_Done_With_Placement;
                button.Command.AddExecutor(new Invoker(() =>
                                                           {
                                                               UserInterface.PlacementDone(new string[] { });
                                                           }));
                if (!Context.ActivePlayer.IsHumanAndLocal)
                {
                    button.IsGhosted = true;
                }
            }

            var device = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            // The tooltip column is a strip 100 px wide at the right edge, starting at y 170. On a
            // 1280x720 viewport its rectangle is (1180,170,100,320).
            Vector2 tooltipStep = new Vector2(device.Viewport.Width - 100, 170);
            var tooltipPlus = new ButtonPos(50f, 50f, tooltipStep, ButtonPos.LayoutType.Vertical, new Rectangle(device.Viewport.Width - 100, 170, 100, device.Viewport.Height - 400)) { GroupStepLeftOrUp = true };

            {
                var button = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\ShowMap", tooltipPlus, 1f);
                button.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Display_Firefight_Map;
                button.ButtonPressHandler += (data =>
                                                  {
                                                      // Each press flips whether the intro map is drawn.
                                                      ShouldDrawIntroMap = !ShouldDrawIntroMap;
                                                  });
            }

            tooltipPlus.Step();
        }

        public override void Update(GameTime gameTime, XnaInput input)
        {
            // The first update after SwitchTo builds the queue and starts the first job; buttons
            // are built only if a job actually started.
            if (NeedToInitialize)
            {
                InitPickArgsFromScenario();
                if (GetNextArgsOrQuit())
                {
                    RefreshButtons();
                }
                NeedToInitialize = false;
            }
            TimeSpan? lastLeftClickTime;
            TimeSpan? lastRightClickTime;
            UpdateDetermineClicks(gameTime, input, out lastLeftClickTime, out lastRightClickTime);

            // Pumping the receiver here can fire the placement events and run the handlers within
            // this update.
            GameScene.ZalteVan.UserInterfaceReceiver.Update();
            base.Update(gameTime, input);
            // Turn is checked again after base.Update, so a turn change leaves the state.
            if (Context.TurnNumber != 1)
            {
                DoneWithState();
            }
            // A computer player places every coord of the loaded plan straight through MapPlacer,
            // bypassing PlacedStack and AddToPlan, and its job ends in the same update.
            if (Context.ActivePlayer.IsComputer)
            {
                CursorManager.Instance.Wait = true;

                PlaceSomethingAIFile.LoadPlan();
                foreach (var plan in PlaceSomethingAIFile.PlacementPlanList)
                {
                    MapPlacer.Place(new MapCoord(plan.X, plan.Y));
                }
                if (GetNextArgsOrQuit())
                {
                    RefreshButtons();
                }

            }
            else
            {
                CursorManager.Instance.Wait = false;
            }
            KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);
            // A click that hit a button this update must not also act on the map.
            if (GameScene.Button4Manager.WasButtonPressedThisUpdate)
            {
                return;
            }
            if (!Context.ActivePlayer.IsHumanAndLocal)
            {
                return;
            }
            // The hovered hex must be inside the map and not among the line-of-sight invalid
            // hexes; any other hex shows the invalid cursor.
            if ((!Context.GameScene.LineOfSight.InvalidHexes.Contains(GameScene.Terrain.PointerMapCoord)) && Context.GameScene.HexMap.IsWithinMapLimits(GameScene.Terrain.PointerMapCoord))
            {
                if (DidWeRightClick(lastRightClickTime))
                {
                    // A right-click places only while the job has room and the hex is not already
                    // placed in this job.
                    if (PlacedStack.Count < NumberToPlace && !PlacedStack.Contains(GameScene.Terrain.PointerMapCoord))
                    {
                        // The coord goes out as U and V strings; the map changes only when the
                        // event returns to UserInterface_PlaceSomething.
                        UserInterface.PlaceSomething(new[] { Convert.ToString(GameScene.Terrain.PointerMapCoord.U), Convert.ToString(GameScene.Terrain.PointerMapCoord.V) });
                    }
                }
                else
                {
                    // Without a right-click, the cursor previews whether a right-click here would
                    // place.
                    if (PlacedStack.Count < NumberToPlace && !PlacedStack.Contains(GameScene.Terrain.PointerMapCoord))
                    {
                        CursorManager.Instance.Select = true;
                        CursorManager.Instance.Invalid = false;
                    }
                    else
                    {
                        CursorManager.Instance.Select = false;
                        CursorManager.Instance.Invalid = true;
                    }
                }
            }
            else
            {
                CursorManager.Instance.Select = false;
                CursorManager.Instance.Invalid = true;
            }
        }

        /// <summary>
        /// The placement is applied, stacked for undo and added to the AI plan, then the buttons
        /// are rebuilt so Undo appears or stays.
        /// </summary>
        void UserInterface_PlaceSomething(MapCoord coord)
        {
            MapPlacer.Place(coord);
            PlacedStack.Push(coord);
            PlaceSomethingAIFile.AddToPlan((int)coord.U, (int)coord.V);

            RefreshButtons();
        }

        void UserInterface_UnPlaceSomething(MapCoord coord)
        {
            // Pops the top entry without checking it against coord, so coord must be the newest
            // placement, as Undo sends.
            PlacedStack.Pop();
            PlaceSomethingAIFile.RemoveFromPlan((int)coord.U, (int)coord.V);
            MapPlacer.Unplace(coord);
            RefreshButtons();
        }

        /// <summary>
        /// Done moves to the next queued job, or leaves the state when none remain.
        /// </summary>
        void UserInterface_PlacementDoneingHandler()
        {
            if (GetNextArgsOrQuit())
            {
                RefreshButtons();
            }
        }

        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, ViewSpace.Billboards.BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);
            GameScene.Button4Manager.Draw(gameTime, spriteBatch, device);
            spriteBatch.Begin();
            float dy = 5f;
            // Nothing is drawn before the first job has set MapPlacer.
            if (MapPlacer != null)
            {
                SimpleMsgBoxDrawer.Instance.Draw(
                    spriteBatch, 
                    new Color(Color.White,0.8f), 
                    new Vector2(0f,0f), new Vector2(450f, 350f));
                string message = string.Format(Resources.PlaceSomethingState_Draw_Right_Click_to_Place__0_, MapPlacer.GetName());
                Vector2 size = FontManager.StencilLarge.MeasureString(message);
                spriteBatch.DrawStringOutline(
                    FontManager.StencilLarge,
                    message,
                    new Vector2((device.Viewport.Width - size.X) / 2, dy), Color.AntiqueWhite);
                // dy tracks the next text row: with a title of height h, the count line is drawn
                // at y = 5 + h + 60, below the player symbol.
                dy += size.Y;
                if (Context.ActivePlayer != null)
                {
                    Context.ActivePlayer.DrawSymbol(true, spriteBatch, new Vector2(5f, 5f));
                    dy += 30;
                    dy += 30;
                    string text = string.Format(Resources.
                                                    PlaceSomethingState_Draw__0__Placed___1_____2_, MapPlacer.GetName(), PlacedStack.Count,
                                                NumberToPlace);
                    spriteBatch.DrawStringOutline(
                    FontManager.StencilMedium,
                    text,
                    new Vector2(25, dy), Color.White);
                    dy += 30;
                }
            }
            spriteBatch.End();
            GameScene.GameObserverManager.Draw(gameTime);
        }
    }
}
