namespace ZalteVan.ModelSpace.Map
{
    using System.Collections.Generic;
    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.ModelSpace.Players;
    using ZalteVan.Properties;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The tilled tile.
    /// </summary>
    [System.Serializable]
    public class TilledTile : MapTile, IMapTile
    {
        /// <summary>
        /// The name of the tile.
        /// </summary>
        private const string Name = "Tilled";

        /// <summary>
        /// Gets the name of the tile.  Could be localized.
        /// </summary>
        /// <returns>The name.</returns>
        string IMapTile.GetName()
        {
            return Name;
        }

        /// <summary>
        /// Gives the move cost for different piece types.
        /// </summary>
        /// <param name="piece">The piece for which we need the move cost.</param>
        /// <returns>The cost.</returns>
        int IMapTile.GetMoveCost(Piece piece)
        {
            return 0;
        }

        /// <summary>
        /// Gives the minimap or inspector color.
        /// </summary>
        /// <returns>The color.</returns>
        Color IMapTile.GetColor()
        {
            return new Color(170, 170, 0);
        }

        /// <summary>
        /// Sets a property on the map.
        /// </summary>
        /// <param name="d">The direction.</param>
        /// <param name="dir">The HexDir value.</param>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
        }

        /// <summary>
        /// Determines whether this tile has shrubbery drawn on it.
        /// </summary>
        /// <returns>
        /// True if it has shrubbery.
        /// </returns>
        bool IMapTile.HasShrubbery()
        {
            return false;
        }

        /// <summary>
        /// Gets an index into the diffuse texture atlas.
        /// </summary>
        /// <returns>An index into the texture atlas.</returns>
        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 6;
        }

        /// <summary>
        /// Gets the billboard coordinates.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="wcCenter">The world coordinate center.</param>
        /// <returns>The list of coordinates.</returns>
        IEnumerable<WorldCoord> IMapTile.GetBillboardCoordinates(IHexMap map, WorldCoord wcCenter)
        {
            return null;
        }

        /// <summary>
        /// Gets the model and billboard prefix list.
        /// </summary>
        /// <returns>The list.</returns>
        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            List<string> list = new List<string>();
            list.Add("Corn");
            return list;
        }

        /// <summary>
        /// Sets for JS Parser.
        /// </summary>
        /// <returns>True if set.</returns>
        bool IMapTile.SetInParser()
        {
            return true;
        }

        /// <summary>
        /// Gets the tool tip for readme.
        /// </summary>
        /// <returns>The tool tip.</returns>
        string IMapTile.GetTooltip()
        {
            return Resources.TilledTile_GetTooltip_Tilled_Soil;
        }
    }
}
