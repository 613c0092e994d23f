/*
 * Runs the turn phase in which each side places its scheduled reinforcements on the hex map, one
 * entry of the scenario's reinforcement list at a time. SwitchTo resets the state, loads one
 * stored AI placement plan and calls NextReinforcementThisTurn, which walks the list, switches the
 * active player to the entry's owner and applies the region's placement script. Each Update either
 * lets the computer pick a hex from the plan or turns the local human's clicks into UserInterface
 * calls; the interface handlers subscribed in the constructor then run AddReinforcement.
 * AddReinforcement creates, faces and records the piece, clears the used slot and advances until
 * no entry for this turn remains, when DoneWithState hands control to the next state. Human
 * placements build a text log that is appended to a per-scenario file at game end and read back as
 * AI plans.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZalteVan.Controllers.CursorStuff;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.GameStates.Reinforcements;
using ZalteVan.Controllers.Network;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.AI;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.XNA;
using Lib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.DORVADEX.StringStuff;
using ZalteVan.DORVADEX;

namespace ZalteVan.Controllers.GameStates
{
    public class ReinforcementSetupState : GameSceneState
    {
        /// <summary>
        /// Position in RnfList of the entry being placed. SwitchTo sets it to -1 so the first
        /// increment in NextReinforcementThisTurn lands on 0.
        /// </summary>
        private int ReinforcementIndex;
        /// <summary>
        /// Cached piece for the current index, used only for the carrier check in Update so a
        /// prototype piece is not built every frame.
        /// </summary>
        private PieceForReinforcementIndex PieceForReinforcementIndex;
        /// <summary>
        /// The scenario's own list object, not a copy: placed entries are overwritten in it and
        /// undone entries are appended to it.
        /// </summary>
        private List<CohReinforcements> RnfList;
        /// <summary>
        /// Lines of "name TAB U TAB V" for every non-computer placement; WriteReinforcementLog
        /// closes them with ENDPLAN, the same format LoadAIReinforcementPlan parses.
        /// </summary>
        private readonly StringBuilder ReinforcementLog = new StringBuilder();
        private CohReinforcements CurrentRnf;
        /// <summary>
        /// Entry whose region placement script was last applied; NextReinforcementThisTurn skips
        /// reapplying the script while the region stays the same.
        /// </summary>
        private CohReinforcements LastReinforcement;
        /// <summary>
        /// Set by DoneWithState so that RefreshButtons calls made after the hand-off, such as the
        /// one at the end of AddReinforcement, leave this state's buttons alone.
        /// </summary>
        private bool NoFurtherButtonRefresh;
        private readonly UserInterface UserInterface;
        /// <summary>
        /// Hex positions from one stored plan, consulted by the computer player in Update.
        /// </summary>
        private readonly List<ReinforcementPlan> ReinforcementPlanList = new List<ReinforcementPlan>();
        /// <summary>
        /// One entry per placed piece, holding that piece, so Interface_Undo can take it off the
        /// map and requeue it.
        /// </summary>
        private readonly Stack<CohReinforcements> UndoStack = new Stack<CohReinforcements>();

        public ReinforcementSetupState(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine, int nextState)
            : base(gameScene, context, machine, nextState)
        {
            // The game-end event is a static one; writing the log there captures every placement
            // of the game in one plan.
            VictoryState.VictoryStateFinishing += new VictoryState.GameEnding(VictoryStateVictoryStateFinishing);
            UserInterface = GameScene.UserInterface;
            // Setting, adding and undoing reach this state only through these UserInterface
            // events, whichever button or click started them.
            UserInterface.ReinforcementSettingHandler += Interface_SetReinforcement;
            UserInterface.ReinforcementAddingHandler += Interface_AddReinforcement;
            UserInterface.ReinforcementUndoingHandler += Interface_Undo;
        }

        private void VictoryStateVictoryStateFinishing(Context context)
        {
            WriteReinforcementLog();
        }

        /// <summary>
        /// Shared by all instances; reports each placement message for display.
        /// </summary>
        public static Subject ReinforcementSubject = new Subject();


        public override void SwitchTo()
        {
            // Everything is reset here because the same instance is reused every turn that has
            // reinforcements.
            LogFile.Network.Log("Enter: ReinforcementSetupState.SwitchTo");
            GameSceneStateMachine.StateSubject.Report("");
            // Action point display stays suppressed while in this state; DoneWithState turns it
            // back on.
            Context.PieceManager.SuppressDrawAps = true;
            NoFurtherButtonRefresh = false;
            RnfList = Context.GameScene.Scenario.ReinforcementList;
            CurrentRnf = null;
            LastReinforcement = null;
            KeyboardManager.Clear();
            KeyboardManager.Add(new DORVADEX.Keyboards.PressAction(Keys.PrintScreen, new SaveNextRenderToDisk_Command(GameScene)));
            ReinforcementPlanList.Clear();
            // Must run after the Clear above, otherwise plans from earlier turns would accumulate
            // in the list.
            LoadAIReinforcementPlan();
            UndoStack.Clear();

            GameSceneStateMachine.StateSubject.Report(Resources.ReinforcementSetupState_SwitchTo_Place_Reinforcements);
            Context.ActivePlayer = GameScene.PlayerManager[0];
            // Player 0 is set first only as a starting point; NextReinforcementThisTurn switches
            // to the owner of the first eligible entry.
            ReinforcementIndex = -1;
            // A false result means no entry is due this turn and DoneWithState has already moved
            // on, so nothing else is set up.
            if (NextReinforcementThisTurn() == false) return;
            LogFile.Network.Log("Player: @ReinforcementSetupState.SwitchTo = " + Context.ActivePlayer.Name);

            // Runs before RefreshButtons because the button filter compares reinforcement unit
            // names against the names of pieces already on the map.
            GameScene.PieceManager.MakeUnitNamesUniqueWithPieceList(RnfList.Cast<INamed>().ToList());
            RefreshButtons();
            GameScene.GameWorld.BillboardManagerManager.RefreshAll(GameScene.LineOfSight);
            Context.GameScene.Controller.UpdateAll();

        }

        private void DoneWithState()
        {
            // Invalid hexes come from the placement scripts; clearing them keeps them from
            // restricting the next state.
            Context.GameScene.LineOfSight.InvalidHexes.Clear();
            // The switch runs before the cursor and flag resets, so those resets are the last word
            // over anything set while switching.
            Context.Machine.SwitchCommand(NextStateWhenDone).Execute();
            CursorManager.Instance.Select = false;
            CursorManager.Instance.Invalid = false;
            NoFurtherButtonRefresh = true;
            Context.PieceManager.SuppressDrawAps = false;
        }

        public void WriteReinforcementLog()
        {
            //never write a reinforcement plan when a computer player is in the game
            if (GameScene.PlayerManager.PlayerList.Any(p => p.IsComputer)) return;

            //never write a reinforcement plan if not in editor mode
            if (!Application.GodMode.Editor) return;

            // Nothing placed since the last write means no empty plan is appended.
            if (ReinforcementLog.Length == 0) return;

            // ENDPLAN terminates one plan; LoadAIReinforcementPlan counts these markers to know
            // how many plans the file holds.
            ReinforcementLog.AppendLine("ENDPLAN");

            var filename = GetReinforcementLogName();
            if (filename == null) return;

            // AppendText adds to any existing file, so each qualifying game adds one more plan to
            // choose from.
            using (var sw = File.AppendText(filename))
            {
                sw.Write(ReinforcementLog.ToString());
            }
            // Emptying the builder keeps a later call from writing the same plan twice.
            ReinforcementLog.Length = 0;
        }


        public void RefreshButtons()
        {
            GraphicsDevice device = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            if (device == null) return;
            // After DoneWithState the button manager belongs to the next state, so it must not be
            // cleared here.
            if (NoFurtherButtonRefresh) return;
            GameScene.Button4Manager.Clear();
            // Buttons stack downward from y = 175; with a 720 pixel viewport the group is 720 -
            // 400 = 320 pixels tall.
            Rectangle groupBounds = new Rectangle(0, 25 * 7,
                                                      device.Viewport.Width,
                                                      device.Viewport.Height - 25 * 16);
            // This first button is handed to ButtonPos with the same 1.2 scale; the visible
            // buttons are then added at the positions ButtonPos yields.
            Button4 button = GameScene.Button4Manager.MakeButton("Buttons\\MenuButton", new Vector2(0, 0), 1.2f);
            ButtonPos buttonPos = new ButtonPos(button, 1.2f, new Vector2(5, 25 * 7),
                                                ButtonPos.LayoutType.Vertical, groupBounds);

            for (int i = 0; i < RnfList.Count; i++)
            {
                // A button appears only for entries that belong to the active player, have a
                // non-empty unit name, have no piece of that name on the map yet, and are due
                // exactly this turn.
                if ((RnfList[i].PlayerName == (PlayerName)Context.ActivePlayer) &&
                     (Context.PieceManager.PieceList.Any(x => x.UnitName == RnfList[i].UnitName) == false) &&
                     ((string.IsNullOrEmpty(RnfList[i].UnitName)) == false) &&
                     (RnfList[i].ForTurn == Context.TurnNumber))
                {
                    button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", buttonPos, 1.2f);
                    button.ButtonText = RnfList[i].GetName().StripUnderscores() +
                                        (RnfList[i].IsHidden ? Resources.ReinforcementSetupState_RefreshButtons___Hidden_ : "");
                    // A throwaway prototype is built only to fill the tooltip with attack, defense
                    // and cost values.
                    Piece p = PiecePrototype.MakePiece(RnfList[i].MasterName);
                    if (p != null)
                    {
                        var cohPiece = p as CohPiece;
                        button.TooltipText = string.Format(Resources.ReinforcementSetupState_RefreshButtons_,
                                                           cohPiece.Attack, cohPiece.AttackVsArmor,
                                                           cohPiece.FrontDefense, cohPiece.FlankDefense,
                                                           cohPiece.FireCost, cohPiece.MoveCost);
                    }

                    // A copy of i is needed because the for loop variable is shared by all
                    // delegates; without it every button would select the index after the last.
                    int j = i;
                    // Highlights the button of the entry currently being placed.
                    if (RnfList[i].UnitName == CurrentRnf.UnitName) button.Selected = true;
                    button.ButtonPressHandler += delegate { UserInterface.SetReinforcement(Convert.ToString(j)); };
                    // Other players see only a generic label with the button ghosted, so unit
                    // names are not revealed.
                    if (Context.ActivePlayer.IsHumanAndLocal == false)
                    {
                        button.ButtonText = Resources.ReinforcementSetupState_RefreshButtons_Reinforcement;
                        button.IsGhosted = true;
                    }
                    buttonPos.Step();
                }
            }
            // The extra step leaves a gap between the unit list and the Undo and Cancel buttons.
            buttonPos.Step();

            button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", buttonPos, 1.2f);
            button.ButtonText = Resources.ReinforcementSetupState_RefreshButtons_Undo;
            button.ButtonPressHandler += delegate { UserInterface.UndoReinforcement(); };
            if (Context.ActivePlayer.IsHumanAndLocal == false)
            {
                button.IsGhosted = true;
            }
            buttonPos.Step();

            button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", buttonPos, 1.2f);
            button.ButtonText = Resources.Cancel_Game;
            button.ButtonPressHandler += delegate { EndGameAndReturnToMainMenu(); };
            if (Context.ActivePlayer.IsHumanAndLocal == false)
            {
                button.IsGhosted = true;
            }
            buttonPos.Step();


            // The map toggle sits in its own 100 pixel wide column at the right edge, starting at
            // y = 170.
            ButtonPos mapButtonPos = new ButtonPos(60, 60,
                                        new Vector2(device.Viewport.Width - 100, 170),
                                        ButtonPos.LayoutType.Vertical,
                                        new Rectangle(device.Viewport.Width - 100, 170,
                                                      100,
                                                      device.Viewport.Height - 400))
            { GroupStepLeftOrUp = true };

            button = GameScene.Button4Manager.AddButton("Buttons\\PlayerInput\\ShowMap", mapButtonPos, 1.2f);
            button.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Display_Firefight_Map;
            button.ButtonPressHandler += delegate
            {
                // Only flips the flag; Draw renders the map while it is set.
                ShouldDrawIntroMap = !ShouldDrawIntroMap;
            };
            mapButtonPos.Step();

        }

        private void Interface_Undo()
        {
            // An empty stack makes Undo do nothing.
            if(UndoStack.Count > 0)
            {
                // The requeued entry keeps the placed piece as its exact piece, so placing it
                // again reuses that same piece object.
                RnfList.Add(UndoStack.Peek());
                // Peek is used so the entry is still on the stack while its piece is removed; it
                // is popped afterwards.
                GameScene.PieceManager.RemovePiece(UndoStack.Peek().ExactPiece);
                UndoStack.Pop();
                RefreshButtons();
            }
        }

        /// <summary>
        /// r1 is the list index captured when the button was built.
        /// </summary>
        private void Interface_SetReinforcement(int r1)
        {
            CohReinforcements rnf = RnfList[r1];
            ReinforcementIndex = r1;
            CurrentRnf = RnfList[ReinforcementIndex];
            string rnfpath = GameScene.Scenario.GetDefaultReinforcementScriptFilename((PlayerName)Context.ActivePlayer);
            // Unlike NextReinforcementThisTurn, the region script is applied every time, even when
            // the region has not changed.
            rnf.Region.ApplyRnfPlacementScript(Context, rnfpath, rnf.UnitName);
            LastReinforcement = CurrentRnf;
            RefreshButtons();
        }

        /// <summary>
        /// Moves to the next player by name and rebuilds line of sight for that player's team.
        /// </summary>
        private void GetNextPlayer()
        {
            Context.ActivePlayer = Context.GameScene.PlayerManager.GetNextPlayer(
                (PlayerName)Context.ActivePlayer);
            Context.RebuildLOS(Context.ActivePlayer.TeamName);

        }

        /// <summary>
        /// True while some entry due this turn belongs to a human player; AddReinforcement uses it
        /// so humans place before the computer.
        /// </summary>
        private bool AnyHumanReinforcementsLeftThisTurn()
        {
            return RnfList.Any(x => Context.PlayerManager[x.PlayerName].IsHuman && (x.ForTurn == Context.TurnNumber));
        }

        /// <summary>
        /// Advances ReinforcementIndex to the next entry that can be placed now, wrapping to 0 at
        /// the end of the list, and returns false after calling DoneWithState once no entry has
        /// ForTurn equal to the turn number.
        /// </summary>
        private bool NextReinforcementThisTurn()
        {
            ReinforcementIndex++;
            while (true)
            {
                // Wrapping lets the search continue from the current position and still reach
                // entries earlier in the list.
                if (ReinforcementIndex >= RnfList.Count) ReinforcementIndex = 0;
                // Checked on each pass, so as soon as no entry is due this very turn the state
                // ends.
                if (RnfList.Any(x => x.ForTurn == Context.TurnNumber) == false)
                {
                    DoneWithState();
                    return false;
                }

                CurrentRnf = RnfList[ReinforcementIndex];

                // Entries with ForTurn of 0 or less, or for a later turn, are skipped; an earlier
                // turn between 1 and the current one is accepted.
                if (CurrentRnf.ForTurn <= 0 || CurrentRnf.ForTurn > Context.TurnNumber)
                {
                    ReinforcementIndex++;
                    continue;
                }
                // A change of owner also rebuilds the buttons and line of sight, so the new player
                // sees only their own units and view.
                if (Context.ActivePlayer != GameScene.PlayerManager[CurrentRnf.PlayerName])
                {
                    Context.ActivePlayer = GameScene.PlayerManager[CurrentRnf.PlayerName];
                    LogFile.Network.Log("Player: @ReinforcementSetupState.NextReinforcementThisTurn = " + Context.ActivePlayer.Name);
                    RefreshButtons();
                    Context.RebuildLOS(Context.ActivePlayer.TeamName);
                }
                string path = GameScene.Scenario.GetDefaultReinforcementScriptFilename((PlayerName)Context.ActivePlayer);
                // The placement script, which marks the legal hexes, is reapplied only when the
                // region differs from the last one applied.
                if (LastReinforcement == null || !CurrentRnf.Region.IsSameRegionAs(LastReinforcement.Region))
                {
                    CurrentRnf.Region.ApplyRnfPlacementScript(Context, path, CurrentRnf.UnitName);
                    LastReinforcement = CurrentRnf;
                }
                return true;
            }

        }

        private string GetReinforcementLogName()
        {
            // Without a scenario file name there is no place to read or write plans.
            if (Context.GameScene.Scenario.Filename == null) return null;
            // For example "Bridge.scenario" becomes "Bridge_AIReinf.txt".
            return Context.GameScene.Scenario.Filename.Replace(".scenario", "_AIReinf.txt");
        }

        /// <summary>
        /// Picks one stored plan at random, reading the file in two passes: the first counts the
        /// ENDPLAN markers, the second parses the lines of the chosen plan.
        /// </summary>
        private void LoadAIReinforcementPlan()
        {
            string filename = GetReinforcementLogName();
            if (filename == null) return;

            string temp = null;
            int numberOfPlans = 0;

            try
            {
                using (StreamReader file = File.OpenText(filename))
                {
                    while ((temp = file.ReadLine()) != null)
                    {
                        if (temp == "ENDPLAN") numberOfPlans++;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file leaves the plan list empty, and the computer falls back to other
                // placement choices in Update.
                return;
            }


            // r is the number of ENDPLAN markers to skip before the chosen plan starts.
            int r = FluffyRandGen.Next(numberOfPlans);

            try
            {
                using (StreamReader file = File.OpenText(filename))
                {
                    while ((temp = file.ReadLine()) != null)
                    {
                        // With r = 1, the first plan's ENDPLAN brings r to 0, the second plan's
                        // lines are parsed, its ENDPLAN makes r -1, and the next line stops
                        // reading.
                        if (temp == "ENDPLAN") r--;
                        else if (r == 0)
                        {
                            // Each line holds the unit name, U and V separated by tabs, as written
                            // by AddReinforcement.
                            string[] ary = temp.Split('\t');
                            string unitname = ary[0];
                            int u = Convert.ToInt32(ary[1]);
                            int v = Convert.ToInt32(ary[2]);
                            var rp = new ReinforcementPlan(unitname, u, v);
                            ReinforcementPlanList.Add(rp);
                        }
                        else if (r < 0) break;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                return;
            }


        }

        /// <summary>
        /// Turns the pointer's nearest hex edge into a direction relative to the camera's heading.
        /// </summary>
        private Directions GetFacingFromMouse(QuakeCamera fpsCam)
        {
                var dir = GameScene.Terrain.PointerNearestEdge;

                if (fpsCam != null)
                {
                    Directions? camdir = fpsCam.GetHexMapDirectionOfForward();
                    if (camdir != null)
                    {
                        // Adding 6 keeps the value non-negative before the modulo: edge 1 with the
                        // camera facing 3 gives (1 + 6 - 3) % 6 = 4.
                        dir = (Directions)(((int)dir + 6 - (int)camdir) % 6);
                    }
                }
                return dir;
        }

        /// <summary>
        /// Same as GetFacingFromMouse but on the eight cursor directions; without a camera
        /// direction the result stays n.
        /// </summary>
        private CursorDirections GetCursorFacingFromMouse(QuakeCamera fpsCam)
        {
            var dir = GameScene.Terrain.PointerNearestEdge;
            var cdir = CursorDirections.n;

            if (fpsCam != null)
            {
                CursorDirections? camdir = fpsCam.GetCursorDirectionOfForward();
                if (camdir != null)
                {
                    // Adding 8 keeps the difference non-negative: cursor direction 2 with camera 5
                    // gives (2 + 8 - 5) % 8 = 5.
                    cdir = (CursorDirections)(((int)CursorManager.DirectionsToCursorDirections(dir) + 8 - (int)camdir) % 8);
                }
            }
            return cdir;
        }

        private void AddReinforcement(MapCoord coord)
        {
            // Used by the computer path: no chosen facing and no carrier, so facing is computed
            // and the piece tries to enter structures.
            AddReinforcement(coord, null, null);
        }

        public void Interface_AddReinforcement(MapCoord coord, Directions? faceSelected, string loadOnPieceName)
        {
            Piece loadOnPiece = null;
            if (string.IsNullOrEmpty(loadOnPieceName) == false)
            {
                // A carrier name that matches no piece leaves loadOnPiece as whatever Find
                // returns.
                loadOnPiece = Context.PieceManager.Find(loadOnPieceName);
            }
            AddReinforcement(coord, faceSelected, loadOnPiece);
        }

        [System.ComponentModel.Localizable(false)]
        private void AddReinforcement(MapCoord coord, Directions? faceSelected, Piece loadOnPiece)
        {
            // A computer player may place the same entry twice when a random draw falls under the
            // difficulty's extra unit chance, except while the tutorial runs.
            int limit = 1;
            if (Context.ActivePlayer.IsComputer)
            {
                var f = RandGen.NextDouble();
                if (f < Context.GameScene.OptionManager.DifficultyComputerExtraUnitChance &&
                    !Context.GameScene.TutorManager.IsRunning)
                {
                    limit = 2;
                }
            }


            for (int r = 0; r < limit; r++)
            {
                Piece newPiece = CreatePieceForCurrentReinforcement();
                if (newPiece == null) return; // Erroneous data.
                var cohPiece = newPiece as CohPiece;
                // The extra copy is dropped for exact pieces, entries without a master name, and
                // pieces with no attack at all; limit is lowered during the first pass, so the
                // loop ends after one piece.
                if (RnfList[ReinforcementIndex].ExactPiece != null || string.IsNullOrEmpty(RnfList[ReinforcementIndex].MasterName) ||
                    (cohPiece != null && (cohPiece.Attack <= 0 && cohPiece.AttackVsArmor <= 0)))
                {
                    limit = 1;
                }
                if (RnfList[ReinforcementIndex].UnitName != null)
                {
                    // The entry's unit name overrides the prototype's, which is how buttons and
                    // plans match pieces to entries.
                    newPiece.UnitName = RnfList[ReinforcementIndex].UnitName;
                }
                var device = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
                // Decals are seeded from the player, unit name and a random number below one
                // million.
                newPiece.PieceDecalWearer.RandomInitialize(Convert.ToString(newPiece.PlayerName), newPiece.UnitName, FluffyRandGen.Next(1000000), device);

                if ((RnfList[ReinforcementIndex].IsHidden) == true) newPiece.Hider.Hide();
                // Pieces placed by someone other than the local human are not visible to them.
                newPiece.HumanVisible = Context.ActivePlayer.IsHumanAndLocal;
                GameScene.QualityManager.SetQuality(newPiece, RnfList[ReinforcementIndex].PieceExperience);
                // Random quality is applied only to pieces still at Regular, so an entry's
                // explicit experience level is kept.
                if (OptionManager.Instance.RandomQuality() &&
                    GameScene.QualityManager.GetQuality(newPiece) == PieceExperience.Regular)
                {
                    GameScene.QualityManager.SetRandomQuality(newPiece);
                }
                GameScene.PieceManager.AddPiece(newPiece, coord);

                newPiece.Mover.InitMovesForTurn(Context);
                CohReinforcements urnf = new CohReinforcements(newPiece, RnfList[ReinforcementIndex]);
                // Each pushed entry carries the new piece, so with limit 2 both copies can be
                // undone one at a time.
                UndoStack.Push(urnf);
                var enemyPieceCoords = Context.PieceManager.GetEnemyPieces(newPiece.TeamName).Select(e => e.MapPos);
                // Finds the enemy piece closest to the new piece but at least one hex away; if the
                // result is clear, for example with no enemies, the map center is used instead.
                var otherSideOfMap = enemyPieceCoords.SafeAggregate((agg, x) => MapCoord.Dist(x, newPiece.MapPos) < MapCoord.Dist(agg, newPiece.MapPos) && MapCoord.Dist(x, newPiece.MapPos) >= 1f ? x : agg);
                if(otherSideOfMap.IsClear())
                {
                    otherSideOfMap = Context.HexMap.MapCenter;
                }
                // An explicit facing from a click wins; otherwise the piece faces toward that
                // enemy or center.
                Directions face = faceSelected ?? HexDir.CalcDir(newPiece.MapPos, otherSideOfMap);
                
                
                newPiece.Face = (int)face;

                if (loadOnPiece != null)
                {
                    // A piece loaded onto a carrier does not also try to enter a structure.
                    loadOnPiece.Carrier.LoadPiece(newPiece);
                }
                else
                {
                    CohMover.TryToEnterStructures(newPiece);
                }

                if (Context.ActivePlayer.IsHumanAndLocal)
                    ReinforcementSubject.Report(String.Format(Resources.ReinforcementSetupState_AddReinforcement_Reinforcement_Placed___0_, newPiece.GetName()));
                else
                    ReinforcementSubject.Report(String.Format(Resources.ReinforcementSetupState_AddReinforcement__0__place_a_reinforcement_, Context.ActivePlayer.DisplayName));
                // Only non-computer placements go into the plan log, so plans reflect human
                // choices.
                if (Context.ActivePlayer.IsComputer == false)
                {
                    ReinforcementLog.AppendLine(newPiece.GetName() + "\t" +
                                                newPiece.MapPos.U + "\t" +
                                                newPiece.MapPos.V);
                }
            }



            // The used slot is overwritten with an empty entry rather than removed, so list
            // indices held by buttons stay valid.
            RnfList[ReinforcementIndex] = new CohReinforcements();
            do
            {
                // Keeps advancing while the current entry belongs to a computer player and humans
                // still have entries due, so all human placements come first.
                NextReinforcementThisTurn();
            }
            while(Context.PlayerManager[CurrentRnf.PlayerName].IsComputer && AnyHumanReinforcementsLeftThisTurn());
            // If the advance ended the state, NoFurtherButtonRefresh makes this call return
            // without touching the buttons.
            RefreshButtons();
        }

        /// <summary>
        /// Picks the piece source in order: an exact existing piece, then a new piece from the
        /// master name, then the detail piece. A detail piece that is not a Piece yields null,
        /// which AddReinforcement treats as bad data.
        /// </summary>
        private Piece CreatePieceForCurrentReinforcement()
        {
            Piece newPiece;
            if (RnfList[ReinforcementIndex].ExactPiece != null)
            {
                newPiece = RnfList[ReinforcementIndex].ExactPiece;
            }
            else if (!string.IsNullOrEmpty(RnfList[ReinforcementIndex].MasterName))
            {
                newPiece = PiecePrototype.MakePiece(RnfList[ReinforcementIndex].MasterName);
            }
            else
            {
                newPiece = RnfList[ReinforcementIndex].DetailPiece as Piece;
            }
            return newPiece;
        }

        public override void Update(GameTime gameTime, XnaInput input)
        {
            // Pending interface commands are processed first, so placements requested last frame
            // take effect before this frame's input.
            GameScene.ZalteVan.UserInterfaceReceiver.Update();
            base.Update(gameTime, input);
            TimeSpan? clickLeftTimespan;
            TimeSpan? clickRightTimespan;
            UpdateDetermineClicks(gameTime, input, out clickLeftTimespan, out clickRightTimespan);
            var fpsCam = GameScene.ZalteVan.Services.GetService(typeof (QuakeCamera)) as QuakeCamera;

            var device = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;

            CursorManager.Instance.UnitSelect = false;
            CursorManager.Instance.GroupSelect = false;
            CursorManager.Instance.Select = false;
            CursorManager.Instance.Invalid = false;
            // Keeps the active player in step with the owner of the current entry, which
            // placements and undo can change between frames.
            if (Context.ActivePlayer.Name != RnfList[ReinforcementIndex].PlayerName)
            {
                Context.ActivePlayer = Context.PlayerManager[RnfList[ReinforcementIndex].PlayerName];
                LogFile.Network.Log("Player: @ReinforcementSetupState.Update = " + Context.ActivePlayer.Name);

                RefreshButtons();
            }

            // Input is ignored while a remote human places; their moves arrive through the
            // interface receiver.
            if (Context.ActivePlayer.IsNonLocalHuman)
            {
                CursorManager.Instance.Wait = true;
                return;
            }

            CursorManager.Instance.Wait = false;
            UpdateTooltips(input, device, fpsCam);
            MapCoord coord;
            if (Context.ActivePlayer.IsComputer)
            {
                // Computer placement tries three sources in turn: the plan's position for this
                // unit name, a valid random position from the plan, then any random reinforcement
                // location.
                if (Context.ActivePlayer.AI.PickReinforcementLocationFromPlan(Context,
                                                                              RnfList[ReinforcementIndex].UnitName,
                                                                              ReinforcementPlanList, out coord) == false)
                {
                    if (Context.ActivePlayer.AI.PickRandomReinforcementLocationFromPlan(Context, ReinforcementPlanList,
                                                                               IsValidLocation, out coord) == false)
                    {
                        coord = Context.ActivePlayer.AI.PickRandomReinforcementLocation(Context);
                    }
                }
                // A clear coordinate means no location was found, and the rest of this frame runs
                // as for a human.
                if (coord.IsClear() == false)
                {
                    AddReinforcement(coord);
                    CursorManager.Instance.Wait = true;
                    return;
                }
            }

            CursorManager.Instance.Wait = false;
            KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);

            // A button click or hover takes the frame, so a click on a button does not also place
            // a unit on the map.
            if (GameScene.Button4Manager.WasButtonPressedThisUpdate) return;
            else if (GameScene.Button4Manager.WasMouseOverButtonThisUpdate)
            {
                CursorManager.Instance.Button = true;
                return;
            }
            CursorManager.Instance.Button = false;

            UpdatePieceForReinforcementIndex();
            var p = ModelCollider.PickPieceFromList(
                GameScene.PieceManager.GetEnumerable(), input.MouseState, device, fpsCam);
            // Left-click loading is offered only when the hovered piece can carry the current
            // reinforcement.
            var baseonover = p != null && p.Carrier.CanLoad(
                PieceForReinforcementIndex.Piece, true);
            // Same test as IsValidLocation, used here only for the cursor and hint; placement
            // checks isvalid below.
            if (!(Context.GameScene.LineOfSight.InvalidHexes.Contains(GameScene.Terrain.PointerMapCoord)) && Context.HexMap.IsOnMap(GameScene.Terrain.PointerMapCoord) &&
                Context.HexMap.IsWithinMapLimits(GameScene.Terrain.PointerMapCoord))
            {
                CursorManager.Instance.Invalid = false;
                var facing = GetCursorFacingFromMouse(fpsCam);
                CursorManager.SetCursorFromDirection(facing);
                if (baseonover)
                {
                    UIHintSubject.Report(string.Format(Resources.ReinforcementSetupState_Update_Left_Click_to_Load__Right_Click_to_Place_Unit_Facing__0_, HexDir.NameOf(Context.GameScene.Terrain.PointerNearestEdge)));
                }
                else
                {
                    UIHintSubject.Report(string.Format(Resources.ReinforcementSetupState_Update_Right_Click_to_Place_Unit_Facing__0_, HexDir.NameOf(Context.GameScene.Terrain.PointerNearestEdge)));
                }
            }
            else
            {
                CursorManager.Instance.Invalid = true;
                CursorManager.Instance.ClearRegularMoves();
                UIHintSubject.Report(Resources.ReinforcementSetupState_Update_Cannot_Place_Unit_Here);
            }

            var isvalid = IsValidLocation(GameScene.Terrain.PointerMapCoord);
            if (DidWeLeftClick(clickLeftTimespan))
            {
                if (baseonover)
                {
                    if (isvalid)
                    {
                        Directions facing = Context.GameScene.Terrain.PointerNearestEdge;
                        // Placement goes through UserInterface with string arguments instead of
                        // calling AddReinforcement directly, and the hovered piece's unit name
                        // names the carrier.
                        UserInterface.AddReinforcement(Convert.ToString(GameScene.Terrain.PointerMapCoord.U), 
                                                       Convert.ToString(GameScene.Terrain.PointerMapCoord.V), 
                                                       Convert.ToString(facing), p.UnitName);

                        return;
                    }
                }
            }
            else if (DidWeRightClick(clickRightTimespan))
            {
                if (isvalid)
                {
                    Directions facing = Context.GameScene.Terrain.PointerNearestEdge;
                    // Right-click places on the hex itself; NullString stands for no carrier.
                    UserInterface.AddReinforcement(Convert.ToString(GameScene.Terrain.PointerMapCoord.U),
                                                 Convert.ToString(GameScene.Terrain.PointerMapCoord.V),
                                                 Convert.ToString(facing), UserInterface.NullString);
                }
            }

        }

        /// <summary>
        /// A hex is valid when the placement script has not marked it invalid and it lies on the
        /// map and within the map limits.
        /// </summary>
        private bool IsValidLocation(MapCoord coord)
        {
            return !Context.GameScene.LineOfSight.InvalidHexes.Contains(coord) &&
                    Context.HexMap.IsOnMap(coord) &&
                    Context.HexMap.IsWithinMapLimits(coord);
        }

        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam,
                                  SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);
            GameScene.Button4Manager.Draw(gameTime, spriteBatch, device);
            GameScene.GameObserverManager.DrawTooltip(gameTime);
            if (ShouldDrawIntroMap)
            {
                DrawIntroMap(device, spriteBatch);
            }

            spriteBatch.Begin();
            float ypos = 5;
            string ptmsg = Resources.ReinforcementSetupState_Draw_Place_Reinforcements;
            Vector2 size = FontManager.StencilLarge.MeasureString(ptmsg);
            // The title is centered: with a 1280 pixel viewport and 400 pixel text it starts at x
            // = 440.
            spriteBatch.DrawStringOutline(FontManager.StencilLarge, ptmsg, new Vector2((device.Viewport.Width - size.X) / 2, ypos), Color.AntiqueWhite);
            ypos += size.Y;
            ypos += 20;

            // The player symbol is shown only once an entry is selected, so it names whose
            // placement it is.
            if (CurrentRnf != null)
            {
                if (Context.ActivePlayer != null)
                {
                    Context.ActivePlayer.DrawSymbol(true, spriteBatch);
                }
            }

            spriteBatch.End();

            GameScene.GameObserverManager.Draw(gameTime);

        }

        /// <summary>
        /// Rebuilds the cached piece only when the index has changed since the last build.
        /// </summary>
        private void UpdatePieceForReinforcementIndex()
        {
            if (PieceForReinforcementIndex != null &&
                PieceForReinforcementIndex.ReinforcementIndex == ReinforcementIndex) return;
            PieceForReinforcementIndex = new PieceForReinforcementIndex(ReinforcementIndex,
                                                                        CreatePieceForCurrentReinforcement());
        }
    }
}
