/*
 * AI move script. It leaves the piece in place while it has cover and a good target. Otherwise it
 * picks the reachable hex within 6 that sees the most enemies and moves toward it. Candidates must
 * have finite move cost, must not be on the avoid list, and must not hold another piece. Seen
 * enemies are counted by line of sight from each candidate. BestCoord holds the chosen hex for
 * MoveTowardBest.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveToHexWithin10ThatCanSeeTheMostEnemies_Script : ScriptBase

    {
        /// <summary>
        /// Radius in hexes, measured by MapCoord.Dist.
        /// </summary>
        private const int NearbyRadius = 6;

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            // while near enemies, and have decent cover
            if (HasCover(piece) && HasGoodTarget(piece)) return;
            // Cleared first, so no earlier choice survives if no hex is chosen below.
            BestCoord.Clear();

            var avoidList = GetAbsoluteAvoidList(piece);
            IEnumerable<MapCoord> coords = Context.HexMap.GetAllCoordsInIndex();
            var allButAvoid = coords.Where(c => MapCoord.Dist(c, piece.MapPos) <= NearbyRadius && Context.HexMap.GetTile(c).GetMoveCost(piece) < CohConstants.InfiniteCost).Except(avoidList);
            var enemyList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
            // Positions of every piece except this one. Its own hex therefore stays a candidate,
            // so it can be chosen as best.
            var noPieceList = GetPieceCoordListExcept(Context.PieceManager, piece);
            var hexCoordList = from hex in allButAvoid.Except(noPieceList)
                select new {hex, totalSee = enemyList.Sum(x => Context.GameScene.LineOfSight.CanSee(Context, hex, x) ? 1 : 0)};

            var coordCounts = from stuff in hexCoordList select new CoordAndCount<MapCoord, int>(stuff.hex, stuff.totalSee);
            // Uses a strict greater-than, so on a tie the hex met first is kept.
            var maxCoordCount = coordCounts.SafeAggregate((agg, next) => next.Count > agg.Count ? next : agg);

            // A clear coordinate means no hex was chosen, and the piece does not move.
            if (maxCoordCount.Coord.IsClear())
                return;
            BestCoord = maxCoordCount.Coord;
            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
