/*
 * Uses the given scene's SaveGame method as this command's executor.
 */
using ZalteVan.Controllers.GameScene;

namespace ZalteVan.ModelSpace.Command {
    public class SaveGame_Command : ICommand {
        public SaveGame_Command(GameScene _scene) {
            Executor = new Invoker(_scene.SaveGame);
        }
    }
}
