/*
 * Builds and runs the end-of-game screen once a scenario's scoring is complete. On entry,
 * `SwitchTo` reads both teams' total scores and picks a victory, defeat or stalemate banner and a
 * panel colour. It writes the result to the game log, to the high-score list and to a campaign
 * result file, and records the final replay state. It then rebuilds the button bar for the current
 * view. `Update` routes input to modal list boxes, tooltips and the keyboard. `Draw` renders one
 * of five views (score, units, high scores, map, replay), chosen through the private `state` field
 * that the buttons set. Paging offsets and the replay position are fields shared between the
 * button handlers and the draw methods, so a click changes what the next frame draws.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ZalteVan.Application;
using ZalteVan.Controllers.CursorStuff;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ModelSpace.Campaign;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.History;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.ModelSpace.Victories;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.Keyboards;
using ZalteVan.DORVADEX.Serializers;
using ZalteVan.DORVADEX.StringStuff;
using ZalteVan.DORVADEX.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace ZalteVan.Controllers.GameStates
{
    /// <summary>
    /// Game-scene state shown after a scenario ends: a results banner plus switchable report panels
    /// and an animated top-down replay of the recorded game.
    /// </summary>
    public class VictoryState
       : GameSceneState
    {
        /// <summary>
        /// Pixel height of one text row in the score history, high-score list and score breakdown;
        /// also divides free screen height into `HistoryListPageSize`.
        /// </summary>
        private const int RowSize = 20;
        /// <summary>
        /// Pixel height of one row in the units list, sized to the square mugshot drawn beside each
        /// killer; divides free height into `UnitListPageSize`.
        /// </summary>
        private const int BigRowSize = 32;

        /// <summary>
        /// Signature for handlers told that the player left the victory screen for the main menu;
        /// they get the game context before the scene is torn down.
        /// </summary>
        public delegate void GameEnding(Context context);
        /// <summary>
        /// Static event raised by the main-menu button before `EndGameAndReturnToMainMenu` runs, so
        /// subscribers still see the finished game's context.
        /// </summary>
        public static event GameEnding VictoryStateFinishing;

        /// <summary>
        /// Panel currently shown; set by the top button bar and read by both `RefreshButtons` and
        /// `Draw` to choose layout and content.
        /// </summary>
        private enum States
        {
            GameScore,
            Units,
            HighScore,
            Map,
            Replay,
        } ;

        /// <summary>
        /// Banner picked in `SwitchTo` from the outcome and the local player's side, stretched to
        /// the full viewport width by `DrawBanner`.
        /// </summary>
        private Texture2D ResultBannerTexture;
        /// <summary>
        /// Tint for every message-box panel: blue on victory, white on stalemate, red otherwise.
        /// </summary>
        private Color MsgBoxColor;

        /// <summary>
        /// Team totals cached at `SwitchTo`; `DrawBanner` compares them to choose the headline
        /// text.
        /// </summary>
        private int AxisScore;
        private int AlliesScore;

        /// <summary>
        /// Left inset of the top button row; set in `RefreshButtons` before the row is laid out.
        /// </summary>
        private float ButtonMargin;
        private Texture2D SkullIcon;
        private Texture2D VictoryHexTexture;

        /// <summary>
        /// Starts at the enum's first value, so the score panel is shown until a button changes it.
        /// </summary>
        private States state;
        /// <summary>
        /// Drawn banner height in pixels, i.e. texture height times `BannerScale`; panels start 25
        /// pixels below it.
        /// </summary>
        private float BannerHeight;
        /// <summary>
        /// Ratio of viewport width to banner texture width; also scales the fixed headline position
        /// inside the banner.
        /// </summary>
        private float BannerScale;

        /// <summary>
        /// First score-history row drawn; moved one page at a time by the game-score up/down
        /// buttons.
        /// </summary>
        private int HistoryListStartIndex;
        /// <summary>
        /// Rows of `RowSize` that fit under the banner; also used as the page size of the
        /// high-score list.
        /// </summary>
        private int HistoryListPageSize;
        private int UnitListPageSize;
        /// <summary>
        /// First high-score entry drawn; paged with `HistoryListPageSize`.
        /// </summary>
        private int HighScoresListStart;

        /// <summary>
        /// First row of the units list shown; paged with `UnitListPageSize`.
        /// </summary>
        private int UnitListStartIndex;
        /// <summary>
        /// Total row count of the units list, written at the end of each `DrawUnits` call and used
        /// as the paging bound by the unit up/down buttons.
        /// </summary>
        private int UnitListRowCount;

        /// <summary>
        /// Fractional position in the recorded replay; the integer part selects the current state
        /// and the fraction cross-fades toward the next one.
        /// </summary>
        private float ReplayIndex;
        /// <summary>
        /// World-space bounds of the recorded replay, filled once in `SwitchTo`; used to scale
        /// world positions into the replay panel.
        /// </summary>
        private Vector2 ReplayTopLeft;
        private Vector2 ReplayBottomRight;
        /// <summary>
        /// The same bounds in map coordinates; their span in hexes limits how large the replay map
        /// is drawn.
        /// </summary>
        private MapCoord ReplayTopLeftCoord;
        private MapCoord ReplayBottomRightCoord;
        /// <summary>
        /// True while the replay advances by itself each drawn frame.
        /// </summary>
        private bool ReplayPlaying;

        /// <summary>
        /// NATO-style unit symbols keyed by replay unit type, one dictionary per side; `DrawReplay`
        /// picks the dictionary by the piece's player value.
        /// </summary>
        private Dictionary<ReplayPiece.UnitType, Texture2D> GermanDict;
        private Dictionary<ReplayPiece.UnitType, Texture2D> RussianDict;
        /// <summary>
        /// Background image stretched behind the replay's tiles and units.
        /// </summary>
        private Texture2D MapTexture;

        public VictoryState(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine, int nextState)
            : base(gameScene, context, machine, nextState)
        {
            // Cleared so no player's unit activation is treated as finished while the end screen
            // is up.
            Context.ActivePlayerFinishedUnitActivation = false;
        }

        public override void SwitchTo()
        {
            // Blanks the state-machine status text.
            GameSceneStateMachine.StateSubject.Report(String.Empty);

            // Replaces all earlier key bindings, so the only key left active on this screen is
            // Print Screen, which saves the next rendered frame to disk.
            KeyboardManager.Clear();
            KeyboardManager.Add(new PressAction(Keys.PrintScreen, new SaveNextRenderToDisk_Command(GameScene)));

            // Line of sight is rebuilt once on entry so the scene under the overlay reflects final
            // positions.
            Context.RebuildLOS();

            if (GodMode.Editor)
            {
                SaveAIScripts();
                TraceVictory();
            }

            // Results are persisted every time this state is entered, before any drawing setup.
            WriteVictoryLogs();

            AxisScore = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Total);
            AlliesScore = Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Total);
            
            // Looked up by fixed player names: Germans are on the Axis side for the outcome test,
            // and whether they are human and local decides the wording.
            Player humanPlayer = Context.PlayerManager[PlayerName.Germans];
            Player robotPlayer = Context.PlayerManager[PlayerName.Russians];
            
            String nationalitySuffix = String.Empty;
            String victoryOrStalemate = String.Empty;

            // Suffix is the nationality of the local human side: Germans if they are human and
            // local, otherwise Russians.
            nationalitySuffix = Convert.ToString(humanPlayer.IsHumanAndLocal ? PlayerName.Germans : PlayerName.Russians);

            // Outcome from the local human's point of view, e.g. Germans human and local with Axis
            // 12 against Allies 8 gives "Victory" with suffix "Germans"; the same scores with
            // Russians local give "Defeat" with suffix "Russians".
            if (AxisScore > AlliesScore)
            {
                victoryOrStalemate = humanPlayer.IsHumanAndLocal ? "Victory" : "Defeat";
                GameScene.MusicManager.VictoryTeam = TeamName.Axis;
            }
            else if (AxisScore < AlliesScore)
            {
                victoryOrStalemate = humanPlayer.IsHumanAndLocal ? "Defeat" : "Victory";
                GameScene.MusicManager.VictoryTeam = TeamName.Allies;
            }
            else
            {
                // A tie uses one shared banner, so the suffix is dropped and the music has no
                // winning team.
                victoryOrStalemate = "Stalemate";
                nationalitySuffix = String.Empty;
                GameScene.MusicManager.VictoryTeam = null;
            }

            var content = Context.GameScene.ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;

            // Colour follows the outcome word: "Victory" gives blue, "Stalemate" white, and every
            // other case (a defeat) red.
            MsgBoxColor = victoryOrStalemate == "Victory" ?
                    Color.Blue :
                        victoryOrStalemate == "Stalemate" ?
                            Color.White :
                                Color.Red;

            // Texture name is the outcome word followed by the suffix, e.g. "Stalemate" alone or
            // "Victory" plus a nationality.
            ResultBannerTexture = content.Load<Texture2D>(
                String.Format("Textures\\Players\\{0}{1}", victoryOrStalemate, nationalitySuffix));

            var device = this.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            // Banner is scaled to fill the viewport width while keeping its aspect, e.g. a
            // 1024-wide texture on a 1280 viewport gives scale 1.25.
            BannerScale = (float)device.Viewport.Width / ResultBannerTexture.Width;
            BannerHeight = ResultBannerTexture.Height * BannerScale;
            // Page sizes are what fits below the banner after a fixed 240-pixel reserve,
            // truncated: viewport 720 with a 200-pixel banner leaves 280, i.e. 14 history rows of
            // 20 or 8 unit rows of 32 (8.75 truncated).
            HistoryListPageSize = (int)((device.Viewport.Height - BannerHeight - 240) / RowSize);
            UnitListPageSize = (int)((device.Viewport.Height - BannerHeight - 240) / BigRowSize);

            SkullIcon = content.Load<Texture2D>("Textures\\System\\SkullIcon");
            VictoryHexTexture = content.Load<Texture2D>("Textures\\System\\Nato\\VictoryHex");
            // Symbol dictionaries and replay textures are loaded here, before `RefreshButtons`, so
            // every view has its assets before the first draw.
            GermanDict = new Dictionary<ReplayPiece.UnitType, Texture2D>();
            RussianDict = new Dictionary<ReplayPiece.UnitType, Texture2D>();
            MapTexture = content.Load<Texture2D>("Textures\\System\\Nato\\MapTexture");

            GermanDict.Add(ReplayPiece.UnitType.Infantry, content.Load<Texture2D>("Textures\\System\\Nato\\GermanInfantry"));
            GermanDict.Add(ReplayPiece.UnitType.Armor, content.Load<Texture2D>("Textures\\System\\Nato\\GermanArmor"));
            GermanDict.Add(ReplayPiece.UnitType.Gun, content.Load<Texture2D>("Textures\\System\\Nato\\GermanArtillery"));
            GermanDict.Add(ReplayPiece.UnitType.Truck, content.Load<Texture2D>("Textures\\System\\Nato\\GermanTruck"));
            // The Plane entry reuses the infantry image, so every unit type has an entry and the
            // dictionary lookups in `DrawReplay` can find a key.
            GermanDict.Add(ReplayPiece.UnitType.Plane, content.Load<Texture2D>("Textures\\System\\Nato\\GermanInfantry"));

            RussianDict.Add(ReplayPiece.UnitType.Infantry, content.Load<Texture2D>("Textures\\System\\Nato\\RussianInfantry"));
            RussianDict.Add(ReplayPiece.UnitType.Armor, content.Load<Texture2D>("Textures\\System\\Nato\\RussianArmor"));
            RussianDict.Add(ReplayPiece.UnitType.Gun, content.Load<Texture2D>("Textures\\System\\Nato\\RussianArtillery"));
            RussianDict.Add(ReplayPiece.UnitType.Truck, content.Load<Texture2D>("Textures\\System\\Nato\\RussianTruck"));
            RussianDict.Add(ReplayPiece.UnitType.Plane, content.Load<Texture2D>("Textures\\System\\Nato\\RussianInfantry"));


            // Must come after `BannerHeight` is set, since the button layout is offset by it.
            RefreshButtons();

            // Adds a closing entry to the score history shown in the game-score panel.
            GameScene.Scenario.CohPlayerScores.AddHistory(Resources.VictoryState_SwitchTo_Game_Over);

            // Adds a final replay snapshot so the replay ends on the finished position, then reads
            // the replay's map bounds in both world and map coordinates.
            Context.PieceManager.DrawKills = true;
            ReplayManager.Instance.AddState(Context.PieceManager, Resources.VictoryState_SwitchTo_Game_Over);
            ReplayManager.Instance.MapLimits(out ReplayTopLeft, out ReplayBottomRight);
            ReplayManager.Instance.MapLimits(out ReplayTopLeftCoord, out ReplayBottomRightCoord);
            // Replay starts paused at whatever `ReplayIndex` holds.
            ReplayPlaying = false;

            GameScene.TutorManager.EndTutorial();
        }

        /// <summary>
        /// Persists the result in three forms: a game-result log entry, a high-score entry for
        /// human-versus-AI games only, and a binary campaign result file.
        /// </summary>
        private void WriteVictoryLogs()
        {
            // Log entry holds the scenario name, both totals, whether each side was human, the
            // difficulty number and the scenario version; it is filed under the scenario's file
            // name.
            var pb = new GameResult(
                GameScene.Scenario.Name, 
                Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Total),
                Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Total),
                Context.PlayerManager[PlayerName.Germans].IsHuman,
                Context.PlayerManager[PlayerName.Russians].IsHuman,
                GameScene.OptionManager.GetDifficultyNumber(),
                GameScene.Scenario.ScenarioVersion
                );

            GameResultManager.AddToLog(GameScene.Scenario.Filename, pb);

            // Null unless the game pitted one human against the AI; hot-seat and AI-only games add
            // no high score.
            var human = this.Context.PlayerManager.GetHumanPlayerInHumanVsAIGame();

            if (human != null)
            {
                // Scores are taken from the human's side: own team total against the total of the
                // other teams.
                var team = this.Context.PlayerManager[human.Value].TeamName;
                var score1 = this.Context.GameScene.Scenario.CohPlayerScores.GetScore(team, CohPlayerScores.ScoreCategories.Total);
                var score2 = this.Context.GameScene.Scenario.CohPlayerScores.GetScoreOtherTeams(team, CohPlayerScores.ScoreCategories.Total);

                VictoryManagerSerializer.Add(
                    new Victory( 
                        this.Context.GameScene.Scenario.Name,
                        team,
                        score1,
                        score2,
                        OptionManager.Instance.GetDifficultyNumber(),
                        DateTime.Now.ToString(),
                        DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    ));
            }

            // Campaign result keeps the score tables and only pieces owned by human players.
            var cr = new CampaignResult(Context.GameScene.Scenario.CohPlayerScores, Context.PieceManager.GetPieces(x => Context.PlayerManager[x.PlayerName].IsHuman));
            var bs = new BinarySerializer<CampaignResult>();
            // Written to the save-game folder as "<scenario name>.gameResult", so a later game of
            // the same scenario replaces the earlier file.
            bs.Write(Path.Combine(Application.AppPath.SaveGamePath, Context.GameScene.Scenario.Name) + ".gameResult", cr);
        }

        [Localizable(false)]
        private void TraceVictory()
        {
            System.Diagnostics.Trace.WriteLine("------------------------------------------------------");
            System.Diagnostics.Trace.WriteLine("Game Results");
            System.Diagnostics.Trace.WriteLine("Date: " + DateTime.Today.ToShortDateString());
            System.Diagnostics.Trace.WriteLine("Time: " + DateTime.Now.ToShortTimeString());
            System.Diagnostics.Trace.WriteLine("Axis Kills: " + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Kills));
            System.Diagnostics.Trace.WriteLine("Axis Victory Hex: " + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.VictoryHex));
            System.Diagnostics.Trace.WriteLine("Axis Special: " + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Special));
            System.Diagnostics.Trace.WriteLine("Axis Total: " + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Total));
            System.Diagnostics.Trace.WriteLine("Allies Kills: " + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Kills));
            System.Diagnostics.Trace.WriteLine("Allies Victory Hex: " + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.VictoryHex));
            System.Diagnostics.Trace.WriteLine("Allies Special: " + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Special));
            System.Diagnostics.Trace.WriteLine("Allies Total: " + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Total));
            System.Diagnostics.Trace.WriteLine("------------------------------------------------------");
            // Closing the trace flushes and closes its listeners, so this trace is the last output
            // they receive.
            System.Diagnostics.Trace.Close();
        }

        private void SaveAIScripts()
        {
        }

        /// <summary>
        /// Any view change rebuilds all buttons, since each view has its own extra controls.
        /// </summary>
        public override void Refresh()
        {
            RefreshButtons();
        }

        /// <summary>
        /// Clears and rebuilds every button for the current `state`: a top row of view switches and
        /// the main-menu exit, left-side history and combat-stats buttons except during the replay,
        /// and view-specific paging or replay controls. Handlers close over this instance's fields,
        /// so rebuilding after each state change keeps them in step.
        /// </summary>
        public void RefreshButtons()
        {
            // Map and replay views have no banner, so their button row sits at the top of the
            // screen.
            int yOffset = (int) (state == States.Map || state == States.Replay ? 0.0f : BannerHeight);

            var device = this.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;

            GameScene.Button4Manager.Clear();
            Rectangle displayRect = new Rectangle(0, yOffset, device.Viewport.Width, device.Viewport.Height);
            // A throwaway button made only to give `ButtonPos` its size for the horizontal layout.
            var button = GameScene.Button4Manager.MakeButton("Buttons\\MenuButton", new Vector2(0.0f, 0.0f), 1.0f);
            ButtonMargin = 10.0f;
            var pos = new ButtonPos(button, 1.0f, 
                new Vector2(ButtonMargin, yOffset), ButtonPos.LayoutType.Horizontal, displayRect);

            button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", pos);
            button.ButtonText = Resources.VictoryState_RefreshButtons_Game_Score;
            button.Command = new NoCommand();
            button.Command.AddExecutor(delegate
            {
                state = States.GameScore;
                Refresh();
            });

            // `Step` advances the layout cursor by one button width along the row.
            pos.Step();

            button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", pos);
            button.ButtonText = Resources.VictoryState_RefreshButtons_Units;
            button.Command = new NoCommand();
            button.Command.AddExecutor(delegate
            {
                state = States.Units;
                Refresh();
            });

            pos.Step();

            button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", pos);
            button.ButtonText = Resources.VictoryState_RefreshButtons_Map;
            button.Command = new NoCommand();
            button.Command.AddExecutor(delegate
            {
                // Map view shows every piece to the human and rebuilds line of sight as if every
                // hex were visible.
                state = States.Map;
                foreach (var piece in Context.PieceManager)
                {
                    piece.HumanVisible = true;
                }
                Context.RebuildLOSSeeAll();
                Refresh();
            });

            pos.Step();

            button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", pos);
            button.ButtonText = Resources.VictoryState_RefreshButtons_High_Score;
            button.Command = new NoCommand();
            button.Command.AddExecutor(delegate
            {
                state = States.HighScore;
                Refresh();
            });

            pos.Step();

            button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", pos);
            button.ButtonText = Resources.VictoryState_RefreshButtons_Replay;
            button.Command = new NoCommand();
            button.Command.AddExecutor(delegate
            {
                state = States.Replay;
                Refresh();
            });

            pos.Step();

            button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton", pos);
            button.ButtonText = Resources.GameMenu_LoadContent_Main_Menu;
            button.Command = new NoCommand();
            button.Command.AddExecutor(delegate
            {

                // Subscribers run first, while the game context is still intact.
                if (VictoryStateFinishing != null)
                {
                    VictoryStateFinishing(Context);
                }

                GameScene.MusicManager.VictoryTeam = null;

                EndGameAndReturnToMainMenu();

            });

            pos.Step();

            // History and combat-statistics buttons run down the left edge from y = 60; the replay
            // view leaves them out.
            if (state != States.Replay)
            {
                Rectangle scoreHistoryRect = new Rectangle(0, 60, device.Viewport.Width, device.Viewport.Height);
                var but = GameScene.Button4Manager.MakeButton("Buttons\\PlayerInput\\OpenHistory", new Vector2(0.0f, 0.0f), 1.0f);
                pos = new ButtonPos(but, 1.0f,
                new Vector2(0.0f, 60f), ButtonPos.LayoutType.Vertical, scoreHistoryRect);

                button = GameScene.Button4Manager.AddButton("Buttons\\PlayerInput\\OpenHistory", pos);
                button.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Game_History;
                // Opens a modal list box over the screen with the game history; while it is open
                // `Update` and `Draw` skip the rest of this state.
                button.ButtonPressHandler += a =>
                {
                    IModalGizmo o = new ListBoxXna(GameScene.GameObserverManager.GetGameHistory(), 
                        new Vector2(256, 128),
                        new Vector2(device.Viewport.Width - 256, device.Viewport.Height - 128),
                        Context.GameScene.ZalteVan);

                    AddModalGizmo(o);
                };

                pos.Step();

                button = GameScene.Button4Manager.AddButton("Buttons\\PlayerInput\\CombatStats", pos);
                button.TooltipText = Resources.PlayerInputState_RefreshGameButtons_Combat_Statistics;
                // Same modal list box, filled with the combat kill report.
                button.ButtonPressHandler += a =>
                {
                    IModalGizmo o = new ListBoxXna(CombatStats.Instance.KillReport(), 
                        new Vector2(256, 128),
                        new Vector2(device.Viewport.Width - 256, device.Viewport.Height - 128),
                        Context.GameScene.ZalteVan);

                    AddModalGizmo(o);
                };

                pos.Step();
            }

            float scale = 1.0f;
            // Panel area to the right of the left quarter and under the banner, shrunk to the
            // message box's inner area; its top sets where the "up" paging buttons go.
            Vector2 scoreHistoryTopLeft = new Vector2(device.Viewport.Width / 4, BannerHeight + 25);
            Vector2 scoreHistoryBottomRight = new Vector2(device.Viewport.Width - 1, device.Viewport.Height);
            MsgBoxDrawer.Instance.Resize(ref scoreHistoryTopLeft, ref scoreHistoryBottomRight);

            switch (state)
            {
                case States.GameScore:
                    {
                        RefreshGameScoreUpDownButtons(scale, scoreHistoryTopLeft, device);
                    }

                    break;
                case States.Units:
                    {
                        RefreshUnitListUpDownButtons(scale, scoreHistoryTopLeft, device);
                    }
                    break;
                case States.HighScore:
                    {
                        RefreshHighScoreUpDownButtons(scale, scoreHistoryTopLeft, device);
                    }
                    break;
                case States.Replay:
                    {
                        // Steps the replay forward one state per click.
                        button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton",
                            new Vector2(device.Viewport.Width - 250, (float) (device.Viewport.Height - 100)),
                            scale);
                        button.ButtonText = Resources.VictoryState_RefreshButtons_Step_through_Replay;
                        button.Command.AddExecutor(delegate
                        {
                            ReplayIndex++;
                            Refresh();
                        });

                        button = GameScene.Button4Manager.AddButton("Buttons\\MenuButton",
                            new Vector2(device.Viewport.Width - 250, (float) (device.Viewport.Height - 70)),
                            scale);
                        // Label shows what the button will do next: Pause while playing, Play when
                        // paused.
                        button.ButtonText = ReplayPlaying ? Resources.VictoryState_RefreshButtons_Pause : Resources.VictoryState_RefreshButtons_Play;
                        button.Command.AddExecutor(delegate
                        {
                            // Toggling also jumps one state ahead, wrapping past the end: with 10
                            // states, index 9.3 becomes 10.3 and then 0.3.
                            ReplayPlaying = !ReplayPlaying;
                            ReplayIndex++;
                            ReplayIndex %= ReplayManager.Instance.NumberOfStates;
                            Refresh();
                        });
                    }
                    break;
                case States.Map:
                    break;
                default:
                    // Guards against a `state` value outside the five panels.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Adds paging buttons for the score-history list; each click moves `HistoryListStartIndex`
        /// by one page and clamps it to [0, count − page size]. With 50 entries and a page of 20,
        /// down goes 0 → 20 → 30 (40 clamped to 30).
        /// </summary>
        private void RefreshGameScoreUpDownButtons(float scale, 
            Vector2 scoreHistoryTopLeft, GraphicsDevice device)
        {
            var button = GameScene.Button4Manager.AddButton("Buttons\\PlayerInput\\ListBoxUp",
                new Vector2(device.Viewport.Width * 0.6f - 150, scoreHistoryTopLeft.Y + 65),
                scale);
            button.Command.AddExecutor(delegate
            {
                // The clamp's upper bound lets the last page end exactly at the final entry.
                HistoryListStartIndex = (int)MathHelper.Clamp(HistoryListStartIndex - HistoryListPageSize, 0.0f, GameScene.Scenario.CohPlayerScores.HistoryList.Count - HistoryListPageSize);
            });

            button = GameScene.Button4Manager.AddButton("Buttons\\PlayerInput\\ListBoxDown",
                new Vector2(device.Viewport.Width * 0.6f - 150, device.Viewport.Height - 65),
                scale);
            button.Command.AddExecutor(delegate
            {
                HistoryListStartIndex = (int)MathHelper.Clamp(HistoryListStartIndex + HistoryListPageSize, 0.0f, GameScene.Scenario.CohPlayerScores.HistoryList.Count - HistoryListPageSize);
            });
        }

        /// <summary>
        /// Paging for the high-score list, using the history page size and the stored high-score
        /// count as bounds.
        /// </summary>
        private void RefreshHighScoreUpDownButtons(float scale,
            Vector2 scoreHistoryTopLeft, GraphicsDevice device)
        {
            var button = GameScene.Button4Manager.AddButton("Buttons\\PlayerInput\\ListBoxUp",
                new Vector2(device.Viewport.Width * 0.5f - 150, scoreHistoryTopLeft.Y + 65),
                scale);
            button.Command.AddExecutor(delegate
            {
                HighScoresListStart = (int)MathHelper.Clamp(HighScoresListStart - HistoryListPageSize, 0.0f, HighScoreCount() - HistoryListPageSize);
            });

            button = GameScene.Button4Manager.AddButton("Buttons\\PlayerInput\\ListBoxDown",
                new Vector2(device.Viewport.Width * 0.5f - 150, device.Viewport.Height - 65),
                scale);
            button.Command.AddExecutor(delegate
            {
                HighScoresListStart = (int)MathHelper.Clamp(HighScoresListStart + HistoryListPageSize, 0.0f, HighScoreCount() - HistoryListPageSize);
            });
        }

        /// <summary>
        /// Number of stored high scores for this scenario, treating a missing list as empty.
        /// </summary>
        private int HighScoreCount()
        {
            var victories = VictoryManagerSerializer.GetHighScoreList(this.GameScene.Scenario.Name);
            return victories == null ? 0 : victories.Count();
        }

        /// <summary>
        /// Paging for the units list; the bound comes from `UnitListRowCount`, i.e. the row count
        /// found by the latest `DrawUnits` call, not from the data directly.
        /// </summary>
        private void RefreshUnitListUpDownButtons(float scale,
            Vector2 scoreHistoryTopLeft, GraphicsDevice device)
        {
            var button = GameScene.Button4Manager.AddButton("Buttons\\PlayerInput\\ListBoxUp",
                new Vector2(device.Viewport.Width * 0.5f - 150, scoreHistoryTopLeft.Y + 65),
                scale);
            button.Command.AddExecutor(delegate
            {
                UnitListStartIndex = (int)MathHelper.Clamp(UnitListStartIndex - UnitListPageSize, 
                    0.0f, UnitListRowCount - UnitListPageSize);
            });

            button = GameScene.Button4Manager.AddButton("Buttons\\PlayerInput\\ListBoxDown",
                new Vector2(device.Viewport.Width * 0.5f - 150, device.Viewport.Height - 65),
                scale);
            button.Command.AddExecutor(delegate
            {
                UnitListStartIndex = (int)MathHelper.Clamp(UnitListStartIndex + UnitListPageSize, 
                    0.0f, UnitListRowCount - UnitListPageSize);
            });
        }

        /// <summary>
        /// An open modal gizmo takes all input for the frame; otherwise tooltips are updated, the
        /// wait cursor is cleared and key bindings are polled.
        /// </summary>
        public override void Update(GameTime gameTime, XnaInput input)
        {
            var fpsCam = this.GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            var device = this.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;

            base.Update(gameTime, input);
            if (UpdateModalGizmo(gameTime, input))
            {
                return;
            }

            UpdateTooltips(input, device, fpsCam);

            CursorManager.Instance.Wait = false;

            KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);
        }

        /// <summary>
        /// The scene is drawn first, then the overlay for the current view on top, then the buttons
        /// last so they stay clickable above the panels; an open modal gizmo hides the overlay.
        /// </summary>
        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, 
            SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);
            if (ActiveModalGizmo != null)
            {
                return;
            }

            switch (state)
            {
                case States.GameScore:
                    DrawBanner(spriteBatch, device);
                    DrawGameScore(device, spriteBatch);
                    break;
                case States.Units:
                    DrawBanner(spriteBatch, device);
                    DrawUnits(device, spriteBatch);
                    break;
                case States.HighScore:
                    DrawBanner(spriteBatch, device);
                    DrawHighScores(device, spriteBatch);
                    break;
                // Map view draws no overlay, so the scene revealed by the Map button shows
                // through.
                case States.Map:
                    break;
                case States.Replay:
                    DrawReplay(device, spriteBatch);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            GameScene.Button4Manager.Draw(gameTime, spriteBatch, device);
        }

        /// <summary>
        /// Draws one page of this scenario's high scores: a header row, then one row per stored
        /// entry whose position falls inside the current page.
        /// </summary>
        private void DrawHighScores(GraphicsDevice device, SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            MsgBoxDrawer.Instance.Draw(spriteBatch, MsgBoxColor, new Vector2(0, BannerHeight + 25),
                new Vector2(device.Viewport.Width - 1, device.Viewport.Height));

            // Inner area of the message box; all text positions are taken from it.
            var sa = new Vector2(0, BannerHeight + 25);
            var sb = new Vector2(device.Viewport.Width - 1, device.Viewport.Height);
            MsgBoxDrawer.Instance.Resize(ref sa, ref sb);
            // Accumulated but not used by the rows below.
            var a = (int)sa.Y;
            a += RowSize;
            a += RowSize;
            a += RowSize;

            var victories = VictoryManagerSerializer.GetHighScoreList(this.GameScene.Scenario.Name);
            if (victories != null)
            {
                int b = (int)sa.X;
                int c = (int)sa.Y + 100;
                // A quarter of the viewport width, used to offset the panel title.
                int half = device.Viewport.Width / 4;

                spriteBatch.DrawString(FontManager.ReportFont, Resources.VictoryState_DrawGameScore_SCORE_HISTORY,
                    new Vector2(b + half + 30, (int)sa.Y + RowSize), Color.White);

                int index = 0;

                spriteBatch.DrawString(FontManager.ReportFont, Resources.VictoryState_DrawHighScores_Human_Score, new Vector2(b + 40, c), Color.White);
                spriteBatch.DrawString(FontManager.ReportFont, Resources.VictoryState_DrawHighScores_AI_Score, new Vector2(b + 170, c), Color.White);
                spriteBatch.DrawString(FontManager.ReportFont, Resources.VictoryState_DrawHighScores_Human_Player, new Vector2(b + 300, c), Color.White);
                spriteBatch.DrawString(FontManager.ReportFont, Resources.VictoryState_DrawHighScores_Difficulty, new Vector2(b + 430, c), Color.White);
                spriteBatch.DrawString(FontManager.ReportFont, Resources.VictoryState_DrawHighScores_Game_Date_and_Time, new Vector2(b + 560, c), Color.White);

                c += RowSize;

                foreach (var victory in victories)
                {
                    // Index counts every entry, including null ones, so the page window lines up
                    // with the list's positions even though null entries draw no row.
                    if (index >= HighScoresListStart && index < HighScoresListStart + HistoryListPageSize)
                    {
                        if (victory != null)
                        {

                            spriteBatch.DrawString(FontManager.ReportFont, victory.Score.ToString(), new Vector2(b + 40, c), Color.White);
                            spriteBatch.DrawString(FontManager.ReportFont, victory.EnemyScore.ToString(), new Vector2(b + 170, c), Color.White);
                            // Allied scores are labelled with the Soviets resource string; other
                            // teams use the enum name.
                            spriteBatch.DrawString(FontManager.ReportFont, victory.TeamName == TeamName.Allies ? Resources.VictoryState_DrawHighScores_Soviets : victory.TeamName.ToString(), new Vector2(b + 300, c), Color.White);
                            spriteBatch.DrawString(FontManager.ReportFont, victory.Difficulty.ToString(), new Vector2(b + 430, c), Color.White);
                            spriteBatch.DrawString(FontManager.ReportFont, victory.Date, new Vector2(b + 560, c), Color.White);
                            c += RowSize;
                        }
                    }

                    index++;
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws the units report: for each player with kills, a yellow header, then one row per
        /// distinct killing unit with its mugshot, name and one skull per kill; then a "units
        /// without kills" header and the names of all remaining pieces. Every header and unit takes
        /// one logical row, and only rows inside the current page are drawn.
        /// </summary>
        private void DrawUnits(GraphicsDevice device, SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            MsgBoxDrawer.Instance.Draw(spriteBatch, MsgBoxColor, new Vector2(0, BannerHeight + 25),
                new Vector2(device.Viewport.Width - 1, device.Viewport.Height));

            var sa = new Vector2(0, BannerHeight + 25);
            var sb = new Vector2(device.Viewport.Width - 1, device.Viewport.Height);
            MsgBoxDrawer.Instance.Resize(ref sa, ref sb);
            // Rows begin five `RowSize` steps below the panel's inner top, leaving space for the
            // title.
            var a = (int)sa.Y;
            a += RowSize;
            a += RowSize;
            a += RowSize;
            a += RowSize;
            a += RowSize;

            List<PieceAndPlayerData> pieceAndPlayers = CombatStats.Instance.GetPiecesAndPlayers();

            spriteBatch.DrawString(FontManager.ReportFont, Resources.VictoryState_DrawUnits_UNITS_AND_KILLS,
                    new Vector2(65, (int)sa.Y + RowSize), Color.White);

            // Widest killer name in pixels across all kill records, so the skull rows of every
            // player start at the same x position.
            var killerLength = Enum.GetValues(typeof(PlayerName)).
                Cast<PlayerName>().Select(playerName => CombatStats.Instance.GetKillData().Select(k => new 
                    { 
                        KillingName = k.KillingName, 
                        KillingMasterPiece = k.KillingMasterPiece 
                    }).Distinct()).
                    Aggregate(0, (current1, killers) => killers.
                        Aggregate(current1, (current, killer) => (int)Math.Max(current, FontManager.ReportFont.MeasureString(killer.KillingName).X)));

            int index = 0;

            // Player groups follow the `PlayerName` enum order.
            foreach (var name in Enum.GetValues(typeof (PlayerName)).Cast<PlayerName>())
            {

                // Distinct on name plus master piece gives one row per killing unit, however many
                // kills it made.
                var killers = CombatStats.Instance.GetKillData().Where(k => k.KillingPlayer == name).Select(k => new
                {
                    KillingName = k.KillingName,
                    KillingMasterPiece = k.KillingMasterPiece
                }).Distinct();

                // Players without kills get no header and use no row.
                if (!killers.Any())
                {
                    continue;
                }

                // A row outside the page still counts toward `index`, so paging stays the same
                // whatever page is shown.
                if (index >= UnitListStartIndex && index < UnitListStartIndex + UnitListPageSize)
                {
                    spriteBatch.DrawString(FontManager.ReportFont, "     " + Context.PlayerManager[name].DisplayName,
                        new Vector2(65, a), Color.Yellow);
                    a += BigRowSize;
                }

                index++;

                foreach (var killer in killers.ToList())
                {
                    // Counted by name across all kill records, not just this player's.
                    var kills = CombatStats.Instance.GetKillData()
                        .Count(kd => kd.KillingName == killer.KillingName);

                    // Killers without a master piece, or whose sample piece cannot be built, get
                    // no row and stay in the "without kills" list.
                    if (killer.KillingMasterPiece != null)
                    {
                        var sample = PiecePrototype.GetPieceWithoutModel(killer.KillingMasterPiece);

                        if (sample == null)
                        {
                            continue;
                        }

                        if (index >= UnitListStartIndex && index < UnitListStartIndex + UnitListPageSize)
                        {
                            spriteBatch.Draw(sample.MugshotImage, new Rectangle(30, a, BigRowSize, BigRowSize), Color.White);
                            spriteBatch.DrawString(FontManager.ReportFont, killer.KillingName.StripUnderscores(),
                                new Vector2(65, a), Color.White);

                            for (int i = 1; i <= kills; i++)
                            {
                                // Skulls start just past the widest name, e.g. with names up to
                                // 180 pixels wide and a 16-pixel skull, the third skull is at x =
                                // 50 + 180 + 48.
                                spriteBatch.Draw(SkullIcon, new Vector2(50 + killerLength + i * SkullIcon.Width, a),
                                    Color.White);
                            }

                            a += BigRowSize;
                        }

                        // Removing killers by name leaves `pieceAndPlayers` holding only units
                        // that made no kill.
                        pieceAndPlayers.RemoveAll(x => x.Name == killer.KillingName);
                        index++;
                    }
                }
            }

            // The "without kills" header is always counted as a row, even when no such units
            // remain.
            if (index >= UnitListStartIndex && index < UnitListStartIndex + UnitListPageSize)
            {
                spriteBatch.DrawString(FontManager.ReportFont, Resources.VictoryState_DrawUnits______Units_without_Kills,
                    new Vector2(65, a), Color.Yellow);
                a += BigRowSize;
            }

            index++;

            foreach (var item in pieceAndPlayers)
            {
                if (index >= UnitListStartIndex && index < UnitListStartIndex + UnitListPageSize)
                {
                    spriteBatch.DrawString(FontManager.ReportFont, item.Name, new Vector2(65, a), Color.LightGray);
                    a += BigRowSize;
                }

                index++;
            }

            // Saved after counting every row so the unit paging buttons can clamp against it.
            UnitListRowCount = index;

            spriteBatch.End();
        }

        /// <summary>
        /// Draws the score view: a left panel listing each team's kills, victory-hex, special and
        /// total scores, and a right panel with one page of score-history rows, each a description
        /// plus a bar of side symbols per team.
        /// </summary>
        private void DrawGameScore(GraphicsDevice device, SpriteBatch spriteBatch)
        {
            int x = RowSize;

            spriteBatch.Begin();

            // This starting y is overwritten below, once the inner panel top is known.
            int y = (int)BannerHeight;
            y += RowSize;
            y += RowSize;

            // Two panels: the left quarter for the score breakdown and the rest for the history.
            MsgBoxDrawer.Instance.Draw(spriteBatch, MsgBoxColor, new Vector2(0, BannerHeight + 25),
                new Vector2(device.Viewport.Width / 4, device.Viewport.Height));
            MsgBoxDrawer.Instance.Draw(spriteBatch, MsgBoxColor, new Vector2(device.Viewport.Width / 4, BannerHeight + 25),
                new Vector2(device.Viewport.Width - 1, device.Viewport.Height));

            var sa = new Vector2(device.Viewport.Width / 4, BannerHeight + 25);
            var sb = new Vector2(device.Viewport.Width - 1, device.Viewport.Height);
            MsgBoxDrawer.Instance.Resize(ref sa, ref sb);

            // Breakdown text starts three rows below the history panel's inner top, so both
            // columns align.
            y = (int)sa.Y;
            y += RowSize;
            y += RowSize;
            y += RowSize;

            spriteBatch.DrawStringOutline(FontManager.ReportFont, Resources.VictoryState_Draw_Axis_Kills__ + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Kills),
                new Vector2(x, y), Color.AntiqueWhite);
            y += RowSize;
            spriteBatch.DrawStringOutline(FontManager.ReportFont, Resources.VictoryState_Draw_Axis_Victory_Hex__ + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.VictoryHex),
                new Vector2(x, y), Color.AntiqueWhite);
            y += RowSize;
            spriteBatch.DrawStringOutline(FontManager.ReportFont, Resources.VictoryState_Draw_Axis_Special__ + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Special),
                new Vector2(x, y), Color.AntiqueWhite);
            y += RowSize;
            spriteBatch.DrawStringOutline(FontManager.ReportFont, Resources.VictoryState_Draw_Axis_Total__ + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Axis, CohPlayerScores.ScoreCategories.Total),
                new Vector2(x, y), Color.Yellow);
            // A blank row separates the Axis block from the Allies block.
            y += RowSize;
            y += RowSize;
            spriteBatch.DrawStringOutline(FontManager.ReportFont, Resources.VictoryState_Draw_Allies_Kills__ + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Kills),
                new Vector2(x, y), Color.AntiqueWhite);
            y += RowSize;
            spriteBatch.DrawStringOutline(FontManager.ReportFont, Resources.VictoryState_Draw_Allies_Victory_Hex__ + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.VictoryHex),
                new Vector2(x, y), Color.AntiqueWhite);
            y += RowSize;
            spriteBatch.DrawStringOutline(FontManager.ReportFont, Resources.VictoryState_Draw_Allies_Special__ + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Special),
                new Vector2(x, y), Color.AntiqueWhite);
            y += RowSize;
            spriteBatch.DrawStringOutline(FontManager.ReportFont, Resources.VictoryState_Draw_Allies_Total__ + Context.GameScene.Scenario.CohPlayerScores.GetScore(TeamName.Allies, CohPlayerScores.ScoreCategories.Total),
                new Vector2(x, y), Color.Yellow);

            var list = this.GameScene.Scenario.CohPlayerScores.HistoryList;
            int b = (int)sa.X;
            int c = (int)sa.Y + 100;
            // A quarter of the viewport; half of it is the width given to each team's symbol bar.
            int half = device.Viewport.Width / 4;

            spriteBatch.DrawString(FontManager.ReportFont, Resources.VictoryState_DrawGameScore_SCORE_HISTORY,
                new Vector2(b + half + 30, (int)sa.Y + RowSize), Color.White);

            int index = 0;

            foreach (var hist in list)
            {
                if (index >= HistoryListStartIndex && index < HistoryListStartIndex + HistoryListPageSize)
                {
                    spriteBatch.DrawString(FontManager.ReportFont, hist.Description, new Vector2(b + half + 50, c), Color.White);
                    
                    int iconX = b + 15;
                    
                    // Each team entry draws `value` copies of that side's small symbol; spacing is
                    // the bar width divided by the value, capped at the symbol width. With a 1280
                    // viewport (bar 160): value 40 gives 4-pixel spacing, value 5 gives 32 capped
                    // to a 16-pixel symbol.
                    if (hist.TotalScoreList != null)
                    {
                        foreach (TeamAndValue teamAndValue in hist.TotalScoreList)
                        {
                            // Axis entries use the German player's symbol, all others the Russian
                            // player's.
                            var sample = GameScene.PlayerManager[teamAndValue.TeamName == TeamName.Axis ? PlayerName.Germans : PlayerName.Russians].
                                SmallSymbol;

                            int value = teamAndValue.Value;
                            // Non-positive values draw nothing, which also avoids dividing by zero
                            // below.
                            if (value > 0)
                            {
                                var localScale = Math.Min(half / 2 / value, sample.Width);

                                for (int j = 1; j <= value; j++)
                                {
                                    spriteBatch.Draw(sample, new Vector2(iconX + localScale * (j - 1) + 5, c), Color.White);
                                }
                            }

                            // Next team's bar starts one bar width plus 10 pixels to the right,
                            // whether or not this one drew anything.
                            iconX += half / 2 + 10;
                        }
                    }

                    c += RowSize;
                }

                index++;
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws the outcome banner across the top and the headline text at a fixed point within
        /// it, scaled with the banner.
        /// </summary>
        private void DrawBanner(SpriteBatch spriteBatch, GraphicsDevice device)
        {
            // Headline position is given in banner-texture pixels and scaled with the banner, e.g.
            // 820 × 1.25 = 1025 on a 1280-wide viewport.
            float x = 820 * BannerScale;
            float y = 90 * BannerScale;

            spriteBatch.Begin();

            if (ResultBannerTexture != null)
            {
                spriteBatch.Draw(ResultBannerTexture, new Rectangle(0, 0, device.Viewport.Width, (int)BannerHeight), Color.White);
            }

            var msg = "";
            
            // Headline follows the raw totals, naming the winning team and not the local player's
            // outcome.
            if (AxisScore > AlliesScore)
            {
                msg = Resources.VictoryState_Draw_AXIS_VICTORY;
            }
            else if (AlliesScore > AxisScore)
            {
                msg = Resources.VictoryState_Draw_ALLIED_VICTORY;
            }
            else
            {
                msg = Resources.VictoryState_Draw_STALEMATE;
            }

            var s1 = FontManager.StencilLarge.MeasureString(msg);
      
            spriteBatch.DrawString(FontManager.StencilLarge,
                msg, new Vector2(x, y), 
                    new Color(Color.AntiqueWhite, 0.8f),
                    0.0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0.0f);

            spriteBatch.End();
        }
        /// <summary>
        /// Draws the replay as a top-down map: background, hex-tile symbols, victory hexes, unit
        /// symbols of the current and next recorded states cross-faded by the fraction of
        /// `ReplayIndex`, skulls for kills in recent states, and the current state's caption. It
        /// also advances `ReplayIndex` while playing, so the playback speed depends on the frame
        /// rate.
        /// </summary>
        private void DrawReplay(GraphicsDevice device, SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            MsgBoxDrawer.Instance.Draw(spriteBatch, MsgBoxColor, new Vector2(0, 0 + 33f),
                    new Vector2(device.Viewport.Width - 1, device.Viewport.Height));

            var missingTop = new Vector2(0, 0 + 33);
            var bottomRight = new Vector2(device.Viewport.Width - 1, device.Viewport.Height);
            MsgBoxDrawer.Instance.Resize(ref missingTop, ref bottomRight);

            // Map area is the viewport minus 150 pixels on each side, made square by its smaller
            // side, and capped at 35 pixels per hex of the replay's larger grid span. With
            // 1280×720 the square is min(980, 420) = 420; a 10-hex span lowers it to 350.
            int sideMargin = 150;

            int mapWidth = device.Viewport.Width - 2 * sideMargin;
            int mapHeight = device.Viewport.Height - 2 * sideMargin;
            int minMapWidth = Math.Min(mapWidth, mapHeight);

            int gridWidth = (int)Math.Abs(this.ReplayTopLeftCoord.U - ReplayBottomRightCoord.U);
            int gridHeight = (int)Math.Abs(ReplayTopLeftCoord.V - ReplayBottomRightCoord.V);
            int gridMax = Math.Max(gridWidth, gridHeight);
            minMapWidth = Math.Min(minMapWidth, gridMax * 35);

            float xyScale = 1.0f;

            // World units per screen pixel, so the replay's whole world extent spans `minMapWidth`
            // pixels.
            Vector2 scale = new Vector2((ReplayBottomRight.X - ReplayTopLeft.X) / minMapWidth * xyScale, 
                                                (ReplayBottomRight.Y - ReplayTopLeft.Y) / minMapWidth);

            // Shifts world coordinates so the replay's left edge and its bottom-right y bound
            // become zero before scaling.
            Vector2 correction = new Vector2(-ReplayTopLeft.X, -ReplayBottomRight.Y);

            if (MapTexture != null)
            {
                // Background fills the panel's inner area, inset 5 pixels at the sides and bottom
                // and 35 at the top for the caption.
                spriteBatch.Draw(MapTexture, new Rectangle((int)missingTop.X + 5, (int)missingTop.Y + 35, 
                    (int)(bottomRight.X - missingTop.X) - 10, (int)(bottomRight.Y - missingTop.Y) - 40), Color.White);
            }

            // Each world position below goes through the same transform: x is measured back from
            // the viewport's right edge and world z is negated for screen y, then the square map
            // is centred with half the leftover width and height.
            var tiles = GameScene.HexMap.GetMapTilesCopy();
            foreach (var coord in tiles.Keys)
            {
                IMapTile tile = tiles[coord];
                Texture2D tile_texture = tile.NatoSymbol(tile.GetName(), coord);

                WorldCoord wc = (WorldCoord)coord;
                var tx = new Vector2(device.Viewport.Width - (wc.x + correction.X) / scale.X,
                                        -(wc.z + correction.Y) / scale.Y);
                tx = tx - new Vector2((device.Viewport.Width - minMapWidth) / 2, -(device.Viewport.Height - minMapWidth) / 2);

                // Tiles near the panel edges (75 pixels top and bottom, 50 at the sides) are
                // skipped so symbols stay inside the frame.
                if (tx.Y > missingTop.Y + 75f && tx.Y < bottomRight.Y - 75f &&
                    tx.X > missingTop.X + 50f && tx.X < bottomRight.X - 50f)
                {
                    if (tile_texture != null)
                    {
                        spriteBatch.Draw(tile_texture, tx, Color.White);
                    }
                }
            }

            foreach (var vh in this.GameScene.Scenario.VictoryData.HexList)
            {
                WorldCoord wc = (WorldCoord)vh.Coord;
                Vector2 vh_pos = new Vector2(device.Viewport.Width - (wc.x + correction.X) / scale.X,
                                        -(wc.z + correction.Y) / scale.Y);

                vh_pos = vh_pos - new Vector2((device.Viewport.Width - minMapWidth) / 2, -(device.Viewport.Height - minMapWidth) / 2);

                // Victory hexes, like kills, use a narrower edge margin of 50 and 25 pixels.
                if (vh_pos.Y > missingTop.Y + 50f && vh_pos.Y < bottomRight.Y - 50f &&
                    vh_pos.X > missingTop.X + 25f && vh_pos.X < bottomRight.X - 25f)
                {
                    if (VictoryHexTexture != null)
                    {
                        spriteBatch.Draw(VictoryHexTexture, vh_pos, Color.White);
                    }
                }
            }

            // Current and next states bracket the fractional index; e.g. index 3.4 uses states 3
            // and 4 with fraction 0.4.
            ReplayState current = ReplayManager.Instance.GetState((int)ReplayIndex);
            ReplayState next = ReplayManager.Instance.GetState((int)ReplayIndex + 1);
            float fractionalPart = ReplayIndex - (int)ReplayIndex;
            float inverseFractionalPart = 1.0f - fractionalPart;

            #region draw current state units
            foreach (ReplayPiece piece in current.PieceList)
            {
                WorldCoord wc = (WorldCoord)piece.Coord;
                Vector2 pos = new Vector2(device.Viewport.Width - (wc.x + correction.X) / scale.X,
                                                -(wc.z + correction.Y) / scale.Y);
                pos -= new Vector2((device.Viewport.Width - minMapWidth) / 2, -(device.Viewport.Height - minMapWidth) / 2);
                // A player value of 0 draws from the German symbols, any other value from the
                // Russian ones; symbols rotate about their centre by 60 degrees per facing step.
                Texture2D natoSymbol = (int)piece.Player == 0 ? GermanDict[piece.Type] : RussianDict[piece.Type];

                if (natoSymbol != null)
                {
                    // Pieces that are also in the next state stay fully opaque; those that vanish
                    // fade out as the fraction grows.
                    if (next.PieceList.Any(x => x == piece))
                        spriteBatch.Draw(natoSymbol, pos, null, new Color(Color.White, 1f), MathHelper.ToRadians(piece.Face * 60.0f),
                                new Vector2(natoSymbol.Width / 2, natoSymbol.Height / 2), 1.0f, SpriteEffects.None, 0.0f);
                    else
                        spriteBatch.Draw(natoSymbol, pos, null, new Color(Color.White, inverseFractionalPart), MathHelper.ToRadians(piece.Face * 60.0f),
                                new Vector2(natoSymbol.Width / 2, natoSymbol.Height / 2), 1.0f, SpriteEffects.None, 0.0f);
                }
            }
            #endregion

            #region draw kills earlier
            // Skulls are drawn for kills from the current state and up to five states before it,
            // so each kill stays visible for a few steps.
            for (int i = Math.Max(0, (int)ReplayIndex - 5); i <= this.ReplayIndex; i++) 
            {
                ReplayState state = ReplayManager.Instance.GetState(i);

                if (state.KillList != null)
                {
                    foreach (MapCoord killCoord in state.KillList)
                    {
                        WorldCoord wc = (WorldCoord)killCoord;
                        Vector2 pos = new Vector2(device.Viewport.Width - (wc.x + correction.X) / scale.X,
                                                        -(wc.z + correction.Y) / scale.Y);
                        pos -= new Vector2((device.Viewport.Width - minMapWidth) / 2, -(device.Viewport.Height - minMapWidth) / 2);

                        if (pos.Y > missingTop.Y + 50f && pos.Y < bottomRight.Y - 50f &&
                            pos.X > missingTop.X + 25f && pos.X < bottomRight.X - 25f)
                        {
                            if (SkullIcon != null)
                            {
                                spriteBatch.Draw(SkullIcon, pos, new Color(Color.White, 1f));
                            }
                        }
                    }
                }
            }
#endregion

            #region draw next state units
            // Pieces first seen in the next state fade in with the fraction, completing the
            // cross-fade with the fade-out above.
            foreach (ReplayPiece piece in next.PieceList)
            {
                if (!current.PieceList.Any(x => x == piece))
                {
                    WorldCoord wc = (WorldCoord)piece.Coord;
                    Vector2 pos = new Vector2(device.Viewport.Width - (wc.x + correction.X) / scale.X,
                                                    -(wc.z + correction.Y) / scale.Y);
                    pos -= new Vector2((device.Viewport.Width - minMapWidth) / 2, -(device.Viewport.Height - minMapWidth) / 2);
                    Texture2D natoSymbol = (int)piece.Player == 0 ? GermanDict[piece.Type] : RussianDict[piece.Type];
                    if (natoSymbol != null)
                    {
                        spriteBatch.Draw(natoSymbol, pos, null, new Color(Color.White, fractionalPart), MathHelper.ToRadians(piece.Face * 60.0f),
                            new Vector2(natoSymbol.Width / 2, natoSymbol.Height / 2), 1.0f, SpriteEffects.None, 0.0f);
                    }
                }
            }
#endregion

            if (current.Description != null)
            {
                string title = current.Description;
                var size = FontManager.ReportFont.MeasureString(title);
                // Caption is centred horizontally near the top of the panel.
                spriteBatch.DrawString(FontManager.ReportFont, title, new Vector2((device.Viewport.Width - size.X) / 2, missingTop.Y + 17), Color.White);
            }

            if (ReplayPlaying)
            {
                // Each drawn frame moves 0.1 of a state, so a transition spans ten frames.
                ReplayIndex += 0.1f;
            }
         
            // Playback stops once the index reaches the last state, as the next state would lie
            // past the end.
            if (ReplayIndex >= ReplayManager.Instance.NumberOfStates - 1)
            {
                ReplayPlaying = false;
            }

            spriteBatch.End();
        }
    }
}
