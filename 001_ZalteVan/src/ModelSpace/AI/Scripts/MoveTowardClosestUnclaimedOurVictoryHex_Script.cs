/*
 * AI movement script that sends a piece toward the nearest of its own side's victory hexes that
 * none of its own pieces holds, leaving out hexes on the avoid list.
 */
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardClosestUnclaimedOurVictoryHex_Script : ScriptBase
    {
        public override void Execute(Pieces.Piece piece, ref bool isDone, ref bool happyHere)
        {
            var avoidList = GetAbsoluteAvoidList(piece);
            var ourVictoryHexList = GetOurVictoryHexList(piece, Context.GameScene.Scenario).Except(avoidList);

            // A piece already on a listed hex sets happyHere and does not move.
            if (ourVictoryHexList.Contains(piece.MapPos))
            {
                happyHere = true;
                return;
            }

            // A covered piece with a good target stays put, with isDone and happyHere left
            // unchanged.
            if (HasCover(piece) && HasGoodTarget(piece))
                return;

            var pieceList = GetOurPieceCoordList(piece, Context.PieceManager);
            var unclaimedList =
                from c in ourVictoryHexList
                where !pieceList.Contains(c)
                select c;

            // Runs before MoveTowardBest, which then moves the piece.
            FindClosestCoordToPiece(unclaimedList, piece);
            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
