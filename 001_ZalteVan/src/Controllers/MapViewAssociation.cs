/*
 * Serializable record that ties a map coordinate to a tile and a hex property, optionally limited
 * to one player's or one team's view.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;

namespace ZalteVan.Controllers
{
    [Serializable]
    public class MapViewAssociation
    {
        public MapCoord Coord { get; set; }
        public ModelSpace.Map.IMapTile Tile { get; set; }
        public ModelSpace.Map.HexProperty Property { get; set; }
        /// <summary>
        /// Nullable view limits; the three-argument and parameterless constructors leave both null.
        /// </summary>
        public PlayerName ? PlayerViewLimitation;
        public TeamName ? TeamViewLimitation;

        public MapViewAssociation()
        {
        }

        public MapViewAssociation(MapCoord coord, ModelSpace.Map.IMapTile tile, ModelSpace.Map.HexProperty property)
        {
            Coord = coord;
            Property = property;
            Tile = tile;
        }
        public MapViewAssociation( MapCoord coord, 
            ModelSpace.Map.IMapTile tile, 
            ModelSpace.Map.HexProperty property, 
            PlayerName ? playerViewLimitation,
            TeamName ? teamViewLimitation
            )
        {
            PlayerViewLimitation = playerViewLimitation;
            TeamViewLimitation = teamViewLimitation;

            Coord = coord;
            Tile = tile;
            Property = property;
        }
        /// <summary>
        /// Null on either side acts as a wildcard, so a missing tile matches anything; otherwise
        /// tiles match when GetName returns equal values.
        /// </summary>
        public bool MatchesTile(ModelSpace.Map.IMapTile tile)
        {
            if (tile == null ) return true;
            if (Tile == null) return true;
            return tile.GetName() == Tile.GetName();
        }

    }
}
