namespace ZalteVan.ModelSpace.Map
{
    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.Properties;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The wall tile.
    /// </summary>
    [System.Serializable]
    public class WallTile : MapTile, IMapTile
    {
        /// <summary>
        /// The name of the tile.
        /// </summary>
        private const string Name = "Wall";

        /// <summary>
        /// Gets or sets the direction of the wall.  Serializeable.
        /// </summary>
        public int Dir { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WallTile"/> class.
        /// The constructor for the tile.
        /// </summary>
        public WallTile()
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
                    return 1;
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
            return Color.Orange;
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
        /// Gets a value indicating whether this instance is along edge.
        /// </summary>
        /// <returns>True is it is along edge of the map.</returns>
        bool IMapTile.IsAlongEdge()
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
            HexDir dirReverseHexDir = default(HexDir);
            dirReverseHexDir.SetDir(dirReverse);

            bool savedFlag = map.TextureLocked;
            map.SetWall(otherSide, dir | map.GetWall(otherSide));
            map.TextureLocked = savedFlag;
            map.SetWall(c, dirReverseHexDir | map.GetWall(c));
        }

        /// <summary>
        /// Removes a property on a hex.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearWall(c);
        }

        /// <summary>
        /// The modification fo the defense.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="attacker">The attacker.</param>
        /// <param name="target">The target.</param>
        /// <returns>The modification.</returns>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            if ((attacker == null) || (target == null))
            {
                return 0;
            }

            System.Diagnostics.Debug.Assert(target.MapPos.AreAdjacent(attacker.MapPos), "Two tiles not adjacent");
            Directions attackerDir = HexDir.CalcDir(target.MapPos, attacker.MapPos);
            if (map.GetWall(target.MapPos).HasDir(attackerDir))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Gets the tool tip for readme.
        /// </summary>
        /// <returns>The tool tip.</returns>
        string IMapTile.GetTooltip()
        {
            return Resources.WallTile_GetTooltip_Wall____1_Defense__Foot__1_AP__Wheeled_N_A__Tracked__1_AP;
        }

        /// <summary>
        /// Gets a value indicating whether this tile has shrubbery.
        /// </summary>
        /// <returns>
        /// True if shrubbery.
        /// </returns>
        bool IMapTile.HasShrubbery()
        {
            return true;
        }
    }
}
