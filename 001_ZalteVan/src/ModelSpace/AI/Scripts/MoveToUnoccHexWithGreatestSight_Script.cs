/*
 * When no cover-and-target check passes, moves the piece toward the unoccupied hex that can see
 * the most hexes. Hexes holding other pieces and hexes on the avoid list are excluded. Visibility
 * is counted for each remaining hex, and the first hex matching the highest count becomes
 * BestCoord.
 */
namespace ZalteVan.ModelSpace.AI.Scripts {
    using System.Linq;
    using ModelSpace.Map.Coordinates;

    public class MoveToUnoccHexWithGreatestSight_Script : ScriptBase {
        public override void Execute(ZalteVan.ModelSpace.Pieces.Piece piece, ref bool isDone, ref bool happyHere) {
            if(HasCover(piece) && HasGoodTarget(piece)) return;
            BestCoord.Clear();
            var avoidCoords = GetAbsoluteAvoidList(piece);
            // The moving piece's own hex is left in, so staying put can win.
            var occupiedList = GetPieceCoordListExcept(Context.PieceManager, piece);
            var candidates = Context.HexMap.GetAllCoordsInIndex().Except(occupiedList).Except(avoidCoords);
            var maxVis = candidates.Max(x => Context.GameScene.LineOfSight.GetNumberVisibleHexesFromHex(Context.HexMap, x));
            // On a tie, the first hex in index order wins. Visibility is computed again here for
            // each hex tested.
            BestCoord = candidates.FirstOrDefault(x => Context.GameScene.LineOfSight.GetNumberVisibleHexesFromHex(Context.HexMap, x)
                == maxVis);
            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove() {
            return true;
        }
    }
}
