/*
 * Command that saves the scenario by binding Executor to the SaveScenario method of the scene
 * given at construction.
 */
using ZalteVan.Controllers.GameScene;

namespace ZalteVan.ModelSpace.Command
{
    public class SaveScenario_Command : ICommand
    {
        private readonly Controllers.GameScene.GameScene Scene;

        public SaveScenario_Command(Controllers.GameScene.GameScene _scene)
        {
            Scene = _scene;
            Executor = new Invoker(Scene.SaveScenario);
        }
    }
}
