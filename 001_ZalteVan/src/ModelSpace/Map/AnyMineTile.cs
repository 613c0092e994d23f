/*
 * A map tile for a hex holding mines of any kind. It reports a move cost of 1, defense values of
 * 15 for both sides and a thistle color. Setting or clearing its property writes the AnyMine hex
 * property through the map. When a piece enters, a mine attack is made on it and the AnyMine
 * property of that hex is then set again. For scenery, it places mine signs and mine models at
 * grid slots inside the hex, scaled by the scenery density option, each with a random rotation.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class AnyMineTile : MapTile, IMapTile
    {
        const string Name = "Any Mine";
        readonly Model Model;

        public AnyMineTile()
        {
        }
        public AnyMineTile(ContentManager content, ModelManager modelManager)
        {
            DesignTexture = content.Load<Texture2D>("MapDesign\\AnyMineDesignTexture");
        }

        string IMapTile.GetName()
        {
            return Name;
        }

        int IMapTile.GetMoveCost(Piece piece)
        {
            return 1;
        }
        Color IMapTile.GetColor()
        {
            return Color.Thistle;
        }
        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
        }
        /// <summary>
        /// Writes an AnyMine property carrying the given number, with no team or player.
        /// </summary>
        void IMapTile.SetProperty(IHexMap map, MapCoord c, int number)
        {
            map.SetProp(c, HexProperty.Types.AnyMine, default(HexDir), number, null, null);
        }
        /// <summary>
        /// Writes an AnyMine property with number 1, tagged with the given team and player.
        /// </summary>
        void IMapTile.SetProperty(IHexMap map, MapCoord c, TeamName? teamName, PlayerName? playerName)
        {
            map.SetProp(c, HexProperty.Types.AnyMine, default(HexDir), 1, teamName, playerName);
        }
        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearProp(c, HexProperty.Types.AnyMine);
        }
        Model IMapTile.GetModelForThisTile()
        {
            return Model;
        }
        void IMapTile.WhenPieceEntersThis(Piece pc, IHexMap map, MapCoord inHex, MapCoord fromHex, GameTime gameTime, Context context, System.Random rand, HexProperty.OneProperty oneProperty)
        {
            // The attacker is built with this tile's name, and the attack resolves before the hex
            // property is touched.
            CohMineAttacker cohMineAttacker = new CohMineAttacker(Name, 8, 8);
            cohMineAttacker.AttackPieceWithMine(gameTime, context, pc, rand);
            // After the attack, the hex's AnyMine property is set again with null team and player.
            context.HexMap.SetProp(inHex, HexProperty.Types.AnyMine, null, null);
            
        }
        /// <summary>
        /// The AI avoids the hex only when IsVisibleTo reports the property visible for the piece's
        /// player and team names; otherwise the mines give the AI no reason to avoid it.
        /// </summary>
        bool IMapTile.AIShouldAvoid(Piece pc, HexProperty.OneProperty oneProperty)
        {
            bool isVisible = oneProperty.IsVisibleTo(pc.PlayerName, pc.TeamName);
            if (isVisible)
                return true;
            return false;
        }
        void IMapTile.GetTileDefenseValues(out int redDefense, out int blueDefense)
        {
            redDefense = 15;
            blueDefense = 15;
        }
        bool IMapTile.HasShrubbery()
        {
            return true;
        }
        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            return null;
        }
        /// <summary>
        /// The FootMine and VehicleMine prefixes match the start of every model name produced by
        /// GetModelCoordinatesAndName.
        /// </summary>
        string[] IMapTile.GetListModelPrefixRemove()
        {
            List<string> removeList = new List<string> { "FootMine", "VehicleMine" };
            return removeList.ToArray();
        }
        IEnumerable<WorldCoordAndName> IMapTile.GetModelCoordinatesAndName(IHexMap map, WorldCoord center, MapCoord? coord)
        {
            List<WorldCoordAndName> returnValue = new List<WorldCoordAndName>();
            WorldCoord stepHex = WorldCoord.GetHexSizeInWorldCoord();
            // The z step is made positive, so slot offsets along z always run in the same
            // direction whatever sign GetHexSizeInWorldCoord gives.
            stepHex.z = Math.Abs(stepHex.z);

            double density = GameOptions.OptionManager.Instance.SceneryDensity;
            // 1 is no change.  .5 is half as many.  2 is 2x as many.
            int num = (int) ((16.0)*density);
            for (int i = 0; i < num; i++)
            {
                float t1 = FluffyRandGen.Next(8);
                float t2 = FluffyRandGen.Next(8);
                // Slot offset is -0.34 + (t / 8) * 0.68 hex sizes; for example, t = 4 gives 0, the
                // center, and t = 0 gives -0.34.
                float x = center.x + (-0.34f + (t1 / 8) * .34f * 2) * stepHex.x;
                float z = center.z + (-0.34f + (t2 / 8) * .34f * 2) * stepHex.z;
                // Height is sampled from the terrain at x and z, so each model sits on the ground.
                float y = map.GetExactTerrainHeight(new WorldCoord(x, 0, z));
                
                // A position already used is drawn again: i is decremented so the same iteration
                // repeats, and num models are still placed.
                if (MapTile.HasThis(returnValue, x, y, z))
                {
                    i--;
                    continue;
                }
                string model;
                // Index 0 gets a vehicle-mine sign and index 1 a foot-mine sign. After that, even
                // indices get foot mines and odd ones vehicle mines; with num of 1, only the
                // vehicle sign appears.
                if (i == 0)
                    model = "VehicleMine_Sign_ResizeSmall_Scenery";
                else if (i == 1)
                    model = "FootMine_Sign_ResizeSmall_Scenery";
                else
                    model =  (i % 2 == 0) ? "FootMine_Smine35_ResizeTiny_Scenery": "VehicleMine_Teller35_ResizeTiny_Scenery";
                returnValue.Add(new WorldCoordAndName(new WorldCoord(x,y,z), model,
                                                      null));

            }
            return returnValue;
        }
        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            // The angle is π minus 2π times a random float, so a draw of 0 gives π and a draw of
            // 0.25 gives π/2.
            return (float) (Math.PI - 2*FluffyRandGen.NextFloat()*Math.PI);
        }
        bool IMapTile.IgnoreGraphicsOnPaperMap()
        {
            return false;
        }
    }
}
