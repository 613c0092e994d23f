/*
 * Wood ruins terrain: a hex 2 high that blocks sight, gives hiding cover and has a defense
 * modifier of 1. Foot pieces pay 2 to enter, tracked pieces 3, wheeled pieces get
 * CohConstants.InfiniteCost, and others pay 1. For rendering, it scatters Ruins_Wood models over a
 * 3×3 grid of cells inside the hex. The first model goes in the middle cell, any cell already used
 * is redrawn, and each model is turned by quarter turns from one random start angle.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Random = System.Random;

namespace ZalteVan.ModelSpace.Map
{
	[Serializable]
	public class RuinWoodTile : MapTile, IMapTile
	{
	    private const string Name = "Wood Ruins";

	    string IMapTile.GetName() { return Name; }

	    int IMapTile.GetMoveCost(Piece piece)
	    {
	        var moveType = piece.Mover.GetTerrainMoveType();
	        switch (moveType)
	        {
	            case TerrainMoveType.InfantryTerrain:
	                return 2;
	            case TerrainMoveType.WheelTerrain:
	                return CohConstants.InfiniteCost;
	            case TerrainMoveType.TankTerrain:
	                return 3;
	            default:
	                return 1;
	        }
	    }
	    Color IMapTile.GetColor() { return Color.DarkMagenta; }

	    float IMapTile.GetHeight() { return 2f; }
	    bool IMapTile.DoesBlockSight(float height)  { return true; }
	    bool IMapTile.DoesProvideCoverForHiding() { return true; }

	    protected override int DefenseModf(IHexMap map, Piece attacker, Piece target) { return 1; }
	    bool IMapTile.SetInParser() { return true; }

        List<string> IMapTile.GetModelAndBillboardPrefixList() { return new List<string>() { "Ruins_Wood" }; }
        int IMapTile.GetDiffuseAtlasIndex() { return (int)DiffuseAtlasCodes.WoodRuins; }

        string IMapTile.GetTooltip() { return Resources.RuinWoodTile_GetTooltip_Ruins__Wood_____1_Defense__Foot__2_AP__Wheeled_N_A__Tracked__3_AP; }
        IEnumerable<WorldCoordAndName> IMapTile.GetModelCoordinatesAndName(IHexMap map, WorldCoord center, MapCoord? coord)
        {
            var wccans = new List<WorldCoordAndName>();
            WorldCoord offset = WorldCoord.GetHexSizeInWorldCoord();
            offset.z = Math.Abs(offset.z);
            double dens = GameOptions.OptionManager.Instance.SceneryDensity;

            // The model count is 2 plus two Next(2) draws, and every model in this hex shares the
            // same start angle.
            int count = 2 + FluffyRandGen.Next(2) + FluffyRandGen.Next(2);
            double start = FluffyRandGen.NextFloat() * MathHelper.TwoPi;
            float rr = 1;
            float ss = 1;
            for (int i = 0; i < count; i++)
            {
                // rr and ss are floats, so rr / 3 below is real division; with integers 1/3 would
                // be 0 and every model would land in one column.
                rr = FluffyRandGen.Next(3);
                ss = FluffyRandGen.Next(3);
                if (i == 0)
                {
                    rr = 1; // one in the middle always
                    ss = 1;
                }
                // Cell k maps to center + (-0.35 + 0.7k/3 + 1/7)·size, so k = 0, 1 and 2 give
                // about -0.207, +0.026 and +0.260 of the hex size.
                float xx = (float)(center.x - offset.x * 0.35 + (offset.x * (rr / 3)) * .35 * 2 + offset.x/7);
                float zz = (float)(center.z - offset.z * 0.35 + (offset.z * (ss / 3)) * .35 * 2 + offset.z / 7);

                float yy = map.GetExactTerrainHeight(new WorldCoord(xx, 0, zz));
                // Redraws the cell while HasThis returns true for the candidate position; the
                // first model keeps the middle cell on every redraw.
                while (HasThis(wccans, xx, yy, zz))
                {
                    rr = FluffyRandGen.Next(3);
                    ss = FluffyRandGen.Next(3);
                    if (i == 0)
                    {
                        rr = 1;
                        ss = 1;
                    }
                    xx = (float)(center.x - offset.x * 0.35 + (offset.x * (rr / 3)) * .35 * 2 + offset.x / 7);
                    zz = (float)(center.z - offset.z * 0.35 + (offset.z * (ss / 3)) * .35 * 2 + offset.z / 7);

                    yy = map.GetExactTerrainHeight(new WorldCoord(xx, 0, zz));
                }
                int diffuseIndex = FluffyRandGen.Next(4);
                // Rotation is start plus diffuseIndex quarter turns; for example, index 2 adds
                // 180°.
                float radians = (float) (start + MathHelper.TwoPi*diffuseIndex/4.0);

                wccans.Add(new WorldCoordAndName(new WorldCoord(xx, yy, zz), null, "Ruins_Wood", radians));
            }  

            return wccans;
        }

        bool IMapTile.HasShrubbery() { return false; }
    }
}
