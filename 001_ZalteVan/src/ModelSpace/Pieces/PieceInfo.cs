/*
 * Finds how far a piece is from its nearest enemy, with enmity decided by PlayerManager; with no
 * enemies it returns InfiniteDist, otherwise the smallest MapCoord.Dist, truncated to int.
 */
using System;
using System.Linq;

namespace ZalteVan.ModelSpace.Pieces
{
    public static class PieceInfo
    {

        public static int DistToClosestEnemy(Piece piece, PieceManager manager, Players.PlayerManager playerManager)
        {
            var list = from pc in manager.PieceList
                       where playerManager.AreEnemies(piece, pc)
                       select pc;
            if (list.Count() == 0)
            {
                return (int)Conflict_of_Heroes.CohConstants.InfiniteDist;
            }


            return (int)list.Min(pc => Map.Coordinates.MapCoord.Dist(pc.MapPos, piece.MapPos));
        }
    }
}
