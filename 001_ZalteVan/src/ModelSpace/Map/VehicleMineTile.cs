namespace ZalteVan.ModelSpace.Map
{
    using System.Collections.Generic;
    using ZalteVan.ModelSpace.Conflict_of_Heroes;
    using ZalteVan.ModelSpace.ContextSpace;
    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.ModelSpace.Players;
    using ZalteVan.DORVADEX.RandomNumbers;
    using ZalteVan.ViewSpace.Models3d;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using ZalteVan.ModelSpace.GameOptions;

    /// <summary>
    /// The vehicle mine tile.
    /// </summary>
    [System.Serializable]
    public class VehicleMineTile : MapTile, IMapTile
    {
        /// <summary>
        /// The name of the tile.
        /// </summary>
        private const string Name = "Vehicle Mine";

        /// <summary>
        /// The model.
        /// </summary>
        private readonly Model Model;

        /// <summary>
        /// Initializes a new instance of the <see cref="VehicleMineTile"/> class.
        /// The constructor for the tile.
        /// </summary>
        public VehicleMineTile()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VehicleMineTile"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="modelManager">The model manager.</param>
        public VehicleMineTile(ContentManager content, ModelManager modelManager)
        {
            DesignTexture = content.Load<Texture2D>(@"MapDesign\VehicleMineDesignTexture");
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
            return 1;
        }

        /// <summary>
        /// Gives the minimap or inspector color.
        /// </summary>
        /// <returns>The color.</returns>
        Color IMapTile.GetColor()
        {
            return Color.Thistle;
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
            map.SetProp(c, HexProperty.Types.VehicleMine, default(HexDir), number, null, null);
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
            map.SetProp(c, HexProperty.Types.VehicleMine, default(HexDir), 1, teamName, playerName);
        }

        /// <summary>
        /// Removes a property on a hex.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearProp(c, HexProperty.Types.VehicleMine);
        }

        /// <summary>
        /// Gets the model for this tile.
        /// </summary>
        /// <returns>The model.</returns>
        Model IMapTile.GetModelForThisTile()
        {
            return Model;
        }

        /// <summary>
        /// Whens the piece enters this hex.
        /// </summary>
        /// <param name="pc">The piece.</param>
        /// <param name="map">The map.</param>
        /// <param name="inHex">The in hex.</param>
        /// <param name="fromHex">From hex.</param>
        /// <param name="gameTime">The game time.</param>
        /// <param name="context">The context.</param>
        /// <param name="rand">The random generator.</param>
        /// <param name="oneProperty">
        /// The one property that has the lines of sight.
        /// </param>        
        void IMapTile.WhenPieceEntersThis(Piece pc, IHexMap map, MapCoord inHex, MapCoord fromHex, GameTime gameTime, Context context, System.Random rand, HexProperty.OneProperty oneProperty)
        {
            if (pc.IsVehicle == true)
            {
                Conflict_of_Heroes.CohMineAttacker mineAttacker = new Conflict_of_Heroes.CohMineAttacker(Name, 4, 8);
                mineAttacker.AttackPieceWithMine(gameTime, context, pc, rand);
                context.HexMap.SetProp(inHex, HexProperty.Types.VehicleMine, null, null);
            }
        }

        /// <summary>
        /// AIs the should avoid.
        /// </summary>
        /// <param name="pc">The pc.</param>
        /// <param name="oneProp">The one prop.</param>
        /// <returns>True if should avoid.</returns>
        bool IMapTile.AIShouldAvoid(Piece pc, HexProperty.OneProperty oneProp)
        {
            bool visible = oneProp.IsVisibleTo(pc.PlayerName, pc.TeamName);
            if (pc.IsVehicle == true)
            {
                if (visible == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the red and blue defense values.
        /// </summary>
        /// <param name="redDefense">The red defense.</param>
        /// <param name="blueDefense">The blue defense.</param>
        void IMapTile.GetTileDefenseValues(out int redDefense, out int blueDefense)
        {
            redDefense = 15;
            blueDefense = 15;
        }

        /// <summary>
        /// Gets the model and billboard prefix list.
        /// </summary>
        /// <returns>The list.</returns>
        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            List<string> list = new List<string>();
            list.Add("VehicleMine_Sign_ResizeSmall_Scenery");
            return list;
        }

        /// <summary>
        /// Gets the list model prefix remove.
        /// </summary>
        /// <returns>The models.</returns>
        string[] IMapTile.GetListModelPrefixRemove()
        {
            List<string> list = new List<string>();
            list.Add("VehicleMine");
            return list.ToArray();
        }

        /// <summary>
        /// Gets the model coordinates and name.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="center">The center.</param>
        /// <param name="coord">The coordinate.</param>
        /// <returns>The names and corresponding models.</returns>
        IEnumerable<WorldCoordAndName> IMapTile.GetModelCoordinatesAndName(
            IHexMap map,
            WorldCoord center,
            MapCoord? coord)
        {
            List<WorldCoordAndName> list = new List<WorldCoordAndName>();
            WorldCoord scale = WorldCoord.GetHexSizeInWorldCoord();
            scale.z = System.Math.Abs(scale.z);

            double sceneryDensity = OptionManager.Instance.SceneryDensity;
            int amount = (int)(16 * sceneryDensity);

            int i = 0;
            while (i < amount)
            {
                int x = FluffyRandGen.Next(8);
                int z = FluffyRandGen.Next(8);
                float worldX = center.x - (scale.x * 0.34f) + (scale.x * (x / 8.0f) * 0.34f * 2.0f);
                float worldZ = center.z - (scale.z * 0.34f) + (scale.z * (z / 8.0f) * 0.34f * 2.0f);
                float worldY;
                worldY = map.GetExactTerrainHeight(new WorldCoord(worldX, 0, worldZ));
                if (HasThis(list, worldX, worldY, worldZ) == true)
                {
                    continue;
                }

                list.Add(new WorldCoordAndName(new WorldCoord(worldX, worldY, worldZ), i == 0 ? "VehicleMine_Sign_ResizeSmall_Scenery" : "VehicleMine_Teller35_ResizeTiny_Scenery"));
                ++i;
            }

            return list;
        }

        /// <summary>
        /// Gets the rotation.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="coord">The coordinate.</param>
        /// <returns>Radians.</returns>
        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            return (float)(MathHelper.Pi - (2.0f * FluffyRandGen.NextFloat() * MathHelper.Pi));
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
        /// Determines whether [should ignore graphics on paper map].
        /// </summary>
        /// <returns>True if should ignore.</returns>
        bool IMapTile.IgnoreGraphicsOnPaperMap()
        {
            return false;
        }
    }
}
