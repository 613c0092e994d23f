/*
 * Command whose execution asks the game scene to open a map.
 */
using ZalteVan.Controllers.GameScene;

namespace ZalteVan.ModelSpace.Command
{
	public class OpenMap_Command : ICommand
	{
		private readonly GameScene Scene;
		public OpenMap_Command(GameScene scene)
		{
			Scene = scene;
			Executor = new Invoker(() => Scene.OpenMap());
		}
	}
}
