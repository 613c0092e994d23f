/*
 * Moves an AI piece toward the nearest reachable hex within 5 that exactly one enemy can see,
 * unless the piece already has cover and a good target. Candidates are hexes within distance 5
 * whose move cost for the piece is below CohConstants.InfiniteCost, and each one gets a count of
 * enemy positions with line of sight to it. Only a count of 1 survives, so hexes seen by zero or
 * by two enemies drop out. Hexes from GetPieceCoordListExcept are then removed before
 * FindClosestCoordToPiece and MoveTowardBest run. The queries are lazy, so line of sight is
 * checked only when the final list is enumerated.
 */
using System.Linq;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveToClosestHexWithin5ThatCanOnlyBeSeenByOneEnemy_Script : ScriptBase
    {
        const int NearbyRadius = 5;

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
                return; 

            // Closest hex....
            var closeCoords = Context.HexMap.GetAllCoordsInIndex().Where(c => MapCoord.Dist(c, piece.MapPos) <= NearbyRadius && Context.HexMap.GetTile(c).GetMoveCost(piece) < CohConstants.InfiniteCost);

            // seeable
            var enemyList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);

            var seenList = closeCoords.Select(hex => new
                                                         {
                                                             hex,
                                                             totalSee = enemyList.Sum(
                                                                        x => Context.GameScene.LineOfSight.CanSee(Context, x, hex) ? 1 : 0)
                                                         });

            var botheredList = seenList.Where(a => a.totalSee == 1).Select(a => a.hex);

            var pc = GetPieceCoordListExcept(Context.PieceManager, piece);
            var closeUnBotheredList = botheredList.Except(pc);

            // well find closest from this!
            FindClosestCoordToPiece(closeUnBotheredList, piece);
            MoveTowardBest(piece, ref isDone);
        }
        public override bool IsMove()
        {
            return true;
        }
    }
}
