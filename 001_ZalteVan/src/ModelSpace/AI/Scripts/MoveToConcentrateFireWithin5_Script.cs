/*
 * When no cover-and-target check passes, sends the piece toward a hex that can see the enemy most
 * visible to its own side. Friendly and enemy coordinates are gathered first. Each enemy is scored
 * by how many friendly coordinates can see it. Hexes near the piece that can see the top enemy are
 * then kept as candidates. The best candidate is picked, and MoveTowardBest moves the piece.
 */
namespace ZalteVan.ModelSpace.AI.Scripts {
    using System.Linq;
    using ModelSpace.Map.Coordinates;
    using DORVADEX;

    public class MoveToConcentrateFireWithin5_Script : ScriptBase {
        private const int ConcentrationDistance = 5;

        public override void Execute(ZalteVan.ModelSpace.Pieces.Piece piece, ref bool isDone, ref bool happyHere) {
            // A piece that already has cover and a good target stays put.
            if(HasCover(piece) && HasGoodTarget(piece)) return;
            var friendlyList = GetOurPieceCoordList(piece, Context.PieceManager);
            var enemyList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
            var avoidCoords = GetAbsoluteAvoidList(piece);
            // Each enemy is scored by the number of friendly coordinates with line of sight to it;
            // for example, an enemy seen from 3 friendly hexes scores 3.
            var mostSeenToList = enemyList.Select(e => new {e,
                seen = friendlyList.Sum(
                    x => Context.GameScene.LineOfSight.CanSee(Context, x, e) ? 1 : 0)})
                .Select(a => new {Coord = a.e, Count = a.seen});
            // The strict greater-than test means an earlier enemy keeps the lead on a tie.
            var mostSeenEnemy = mostSeenToList
                .SafeAggregate((agg, x) => x.Count > agg.Count ? x : agg);
            // No enemy was scored, so there is nothing to concentrate on.
            if (mostSeenEnemy == null) return;

            // A hex exactly 5 away still counts. The avoid list is removed last, after the range
            // and sight filters.
            var candidates = Context.HexMap.GetAllCoordsInIndex()
                .Where(hex => MapCoord.Dist(piece.MapPos, hex) <= ConcentrationDistance)
                .Where(hex => Context.GameScene.LineOfSight.CanSee(Context, hex, mostSeenEnemy.Coord))
                .Except(avoidCoords);
            FindClosestCoordToPiece(candidates, piece);
            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove() {
            return true;
        }
    }
}
