/*
 * Narrows the base class's support hexes to hexes with cover. It takes each neighbour of a
 * friendly piece that has finished moving and keeps it only if three things hold: it is as far
 * from the enemy as that moved piece, its tile's defense modifier is above zero, and this piece
 * can enter it.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class SupportMovedUnitMovingToCoveredHex_Script : SupportMovedUnit_Script
    {
        protected override IEnumerable<MapCoord> GetSupportList(IEnumerable<MapCoord> ourMovedList, Piece piece)
        {
            var nbrList = ourMovedList.SelectMany(mv => Context.HexMap.GetNeighborList(mv, 1),
                (mv, nbr) => new {mv, nbr}
                );
            var toProtectList = nbrList.Where(
                a => GetDistToEnemyOfTeam(a.nbr, piece.TeamName, Context.PieceManager) ==
                     GetDistToEnemyOfTeam(a.mv, piece.TeamName, Context.PieceManager)
                     && Context.HexMap.GetTile(a.nbr).DefenseModf(Context.HexMap) > 0
                );
            // A tile whose move cost is InfiniteCost or more is treated as one this piece cannot
            // enter.
            var movable = toProtectList.Where(a => Context.HexMap.GetTile(a.nbr).GetMoveCost(piece) < CohConstants.InfiniteCost);
            var supportList = movable.Select(a => a.nbr);
            return supportList;
        }
    }
}
