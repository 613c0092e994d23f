/*
 * Base class for AI scripts that pick an action for one piece and queue it with ICommand.AddAi.
 * Every script shares one static Context, which InitializeContext must set before any helper here
 * runs. Each instance also keeps its own BestCoord and BestDist: FindClosestCoordToPiece or
 * FindFarthestCoordFromPiece fills them, and MoveTowardBest reads them. Most helpers are lazy LINQ
 * queries over PieceManager and HexMap that return coordinates or pieces. The movement helpers run
 * A* around a list of hexes to avoid and queue one step or a pivot, and the pivot helpers turn a
 * piece toward the most threatening or nearest enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.DORVADEX;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.ModelSpace.Conflict_of_Heroes;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class ScriptBase : ZalteVan.ModelSpace.AI.Scripts.IScript
    {
        public double Priority { get; set; }
        public double GetPriority() { return Priority; }
        public virtual bool IsMove() { return false; }
        /// <summary>
        /// Public field returned unchanged by GetCategory.
        /// </summary>
        public ActionCategory Category;

        public ActionCategory GetCategory() { return this.Category; }
        /// <summary>
        /// The default does nothing and leaves isDone and happyHere as the caller passed them.
        /// IsMove likewise defaults to false.
        /// </summary>
        public virtual void Execute(Piece piece, ref bool isDone, ref bool happyHere) { }
        /// <summary>
        /// Static, so every ScriptBase instance reads the same game state. It stays null until
        /// InitializeContext is called.
        /// </summary>
        protected static Context Context { get { return m_Context; } set { m_Context = value; } }

        /// <summary>
        /// Target picked by the Find helpers. They clear it first, so when no candidate hex
        /// qualifies it stays clear and MoveTowardBest does nothing. BestDist is only written when
        /// a candidate exists, so it can hold the value from an earlier call.
        /// </summary>
        protected MapCoord BestCoord;
        protected float BestDist;

        private static Context m_Context;

        /// <summary>
        /// Replaces the context for all scripts at once.
        /// </summary>
        public static void InitializeContext(Context context)
        {
            Context = context;
        }
        protected static IEnumerable<MapCoord> GetDefensiveTerrainList(IHexMap map)
        {
            // Keeps each indexed coordinate whose own tile has a positive DefenseModf. Evaluation
            // waits until the caller enumerates the result.
            return map.GetAllCoordsInIndex().Where (co => map.GetTile(co).DefenseModf(map) > 0);
        }
        protected static IEnumerable<MapCoord> GetAbsoluteAvoidList(Piece piece)
        {
            // Flattens each property hex into pairs of tile and property, then keeps the hex's
            // coordinate when AIShouldAvoid is true for that pair. A hex with several matching
            // tiles appears more than once. MoveToward repeats the same query inline.
            return (from c in Context.HexMap.PropertyCoordList
                    from tile in Context.HexMap.GetProp(c).ToIMapTilesAndOneProperty()
                    select new {c, tile }
                    ).Where(a => a.tile.MapTile.AIShouldAvoid(piece, a.tile.OneProperty))
                    .Select(a => a.c);
        }

        protected static IEnumerable<Piece> GetVisibleEnemyPieceList(TeamName team)
        {
            // Visible means Hider.Hidden is false. No line-of-sight check is made.
            return Context.PieceManager.GetEnemyPieces(team).Where(p => ! p.Hider.Hidden);
        }
        protected static IEnumerable<MapCoord> GetEnemyCoordList(PieceManager pieceManager, TeamName teamName)
        {
            return pieceManager.GetEnemyPieces(teamName).Select(pc => pc.MapPos);
        }
        protected static IEnumerable<MapCoord> GetNonHiddenEnemyCoordList(PieceManager pieceManager, TeamName teamName)
        {
            return pieceManager.GetEnemyPieces(teamName)
                .Where(pc => !pc.Hider.Hidden)
                .Select(pc => pc.MapPos);
        }

        public static IEnumerable<MapCoord> GetCloseCombatCoordList(PieceManager pieceManager, TeamName teamName)
        {
            // Hexes that hold both an enemy piece and one of ours. Intersect yields each such
            // coordinate once.
            return GetEnemyCoordList(pieceManager, teamName).Intersect(GetOurPieceCoordList(teamName, pieceManager));
        }

        public static IEnumerable<Piece> GetOurPiecesAdjacentToEnemies(PieceManager pieceManager, PlayerName playerName)
        {
            // Keeps the player's pieces whose nearest enemy is exactly 1 away, hidden enemies
            // included. With no enemies the distance is InfiniteDist, so no piece matches.
            return pieceManager.GetPiecesOfPlayer(playerName)
                               .Where(our => GetDistToEnemyOfTeam(our.MapPos, our.TeamName, pieceManager) == 1);
        }

        protected static IEnumerable<MapCoord> GetEnemyInfantryCoordList(PieceManager pieceManager, TeamName teamName)
        {
            return pieceManager.GetEnemyPieces(teamName).Where(x => !x.IsVehicle).Select(pc => pc.MapPos);
        }
        protected IEnumerable<MapCoord> GetEnemyVehicleCoordList(PieceManager pieceManager, TeamName teamName)
        {
            return pieceManager.GetEnemyPieces(teamName).Where(x => x.IsVehicle).Select(pc => pc.MapPos);
        }
        protected static IEnumerable<MapCoord> GetEnemyGunCoordList(PieceManager pieceManager, TeamName teamName)
        {
            return pieceManager.GetEnemyPieces(teamName).Where(x => x.IsGun).Select(pc => pc.MapPos);
        }

        protected IEnumerable<MapCoord> GetPieceCoordList(PieceManager pieceManager)
        {
            return pieceManager.PieceList.Select(pc => pc.MapPos);
        }
        protected static IEnumerable<MapCoord> GetPieceCoordListExcept(PieceManager pieceManager, Piece piece)
        {
            // Every piece's position except the given piece, so a hex shared with another piece is
            // still listed.
            return pieceManager.PieceList.Where(pc => pc != piece).Select(pc => pc.MapPos);
        }
        protected static IEnumerable<MapCoord> GetOurPieceCoordList(Piece piece, PieceManager pieceManager)
        {
            return pieceManager.GetPiecesOnTeam(piece.TeamName).Select(pc => pc.MapPos);
        }
        protected static IEnumerable<MapCoord> GetOurPieceCoordList(TeamName teamName, PieceManager pieceManager)
        {
            return pieceManager.GetPiecesOnTeam(teamName).Select(pc => pc.MapPos);
        }
        protected static IEnumerable<MapCoord> GetOurNonVehicleCoordList(TeamName teamName, PieceManager pieceManager)
        {
            return pieceManager.GetPiecesOnTeam(teamName).Where(pc => ! pc.IsVehicle).Select(pc => pc.MapPos);
        }
        protected static IEnumerable<MapCoord> GetOurVehicleCoordList(TeamName teamName, PieceManager pieceManager)
        {
            return pieceManager.GetPiecesOnTeam(teamName).Where(pc => pc.IsVehicle).Select(pc => pc.MapPos);
        }
        public static float GetPieceDistToEnemy(Piece piece, PieceManager pieceManager)
        {
            // Min on an empty float sequence throws, so the empty case returns InfiniteDist first.
            // Hidden enemies count here; the next method skips them.
            IEnumerable<MapCoord> enemyCoords = GetEnemyCoordList(pieceManager, piece.TeamName);
            if (enemyCoords.Count() == 0)
                return CohConstants.InfiniteDist;

            return enemyCoords.Select(co => MapCoord.Dist(co, piece.MapPos)).Min();
        }
        public static float GetPieceDistToNonHiddenEnemy(Piece piece, PieceManager pieceManager)
        {
            IEnumerable<MapCoord> enemyCoords = GetNonHiddenEnemyCoordList(pieceManager, piece.TeamName);
            if (enemyCoords.Count() == 0)
                return CohConstants.InfiniteDist;

            return enemyCoords.Select(co => MapCoord.Dist(co, piece.MapPos)).Min();
        }
        /// <summary>
        /// Same nearest-enemy search as above, but measured from an arbitrary hex for a given team.
        /// </summary>
        protected static float GetDistToEnemyOfTeam(MapCoord here, TeamName teamName, PieceManager pieceManager)
        {
            IEnumerable<MapCoord> enemyCoords = GetEnemyCoordList(pieceManager, teamName);
            if (enemyCoords.Count() == 0)
                return CohConstants.InfiniteDist;

            return enemyCoords.Select(co => MapCoord.Dist(here, co)).Min();
        }

        protected static IEnumerable<MapCoord> GetDefensiveStructureList(IHexMap map)
        {
            return map.PropertyCoordList.Where(coord => map.GetProp(coord).HasDefensiveStructure());
        }
        protected static IEnumerable<MapCoord> GetVictoryHexList(Scenario scenario)
        {
            // Only hexes whose GetValueOnOrAfterTurn for the current Context.TurnNumber is
            // positive are kept. The next two methods ask the same per team and per enemy of the
            // team.
            return scenario.VictoryData.HexList.Where(vh => vh.GetValueOnOrAfterTurn(Context.TurnNumber) > 0).Select(vh => vh.Coord);
        }
        protected static IEnumerable<MapCoord> GetOurVictoryHexList(Piece piece, Scenario scenario)
        {
            return scenario.VictoryData.HexList.Where(vh => vh.GetValueOnOrAfterTurn(piece.TeamName, Context.TurnNumber) > 0).Select(vh => vh.Coord);
        }
        protected IEnumerable<MapCoord> GetEnemyVictoryHexList(Piece piece, Scenario scenario)
        {
            return scenario.VictoryData.HexList.Where(vh => vh.GetValueOnOrAfterTurnToEnemy(piece.TeamName, Context.TurnNumber) > 0).Select(vh => vh.Coord);
        }
        protected IEnumerable<MapCoord> GetEnemiesVisibleFromHex(TeamName teamName, MapCoord hex)
        {
            // Includes hidden enemies: only line of sight from the hex decides.
            return GetEnemyCoordList(Context.PieceManager, teamName).Where(e => Context.GameScene.LineOfSight.CanSee(Context, hex, e));
        }
        protected static IEnumerable<Piece> GetEnemyPiecesVisibleFromHex(TeamName teamName, MapCoord hex, PieceManager pieceManager)
        {
            return pieceManager.GetEnemyPieces(teamName).Where(pc => Context.GameScene.LineOfSight.CanSee(Context, hex, pc.MapPos));
        }

        protected internal static bool CanSeeEnemies(Piece piece)
        {
            // True as soon as one enemy, hidden or not, is in line of sight from the piece's hex.
            return Context.PieceManager.GetEnemyPieces(piece.TeamName).Any(pc => Context.GameScene.LineOfSight.CanSee(Context, piece.MapPos, pc.MapPos));
        }
        protected void CalcLocalPower(MapCoord center, int dist, TeamName teamName, ref double teamPower, ref double enemyPower)
        {
            // Adds to the ref totals rather than assigning them, so callers must initialize them
            // and can sum several calls. The radius is inclusive: a dist of 0 counts only the
            // center hex.
            teamPower += Context.PieceManager.GetPiecesOnTeam(teamName).Where(x => MapCoord.Dist(center, x.MapPos) <= dist).Sum(pc => pc.Attacker.CalcPower());
            enemyPower += Context.PieceManager.GetEnemyPieces(teamName).Where(x => MapCoord.Dist(center, x.MapPos) <= dist).Sum(pc => pc.Attacker.CalcPower());
        }
        protected static bool HasGoodTarget(Piece piece)
        {
            // The checks run in order, so a CohPiece with FireCost 2 gets threshold 10 even if it
            // is a gun. Guns and mortars get 11, and everything else gets 9. A higher threshold
            // accepts targets that need a higher roll.
            if ((piece is CohPiece) && (piece as CohPiece).FireCost <= 2)
                return HasGoodTarget(piece, 10);
            if (piece.IsGun || piece.IsMortar)
                return HasGoodTarget(piece, 11);
            return HasGoodTarget(piece, 9);
        }
        protected static bool HasGoodTarget(Piece piece, int hitThreshold)
        {
            int bestHitRollNeeded;
            Piece bestTargetFound;
            // False when no target is permitted at all, because bestHitRollNeeded then stays at
            // the 9999 sentinel.
            return GetTargetInfo(piece, out bestHitRollNeeded, out bestTargetFound) && bestHitRollNeeded <= hitThreshold;
        }
        protected static bool HasCover(Piece piece)
        {
            // Sums DefenseModf over every tile at the hex, so a negative modifier can cancel a
            // positive one and leave no cover.
            return Context.HexMap.GetIMapTiles(piece.MapPos).Sum(t => t.DefenseModf(Context.HexMap)) > 0;
        }
        /// <summary>
        /// The score is tNeeded minus threat, and lower is better. For example, a target needing 8
        /// with threat 2 scores 6 and beats one needing 9 with threat 1, which scores 8. CanDo is
        /// only checked for a target that would beat the current best, so a better target the
        /// command refuses leaves the best unchanged. On a tie the first target found is kept.
        /// </summary>
        protected static bool GetTargetInfo(Piece piece, out int bestHitRollNeeded, out Piece bestTargetFound)
        {
            IEnumerable<Piece> enemies = Context.PieceManager.GetEnemyPieces(piece.TeamName);
            Piece bestTarget = null;
            int bestNeeded = 9999;
            foreach (Piece pc in enemies)
            {
                bool bLOS; int threat; int tNeeded;
                piece.Attacker.GetAttackStats(Context, pc, 0, out bLOS, out threat, out tNeeded, true);
                if (tNeeded - threat < bestNeeded)
                {
                    // Now that we've found the best physical target, see whether it's
                    // permissible by modal range.
                    AttackLocation_Command cmd = new AttackLocation_Command(piece, pc.MapPos);
                    if (cmd.CanDo())
                    {
                        bestNeeded = tNeeded - threat;
                        bestTarget = pc;
                    }
                }
            }
            bestTargetFound = bestTarget;
            bestHitRollNeeded = bestNeeded;
            return bestTarget != null;
        }
        protected void FindClosestCoordToPiece(IEnumerable<MapCoord> list, Piece piece)
        {
            // Cleared before filtering so that an empty candidate list leaves BestCoord clear.
            this.BestCoord.Clear();
            IEnumerable<MapCoord> absoluteAvoidList = GetAbsoluteAvoidList(piece);
            // Drops impassable hexes (move cost not below InfiniteCost) and absolute-avoid hexes.
            // Except also removes duplicates from the list.
            IEnumerable<MapCoord> finalList = list.Where(x => Context.HexMap.GetTile(x).GetMoveCost(piece) < CohConstants.InfiniteCost).Except(absoluteAvoidList);
            if (finalList.Count() == 0)
                return;
            // The score is distance plus 1 when the hex is outside the forward arc. So a hex 3
            // away behind the piece scores 4 and ties a hex 4 away in front. First then returns
            // the earliest tying hex in list order; it matches because it recomputes the same
            // float expression.
            this.BestDist = finalList.Min(x => MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1));
            this.BestCoord = finalList.First(x => MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1) == this.BestDist);
        }
        protected void FindFarthestCoordFromPiece(IEnumerable<MapCoord> list, Piece piece)
        {
            this.BestCoord.Clear();

            IEnumerable<MapCoord> finalList = list.Where(x => Context.HexMap.GetTile(x).GetMoveCost(piece) < CohConstants.InfiniteCost);
            if (finalList.Count() == 0)
                return;
            // Uses the same score but takes the maximum, so a hex outside the forward arc gains 1.
            // Only impassable hexes are filtered out here.
            this.BestDist = finalList.Max(x => MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1));
            this.BestCoord = finalList.First(x => MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1) == this.BestDist);
        }
        protected virtual void MoveTowardBest(Piece piece, ref bool isDone)
        {
            // isDone is set only when a target exists, the piece is not already on it, and
            // MoveToward queued a command. Otherwise isDone is left as it was.
            if (this.BestCoord != piece.MapPos && !this.BestCoord.IsClear() && MoveToward(piece, BestCoord))
            {
                isDone = true;
            }
        }
        /// <summary>
        /// Same as MoveTowardBest, but friendly pieces are not treated as obstacles.
        /// </summary>
        protected virtual void MoveTowardBestThroughFriendlies(Piece piece, ref bool isDone)
        {
            if (this.BestCoord != piece.MapPos && !this.BestCoord.IsClear() && MoveTowardThroughFriendlies(piece, BestCoord))
            {
                isDone = true;
            }
        }
        protected bool MoveToward(Piece piece, MapCoord dest)
        {
            // Vehicles route around friendly vehicles, and other pieces around friendly
            // non-vehicles. Enemies are avoided only by a CohPiece with a negative CCModf.
            bool avoidVehicleFriendlies = piece.IsVehicle;
            bool avoidNonVehicleFriendlies = !   piece.IsVehicle;
            bool avoidEnemies = false;
            if (piece is CohPiece)
                avoidEnemies = (piece as CohPiece).CCModf < 0;
            return MoveToward(piece, dest, avoidVehicleFriendlies, avoidNonVehicleFriendlies, avoidEnemies, false);
        }
        protected bool MoveTowardThroughFriendlies (Piece piece, MapCoord dest)
        {
            bool avoidVehicleFriendlies = false;
            bool avoidNonVehicleFriendlies = false;
            bool avoidEnemies = false;
            if (piece is CohPiece)
                avoidEnemies = (piece as CohPiece).CCModf < 0;
            return MoveToward(piece, dest, avoidVehicleFriendlies, avoidNonVehicleFriendlies, avoidEnemies, false);
        }
        /// <summary>
        /// Queues at most one command per call: a single step, a pivot toward a threat, or a pivot
        /// toward dest. Friendly and enemy hexes are never put on the avoid list when they equal
        /// dest, so the path can still end there. Hazard hexes from the property query are added
        /// even if one is dest.
        /// </summary>
        protected bool MoveToward(Piece piece, MapCoord dest, bool avoidVehicleFriendlies, bool avoidNonVehicleFriendlies, bool avoidEnemies, bool neverCautiously)
        {
            List<MapCoord> avoidList = new List<MapCoord>();

            if ((avoidVehicleFriendlies) || (avoidNonVehicleFriendlies) || (avoidEnemies))
            {
                if (avoidVehicleFriendlies)
                {
                    IEnumerable<MapCoord> ourCoords = GetOurVehicleCoordList(piece.TeamName, Context.PieceManager);
                    avoidList.AddRange(ourCoords.Where(x => x != dest));
                }
                if (avoidNonVehicleFriendlies)
                {
                    IEnumerable<MapCoord> ourCoords = GetOurNonVehicleCoordList(piece.TeamName, Context.PieceManager);
                    avoidList.AddRange(ourCoords.Where(x => x != dest));
                }
                if (avoidEnemies)
                {
                    IEnumerable<MapCoord> enemyCoords = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
                    avoidList.AddRange(enemyCoords.Where(x => x != dest));
                }
            }
            avoidList.AddRange((from c in Context.HexMap.PropertyCoordList
                               from tile in Context.HexMap.GetProp(c).ToIMapTilesAndOneProperty()
                               select new { c, tile }
                    ).Where(a => a.tile.MapTile.AIShouldAvoid(piece, a.tile.OneProperty))
                    .Select(a => a.c));
            AStarCalculator astar = new AStarCalculator(Context.HexMap);
            List<MapCoord> path = astar.AStar(piece, piece.MapPos, dest, avoidList);

            // path[1] is taken as the next step after the start hex, so a null path or one of a
            // single hex falls through to the pivot branches.
            if ((path != null) && (path.Count > 1))
            {
                MapCoord retreat = path[1];
                Directions dir = HexDir.CalcDir(piece.MapPos, retreat);
                bool cautious = false;
                // Cautious movement depends on enemies visible from the destination, not from the
                // current hex, and applies only when the option is on and neverCautiously is
                // false.
                if ((! neverCautiously) && OptionManager.Instance.CautiousMovementRule)
                {
                    IEnumerable<Piece> enemies = GetEnemyPiecesVisibleFromHex(piece.TeamName, dest, Context.PieceManager);
                    if (enemies.Any())
                        cautious = true;
                }
                var cmd = new MovePiece_Command(piece, retreat, dir, cautious, false);
                if (cmd.CanDo())
                {
                    // Marks the step that reaches dest as the AI's final move.
                    if (retreat == dest)
                        cmd.IsAIFinalMove = true;
                    ICommand.AddAi(cmd);
                    // After the move, the piece pivots toward a threat when it has at most one
                    // bonus move left or has arrived. dir is passed as the facing the piece will
                    // have once the queued move is done.
                    if ((piece is CohPiece) && 
                        ((piece as CohPiece).Mover.BonusMovesRemaining() <= 1 || 
                         retreat == dest))
                    {
                        PivotTowardThreateningEnemy (piece, dir);
                    }
                    return true;
                }
            }
            else if (ScriptBase.PivotTowardThreateningEnemy(piece))
            {
                // With no usable path, a queued pivot toward a threat is followed by a
                // NextPlayer_Command.
                ICommand.AddAi(new NextPlayer_Command());
                return true;
            }
            else
            {
                // Failing that, the piece turns to face dest when it is not already facing it.
                Directions dir = HexDir.CalcDir(piece.MapPos, dest);
                if ((int)dir != piece.Face)
                {
                    ICommand cmd = new PivotPieceAsAction_Command(piece, dir);
                    if (cmd.CanDo())
                    {
                        ICommand.AddAi(cmd);
                        return true;
                    }
                }
            }
            // Also reached when a path existed but the move command's CanDo failed; no pivot is
            // tried then.
            return false;
        }
        public static bool PivotTowardThreateningEnemy(Piece piece)
        {
            return PivotTowardThreateningEnemy(piece, null);
        }

        /// <summary>
        /// useDir lets a caller give the facing a pending move will leave. StartFaceOverride passes
        /// that facing to the pivot command, so the turn is judged from there and not from the
        /// current Face.
        /// </summary>
        public static bool PivotTowardThreateningEnemy(Piece piece, Directions? useDir)
        {
            // Default to facing they way we're facing unless a target dir is given.
            int realFace = useDir.HasValue ? (int)useDir.Value : piece.Face;

            IEnumerable<Piece> enemies = ScriptBase.GetEnemyPiecesVisibleFromHex(piece.TeamName, piece.MapPos, Context.PieceManager);
            // No pivot while an enemy with positive power shares the piece's hex.
            if (Context.PieceManager.GetEnemyPieces (piece.TeamName).Any (x => x.MapPos == piece.MapPos && x.Attacker.CalcPower() > 0))
                return false;
            // Keeps whichever visible enemy has the higher CalcThreat. On a tie the earlier one
            // stays. The null check below handles the case where no enemy is chosen.
            Piece closestThreat = enemies.SafeAggregate((agg, next) => CalcThreat(piece, next) > CalcThreat(piece, agg) ? next : agg);
            if (closestThreat != null)
            {
                Directions dir = HexDir.CalcDir(piece.MapPos, closestThreat.MapPos);
                if ((int) dir != realFace)
                {
                    ICommand cmd = new PivotPiece_Command(piece, dir, "PivotTowardThreateningEnemy")
                    {
                        StartFaceOverride = realFace
                    };
                    if (cmd.CanDo())
                    {
                        ICommand.AddAi(cmd);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The score starts at the threat's power, plus 3 when it is adjacent (distance within 0.1
        /// of 1). It is halved beyond the piece's short range, and for distances under 15
        /// multiplied by 15/sqrt(dist+1). For example, power 4 at distance 1 inside short range
        /// gives 7 × 15/1.414 ≈ 74.2 before the AP factor. Power 6 at distance 3 with short range 2
        /// gives 3 × 15/2 = 22.5.
        /// </summary>
        static double CalcThreat(Piece piece, Piece threat)
        {
            float dist = MapCoord.Dist(piece.MapPos, threat.MapPos);
            double val = threat.Attacker.CalcPower() + (Math.Abs(dist - 1) < .1 ? 3 : 0);
            if (dist > piece.Attacker.ShortRange())
                val /= 2;
            if (dist < 15)
                val *= 15 / Math.Sqrt(dist + 1);
            val *= (threat.Mover.GetAPs () + 5) / 12;
            return val;
        }

        /// <summary>
        /// Ignores visibility, so hidden enemies can be returned. Ties keep the earlier piece.
        /// </summary>
        public static Piece GetClosestEnemy(Piece piece)
        {
            // guard against a bad state
            if (piece == null)
            {
                return null;
            }

            var items = Context.PieceManager.GetEnemyPieces(piece.TeamName);

            // guard against a bad state
            if (items == null)
            {
                return null;
            }

            Piece closestEnemy = items.SafeAggregate((agg, next)
                => MapCoord.Dist(piece.MapPos, next.MapPos) < MapCoord.Dist(piece.MapPos, agg.MapPos) ? next : agg);

            return closestEnemy;
        }

        /// <summary>
        /// Only enemies in line of sight from the piece's hex are considered, and the nearest one
        /// wins. A successful pivot also queues a NextPlayer_Command.
        /// </summary>
        public static bool PivotTowardNearestEnemy(Piece piece)
        {
            IEnumerable<Piece> enemies = ScriptBase.GetEnemyPiecesVisibleFromHex(piece.TeamName, piece.MapPos, Context.PieceManager);
            Piece closestEnemy = enemies.SafeAggregate((agg, next)
                => MapCoord.Dist (piece.MapPos, next.MapPos) < MapCoord.Dist (piece.MapPos, agg.MapPos) ? next : agg);
            if (closestEnemy != null)
            {
                Directions dir = HexDir.CalcDir(piece.MapPos, closestEnemy.MapPos);
                if ((int) dir != piece.Face)
                {
                    ICommand cmd = new PivotPiece_Command(piece, dir, "PivotTowardNearestEnemy");
                    if (cmd.CanDo())
                    {
                        ICommand.AddAi(cmd);
                        ICommand.AddAi(new NextPlayer_Command());
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// On success IsDone becomes true. When CanDo fails, nothing is queued and IsDone keeps its
        /// value.
        /// </summary>
        protected bool ExecuteCommandIfWeCan (ICommand command, Piece piece, ref bool IsDone)
        {
            if (command.CanDo())
            {
                ICommand.AddAi(command);
                IsDone = true;
                return true;
            }
            return false;
        }
    }  
}
