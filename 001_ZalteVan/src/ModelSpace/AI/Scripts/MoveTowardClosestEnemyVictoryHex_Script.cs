/*
 * Sends a piece toward the nearest enemy victory hex that is not on its absolute avoid list. A
 * piece already on such a hex sets happyHere and stays. A piece with both cover and a good target
 * stays without setting either flag. Otherwise FindClosestCoordToPiece picks the goal and
 * MoveTowardBest moves the piece, possibly setting isDone.
 */
using System.Linq;
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardClosestEnemyVictoryHex_Script : ScriptBase
    {
        #region ScriptBase Members

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            var avoidList = GetAbsoluteAvoidList(piece);
            var victoryList = GetEnemyVictoryHexList(piece, Context.GameScene.Scenario);
            // Except also drops duplicate hexes, and it is evaluated lazily each time the result
            // is enumerated.
            var destinationList = victoryList.Except(avoidList);
            if (destinationList.Contains(piece.MapPos))
            {
                happyHere = true;
                return;
            }
            if (HasCover(piece) && HasGoodTarget(piece))
            {
                return;
            }
            FindClosestCoordToPiece(destinationList, piece);
            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove()
        {
            return true;
        }

        #endregion
    }
}
