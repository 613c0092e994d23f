/*
 * Moves an AI piece toward a nearby reachable hex that no enemy can see but that sees a victory
 * hex, unless it already has cover and a good target or is unseen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.AI;
using ZalteVan.ModelSpace.Conflict_of_Heroes;




namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveToClosestHexThatCannotBeSeenByEnemiestThatCanSeeVicHex_Script : ScriptBase
    {
		private const int NearbyRadius = 6;
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
			if(HasCover(piece) && HasGoodTarget(piece))
			{
				return;
			}
			// Scans a 13×13 square around the piece (offsets −6 to +6), keeping in-map hexes
			// within hex distance 6 whose move cost for this piece is finite.
			var rangeRange = Enumerable.Range((int)(piece.MapPos.U - NearbyRadius), 2 * NearbyRadius + 1).SelectMany(x => Enumerable.Range((int)(piece.MapPos.V - NearbyRadius), 2 * NearbyRadius + 1),(x, y) => new { x, y })
				.Select(a => new { a, hex = new MapCoord((float)a.x, (float)a.y) })
				.Where(a => Context.HexMap.IsWithinMapLimits(a.hex) && MapCoord.Dist(a.hex, piece.MapPos) <= NearbyRadius && Context.HexMap.GetTile(a.hex).GetMoveCost(piece) < CohConstants.InfiniteCost).Select(a => a.hex);
			var enemyList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
			IEnumerable<MapCoord> list = GetAbsoluteAvoidList(piece);

			// Deferred LINQ: hexes hidden from all enemies that see at least one victory hex,
			// excluding the absolute-avoid list.
			var possibleVictoryHexes = rangeRange.Where(hex => !enemyList.Any(x => Context.GameScene.LineOfSight.CanSee(Context, x, hex))).Select(hex => new
				{
					hex,
					count = GetVictoryHexList(Context.GameScene.Scenario).Sum(x => Context.GameScene.LineOfSight.CanSee(Context, hex, x) ? 1 : 0)
				}

				).Where(a => a.count > 0).Select(a => a.hex).Except(list);
			// If no enemy sees the current hex, isDone stays unchanged and nothing moves.
			if (!enemyList.Any(x => Context.GameScene.LineOfSight.CanSee(Context, x, piece.MapPos)))
			{
				return;
			}
			FindClosestCoordToPiece(possibleVictoryHexes, piece);
			MoveTowardBest(piece, ref isDone);
		}


        public override bool IsMove() { return true; }      
    }
}
