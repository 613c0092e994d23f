/*
 * Answers visibility questions for a team at a map position, using the scene's line of sight and
 * the piece manager taken from the context at construction.
 */
using System.Linq;

using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Map
{
    public class PieceSeer
    {
        readonly LineOfSight LineOfSight;
        readonly PieceManager PieceManager;
        readonly Context Context;

        public PieceSeer(Context _context)
        {
            Context = _context;
            LineOfSight = Context.GameScene.LineOfSight;
            PieceManager = Context.PieceManager;
        }

        /// <summary>
        /// Counts enemy pieces that are not hidden and that line of sight reaches from here.
        /// Returns zero when none qualify.
        /// </summary>
        public int CountEnemiesSeen(MapCoord here, TeamName teamName)
        {

            // Grab all enemy pieces
            int nSeize = PieceManager.GetEnemyPieces(teamName).Count(en => !en.Hider.Hidden && LineOfSight.CanSee(Context, here, en.MapPos));
        
            // done
            return nSeize;



        }

        /// <summary>
        /// Uses the same test as the count but stops at the first match, and returns false when no
        /// enemy qualifies.
        /// </summary>
        public bool SeesAtLeastOneEnemy(MapCoord here, TeamName teamName)
        {

            // Grab all enemy pieces
            return PieceManager.GetEnemyPieces(teamName).Any(en => !en.Hider.Hidden && LineOfSight.CanSee(Context, here, en.MapPos));

        }
    }

}
