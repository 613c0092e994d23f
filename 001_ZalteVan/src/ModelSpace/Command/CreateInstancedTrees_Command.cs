/*
 * Builds a command for a scene whose executor action has no statements, so running it changes
 * nothing.
 */
namespace ZalteVan.ModelSpace.Command {
    using Controllers.GameScene;

    public class CreateInstancedTrees_Command : ICommand {
        private const float TreeRadius = 1.5f;

        public CreateInstancedTrees_Command(GameScene scene) {
            Executor = new Invoker(() => {
			});
        }
    }
}
