/*
 * Sends a piece toward the nearest coordinate whose view height, excluding tile height, is above
 * that at its own position, skipping avoided tiles and tiles held by other pieces. Nothing happens
 * when the piece already has cover and a good target.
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
    public class MoveToNearestUnoccHigherTerrain_Script : ScriptBase
    {


        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
                return;

            var avoidlist = GetAbsoluteAvoidList(piece);
            var ourHeight = Context.HexMap.GetViewHeight_NoTileHeight(piece.MapPos);

            // Every coordinate in the map index is scanned, so the cost grows with map size.
            var potDests = from c in Context.HexMap.GetAllCoordsInIndex()
                           where Context.HexMap.GetViewHeight_NoTileHeight(c) > ourHeight
                           select c;

            potDests = potDests.Except(avoidlist).Except(GetPieceCoordListExcept(Context.PieceManager, piece));
            FindClosestCoordToPiece(potDests, piece);

            MoveTowardBest(piece, ref isDone);
            return;
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
