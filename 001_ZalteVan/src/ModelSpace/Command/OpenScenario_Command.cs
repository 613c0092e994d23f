/*
 * Reopens a scenario on the given scene: Clear runs first, then OpenScenario with openForEditor
 * passed straight through.
 */
using ZalteVan.Controllers.GameScene;

namespace ZalteVan.ModelSpace.Command
{
    public class OpenScenario_Command : ICommand
    {
        private readonly GameScene Scene;

        public OpenScenario_Command(GameScene scene, bool openForEditor)
        {
            Scene = scene;
            Executor = new Invoker(() =>
                                   {
                                       Scene.Clear();
                                       Scene.OpenScenario(openForEditor);
                                   });
        }
    }
}
