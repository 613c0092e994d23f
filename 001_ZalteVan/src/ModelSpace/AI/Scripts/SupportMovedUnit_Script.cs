/*
 * AI step that moves a piece beside friendly pieces that have finished moving. Execute takes their
 * positions and turns them into candidate neighbour hexes through GetSupportList. It then drops
 * hexes held by other pieces and lets FindClosestCoordToPiece choose a target for MoveTowardBest.
 * Both list methods are virtual so subclasses can change which hexes qualify.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class SupportMovedUnit_Script : ScriptBase
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            // GetMovedList and GetSupportList return deferred LINQ queries, so nothing is computed
            // until the final sequence is enumerated.
            var movedList = GetMovedList(piece);
            var supportList = GetSupportList(movedList, piece);
            var pieceList = GetPieceCoordListExcept(Context.PieceManager, piece);
            // Removes hexes held by any piece other than this one, so this piece's own hex can
            // remain a candidate; Except also removes duplicate hexes.
            var saveFromList = supportList.Except(pieceList);
            FindClosestCoordToPiece(saveFromList, piece);
            MoveTowardBest(piece, ref isDone);
        }

        protected virtual IEnumerable<MapCoord> GetMovedList(Piece piece)
        {
            var ourMovedList =
                // ReSharper disable once PossibleMultipleEnumeration
                Context.PieceManager.GetPiecesOnTeam(piece.TeamName).Where(pc => pc.Mover.IsDoneMoving())
                    // ReSharper disable once PossibleMultipleEnumeration
                    .Select(pc => pc.MapPos);
            return ourMovedList;
        }

        protected virtual IEnumerable<MapCoord> GetSupportList(IEnumerable<MapCoord> ourMovedList, Piece piece)
        {
            // Yields one pair for each neighbour within one hex of each moved position, so a hex
            // next to two moved pieces appears twice.
            var nbrList = ourMovedList.SelectMany(mv => Context.HexMap.GetNeighborList(mv, 1),
                (mv, nbr) => new {mv, nbr}
                );
            // Keeps a neighbour only when its distance to the enemy, as GetDistToEnemyOfTeam
            // measures it, equals the distance from the moved piece's hex, so a supporter ends up
            // neither ahead of nor behind that piece.
            var toProtectList = nbrList.Where(
                a => GetDistToEnemyOfTeam(a.nbr, piece.TeamName, Context.PieceManager) ==
                     GetDistToEnemyOfTeam(a.mv, piece.TeamName, Context.PieceManager)
                );
            var movable = toProtectList.Where(a => Context.HexMap.GetTile(a.nbr).GetMoveCost(piece) < CohConstants.InfiniteCost);
            var supportList = movable.Select(a => a.nbr);
            return supportList;
        }
    }
}
