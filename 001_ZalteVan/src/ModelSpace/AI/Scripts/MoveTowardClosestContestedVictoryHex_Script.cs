/*
 * Moves a piece toward the nearest victory hex that no enemy piece occupies, using ScriptBase's
 * closest-coordinate search and movement step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardClosestContestedVictoryHex_Script : ScriptBase
    {
        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            // A piece that already has cover and a good target stays put, and isDone is left
            // untouched.
            if (HasCover(piece) && HasGoodTarget(piece))
                return;

            IEnumerable<MapCoord> nonEnemyVictoryHex =  GetVictoryHexList(Context.GameScene.Scenario);
            IEnumerable<MapCoord> enemyList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
            // Example: victory hexes A, B and C with an enemy on B leave A and C as the candidates
            // after the Except below.
            IEnumerable<MapCoord> enemiesOnVictoryHex = nonEnemyVictoryHex.Where(c => enemyList.Contains(c));
            nonEnemyVictoryHex = nonEnemyVictoryHex.Except(enemiesOnVictoryHex);

            FindClosestCoordToPiece(nonEnemyVictoryHex, piece);
            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
