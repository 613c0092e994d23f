/*
 * AI step that keeps a piece in place when it already has cover and a good target, or when no
 * enemy can see its hex. Otherwise it gathers nearby hexes it can enter, drops those any enemy can
 * see and those on its avoid list, then picks the closest and moves toward it. The candidate query
 * is lazy: its map and line-of-sight checks run only when FindClosestCoordToPiece enumerates it.
 */
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    /// <summary>
    /// Moves the piece toward the closest nearby hex that no enemy can see.
    /// </summary>
    public class MoveToClosestHexThatCannotBeSeenByEnemies_Script : ScriptBase
    {
        const int NearbyRadius = 2;

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
                return;

            // The argument is ignored, so every U value is paired with the same five V values,
            // from V−2 to V+2.
            Func<int, IEnumerable<int>> squareRange = (x) => Enumerable.Range(
                (int)(piece.MapPos.V - NearbyRadius),
                2 * NearbyRadius + 1
            );

            // A 5×5 block from U−2 to U+2 by V−2 to V+2. For a piece at (5,5) that is U and V from
            // 3 to 7; the distance test then keeps only hexes within 2.
            var coordTuples = Enumerable.Range(
                (int)(piece.MapPos.U - NearbyRadius),
                2 * NearbyRadius + 1
            )
            .SelectMany(
                squareRange,
                (x, y) => new { x, y }
            )
            .Select((a) => new { Coord = new MapCoord(a.x, a.y) })
            .Where((a) =>
                    Context.HexMap.IsWithinMapLimits(a.Coord) &&
                    MapCoord.Dist(a.Coord, piece.MapPos) <= NearbyRadius &&
                    Context.HexMap.GetTile(a.Coord).GetMoveCost(piece) < CohConstants.InfiniteCost
            )
            .Select((a) => a.Coord);

            var enemyList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
            var avoidList = GetAbsoluteAvoidList(piece);

            var potential = coordTuples.Where((hex) => !enemyList.Any((x) => Context.GameScene.LineOfSight.CanSee(Context, x, hex)))
                .Except(avoidList);

            // If no enemy sees the current hex, the piece stays and isDone is left as it was.
            if (!enemyList.Any((x) => Context.GameScene.LineOfSight.CanSee(Context, x, piece.MapPos)))
                return;

            FindClosestCoordToPiece(potential, piece);
            
            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
