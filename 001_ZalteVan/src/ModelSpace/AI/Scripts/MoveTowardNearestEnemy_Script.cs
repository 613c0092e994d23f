/*
 * Steps a piece toward the closest enemy, ranking enemies by hex distance plus a one-hex penalty
 * for each enemy outside the piece's forward arc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    public class MoveTowardNearestEnemy_Script : ScriptBase
    {
        /// <summary>
        /// Kept as a field so the MoveTowardBest override can repeat the occupied-hex check against
        /// the same list.
        /// </summary>
        protected IEnumerable<MapCoord> EnemyCoordList;

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
                return;

            EnemyCoordList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
            // The piece already shares a hex with an enemy, so no move is made.
            if (EnemyCoordList.Any(x => x == piece.MapPos))
                return;

            CalcBestFromEnemyCoordList(piece);
            MoveTowardBest(piece, ref isDone);
        }

        public override bool IsMove()
        {
            return true;
        }

        protected void CalcBestFromEnemyCoordList(Piece piece)
        {
            BestCoord.Clear();
            if (EnemyCoordList == null || EnemyCoordList.Count() == 0)
                return;

            // Example: an enemy 3 hexes away outside the arc scores 4, the same as an enemy 4
            // hexes away inside it.
            BestDist = EnemyCoordList.Min(x => MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1));
            // On a tie, the first enemy in list order wins.
            BestCoord = EnemyCoordList.FirstOrDefault(x => (MapCoord.Dist(x, piece.MapPos) + (piece.InForwardArc(x) ? 0 : 1)) == BestDist);
        }

        protected override void MoveTowardBest(Piece piece, ref bool isDone)
        {
            if (EnemyCoordList != null && EnemyCoordList.Contains(piece.MapPos))
                return;
            base.MoveTowardBest(piece, ref isDone);
        }
    }
}
