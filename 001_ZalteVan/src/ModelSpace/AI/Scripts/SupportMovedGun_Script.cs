/*
 * Gives SupportMovedUnit_Script the map positions of same-team guns whose mover reports it is done
 * moving; the query is deferred, so piece state is read when it is enumerated.
 */
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class SupportMovedGun_Script : SupportMovedUnit_Script
    {
        protected override System.Collections.Generic.IEnumerable<MapCoord> GetMovedList(Piece piece)
        {
            var movedList = ScriptBase.Context.PieceManager.GetPiecesOnTeam(piece.TeamName).Where( pc => pc.IsGun && pc.Mover.IsDoneMoving() ).Select(pc => pc.MapPos);
            return movedList;
        }
    }
}
