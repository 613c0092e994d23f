/*
 * Wires the game's static report subjects to six observers: a scrollable full history, headlines,
 * UI hints, big turn headlines, tooltips and sounds. Initialize must run before anything else,
 * since it creates every observer and all the FullReport accessors dereference it. One subject can
 * feed several observers, so a single event such as a turn change is logged, announced and played
 * at once. History restore replays saved lines through a private subject the full report listens
 * to, so restored lines take the same path as live ones.
 */
using ZalteVan.Controllers.GameStates;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.GameStates.PlayerInput;
using ZalteVan.Controllers.Network;
using ZalteVan.Controllers.Reports.Observers;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ViewSpace.COHGizmos;
using ZalteVan.DORVADEX.Buttons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace ZalteVan.Controllers.Reports
{
    /// <summary>
    /// Shared text colours for report lines; Standard is a light grey and Pass a darker grey, each
    /// built from equal RGB channels.
    /// </summary>
    public static class ReportColors
    {
        #region Colours (some randoms)

        public static readonly Color HitColor = Color.Salmon;
        public static readonly Color RallyColor = Color.LightGreen;
        public static readonly Color Standard = new Color((byte)220, (byte)220, (byte)220);

        public static readonly Color NewTurn = Color.Yellow;
        public static readonly Color CardColor = Color.Orange;

        public static readonly Color Pass = new Color((byte)160, (byte)160, (byte)160);
        #endregion
    }

    [Serializable]
    public class GameObserverManager : IGameObserverManager
    {
        #region Reports
        /// <summary>
        /// The only observer not marked NonSerialized, so it is the one kept when this manager goes
        /// through binary serialization.
        /// </summary>
        GameObserver FullReport;
        [NonSerialized]
        TooltipObserver TooltipReport;
        [NonSerialized]
        BigHeadlineObserver BigHeadlineReport;
        [NonSerialized]
        HeadlineObserver HeadlineReport;
        [NonSerialized]
        TipObserver TipObserver;
        [NonSerialized]
        SoundObserver SoundObserverReport;

        /// <summary>
        /// Holds every observer in creation order, which is also the order in which Draw paints
        /// them and Clear clears them.
        /// </summary>
        [NonSerialized]
        readonly List<GameObserver> List;

        #endregion
        [NonSerialized]
        readonly Game Game;
        /// <summary>
        /// Private subject used only by Restore; FullReport subscribes to it in Initialize.
        /// </summary>
        [NonSerialized]
        readonly Subject RestoreSubject = new Subject();

        public GameObserverManager(Game game)
        {
            List = new List<GameObserver>();
            Game = game;
        }

        public void Initialize(GraphicsDevice device)
        {
            // FullReport is created with the combat subject and then subscribed to the rest,
            // including RestoreSubject, which Restore depends on.
            FullReport = new GameObserver(device, CohAttacker.CombatSubject);
            FullReport.AddSubject(ICommand.CommandSubject);
            FullReport.AddSubject(ICommand.CardSubject);
            FullReport.AddSubject(Context.TurnEventsSubject);
            FullReport.AddSubject(CohHider.HiderSubject);
            FullReport.AddSubject(PointBuySetupState.PointBuySubject);
            FullReport.AddSubject(ReinforcementSetupState.ReinforcementSubject);
            FullReport.AddSubject(CohPlayerScores.ScoreSubject);
            FullReport.AddSubject(CohMover.MoveSubject);
            FullReport.AddSubject(MapTile.Subject);
            FullReport.AddSubject(PlayerInputState.ReportSubject);
            FullReport.AddSubject(RestoreSubject);
            FullReport.AddSubject(GameSceneStateMachine.TurnChangeSubject);
            FullReport.AddSubject(UserInterface.ChatSubject);
            List.Add(FullReport);

            HeadlineReport = new HeadlineObserver();
            HeadlineReport.AddSubject(GameSceneStateMachine.StateSubject);
            HeadlineReport.AddSubject(ICommand.HeadlineSubject);
            HeadlineReport.AddSubject(CohAttacker.HeadlineSubject);
            HeadlineReport.AddSubject(UserInterface.ChatSubject);
            List.Add(HeadlineReport);

            TipObserver = new TipObserver();
            TipObserver.AddSubject(GameSceneState.UIHintSubject);
            List.Add(TipObserver);

            BigHeadlineReport = new BigHeadlineObserver();
            BigHeadlineReport.AddSubject(GameSceneStateMachine.TurnChangeSubject);
            BigHeadlineReport.AddSubject(GameScene.GameScene.IoSubject);
            List.Add(BigHeadlineReport);

            // The tooltip observer starts with the mouse-over subject and also listens to unit
            // tooltips and button mouse-over events.
            TooltipReport = new TooltipObserver(device, GameSceneState.MouseOverSubject);
            TooltipReport.AddSubject(UnitTooltip.UnitTooltipSubject);
            TooltipReport.AddSubject(Button4.MouseOverSubject);
            List.Add(TooltipReport); 

            SoundObserverReport = new SoundObserver();
            SoundObserverReport.AddSubject(GameSceneStateMachine.TurnChangeSubject);
            SoundObserverReport.AddSubject(PlayerInputState.ReportSubject);
            SoundObserverReport.AddSubject(CohHider.HiderSubject);
            SoundObserverReport.AddSubject(CohAttacker.CombatSubject);
            SoundObserverReport.AddSubject(CohMover.MoveSubject);
            SoundObserverReport.AddSubject(ICommand.CommandSubject);
            SoundObserverReport.AddSubject(ICommand.CardSubject);
            SoundObserverReport.AddSubject(Context.TurnEventsSubject);
            SoundObserverReport.AddSubject(Button4.GameButtonSubject);
            SoundObserverReport.AddSubject(CohController.PieceSubject);
            List.Add(SoundObserverReport); 
        }

        public void Clear()
        {
            foreach (GameObserver observer in List)
            {
                observer.Clear();
            }
        }

        public int GetFullReportHeight() { return FullReport.TotalReportHeight; }
        public void SetDisplayFullReport(bool show) { FullReport.Show(show); }
        public bool GetDisplayFullReport() { return FullReport.DisplayMe; }
        public void FullReportPageUp() { FullReport.PageUp(); }
        public void FullReportPageDown() { FullReport.PageDown(); }
        public void FullReportLineUp() { FullReport.LineUp(); }
        public void FullReportLineDown() { FullReport.LineDown(); }

        public void FullReportToggleBigMode()
        {
            // Any row count other than the small-mode value switches to small mode; only an exact
            // match with RowsInSmallMode switches to big mode.
            FullReport.RowsInReport = FullReport.RowsInReport == FullReport.RowsInSmallMode ? FullReport.RowsInBigMode : FullReport.RowsInSmallMode;
        }

        public bool FullReportIsBigMode() { return FullReport.RowsInReport == FullReport.RowsInBigMode; }

        /// <summary>Restores the game history from some other game history.
        /// </summary>
        /// <param name="gom">May be null
        /// </param>
        public void Restore(IGameObserverManager gom)
        {
            // The current history is cleared first, so passing null leaves it empty rather than
            // unchanged.
            FullReport.Clear();
            if (gom == null) 
                return;
            // Lines are replayed in the order the other manager returns them.
            foreach (var line in gom.GameHistoryCopy())
                RestoreSubject.Report(line);
        }

        public IEnumerable<string> GameHistoryCopy()
        {
            return FullReport.GetListCopy();
        }

        /// <summary>
        /// Returns the same result as GameHistoryCopy, typed as a List.
        /// </summary>
        public List<string> GetGameHistory()
        {
            return FullReport.GetListCopy();
        }

        public void Draw(GameTime gameTime)
        {
            // The device and sprite batch come from the game's service container; an unregistered
            // service yields null through the as cast.
            GraphicsDevice device = Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            SpriteBatch spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;

            foreach (GameObserver observer in List)
            {
                // The tooltip observer is skipped here and drawn only by DrawTooltip, so the
                // caller chooses when tooltips are painted relative to the rest of the screen.
                if (observer != TooltipReport)
                {
                    observer.Draw(gameTime, device, spriteBatch);
                }
            }
        }

        public void DrawTooltip(GameTime gameTime)
        {
            GraphicsDevice device = Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
            SpriteBatch spriteBatch = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            // TooltipReport is null until Initialize runs, and NonSerialized fields come back null
            // after binary deserialization, so the check skips drawing in those cases.
            if(TooltipReport != null)
                TooltipReport.Draw(gameTime, device, spriteBatch);
        }
    }
}
