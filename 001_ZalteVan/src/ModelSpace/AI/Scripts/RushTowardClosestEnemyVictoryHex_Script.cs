/*
 * An AI movement script that sends a piece toward the nearest enemy victory hex. A piece already
 * on such a hex is marked happy and stops. A piece with cover and a good target stays without
 * setting either flag. Otherwise the closest hex is found and the piece moves toward it.
 */
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class RushTowardClosestEnemyVictoryHex_Script : ScriptBase
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            IEnumerable<MapCoord> enemyVictoryHexList = GetEnemyVictoryHexList(piece, Context.GameScene.Scenario);
            if (enemyVictoryHexList.Contains(piece.MapPos))
            {
                happyHere = true;
                return;
            }
            if (HasCover(piece) && HasGoodTarget(piece))
                return;
            FindClosestCoordToPiece(enemyVictoryHexList, piece);
            MoveTowardBest(piece, ref isDone);
        }
        public override bool IsMove()
        {
            return true;
        }
    }


}
