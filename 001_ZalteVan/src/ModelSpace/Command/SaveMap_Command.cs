/*
 * Command that saves the map by binding Executor to the SaveMap method of the scene given at
 * construction.
 */
using ZalteVan.Controllers.GameScene;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Command
{
    public class SaveMap_Command : ICommand
    {
        private readonly Controllers.GameScene.GameScene Scene;

        public SaveMap_Command(Controllers.GameScene.GameScene _scene)
        {
            Scene = _scene;
            Executor = new Invoker(Scene.SaveMap);
        }
    }
}
