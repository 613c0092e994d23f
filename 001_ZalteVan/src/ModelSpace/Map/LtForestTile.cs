/*
 * Sets the game rules and scenery for one kind of wooded map tile: a move cost per mover type, a
 * fixed defense modifier of 1, sight blocking at any height and cover for hiding. It also supplies
 * the randomized positions, scale, tint and model names used to draw its scenery. Every IMapTile
 * member is implemented explicitly, so callers reach them only through an IMapTile reference.
 * Scenery values draw from FluffyRandGen on each call, so repeated calls give different results.
 */
#region

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.Properties;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX.RandomNumbers;

#endregion

namespace ZalteVan.ModelSpace.Map {
    /// <summary>
    /// Takes the defense modifier from MapTile and implements everything else through IMapTile.
    /// </summary>
    [Serializable]

    public class LtForestTile : MapTile, IMapTile {
        private const string Name = "Lt. Woods"; // must be "unlocalized" because serialized

        string IMapTile.GetName() {
            return Name;
        }

        /// <summary>
        /// Infantry pays 0, wheeled 2 and tank 1; any other move type falls to the default of 1.
        /// </summary>
        int IMapTile.GetMoveCost(Pieces.Piece piece) {
            switch (piece.Mover.GetTerrainMoveType()) {
                case TerrainMoveType.InfantryTerrain:
                    return 0;
                case TerrainMoveType.WheelTerrain:
                    return 2;
                case TerrainMoveType.TankTerrain:
                    return 1;
                default:
                    return 1;
            }
        }
        Color IMapTile.GetColor() { return Color.LightGreen; }
        float IMapTile.GetHeight() { return 2.0f; }
        /// <summary>
        /// Blocks sight whatever observer height is passed.
        /// </summary>
        bool IMapTile.DoesBlockSight(float height) { return true; }
        bool IMapTile.DoesProvideCoverForHiding() { return true; }

        /// <summary>
        /// Returns 1 for every attacker, target and map.
        /// </summary>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target) {
            return 1;
        }

        /// <summary>
        /// The count is fixed at 15. Scale is 0.05 times the sum of three draws, each weighted
        /// 0.33; draws of 0.5 give 0.05 × 0.495 = 0.02475. Tint adds random offsets to 100, 100 and
        /// 230, so draws of 50, 50 and 10 give (150, 150, 240).
        /// </summary>
        void IMapTile.InstancedSceneryInfo(out int number, out float scale, out Color tint) {
            number = 15;
            scale = 0.05f*(FluffyRandGen.NextFloat()*0.33f + 
                           FluffyRandGen.NextFloat()*0.33f + 
                           FluffyRandGen.NextFloat()*0.33f);
            tint = new Color((byte)(FluffyRandGen.Next(155) + 100), (byte)(FluffyRandGen.Next(155) + 100), (byte)(FluffyRandGen.Next(25) + 230));
        }

        bool IMapTile.SetInParser() { return true; }
        int IMapTile.GetDiffuseAtlasIndex() { return 1; }
        string IMapTile.GetTreePrefix() { return @"Trees/Pine"; }

        /// <summary>
        /// Returns null, not an empty sequence; the billboard method below does the same.
        /// </summary>
        IEnumerable<WorldCoord> IMapTile.GetTreeCoordinates(IHexMap map, WorldCoord center) {
            return null;
        }

        IEnumerable<WorldCoord> IMapTile.GetBillboardCoordinates(IHexMap map, WorldCoord center) {
            return null;
        }

        /// <summary>
        /// Places (int)(10 × SceneryDensity) points, so a density of 0.75 gives 7 and a density of
        /// 0 gives none. Each x and z runs from center − 0.34 × hex size to center + 0.34 × hex
        /// size as NextFloat goes from 0 to 1. z uses the absolute hex size so that span starts
        /// below center even when the size is negative. Height comes from the terrain at that
        /// point.
        /// </summary>
        IEnumerable<WorldCoord> IMapTile.GetInstancedSceneryCoordinates(IHexMap map, WorldCoord center) {
            var result = new List<WorldCoord>();
            var hexDist = WorldCoord.GetHexSizeInWorldCoord();
            hexDist.z = Math.Abs(hexDist.z);
            var d = OptionManager.Instance.SceneryDensity;
            for (int i = 0, r = (int)(10 * d); i < r; ++i) {
                float xOffset = center.x - hexDist.x * 0.34f + hexDist.x * FluffyRandGen.NextFloat() * 0.34f * 2;
                float zOffset = center.z - hexDist.z * 0.34f + hexDist.z * FluffyRandGen.NextFloat() * 0.34f * 2;
                float yOffset = map.GetExactTerrainHeight(new WorldCoord(xOffset, 0, zOffset));
                result.Add(new WorldCoord(xOffset, yOffset, zOffset));
            }
            return result;
        }

        /// <summary>
        /// Repeats act as weights: 30 birch entries cycle three names, 6 ground-cover entries cycle
        /// two, and 6 single entries follow, 42 in all. A uniform pick gets each birch name 10
        /// times in 42.
        /// </summary>
        [System.ComponentModel.Localizable(false)]
        List<string> IMapTile.GetModelAndBillboardPrefixList() {
            return new List<string> { 
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "LtWoods_Birch01_Resize_NoCull", "LtWoods_Birch02_Resize_NoCull", "LtWoods_Birch03_Resize_NoCull",
                "GroundCover_Birch01Ferns_NoCull_Resize", "GroundCover_Birch02Undergrowth_NoCull_Resize",
                "GroundCover_Birch01Ferns_NoCull_Resize", "GroundCover_Birch02Undergrowth_NoCull_Resize",
                "GroundCover_Birch01Ferns_NoCull_Resize", "GroundCover_Birch02Undergrowth_NoCull_Resize",
                "LtWoods_Birch04deadLeaves_Resize_NoCull", "LtWoods_Birch04dead_Resize_NoCull", 
                "LtWoods_Birch04fallenLeaves_Resize_NoCull", "LtWoods_Birch04fallen_Resize_NoCull",
                "LtWoods_Birch04stumpsLeaves_Resize_NoCull", "LtWoods_Birch04stumps_Resize_NoCull",
            };
        }

        /// <summary>
        /// Localized text, unlike the serialized Name.
        /// </summary>
        string IMapTile.GetTooltip() {
            return Resources.LtForestTile_GetTooltip_Woods__Light_____1_Defense__Wheeled__2_AP__Tracked__1_AP;
        }

        string IMapTile.ShrubType() { return "LtWoods"; }
        bool IMapTile.HasShrubbery() { return true; }
    }
}
