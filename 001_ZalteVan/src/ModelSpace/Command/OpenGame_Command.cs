/*
 * Command that asks the game scene to open a game from within the current one and stores the
 * result in OpenOk.
 */
using ZalteVan.Controllers.GameScene;

namespace ZalteVan.ModelSpace.Command
{
    public class OpenGame_Command : ICommand
    {
        /// <summary>
        /// Stays false until Execute has run.
        /// </summary>
        public bool OpenOk { get; set; }

        public OpenGame_Command(GameScene scene)
        {
            Executor = delegate
                       {
                           OpenOk = scene.OpenGameFromWithinGame();
                       };
        }

    }
}
