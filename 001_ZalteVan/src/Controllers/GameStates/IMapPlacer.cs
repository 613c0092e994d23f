/*
 * Contract for a named object that can be placed on, or removed from, a given map coordinate.
 */
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.Controllers.GameStates
{
    public interface IMapPlacer
    {
        string  GetName();
        void    SetName( string name );
        void    Place( MapCoord coord );
        void    Unplace( MapCoord coord );
    }
}
