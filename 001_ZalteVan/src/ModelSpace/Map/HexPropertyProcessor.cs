/*
 * Callback that receives a hex property together with its map coordinate.
 */
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.ModelSpace.Map
{
    public delegate void HexPropertyProcessor(HexProperty prop, MapCoord coord);
}
