/*
 * Water terrain. Infantry and unlisted movers pay 5 to enter, while wheeled and tracked movers get
 * CohConstants.InfiniteCost. It marks itself as water and applies separate defense modifiers
 * against ordinary attacks and against artillery. Its shrub type reuses the tile name.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class WaterTile : MapTile, IMapTile
    {
        private const string Name = "Water";

        #region IMapTile Members

        string IMapTile.GetName()
        {
            return Name;
        }

        bool IMapTile.IsWater()
        {
            return true;
        }

        int IMapTile.GetMoveCost(Piece piece)
        {
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 5; // BIG COST
                case TerrainMoveType.WheelTerrain:
                    return ModelSpace.Conflict_of_Heroes.CohConstants.InfiniteCost;
                case TerrainMoveType.TankTerrain:
                    return ModelSpace.Conflict_of_Heroes.CohConstants.InfiniteCost;
                default:
                    return 5;
            }
        }

        Color IMapTile.GetColor()
        {
            return Color.Aqua;
        }

        /// <summary>
        /// Ordinary attacks get -1, while DefenseModfVsArtillery below gives +1, so the two cases
        /// differ in sign.
        /// </summary>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            return -1;
        }

        int IMapTile.DefenseModfVsArtillery(IHexMap map, Piece target)
        {
            return 1;
        }

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 3;
        }

        string IMapTile.GetTooltip()
        {
            return Resources.
                WaterTile_GetTooltip_Water____1_Defense__Foot__4_AP__Wheeled_N_A__Tracked_N_A;
        }

        bool IMapTile.HasShrubbery()
        {
            return true;
        }

        string IMapTile.ShrubType()
        {
            // Returns the same constant as GetName, so renaming the tile also changes its shrub
            // type.
            return Name;
        }

        #endregion
    }
}
