using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.ModelSpace.Pieces
{
    public interface IToolTipDrawer
    {
        /// <summary>
        /// We can't initialize because it needs stuff from the gameScene which
        /// won't be built for us.
        /// </summary>
        /// <param name="gameScene"></param>
        /// <param name="piece"></param>
        void Update(GameScene gameScene, Piece piece, Subject subject,
            PlayerManager playerManager, TeamName activeTeam);
    }
}
