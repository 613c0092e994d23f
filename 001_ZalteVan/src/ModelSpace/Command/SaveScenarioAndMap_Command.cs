/*
 * Writes the scene's map and then its scenario when executed.
 */
namespace ZalteVan.ModelSpace.Command {
    using Controllers.GameScene;

    public class SaveScenarioAndMap_Command : ICommand {
        private readonly GameScene Scene;

        public SaveScenarioAndMap_Command(GameScene _scene) {
            Scene = _scene;

            Executor = new Invoker(() => {
				                       Scene.SaveMap();
				                       Scene.SaveScenario();
			                       });
        }
    }
}
