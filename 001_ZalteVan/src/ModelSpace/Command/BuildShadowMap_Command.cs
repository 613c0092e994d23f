/*
 * Command whose constructor looks up the graphics device service and whose Executor returns
 * immediately, doing nothing.
 */
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Command
{
    public class BuildShadowMap_Command : ICommand
    {
        public BuildShadowMap_Command()
        {
            ICommand.Context.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice));
            Executor = () => { return; };
        }
    }
}
