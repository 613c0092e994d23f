/*
 * Sets the map's upper-right limit to the hex under the mouse pointer, then rebuilds the terrain
 * texture so the new limit takes effect on the drawn map.
 */
namespace ZalteVan.ModelSpace.Command
{
    public class SetMapLimitUpperRightAtMouse_Command : ICommand
    {
        public SetMapLimitUpperRightAtMouse_Command()
        {
            Executor = new Invoker(() =>
                                       {
                                           Context.HexMap.Save.SetMapLimitUpperRight(Context.GameScene.Terrain.PointerMapCoord, Context.HexMap);
                                           Context.HexMap.BuildTerrainTextureWithTiles();
                                       });
        }
    }
}
