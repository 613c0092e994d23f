/*
 * Command that, when run, rotates every scenery item less than 4 units from the terrain point
 * under the mouse by the amount given to the constructor.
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
    public class RotateSceneryUnderMouse_Command : ICommand
    {
        /// <summary>
        /// xzRotation is captured by the lambda, so each command instance always applies the same
        /// amount.
        /// </summary>
        public RotateSceneryUnderMouse_Command(float xzRotation)
        {
            Executor = () =>
                           {
                               var device = ICommand.Context.GameScene.ZalteVan.Services.GetService( typeof( GraphicsDevice ) ) as GraphicsDevice;
                               var camera = ICommand.Context.GameScene.ZalteVan.Services.GetService( typeof( QuakeCamera ) ) as QuakeCamera;
                               // Uses the same distance test as the scenery delete command, so the
                               // rotated and deleted sets match for the same pointer.
                               ICommand.Context.GameScene.GameWorld.SceneryManager.Rotate(x => (x.Position - ICommand.Context.GameScene.Terrain.PointerWorldPos).Length() < 4, xzRotation);
                           };
        }
    }
}
