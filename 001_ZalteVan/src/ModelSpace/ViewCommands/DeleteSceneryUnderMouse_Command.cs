/*
 * Command that, when run, deletes every scenery item whose position lies less than 4 units in
 * straight-line distance from the terrain point under the mouse.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Scenery;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.ViewCommands
{
    public class DeleteSceneryUnderMouse_Command : ICommand
    {
        public DeleteSceneryUnderMouse_Command()
        {
            Executor = () =>
                           {
                               var device = ICommand.Context.GameScene.ZalteVan.Services.GetService( typeof( GraphicsDevice ) ) as GraphicsDevice;
                               var camera = ICommand.Context.GameScene.ZalteVan.Services.GetService( typeof( QuakeCamera ) ) as QuakeCamera;
                               // The test is strictly less than 4. An item 3 units away is
                               // removed, while one exactly 4 units away is kept.
                               ICommand.Context.GameScene.GameWorld.SceneryManager.Remove(x => (x.Position - ICommand.Context.GameScene.Terrain.PointerWorldPos).Length() < 4);
                           };
        }
    }
}
