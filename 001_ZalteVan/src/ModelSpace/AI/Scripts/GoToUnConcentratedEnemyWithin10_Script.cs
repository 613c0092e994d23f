/*
 * Moves a piece toward the visible enemy within 10 hexes that is least crowded by other enemies,
 * unless the piece already has cover and a good target. Crowding is the sum of 1/(1+distance) to
 * every enemy, so a lower count means more isolated.
 */
using System.Linq;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using TrianglePipeline;
using ZalteVan.ModelSpace.Command;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class GoToUnconcentratedEnemyWithin10_Script : MoveTowardNearestEnemy_Script
    {
        private const int DistCriteria = 10;

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
                return;

            // Each enemy also counts itself at distance 0, adding 1; e.g. two others at distances
            // 1 and 3 add 0.5 and 0.25, giving 1.75.
            var countMap = 
            from  enemy in Context.PieceManager.GetEnemyPieces( piece.TeamName)
            where MapCoord.Dist(piece.MapPos, enemy.MapPos) < DistCriteria && enemy.Hider.Hidden == false
                select new
                {
                    enemy = enemy,
                    count = (from n in Context.PieceManager.GetEnemyPieces(piece.TeamName)
                             select 1 / (1.0f + (MapCoord.Dist(enemy.MapPos, n.MapPos)))).Sum()
                   
                };

            // A later entry replaces the kept one only when strictly lower, so ties keep the
            // earliest enemy.
            var leastConcCount = countMap.Select(a => new { Coord = a.enemy.MapPos, Count = a.count })
                .SafeAggregate((agg, next) => next.Count < agg.Count ? next : agg);
                             
            BestCoord.Clear();
            // With no candidate enemy, BestCoord becomes a default MapCoord.
            BestCoord = leastConcCount == null ? new MapCoord() : leastConcCount.Coord;
            MoveTowardBest(piece, ref isDone);

        }
    }
}
