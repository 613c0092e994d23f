/*
 * Supplies the support script with the positions of squads on the piece's team that have finished
 * moving.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class SupportMovedInfantry_Script : SupportMovedUnit_Script

    {
        protected override IEnumerable<MapCoord> GetMovedList(Piece piece)
        {
            // Nothing here excludes the calling piece. The query runs each time the result is
            // enumerated.
            var pieces =
                from pc in Context.PieceManager.GetPiecesOnTeam(piece.TeamName)
                where pc.IsSquad && pc.Mover.IsDoneMoving()
                select pc;
            IEnumerable<MapCoord> coords = from piecesOnTeam in pieces select piecesOnTeam.MapPos;
            return coords;
        }
    }
}
