/*
 * Runs the start-of-turn phase of a turn-based hex game. On the first Update after the state
 * becomes active, InitThisState resets per-turn flags, gives computer players extra units on turn
 * 1, hands out moves, CAPs and cards, and ages smoke on the map. It then lets computer players
 * retarget artillery due this turn and builds an ArtilleryStepper enumerator over the strike
 * plans. Later Update calls walk that enumerator through DoStrike, waiting while the FlyCamera has
 * queued events and leaving at least three seconds between rounds of strikes. When the strikes run
 * out, FinishThisState re-arms setup, switches to the point-buy state on turn 1 or the artillery
 * setup state otherwise, announces the turn and rolls initiative.
 */
namespace ZalteVan.Controllers.GameStates
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using ZalteVan.ModelSpace;
    using ZalteVan.ModelSpace.ContextSpace;
    using ZalteVan.ModelSpace.Conflict_of_Heroes;
    using ZalteVan.ModelSpace.Map;
    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.ModelSpace.Players;
    using ZalteVan.ViewSpace.Billboards;
    using ZalteVan.ViewSpace.Cameras;
    using ZalteVan.DORVADEX;
    using ZalteVan.DORVADEX.RandomNumbers;
    using ZalteVan.DORVADEX.XNA;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using ZalteVan.Controllers.GameStates.Machine;
    using ZalteVan.ModelSpace.Command;
    using static Lib.LogFile;
    using ZalteVan.ModelSpace.Replay;

    public class TurnSetupState : GameSceneState
    {
        /// <summary>
        /// Static, so subscribers register once and hear every turn's setup; it is raised from
        /// InitThisState with the Context after moves, CAPs, cards, smoke and line of sight have
        /// been prepared for the turn.
        /// </summary>
        public static event TurnSetuping TurnSetupingHandler;

        public delegate void TurnSetuping(Context context);

        /// <summary>
        /// Static; raised from FindInitiativeRollForEachPlayer with the name of one player on the
        /// winning team, at most once per roll.
        /// </summary>
        public static event InitiativeWinning InitiativeWinningHandler;

        public delegate void InitiativeWinning(PlayerName winner);

        /// <summary>
        /// TimeSpan(days, hours, minutes, seconds), so this is three seconds; Update returns early
        /// until this much game time has passed since the previous round of strikes.
        /// </summary>
        private readonly TimeSpan TimeBetweenStrikes = new TimeSpan(0, 0, 0, 3);

        /// <summary>
        /// Makes Update run InitThisState once per visit to this state; FinishThisState sets it
        /// back to false so the next turn's visit sets up again.
        /// </summary>
        private bool InitializedStateAlready;

        /// <summary>
        /// Null means no strike round has run yet this turn, so the first round is not held back by
        /// TimeBetweenStrikes.
        /// </summary>
        private TimeSpan? LastArtilleryTime;

        /// <summary>
        /// Built in InitThisState and positioned on its first item there, so Update can read
        /// Current before ever calling MoveNext itself.
        /// </summary>
        private IEnumerator<ArtilleryStepper> ArtilleryEnumerator;

        private ArtilleryStepper ArtilleryStepper;

        public TurnSetupState(
            GameScene.GameScene gameScene, 
            Context context,
            GameSceneStateMachine machine,
            int nextState) :
            base(gameScene, context, machine, nextState)
        {
        }

        /// <summary>
        /// Setup is not done here; it happens on the first Update call through
        /// InitializedStateAlready.
        /// </summary>
        public override void SwitchTo()
        {
        }

        /// <summary>
        /// Each step relies on the ones before it, so keep the order when adding work to the start
        /// of a turn.
        /// </summary>
        private void InitThisState()
        {
            this.GameScene.Terrain.SetRegularAmbience();

            this.GameScene.Button4Manager.Clear(); // Remove Fire Mode buttons, etc.
            KeyboardManager.Clear(); // Remove all Keyboard keys
            this.Context.PieceManager.AllPiecesVisible = false; // Make pieces visible only if spotted
            // GiveAIExtraUnits runs before GivePiecesTheirMoves, so any copies it adds to the
            // PieceManager also receive their moves this turn.
            this.ResetPassEntireTurn();
            this.GiveAIExtraUnits();
            this.GivePiecesTheirMoves();
            this.GivePlayersTheirCaps();
            this.GivePlayersTheirCards();
            // Runs before any artillery is fired in Update, so smoke laid by this turn's strikes
            // is not aged in the same turn.
            this.ProcessMapPropertiesAtStartOfTurn();

            // Reset each player to not having passed
            foreach (var p in this.GameScene.PlayerManager)
            {
                // Clears the per-player pass flag so every player may act again in the new turn.
                this.Context.GetPlayerContext(p).PassedLastTurn = false;
            }

            // Get the Scoreboard set up correctly (show changes thru the turn
            this.GameScene.Controller.UpdateAll();

            // Rebuild LOS lists off of "Sensor" class pre-calc'd values...
            this.Context.RebuildLOS(this.Context.ActiveTeam);

            // Ping Delegates: NO changes after this point!
            if (TurnSetupingHandler != null)
            {
                TurnSetupingHandler(this.Context);
            }

            // Writes a blank line and a separator to the trace output so each turn's log entries
            // stand apart.
            Trace.WriteLine(string.Empty);
            Trace.WriteLine("------------------------------------------------------");
            Trace.WriteLine(string.Format("Starting New Turn: {0}", this.Context.TurnNumber));

            // Now that we are starting a new turn, add Starting Turn # to the history
            this.GameScene.Scenario.CohPlayerScores.AddHistory(string.Format(Properties.Resources.TurnSetupState_InitThisState_Starting_Turn__0_, this.Context.TurnNumber));

            var currentGameTime = this.GameScene.ZalteVan.GameTimeAtLastUpdate;

            // Runs before the stepper enumerator is built, so the stepper walks the coordinates
            // the computer players have just chosen.
            this.AIAdjustArtilleryStrikes();

            var device = ((GraphicsDevice)this.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)));
            var fpsCam = (QuakeCamera)this.GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera));

            // These need to be set before the enumerator is created
            this.ArtilleryStepper = new ArtilleryStepper(device, fpsCam);

            // Set up the enumerator before we start the cycle
            this.ArtilleryEnumerator = 
                this.ArtilleryStepper.GetEnumerator(
                    this.Context.TurnNumber,
                    GameScene.ArtilleryStrikes.PlanList, 
                    this.Context.HexMap, 
                    this.Context.PlayerManager);
            // Moves onto the first stepper; Update then reads Current and advances only after each
            // strike.
            this.ArtilleryEnumerator.MoveNext();

            // Cleared so the first strike of this turn fires without waiting out the gap left from
            // the previous turn.
            this.LastArtilleryTime = null;
            this.GameScene.MusicManager.IsPlayingMusic = true;

            // Notify ReplayManager, so that it can start collecting data at the proper moment.
            ReplayManager.Instance.AddState(this.Context.PieceManager, string.Format(Properties.Resources.TurnSetupState_InitThisState_Starting_Turn__0_, this.Context.TurnNumber));
        }

        /// <summary>
        /// Ages smoke by one level per turn: Smoke1 is removed and Smoke2 becomes Smoke1. Smoke1 is
        /// checked before Smoke2 is demoted, so a hex that drops from Smoke2 keeps its new Smoke1
        /// for this turn. A smoke strike lays Smoke2, so that smoke is Smoke1 the next turn and
        /// gone the turn after.
        /// </summary>
        private void ProcessMapPropertiesAtStartOfTurn()
        {
            foreach (MapCoord h in this.Context.HexMap.GetAllCoordsInIndex())
            {
                HexProperty hp = this.Context.HexMap.GetProp(h);
                // Hexes with no property record are skipped.
                if (hp != null)
                {
                    if (hp[HexProperty.Types.Smoke1].Number > 0)
                    {
                        this.Context.HexMap.ClearProp(h, HexProperty.Types.Smoke1);
                    }

                    if (hp[HexProperty.Types.Smoke2].Number > 0)
                    {
                        this.Context.HexMap.ClearProp(h, HexProperty.Types.Smoke2);
                        this.Context.HexMap.SetProp(h, HexProperty.Types.Smoke1);
                    }
                }
            }
        }

        /// <summary>
        /// Clears PassEntireTurn on every player at the start of each turn.
        /// </summary>
        private void ResetPassEntireTurn()
        {
            foreach (var p in this.Context.PlayerManager.PlayerList)
            {
                p.PassEntireTurn = false;
            }
        }

        private void GiveAIExtraUnits()
        {
            // Extra units are only handed out at the start of turn 1.
            if (this.Context.TurnNumber != 1)
            {
                return;
            }

            // Get a list of the player's pieces
            List<Piece> playerPieceList = new List<Piece>();
            // Pieces are collected first and added in a second loop, so the copies are not among
            // the pieces this loop walks.
            foreach (var p in this.Context.PieceManager)
            {
                if (this.Context.PlayerManager[p.PlayerName].IsComputer)
                {
                    CohPiece cohp = p as CohPiece;
                    if (cohp != null)
                    {
                        if (cohp.Attack > 0 || cohp.AttackVsArmor > 0)
                        {
                            // Only give extra units to pieces that capable of causing casualties
                            double chanceOfGettingButton = RandGen.NextDouble();
                            // Each eligible piece passes with probability
                            // DifficultyComputerExtraUnitChance, e.g. 0.25 copies about one piece
                            // in four; no copies are made while the tutorial runs.
                            if (chanceOfGettingButton < this.Context.GameScene.OptionManager.DifficultyComputerExtraUnitChance && !this.Context.GameScene.TutorManager.IsRunning)
                            {
                                playerPieceList.Add(p);
                            }
                        }
                    }
                }
            }

            // Now buy a copy of those pieces and give them to the AI
            foreach (Piece p in playerPieceList)
            {
                if (this.Context.PlayerManager[p.PlayerName].IsComputer)
                {
                    // The copy is built fresh from the piece's MasterName, then given random
                    // decals, the same hidden status and the same facing as the piece it copies.
                    Piece compPiece = PiecePrototype.MakePiece(p.MasterName);
                    GraphicsDevice device = ((GraphicsDevice)this.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)));
                    compPiece.PieceDecalWearer.RandomInitialize(Convert.ToString(compPiece.PlayerName), compPiece.UnitName, FluffyRandGen.Next(1000000), device);
                    if (p.Hider.Hidden)
                    {
                        compPiece.Hider.Hide();
                    }

                    compPiece.Mover.PivotPiece(this.Context.HexMap, (Directions)p.Face);
                    var goalForAIPiece = p.MapPos;
                    // Tries a random free, non-water hex with cover within distance 2; if none
                    // exists, the copy is placed on the same hex as the piece it copies.
                    var someOtherStackedCoord = FindNearbyHexNotAvoidingPreferCover(this.Context.HexMap, this.Context.PieceManager, p.MapPos, 2f);
                    if (someOtherStackedCoord != null)
                    {
                        goalForAIPiece = someOtherStackedCoord.Value;
                    }

                    this.GameScene.PieceManager.AddPiece(compPiece, goalForAIPiece);
                }
            }
        }

        /// <summary>
        /// Returns a random hex within radius of here whose tiles' DefenseModf values add up to
        /// more than zero, which no piece occupies and which has no water tile, or null when no hex
        /// qualifies.
        /// </summary>
        public static MapCoord? FindNearbyHexNotAvoidingPreferCover(IHexMap hexMap, PieceManager pieceMan, MapCoord here, float radius)
        {
            var coords = hexMap.AllCoord
                .Where(h => MapCoord.Dist(here, h) <= radius)
                .Where(h => hexMap.GetIMapTiles(h).Sum(x => x.DefenseModf(hexMap)) > 0)
                .Where(h => !pieceMan.Any(x => x.MapPos == h))
                .Where(h => !hexMap.GetIMapTiles(h).Any(x => x.IsWater()));

            // An empty result gives null, so callers must supply their own fallback position.
            if (coords.Any())
            {
                MapCoord ans = coords.GetSingleRandom(RandGen.GetRandom());

                return ans;
            }

            return null;
        }

        /// <summary>
        /// Same search as FindNearbyHexNotAvoidingPreferCover without the cover filter: any
        /// unoccupied, non-water hex within radius, chosen at random, or null.
        /// </summary>
        public static MapCoord? FindNearbyHex(IHexMap hexMap, PieceManager pieceMan, MapCoord here, float radius)
        {
            var coords = hexMap.AllCoord
                .Where(h => MapCoord.Dist(here, h) <= radius)
                .Where(h => !pieceMan.Any(x => x.MapPos == h))
                .Where(h => !hexMap.GetIMapTiles(h).Any(x => x.IsWater()));

            if (coords.Any())
            {
                MapCoord ans = coords.GetSingleRandom(RandGen.GetRandom());

                return ans;
            }

            return null;
        }

        /// <summary>
        /// Fires every plan in PlanList that is due and not yet performed, all in one call, where
        /// DoStrike fires a single stepper. A plan can be delayed at random, leaving it pending for
        /// a later call.
        /// </summary>
        private void DoArtilleryStrikes(GameTime gameTime)
        {
            var fpsCam = (FlyCamera)this.GameScene.ZalteVan.Services.GetService(typeof(FlyCamera));

            foreach (var art in this.GameScene.ArtilleryStrikes.PlanList)
            {
                // Check if Art. Strike should occur
                if (art.StrikeOnTurn <= this.Context.TurnNumber && !art.PerformedStrike)
                {
                    // Check if Artillery Artillery random delay
                    var isArtilleryDelayed = RandGen.Next(100);
                    // With ChanceOfDelay 30, Next(100) results below 30 delay the plan;
                    // PerformedStrike is left false so it is tried again on a later call.
                    if (isArtilleryDelayed < art.ChanceOfDelay)
                    {
                        Context.TurnEventsSubject.Report(string.Format(Properties.Resources.TurnSetupState_DoArtilleryStrikes__0__artillery_strike_is_delayed_, this.GameScene.PlayerManager[art.PlayerName].Adjective));
                    }
                    else
                    {
                        if (fpsCam != null)
                        {
                            if (art.StrikeList.Count > 0)
                            {
                                // Points the camera at the plan's first target before any shells
                                // land.
                                fpsCam.ImmediatelyLookAt(art.StrikeList[0]);
                            }
                        }

                        // Set before the shells are processed so the plan fires only once.
                        art.PerformedStrike = true;
                        foreach (var cd in art.StrikeList)
                        {
                            Context.TurnEventsSubject.Report(string.Format(Properties.Resources.TurnSetupState_DoArtilleryStrikes__0__make_an_artillery_strike_, art.PlayerName));
                            if (this.Context.PlayerManager[art.PlayerName].IsHumanAndLocal)
                            {
                                Context.TurnEventsSubject.Voice(art.PlayerName, "FriendlyArtilleryStrike");
                            }

                            if (art.Type == ArtilleryType.Attack)
                            {
                                new CreateCraters_Command(
                                    Context.GameScene.GameWorld.BillboardManagerManager, 
                                    null, Context.GameScene, cd, 
                                    0, 0f, 0f).Execute();
                            }

                            // Decide which adjacent hexes to damage from 1 shell
                            foreach (var cdProx in this.Context.HexMap.GetNeighborList(cd, 1))
                            {
                                switch (art.Type)
                                {
                                    case ArtilleryType.Attack:
                                        EmitterLibrary.GenericAttackHit(gameTime, cdProx);
                                        // A new attacker is built for each affected hex, with
                                        // StrikeStrength and half of it, using integer division,
                                        // as its two strength values.
                                        var cohArtilleryAttacker = new CohArtilleryAttacker(Properties.Resources.TurnSetupState_DoArtilleryStrikes_Artillery, art.StrikeStrength, art.StrikeStrength / 2, art.PlayerName);
                                        cohArtilleryAttacker.AttackLocation(gameTime, Context, 0, cdProx, RandGen.GetRandom());
                                        break;
                                    case ArtilleryType.Smoke:
                                        // Smoke lays the newer Smoke2 and removes Smoke1 so a hex
                                        // holds one smoke level, which
                                        // ProcessMapPropertiesAtStartOfTurn then ages.
                                        this.Context.HexMap.SetProp(cdProx, HexProperty.Types.Smoke2);
                                        this.Context.HexMap.ClearProp(cdProx, HexProperty.Types.Smoke1);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only computer players' plans that strike on the current turn are changed, and each
        /// coordinate in StrikeList is replaced in place when the AI returns one.
        /// </summary>
        private void AIAdjustArtilleryStrikes()
        {
            // If Player controlled by computer, adjust their artillery strike to something better (probably)
            foreach (var ar in this.GameScene.ArtilleryStrikes.PlanList)
            {
                var thisPlayer = this.Context.GameScene.PlayerManager[ar.PlayerName];
                // Plans for later turns keep their coordinates until the turn they fire on.
                if (thisPlayer.IsComputer && ar.StrikeOnTurn == this.Context.TurnNumber)
                {
                    int i = 0;  // Index for rewriting AI shots
                    for (int j = 0; j < ar.StrikeList.Count; j++)
                    {
                        var c = ar.StrikeList[j];

                        var nearbyEnemies = 0;
                        if (ar.Type == ArtilleryType.Attack)
                        {
                            foreach (var cp in this.Context.HexMap.GetNeighborList(c, 1))
                            {
                                foreach (var p in this.Context.GameScene.PieceManager.GetPiecesOnTeam(thisPlayer.TeamName))
                                {
                                    if (p.MapPos == cp)
                                    {
                                        nearbyEnemies++;
                                    }
                                }
                            }
                        }

                        // Determine how often we will let the AI use its existing artillery plan
                        var chanceOfBetterPlan = 20;
                        // On turn 2 the AI picks a new target 90 times in 100, otherwise 20 in
                        // 100.
                        if (this.Context.TurnNumber == 2)
                        {
                            chanceOfBetterPlan = 90;
                        }

                        MapCoord? newStrike = null;
                        // Parsed as (attack plan with counted pieces nearby) or (random roll under
                        // chanceOfBetterPlan); when neither holds, a smoke plan gets an even
                        // chance of a new smoke target instead.
                        if (ar.Type == ArtilleryType.Attack && nearbyEnemies > 0 || RandGen.Next(100) < chanceOfBetterPlan)
                        {
                            newStrike = thisPlayer.AI.PickArtilleryStrike(this.Context);
                        }
                        else if (ar.Type == ArtilleryType.Smoke && RandGen.Next(100) < 50)
                        {
                            newStrike = thisPlayer.AI.PickArtilleryStrikeSmoking(this.Context);
                        }

                        // A null answer from the AI leaves the existing coordinate in place.
                        if (newStrike != null)
                        {
                            ar.StrikeList[j] = newStrike.Value;
                            i++;
                        }
                    }
                }
            }
        }

        private void GivePiecesTheirMoves()
        {
            foreach (var p in this.GameScene.PieceManager)
            {
                // Moves are reset for every piece each turn, and the MovedUncautiously flag is
                // cleared with them.
                p.Mover.InitMovesForTurn(this.Context);
                p.MovedUncautiously = false;
            }
        }

        private void GivePlayersTheirCaps()
        {
            foreach (var p in this.GameScene.PlayerManager)
            {
                // Recomputes each player's CAPs from the scenario for this turn; the last argument
                // is false while the tutorial is running.
                this.Context.GetPlayerContext(p).CohCapsManager
                    .SetCapsAtStartOfTurn(
                        this.GameScene.Scenario,
                        this.Context.PlayerManager, this.Context.TurnNumber, !this.Context.GameScene.TutorManager.IsRunning);  // On 1st turn, just calc caps.
            }
        }

        /// <summary>
        /// Card counts come from the scenario's PlayerCardsForTurnList. An AllTurns entry sets the
        /// usual count, and an entry for the current turn replaces it, e.g. AllTurns 1 and Turn 3
        /// with 2 draws 2 on turn 3 and 1 on every other turn; with no matching entry no card is
        /// drawn.
        /// </summary>
        private void GivePlayersTheirCards()
        {
            foreach (var p in this.GameScene.PlayerManager)
            {
                // First settle cards to draw for every turn
                var numCardsToDrawThisTurn = 0;
                foreach (var pcftc in Context.GameScene.Scenario.PlayerCardsForTurnList)
                {
                    if (pcftc.PlayerName == p.Name && pcftc.AllTurns)
                    {
                        // If several AllTurns entries match, the last one in the list wins.
                        numCardsToDrawThisTurn = pcftc.CardsToDraw;
                    }
                }

                // Then override with cards to draw just this turn
                foreach (var pcftc in Context.GameScene.Scenario.PlayerCardsForTurnList)
                {
                    if (pcftc.PlayerName == p.Name && pcftc.Turn == Context.TurnNumber)
                    {
                        numCardsToDrawThisTurn = pcftc.CardsToDraw;
                    }
                }
                
                for (int i = 0; i < numCardsToDrawThisTurn; i++)
                {
                    this.GameScene.CardManager.DrawCard(p);
                }
            }
        }

        /// <summary>
        /// Rolls initiative per player, keeps the highest roll on each team, picks the team with
        /// the highest value and reports one of its players as the winner.
        /// </summary>
        private void FindInitiativeRollForEachPlayer()
        {
            var teamToInitativeValueMap = new Dictionary<TeamName, int>();

            foreach (var p in this.GameScene.PlayerManager)
            {
                // Two calls of RandGen.Next(6) plus 2, which gives 2 to 12 when Next(6) yields 0
                // to 5.
                int initiativeRoll = RandGen.Next(6) + RandGen.Next(6) + 2;

                // Use any CAPs that would help initiative
                int capsToUseForInitiative = Math.Min(Context.GetCaps(p), Context.GetNextCapsForInit(p));
                // A player with no CAPs, or a negative count, spends nothing.
                if (Context.GetCaps(p) <= 0)
                {
                    capsToUseForInitiative = 0;
                }

                if (capsToUseForInitiative > 0)
                {
                    // CAPs are spent for good: with 3 CAPs and GetNextCapsForInit 2, the player
                    // pays 2, and a roll of 7 becomes 9.
                    this.Context.GetPlayerContext(p).Caps -= capsToUseForInitiative;                    
                    initiativeRoll += capsToUseForInitiative;
                    Context.TurnEventsSubject.Report(string.Format(Properties.Resources.TurnSetupState_FindInitiativeRollForEachPlayer__0__spends__1__CAPs_on_his_initiative_roll_, p.Name, capsToUseForInitiative));
                }

                int teamInitaitiveRollSoFar;
                // A team not yet in the map reads as 0, so its first player's roll is always
                // stored.
                teamToInitativeValueMap.TryGetValue(p.TeamName, out teamInitaitiveRollSoFar);
                if (teamInitaitiveRollSoFar < initiativeRoll)
                {
                    teamToInitativeValueMap[p.TeamName] = initiativeRoll;
                }
            }

            TeamName? initiativeWinner = null;
            int highInitiativeSoFar = 0;
            foreach (var w in teamToInitativeValueMap.Keys)
            {
                // Strictly greater, so on a tie the team met first while enumerating the keys
                // keeps the win.
                if (teamToInitativeValueMap[w] > highInitiativeSoFar)
                {
                    highInitiativeSoFar = teamToInitativeValueMap[w];
                    initiativeWinner = w;
                }
            }

            // Stays null only when no team reached a value above zero.
            if (initiativeWinner != null)
            {
                foreach (var p in this.GameScene.PlayerManager)
                {
                    if (p.TeamName == initiativeWinner)
                    {
                        // Ping Delegate when initiative is resolved
                        if (InitiativeWinningHandler != null)
                        {
                            InitiativeWinningHandler(p.Name);
                        }

                        var s = string.Format(Properties.Resources.TurnSetupState_FindInitiativeRollForEachPlayer__0__win_initiative, p.DisplayName);
                        Context.TurnEventsSubject.Report(s);

                        Network.Log(s);
                        
                        // Only the first player of the winning team in PlayerManager order is
                        // announced.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each frame sets up the turn once if needed, then runs strike rounds until the enumerator
        /// is done and the state ends.
        /// </summary>
        public override void Update(GameTime gameTime, XnaInput input)
        {
            if (!this.InitializedStateAlready)
            {
                this.InitThisState();
                this.InitializedStateAlready = true;
            }            
           
            // Runs every frame, including frames where the method returns early while waiting on
            // the camera or the strike gap.
            base.Update(gameTime, input);

            var cam = (FlyCamera)this.GameScene.ZalteVan.Services.GetService(typeof(FlyCamera));

            // We don't want to start Artillery Enumeration while other events still going on--ie random events, special victory events, etc.
            if (cam != null &&
                cam.AnyEventsInQueue(gameTime))
            {
                // Waits while the FlyCamera still has events queued, so strikes start only after
                // earlier camera events have played out.
                return;
            }

            // If strikes are coming too fast, stop execution
            if (this.LastArtilleryTime.HasValue && 
                (gameTime.TotalGameTime - this.LastArtilleryTime.Value).CompareTo(this.TimeBetweenStrikes) < 0)
            {
                // E.g. last round at 10.0 s: at 12.5 s the gap is 2.5 s, under three, so nothing
                // fires; at 13.0 s the next round runs.
                return;
            }

            bool failedStrike = false;
            bool finished = false;

            // Stays 0 when Current is null, which ends the state below.
            int result = 0;
            do
            {
                // Get _current_ position
                var art = this.ArtilleryEnumerator.Current;

                // A null Current means there is no stepper to fire.
                if (art == null)
                {
                    // There is no position data because there were no animations to do.
                    // Proceed with next state
                    result = 0;  // fall out of while loop
                }
                else
                {
                    // Update the art stepper (in case there are multiple of these going on)
                    art.GameTime = gameTime;
                    // A result of 2 means no piece was hit or smoke was laid, so the loop fires
                    // the next stepper in the same frame. E.g. smoke then a hit: smoke gives 2 and
                    // loops, the hit gives 1 and stops until three seconds have passed.
                    result = this.DoStrike(art, gameTime);

                    // Advance _next_ position until it reaches the end
                    finished = !this.ArtilleryEnumerator.MoveNext();

                    // Check if we should try next strike, or move on to next state
                    failedStrike = result == 2 && !finished;
                }
            }
            while (failedStrike);  // Keep trying next strikes til we get one that works

            // Recorded after every round, even one that ends the state.
            this.LastArtilleryTime = gameTime.TotalGameTime;

            // The state ends when no stepper fired, when DoStrike returned 0, or when the
            // enumerator has no more steppers after this round.
            if (result == 0 || finished)
            {
                this.FinishThisState();
            }
        }

        private void FinishThisState()
        {
            // Re-arms setup so the next visit to this state runs InitThisState again.
            this.InitializedStateAlready = false;
            // Turn 1 goes on to the point-buy setup state; later turns go to the artillery setup
            // state.
            if (this.Context.TurnNumber == 1)
            {
                Context.Machine.SwitchCommand((int)CohMachineFactory.States.PointBuySetupState).Execute();
            }
            else
            {
                Context.Machine.SwitchCommand((int)CohMachineFactory.States.ArtillerySetup).Execute();
            }

            // Notify any state change subscribers
            GameSceneStateMachine.TurnChangeSubject.Report(string.Format(Properties.Resources.TurnSetupState_DoThisState_Starting_Turn__0_, this.Context.TurnNumber), Reports.ReportColors.NewTurn);
            var human = this.Context.PlayerManager.GetHumanPlayerInHumanVsAIGame();
            if (human != null)
            {
                // The "NewTurn" voice is only played in a game between a human and the computer,
                // for the human player.
                GameSceneStateMachine.TurnChangeSubject.Voice(human.Value, "NewTurn");
            }

            // Initiative is rolled after the switch command has been executed and the new turn
            // announced.
            this.FindInitiativeRollForEachPlayer();
        }

        // 0---> No strike made; advance to the next state
        // 1---> A strike that hit pieces
        // 2---> A strike that hit no pieces (or laid smoke); the next strike may be tried at once
        private int DoStrike(ArtilleryStepper art, GameTime gameTime)
        {
            // Each strike first turns the FlyCamera onto the stepper's coordinate, when that
            // camera service exists.
            var fpsCam = (FlyCamera)this.GameScene.ZalteVan.Services.GetService(typeof(FlyCamera));
            if (fpsCam != null)
            {
                fpsCam.ImmediatelyLookAt(art.Coord);
            }

            var c = art.Coord;
            Context.TurnEventsSubject.Report(string.Format(Properties.Resources.TurnSetupState_DoArtilleryStrikes__0__make_an_artillery_strike_, art.PlayerName));
            if (this.Context.PlayerManager[art.PlayerName].IsHumanAndLocal)
            {
                Context.TurnEventsSubject.Voice(art.PlayerName, "FriendlyArtilleryStrike");
            }

            if (art.Type == ArtilleryType.Attack)
            {
                new CreateCraters_Command(
                    Context.GameScene.GameWorld.BillboardManagerManager,
                    null, Context.GameScene, c,
                    0, 0f, 0f).Execute();
            }

            // Decide which adjacent hexes to damage from 1 shell
            var strikeResult = 0;
            // Returns 0 only if GetNeighborList returns no hexes; otherwise 1 or 2 as the codes
            // above describe.
            foreach (var targetCoord in this.Context.HexMap.GetNeighborList(c, 1))
            {
                switch (art.Type)
                {
                    case ArtilleryType.Attack:
                        EmitterLibrary.ArtilleryStrike(gameTime, targetCoord);
                        // Checked before AttackLocation, so a hex counts as hit when a piece stood
                        // there before the attack.
                        bool hitPull = this.GameScene.PieceManager.Any(x => x.MapPos == targetCoord);
                        var cohArtilleryAttacker = new CohArtilleryAttacker(Properties.Resources.TurnSetupState_DoArtilleryStrikes_Artillery, art.StrikeStrength, art.StrikeStrength / 2, art.PlayerName);
                        cohArtilleryAttacker.AttackLocation(gameTime, Context, 0, targetCoord, RandGen.GetRandom());
                        // Once any hex has scored a hit the result stays 1, e.g. hexes empty,
                        // occupied, empty give 2, 1, 1 and the call returns 1.
                        strikeResult = hitPull || strikeResult == 1 ? 1 : 2;
                        break;
                    case ArtilleryType.Smoke:
                        this.Context.HexMap.SetProp(targetCoord, HexProperty.Types.Smoke2);
                        this.Context.HexMap.ClearProp(targetCoord, HexProperty.Types.Smoke1);
                        // Smoke never counts as a hit, so Update moves straight on to the next
                        // stepper.
                        strikeResult = 2;
                        break;
                }
            }

            return strikeResult;
        }

        /// <summary>
        /// The base draw always gets false for drawUnitTooltip, whatever the caller passes, and the
        /// Button4Manager buttons are drawn after it, on top of the scene.
        /// </summary>
        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, false);
            this.GameScene.Button4Manager.Draw(gameTime, spriteBatch, device);
        }
    }
}
