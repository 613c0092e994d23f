/*
 * Chooses the computer player's next action by queuing commands on the static AI list held by
 * ICommand, and picks hexes for reinforcements and artillery. ExecutePlayerInput clears that list
 * and then walks a priority chain: play a card, hand caps to the best attacker, pass when safely
 * ahead, activate a piece, attack with or pivot adjacent pieces, and finally defer to the piece
 * script manager. Each step that queues a command usually returns, and some of those paths also
 * clear IsRunning. Context is not serialized, so SetContext must run before any method that reads
 * the Context field. The reinforcement and artillery pickers take their own context argument and
 * do not use that field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.Controllers.GameStates.Reinforcements;
using ZalteVan.ModelSpace.AI.Scripts.AICommands;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.Collections;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ModelSpace.AI
{
    /// <summary>
    /// Context is excluded from serialization, so a deserialized instance needs SetContext again
    /// before ExecutePlayerInput.
    /// </summary>
    [Serializable]
    public class PlayerAI
    {
        /// <summary>
        /// The player whose pieces this AI drives; Name filters owned pieces and TeamName picks
        /// friends and enemies for artillery.
        /// </summary>
        private readonly Player Player;
        [NonSerialized] private Context Context;
        /// <summary>
        /// Copy of LineOfSight.InvalidHexes taken when LastValidList was last built, used to detect
        /// when the valid list must be rebuilt.
        /// </summary>
        private List<MapCoord> LastInvalidHexesList;
        /// <summary>
        /// Held as a deferred LINQ query, so it is re-run against the map each time it is counted
        /// or enumerated.
        /// </summary>
        private IEnumerable<MapCoord> LastValidList;

        public PlayerAI()
        {
            // Only the constructor assigns StandardModelAI, and it sets false, so
            // ExecutePlayerInput takes the PieceScriptManager.Execute branch.
            StandardModelAI = false;
        }

        public PlayerAI(Player player) : this()
        {
            Player = player;
        }

        public bool StandardModelAI { get; private set; }
        public bool IsRunning { get; set; }

        public void SetContext(Context context)
        {
            Context = context;
        }

        public void ExecutePlayerInput()
        {
            // The AI command list is shared static state, so it is emptied first to keep earlier
            // decisions from being replayed.
            ICommand.ClearAi();
            Scripts.ScriptBase.InitializeContext(Context);
            // During a bonus move the whole priority chain is skipped and only the piece scripts
            // run.
            if (Context.MovingPiece == null || !Context.MovingPiece.Mover.IsMakingBonusMove())
            {
                // True when any friendly piece is at distance 0 or 1 from a non-hidden enemy;
                // cards are only considered when this is false.
                bool enemyToShootAt = Context.PieceManager.GetPiecesOnTeam(Context.ActiveTeam).Any(x =>
                    Context.PieceManager.GetEnemyPieces(Context.ActiveTeam).Any(y => x.MapPos.Dist(y.MapPos) <= 1 && !y.Hider.Hidden));
                if (!enemyToShootAt)
                {
                    var cardNames = Context.GameScene.CardManager.GetCardsForPlayer(Context.ActivePlayer);
                    // The first card, in the order GetCardsForPlayer returns them, whose play
                    // command and pre-pick command can both run is queued, ending this call.
                    foreach (CohCards cardname in cardNames)
                    {
                        ICommand cmd = new PlayCard_Command(cardname);
                        if (cmd.CanDo() && cardname.GetPrePickCommand().CanDo())
                        {
                            ICommand.AddAi(new AIPlayCard_Command(cardname));
                            IsRunning = false;
                            return;
                        }
                    }
                }

                // Caps go to the best attacker when the enemy team counts as mostly done; there is
                // no return, so later steps can still queue more commands.
                if (Context.Caps > 0 && IsTeamMostlyDone(Context.ActivePlayer.EnemyTeamName))
                {
                    ActivatePieceWithBestKillingPotentialAndGiveItAllOurCaps();
                }

                CohPlayerScores scores = ScoreRestOfGameNow();
                // Passes only on a lead of more than one point, for example 7 against 5 but not 6
                // against 5, and only when no piece with APs can see an enemy.
                if (scores.GetScore(Context.ActiveTeam) > scores.GetEnemyScore(Context.ActiveTeam) + 1 && !CanAnyPiecesWithMovesSeeEnemies())
                {
                    ICommand.AddAi(new Pass_Command());
                    IsRunning = false;
                    return;
                }

                // With no moving piece, or none of its APs left, the choice becomes which piece to
                // activate; this path returns without clearing IsRunning.
                if (Context.MovingPiece == null || Context.APs <= 0)
                {
                    FindInactivePieceClosestToEnemies();
                    return;
                }

                // Examines this player's pieces other than the moving one for adjacent attacks or
                // pivots.
                foreach (Piece movingpiece in Context.PieceManager.GetPiecesOnTeam(Context.ActiveTeam).Where(x =>
                    x.PlayerName == Player.Name && Context.MovingPiece != x))
                {
                    // Set when an adjacent visible enemy lies in the piece's facing arc: a
                    // direction difference of 0, 1 or at least 5, where 5 covers wrap-around such
                    // as face 0 against direction 5.
                    bool spotted = false;
                    foreach (Piece otherpiece in Context.PieceManager.GetEnemyPieces(Context.ActiveTeam))
                    {
                        if (MapCoord.Dist(movingpiece.MapPos, otherpiece.MapPos) == 1f && !otherpiece.Hider.Hidden)
                        {
                            Directions dir = HexDir.CalcDir(movingpiece.MapPos, otherpiece.MapPos);
                            int faceDiff = Math.Abs((int) dir - movingpiece.Face);
                            if (faceDiff <= 1 || faceDiff >= 5)
                            {
                                spotted = true;
                            }
                        }
                    }
                    foreach (Piece otherpiece in Context.PieceManager.GetEnemyPieces(Context.ActiveTeam))
                    {
                        if (MapCoord.Dist(movingpiece.MapPos, otherpiece.MapPos) <= 1f && !otherpiece.Hider.Hidden)
                        {
                            // Targets are found before attack stats are read, the same order used
                            // when ranking pieces for caps.
                            movingpiece.Attacker.FindTargets(Context);
                            bool bMomentum;
                            int damage, randomness;
                            movingpiece.Attacker.GetAttackStats(Context, otherpiece, 0, out bMomentum, out damage, out randomness, true);
                            // Attacks when damage plus 8 reaches the randomness value; for example
                            // damage 5 and randomness 12 gives 13 >= 12, so the attack is tried.
                            if (damage + 8 >= randomness)
                            {
                                // The cost-free check rejects targets that cannot be attacked at
                                // all before any caps are spent on them.
                                var cmd = new AttackLocationIgnoreCost_Command(movingpiece, otherpiece.MapPos);
                                if (!cmd.CanDo())
                                {
                                    continue;
                                }
                                ICommand cmd2 = new AttackLocation_Command(movingpiece, otherpiece.MapPos);
                                // Caps are added before cmd2.CanDo is evaluated; if the caps
                                // script returns false, CanDo is never called and the next enemy
                                // is tried.
                                if (Scripts.GiveMeCapsToFire_Script.AddCapsToFireCommand(movingpiece) && cmd2.CanDo())
                                {
                                    ICommand.AddAi(cmd2);
                                    return;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (!spotted && MapCoord.Dist(movingpiece.MapPos, otherpiece.MapPos) == 1
                                           && !otherpiece.Hider.Hidden)
                            {
                                // Pivots toward an unspotted adjacent enemy when the plain
                                // direction difference exceeds 1; for example face 1 toward
                                // direction 3 gives 2, so a pivot is queued.
                                Directions dir = HexDir.CalcDir(movingpiece.MapPos, otherpiece.MapPos);
                                if (Math.Abs((int) dir - movingpiece.Face) > 1)
                                {
                                    ICommand cmd = new PivotPieceAsAction_Command(movingpiece, dir);
                                    if (cmd.CanDo())
                                    {
                                        ICommand.AddAi(cmd);
                                        return;
                                    }
                                    continue;
                                }
                            }
                        }
                    }
                }
            }

            // have one of our pieces do something
            if (StandardModelAI)
            {
                // When the model scripts queue nothing, the piece either ends its move or hands
                // play to the next player.
                Context.GameScene.PieceScriptManager.StandardModelExecute(Context, Context.MovingPiece);
                if (!ICommand.AnyAiCommands())
                {
                    PieceHasNoOrdersSoStallOrPass(Context.MovingPiece);
                }
                IsRunning = false;
                return;
            }
            // Runs the scripts for the moving piece; an empty AI list afterwards means no script
            // found an order.
            Context.GameScene.PieceScriptManager.Execute(Context, Context.MovingPiece);
            if (!ICommand.AnyAiCommands())
            {
                PieceHasNoOrdersSoStallOrPass(Context.MovingPiece);
            }
            IsRunning = false;
        }

        /// <summary>
        /// Weights each piece's cost-free target counts at thresholds 10 down to 6 and scales the
        /// sum by 12 minus the attack cost. For example, one target at every threshold gives 78/36,
        /// about 2.17, and a cost of 3 multiplies this by 9 to give about 19.5. An attack cost of
        /// 12 or more scores at most 0, so the strict comparison never picks that piece. The chosen
        /// piece gets all caps added to its APs, and Caps drops to zero.
        /// </summary>
        private void ActivatePieceWithBestKillingPotentialAndGiveItAllOurCaps()
        {
            IEnumerable<Piece> pieces = Context.PieceManager.GetPiecesOfPlayer(Player.Name);
            float bestScore = 0f;
            Piece bestPiece = null;
            foreach (Piece piece in pieces)
            {
                piece.Attacker.FindTargets(Context);
                float score = piece.Attacker.CountTargetsIgnoreCost(Context, 10)*(1f/6f)
                                   + piece.Attacker.CountTargetsIgnoreCost(Context, 9)*(5f/18f)
                                   + piece.Attacker.CountTargetsIgnoreCost(Context, 8)*(5f/12f)
                                   + piece.Attacker.CountTargetsIgnoreCost(Context, 7)*(7f/12f)
                                   + piece.Attacker.CountTargetsIgnoreCost(Context, 6)*(13f/18f);
                score *= (12-piece.Attacker.GetAttackCost());
                if (score > bestScore)
                {
                    bestScore = score;
                    bestPiece = piece;
                }
            }
            if (bestPiece != null)
            {
                ICommand.AddAi(new EndMove_Command());
                ICommand.AddAi(new ActivateUnit_Command(bestPiece));
                bestPiece.Mover.SetAPs(bestPiece.Mover.GetAPs() + Context.Caps);
                Context.Caps = 0;
            }
        }

        /// <summary>
        /// A piece on a bonus move gives the turn to the next player; otherwise it only ends its
        /// move.
        /// </summary>
        private static void PieceHasNoOrdersSoStallOrPass(Piece piece)
        {
            if (piece.Mover.IsMakingBonusMove())
            {
                ICommand.AddAi(new NextPlayer_Command());
            }
            else
            {
                ICommand.AddAi(new EndMove_Command());
            }
        }

        /// <summary>
        /// While any piece is already active, this only ends the move. Otherwise a piece that can
        /// see enemies is preferred, then any piece still moving; when neither exists, the player
        /// passes.
        /// </summary>
        private void FindInactivePieceClosestToEnemies()
        {
            if (Context.ActivePieces.Count > 0)
            {
                ICommand.AddAi(new EndMove_Command());
                return;
            }
            Piece bestPiece = FindPieceToActivateThatCanSeeEnemies() ?? FindPieceToActivate();
            if (bestPiece != null)
            {
                ICommand.AddAi(new EndMove_Command());
                ICommand.AddAi(new ActivateUnit_Command(bestPiece));
            }
            else
            {
                ICommand.AddAi(new Pass_Command());
                IsRunning = false;
            }
        }

        /// <summary>
        /// Hidden pieces more than one hex from an enemy get 100 added to their distance, so
        /// exposed pieces win. For example, hidden at 3 scores 103 and visible at 5 scores 5, so
        /// the visible piece is chosen. Ties keep the first piece found.
        /// </summary>
        private Piece FindPieceToActivateThatCanSeeEnemies()
        {
            IEnumerable<Piece> pieces = Context.PieceManager.PieceList.Where(pc => pc.PlayerName == Player.Name && pc.Mover.IsStillMoving());
            int where = 99999;
            Piece pivotOnto = null;
            foreach (Piece piece in pieces.Where(Scripts.ScriptBase.CanSeeEnemies))
            {
                int distToClosestUnitInLos = PieceInfo.DistToClosestEnemy(piece, Context.PieceManager, Context.GameScene.PlayerManager);
                if (piece.Hider.Hidden && distToClosestUnitInLos > 1)
                {
                    distToClosestUnitInLos += 100;
                }
                if (distToClosestUnitInLos < where)
                {
                    where = distToClosestUnitInLos;
                    pivotOnto = piece;
                }
            }
            return pivotOnto;
        }

        /// <summary>
        /// Uses the same distance ranking and hidden penalty, without the requirement to see an
        /// enemy.
        /// </summary>
        private Piece FindPieceToActivate()
        {
            IEnumerable<Piece> pieces = Context.PieceManager.PieceList.Where(pc => pc.PlayerName == Player.Name && pc.Mover.IsStillMoving());
            int where = 99999;
            Piece pivotOnto = null;
            foreach (Piece piece in pieces)
            {
                int distToClosestUnitInLos = PieceInfo.DistToClosestEnemy(piece, Context.PieceManager, Context.GameScene.PlayerManager);
                if (piece.Hider.Hidden && distToClosestUnitInLos > 1)
                {
                    distToClosestUnitInLos += 100;
                }
                if (distToClosestUnitInLos < where)
                {
                    where = distToClosestUnitInLos;
                    pivotOnto = piece;
                }
            }
            return pivotOnto;
        }

        public MapCoord PickRandomReinforcementLocation(Context context)
        {
            // Rebuilds the valid list only when the set of invalid hexes has changed, with order
            // ignored; otherwise the stored query is reused.
            if (LastInvalidHexesList == null || LastValidList == null || !CollectionEquality.UnorderedEqual(LastInvalidHexesList, context.GameScene.LineOfSight.InvalidHexes))
            {
                LastInvalidHexesList = new List<MapCoord>(context.GameScene.LineOfSight.InvalidHexes);
                LastValidList =
                    context.HexMap.GetAllCoordsInIndex().Where(c => context.HexMap.IsOnMap(c)).Where(c => context.HexMap.IsWithinMapLimits(c))
                        .Where(c => !context.GameScene.LineOfSight.InvalidHexes.Contains(c));
            }

            if (LastValidList.Count() > 0)
            {
                return LastValidList.GetSingleRandom(RandGen.GetRandom());
            }
            // Returns the default MapCoord when every indexed hex is off the map, outside the
            // limits or invalid.
            return default(MapCoord);
        }

        /// <summary>
        /// The first plan entry with a matching PieceName wins and its X and Y become the
        /// coordinate; when none match, the result is false with a default coordinate.
        /// </summary>
        public bool PickReinforcementLocationFromPlan(Context context, string pieceName, List<ReinforcementPlan> reinforcementPlanList, out MapCoord mapCoord)
        {
            foreach( ReinforcementPlan plan in reinforcementPlanList )
            {
                if( plan.PieceName == pieceName )
                {
                    mapCoord = new MapCoord((float)plan.X, (float)plan.Y);
                    return true;
                }
            }
            mapCoord = default(MapCoord);
            return false;
        }

        public delegate bool PickCriteria(MapCoord coord);

        /// <summary>
        /// Every plan is passed through criteria, and one survivor is picked uniformly by
        /// FluffyRandGen; an empty list or no survivor yields false.
        /// </summary>
        public bool PickRandomReinforcementLocationFromPlan(Context context, List<ReinforcementPlan> reinforcementPlanList, PickCriteria criteria, out MapCoord mapCoord)
        {
            if( reinforcementPlanList.Count > 0 )
            {
                List<ReinforcementPlan> coords = reinforcementPlanList.Where(c => criteria(new MapCoord((float)c.X, (float)c.Y))).ToList();
                if( coords.Count > 0 )
                {
                    int randomIndex = FluffyRandGen.Next(coords.Count);
                    mapCoord = new MapCoord((float)coords[randomIndex].X, (float)coords[randomIndex].Y);
                    return true;
                }
            }

            mapCoord = default(MapCoord);
            return false;
        }

        /// <summary>
        /// Scores every in-limit hex by the visible enemies within one hex of it. Each such piece
        /// adds 1, plus 1 if vulnerable to artillery and 1 if its base move cost is at least 3, so
        /// a vulnerable gun with move cost 3 adds 3. Three random flags, drawn once per call,
        /// decide whether hexes near friendly pieces are zeroed, whether only guns and squads
        /// count, and whether the pick scatters.
        /// </summary>
        public MapCoord? PickArtilleryStrike(Context context)
        {
            IEnumerable<Piece> targetPiecesAvailable = context.PieceManager.GetEnemyPieces(Player.TeamName).Where(x => !x.Hider.Hidden);
            int maxAffectsSoFar = 0;
            MapCoord? bestPoint = null;
            bool pickHexesWithNoEnemyProximity = RandGen.Next(100) < 70;
            bool FoxHoleEnterOnly = RandGen.Next(100) < 70;
            bool BigGun = RandGen.Next(100) < 60;
            foreach (MapCoord coord in context.HexMap.GetAllCoordsInIndex().Where(x => context.HexMap.IsWithinMapLimits(x)))
            {
                int howManyAreAffected = 0;
                foreach (Piece pc in targetPiecesAvailable)
                {
                    if( FoxHoleEnterOnly && !pc.IsGun && !pc.IsSquad )
                    {
                        continue;
                    }

                    if (MapCoord.Dist(coord, pc.MapPos) <= 1 )
                    {
                        howManyAreAffected++;
                        
                        if (pc.Attacker.IsVulnerableToArtillery())
                        {
                            howManyAreAffected++;
                        }

                        if (pc.Mover.GetBaseMoveCost() >= 3)
                        {
                            howManyAreAffected++;
                        }
                    }
                }

                // Any friendly piece within one hex wipes that hex's score to zero.
                if( pickHexesWithNoEnemyProximity )
                {
                    foreach (Piece pc in context.PieceManager.GetPiecesOnTeam(Player.TeamName))
                    {
                        if (MapCoord.Dist(coord, pc.MapPos) <= 1)
                        {
                            howManyAreAffected = 0;
                        }
                    }
                }

                // Only positive counts can beat the running maximum, so in practice a hex is
                // chosen only if it is absent from InvalidHexes; equal scores keep the earlier
                // hex.
                if (howManyAreAffected <= 0 || !context.GameScene.LineOfSight.InvalidHexes.Contains(coord))
                {
                    if (howManyAreAffected > maxAffectsSoFar)
                    {
                        maxAffectsSoFar = howManyAreAffected;
                        bestPoint = coord;
                    }
                }
            }

            if (bestPoint.HasValue && !bestPoint.Value.IsClear())
            {
                if (BigGun)
                {
                    IEnumerable<MapCoord> invalidHexes = context.HexMap.GetAllCoordsInIndex();
                    IEnumerable<MapCoord> validHexes = invalidHexes.Except(context.GameScene.LineOfSight.InvalidHexes);
                    // Scatter takes a random number of one-hex steps, and each step is kept only
                    // if it lands inside the map limits and outside InvalidHexes.
                    int numSquares = RandGen.Next(5);
                    for (int i = 0; i < numSquares; i++)
                    {
                        MapCoord coord = HexDir.GetRandomDirCoord();
                        if (context.HexMap.IsWithinMapLimits(bestPoint.Value + coord) && validHexes.Contains(bestPoint.Value + coord))
                        {
                            bestPoint += coord;
                        }
                    }
                }
            }

            // Fallback picks any indexed hex not in InvalidHexes; unlike the scoring loop, this
            // does not check the map limits.
            if ((!(bestPoint.HasValue)) || (bestPoint.Value.IsClear()))
            {
                var invalidHexes = context.HexMap.GetAllCoordsInIndex();
                var validHexes = invalidHexes.Except(context.GameScene.LineOfSight.InvalidHexes);
                if (validHexes.Any())
                {
                    bestPoint = validHexes.GetSingleRandom(RandGen.GetRandom());
                }
            }
            return bestPoint;
        }

        /// <summary>
        /// Scores hexes by friendly pieces within one hex. On a random draw, hexes near visible
        /// enemies are zeroed. It uses the same selection rule and random fallback as
        /// PickArtilleryStrike, without the scatter.
        /// </summary>
        public MapCoord? PickArtilleryStrikeSmoking(Context context)
        {
            IEnumerable<Piece> pieces = context.PieceManager.GetPiecesOnTeam(Player.TeamName);
            int maxAffectsSoFar = 0;
            MapCoord? bestPoint = null;
            bool pickHexesWithNoEnemyProximity = RandGen.Next(100) < 70;
            foreach (MapCoord coord in context.HexMap.GetAllCoordsInIndex().Where(x => context.HexMap.IsWithinMapLimits(x)))
            {

                int howManyAreAffected = 0;
                foreach (Piece pc in pieces)
                {
                    if (MapCoord.Dist(coord, pc.MapPos) <= 1)
                    {
                        howManyAreAffected++;
                    }
                }
                if (pickHexesWithNoEnemyProximity)
                {
                    foreach (Piece pc in context.PieceManager.GetEnemyPieces(Player.TeamName).Where(x => !x.Hider.Hidden))
                    {
                        if (MapCoord.Dist(coord, pc.MapPos) <= 1)
                        {
                            howManyAreAffected = 0;
                        }
                    }
                }

                if (howManyAreAffected <= 0 || !context.GameScene.LineOfSight.InvalidHexes.Contains(coord))
                {
                    if (howManyAreAffected > maxAffectsSoFar)
                    {
                        maxAffectsSoFar = howManyAreAffected;
                        bestPoint = coord;
                    }
                }
            }
            if ((!(bestPoint.HasValue)) || (bestPoint.Value.IsClear()))
            {
                var invalidHexes = context.HexMap.GetAllCoordsInIndex();
                var validHexes = invalidHexes.Except(context.GameScene.LineOfSight.InvalidHexes);
                if (validHexes.Any())
                {
                    bestPoint = validHexes.GetSingleRandom(RandGen.GetRandom());
                }
            }
            return bestPoint;
        }

        /// <summary>
        /// Pivots only when the piece is done moving or an enemy is exactly one hex away. When the
        /// pivot script reports success, NextPlayer is queued and the AI list is executed at once.
        /// </summary>
        public void EndingTurnPivot(Context context, Piece piece)
        {
            if (piece.Mover.IsDoneMoving() || PieceInfo.DistToClosestEnemy(piece, context.PieceManager, context.GameScene.PlayerManager) == 1)
            {
                if (Scripts.ScriptBase.PivotTowardThreateningEnemy(piece))
                {
                    ICommand.AddAi(new NextPlayer_Command());
                    ICommand.ExecuteAIList();
                }
            }
        }

        private CohPlayerScores ScoreRestOfGameNow()
        {
            // Starts from a copy of the scenario scores and adds every remaining turn, the current
            // one and the last included; past the final turn, no turns are added.
            var scoring = new CohPlayerScores(Context.GameScene.Scenario.CohPlayerScores);
            for (int turn = Context.TurnNumber; turn <= Context.GameScene.Scenario.GameLengthInTurns; turn++)
            {
                scoring.ScoreTurn(turn, Context.GameScene.Scenario.VictoryData, Context.GameScene.PlayerManager, Context.PieceManager);
            }
            return scoring;
        }

        /// <summary>
        /// Counts pieces with more APs than their attack cost as done and all others as not done.
        /// Returns true when not-done pieces outnumber twice the done ones: 7 against 3 gives 7
        /// &gt; 6, which is true. An empty team gives 0 &gt; 0, which is false.
        /// </summary>
        private bool IsTeamMostlyDone(TeamName team)
        {
            int done = 0,
                notdone = 0;
            foreach (Piece piece in Context.PieceManager.GetPiecesOnTeam(team))
            {
                if (piece.Mover.GetAPs() > piece.Attacker.GetAttackCost())
                {
                    done++;
                }
                else
                {
                    notdone++;
                }
            }
            return notdone > 2*done;
        }

        private bool CanAnyPiecesWithMovesSeeEnemies()
        {
            // Filters only on remaining APs, not on owner or team, so every piece that still has
            // APs is checked.
            foreach (Piece piece in Context.PieceManager.GetPieces(x => x.Mover.GetAPs() > 0))
            {
                if (Scripts.ScriptBase.CanSeeEnemies(piece))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
