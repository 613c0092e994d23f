namespace ZalteVan.ModelSpace.Map
{
    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.Properties;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The paved road tile.
    /// </summary>
    [System.Serializable]
    public class PavedRoadTile : MapTile, IMapTile
    {
        /// <summary>
        /// The name of the tile.
        /// </summary>
        private const string Name = "Paved Road";

        /// <summary>
        /// Gets or sets the direction of the road.  Serializeable.
        /// </summary>
        public int Dir { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PavedRoadTile"/> class.
        /// The constructor for the tile.
        /// </summary>
        public PavedRoadTile()
        {
            Dir = 0;
        }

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
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 0;
                case TerrainMoveType.WheelTerrain:
                    return 0;
                case TerrainMoveType.TankTerrain:
                    return 0;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Gives the minimap or inspector color.
        /// </summary>
        /// <returns>The color.</returns>
        Color IMapTile.GetColor()
        {
            return Color.Red;
        }

        /// <summary>
        /// Gets the direction.
        /// </summary>
        /// <returns>The dir.</returns>
        int IMapTile.GetDir()
        {
            return Dir;
        }

        /// <summary>
        /// Gets a value indicating whether this tile is center to edge.
        /// </summary>
        /// <returns>True if it is center to edge.</returns>
        bool IMapTile.IsCenterToEdge()
        {
            return true;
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
        /// <param name="d">The direction.</param>
        /// <param name="dir">The HexDir value.</param>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
            Directions dirReverse = HexDir.GetReverse(d);
            MapCoord otherSide = c.AddDir(dirReverse);
            HexDir dirReverseHexDir = new HexDir(dirReverse);
            map.SetPavedRoad(otherSide, dir | map.GetPavedRoad(otherSide));
            map.SetPavedRoad(c, dirReverseHexDir | map.GetPavedRoad(c));
        }

        /// <summary>
        /// Removes a property on a hex.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearPavedRoad(c);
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
            return Resources.PavedRoadTile_GetTooltip_Road___Cancel_other_terrain_s_movement_costs_and_restrictions;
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
    }
}
