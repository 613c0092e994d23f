/*
 * Command whose only action rebuilds the hex map's terrain texture from its tiles. Its constructor
 * sets no permission check.
 */
using ZalteVan.ModelSpace.Map;

namespace ZalteVan.ModelSpace.Command
{
    public class RedrawTerrainSymbols_Command : ICommand

    {
        public RedrawTerrainSymbols_Command(IHexMap hexMap)
        {
            Executor = new Invoker(() =>
                                       {
                                           hexMap.BuildTerrainTextureWithTiles();
                                       });
        }
    }
}
