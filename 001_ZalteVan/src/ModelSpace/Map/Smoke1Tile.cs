namespace ZalteVan.ModelSpace.Map
{
    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.ModelSpace.Players;
    using ZalteVan.Properties;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The smoke 1 tile.
    /// </summary>
    [System.Serializable]
    public class Smoke1Tile : MapTile, IMapTile
    {
        /// <summary>
        /// The name of the tile.
        /// </summary>
        private const string Name = "Smoke 1";

        /// <summary>
        /// Gets the name of the tile.  Could be localized.
        /// </summary>
        /// <returns>The name.</returns>
        string IMapTile.GetName()
        {
            return Name;
        }

        /// <summary>
        /// Gives the minimap or inspector color.
        /// </summary>
        /// <returns>The color.</returns>
        Color IMapTile.GetColor()
        {
            return Color.Gray;
        }

        /// <summary>
        /// Sets the tile on the map.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
        }

        /// <summary>
        /// Sets a property on the map.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        /// <param name="number">For fine granularity in-game allow 1 - 10.</param>
        void IMapTile.SetProperty(IHexMap map, MapCoord c, int number)
        {
            map.SetProp(c, HexProperty.Types.Smoke1, default(HexDir), number, null, null);
        }

        /// <summary>
        /// Sets a property on the map.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        /// <param name="teamName">Name of the team.</param>
        /// <param name="playerName">Name of the player.</param>
        void IMapTile.SetProperty(IHexMap map, MapCoord c, TeamName? teamName, PlayerName? playerName)
        {
            map.SetProp(c, HexProperty.Types.Smoke1, default(HexDir), 1, null, null);
        }

        /// <summary>
        /// Removes a property on a hex.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearProp(c, HexProperty.Types.Smoke1);
        }

        /// <summary>
        /// The modification of the defense.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="attacker">The attacker.</param>
        /// <param name="target">The target.</param>
        /// <returns>The change.</returns>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            return 0;
        }

        /// <summary>
        /// Determines whether this tile does provide cover for hiding.
        /// </summary>
        /// <returns>
        /// True if the tile does provide cover for hiding.
        /// </returns>
        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }

        /// <summary>
        /// Determines whether this tile has shrubbery drawn on it.
        /// </summary>
        /// <returns>
        /// True if it has shrubbery.
        /// </returns>
        bool IMapTile.HasShrubbery()
        {
            return true;
        }

        /// <summary>
        /// Determines whether [is placeable in editor].
        /// </summary>
        /// <returns>True if placeable.</returns>
        bool IMapTile.IsPlaceableInEditor()
        {
            return false;
        }

        /// <summary>
        /// Gets the tool tip for readme.
        /// </summary>
        /// <returns>The tool tip.</returns>
        string IMapTile.GetTooltip()
        {
            return Resources.Smoke1Tile_GetTooltip_Smoke_1____1_Defense_For_Attacks_Into__Out_Of__and_Through;
        }
    }
}
