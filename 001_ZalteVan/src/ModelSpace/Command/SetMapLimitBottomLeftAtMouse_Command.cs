/*
 * Command that sets the hex map's saved bottom-left limit to the map coordinate under the pointer,
 * then rebuilds the hex map's tiled terrain texture.
 */
namespace ZalteVan.ModelSpace.Command
{
    public class SetMapLimitBottomLeftAtMouse_Command : ICommand
    {
        public SetMapLimitBottomLeftAtMouse_Command()
        {
            Executor = new Invoker(  
                    () =>
                        {
                            Context.HexMap.Save.SetMapLimitBottomLeft(Context.GameScene.Terrain.PointerMapCoord, Context.HexMap);
                            Context.HexMap.BuildTerrainTextureWithTiles();
                        });
        }
    }
}
