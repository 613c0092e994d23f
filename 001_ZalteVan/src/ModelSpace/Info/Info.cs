/*
 * Context extension methods that answer questions about enemy pieces by scanning every piece and
 * asking the player manager whether two teams or pieces are enemies.
 */
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Info
{
    public static class Info
    {
        public static bool IsEnemyHere(this Context context, Player player, MapCoord coord)
        {
            foreach (Piece piece in context.PieceManager)
            {
                // Returns true as soon as one enemy piece is found on the coordinate; false when
                // the piece manager is empty.
                if (context.GameScene.PlayerManager.AreEnemies(piece.TeamName, player.TeamName))
                    if (piece.MapPos == coord)
                        return true;
            }
            return false;
        }

        public static bool AreEnemies(this Context context, Piece a, Piece b)
        {
            return context.GameScene.PlayerManager.AreEnemies(a, b);
        }

        /// <summary>
        /// Returns the player of the nearest piece belonging to another player.
        /// If no enemy pieces are present it returns null.
        /// </summary>
        public static Player GetNearestEnemyPlayer(this Context context, Player player)
        {
            // Starting at 99999, pairs farther apart than that are never picked, and ties keep the
            // first pair found because the comparison is strict.
            int dist = 99999;
            Player closest = null;

            foreach (Piece a in context.PieceManager)
            {
                if (a.PlayerName == player.Name)
                {
                    foreach (Piece b in context.PieceManager)
                    {
                        if (AreEnemies(context, a, b))
                        {
                            // Distances are truncated to int; the double loop compares every own
                            // piece with every piece, so cost grows with the square of the piece
                            // count.
                            int thisdist = (int)MapCoord.Dist(a.MapPos, b.MapPos);
                            if (thisdist < dist)
                            {
                                dist = thisdist;
                                closest = context.GameScene.PlayerManager[b.PlayerName];
                            }
                        }
                    }
                }
            }
            return closest;
        }
    }
}
