/*
 * Defines the map terrain tiles and their rules for movement cost, sight, defence, river edges and
 * scenery placement. MapTile supplies a default for every IMapTile member. RiverTile and
 * OrchardTile re-implement IMapTile themselves, so calls made through the interface reach their
 * explicit members where they have one and fall back to MapTile's otherwise. The three defence
 * queries all funnel into one protected virtual DefenseModf that subclasses override. NATO symbol
 * textures sit in one static dictionary that every tile shares, keyed by tile name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using HexProperty=ZalteVan.ModelSpace.Map.HexProperty;

namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// A MapTile represents the smallest bit of terrain.  It is immutable.
    /// MaoTiles do NOT include units that are ON them nor properties.
    /// </summary>
    [Serializable]
	public class MapTile: IMapTile
	{
        public static Subject Subject = new Subject();

        /// <summary>
        /// Subclasses declare their own Name constant and return it from their own GetName, so this
        /// value is only reported for a plain MapTile.
        /// </summary>
        private const string Name = @"abstract";

        [NonSerialized]
        private static readonly Dictionary<string, List<Texture2D>> NatoSymbols = new Dictionary<string, List<Texture2D>>();

        #region implementation of public methods

        string IMapTile.GetName()
        {
            return Name;
        }

        /// <summary>
        /// Return the cost to move a piece of the passed TerrainMoveType across this map tile
        /// </summary>
        /// <param name="piece"></param>
        /// <returns></returns>
        int IMapTile.GetMoveCost(Piece piece)
        {
            return 0;
        }

        bool IMapTile.NegatesRoads()
        {
            return false;
        }

        Color IMapTile.GetColor()
        {
            return Color.LightGreen;
        }


        int IMapTile.GetDir()
        {
            // Every one of the six low bits is set (63).
            return 0x3F;
        }

        bool IMapTile.IsCenterToEdge()
        {
            return false;
        }

        bool IMapTile.IsAlongEdge()
        {
            return false;
        }

        bool IMapTile.ShouldDrawOnMap()
        {
            return true;
        }

        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
            // Hands this tile to the map, which stores it at c and does its rebuilding;
            // SetTileWithoutRebuilding below skips that step.
            map.SetTile(c, this);
        }

        public void SetTileWithoutRebuilding(IHexMap map, MapCoord c)
        {
            map.SetTileWithoutRebuilding(c, this);
        }

        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
            //do nothing
        }

        void IMapTile.SetProperty(IHexMap map, MapCoord c, int number)
        {
            //do nothing
        }

        void IMapTile.SetProperty(IHexMap map, MapCoord c, TeamName? teamName, PlayerName? playerName)
        {
            //do nothing
        }

        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            //do nothing
        }

        bool IMapTile.DoesBlockSight(float height)
        {
            return false;
        }

        bool IMapTile.DoesBlockSightAnyHeight()
        {
            return false;
        }

        public bool DoesProvideCoverForHiding()
        {
            return false;
        }

        float IMapTile.GetHeight()
        {
            return 0f;
        }

        Texture2D IMapTile.GetDesignTexture()
        {
            return DesignTexture;
        }

        void IMapTile.SetDesignTexture(Texture2D tx)
        {
            DesignTexture = tx;
        }

        void IMapTile.InstancedSceneryInfo(out int number, out float scale, out Color tint)
        {
            number = 0;
            scale = 1;
            tint = Color.White;
        }

        bool IMapTile.IsWater()
        {
            return false;
        }

        bool IMapTile.HasShrubbery()
        {
            return false;
        }

        string IMapTile.ShrubType()
        {
            return null;
        }

        Model IMapTile.GetModelForThisTile()
        {
            return null;
        }

        void IMapTile.WhenPieceEntersThis(Piece pc, IHexMap map, MapCoord inHex, MapCoord fromHex, GameTime gameTime, Context context, Random rand, HexProperty.OneProperty oneProperty)
        {
            //do nothing
        }

        bool IMapTile.AIShouldAvoid(Piece pc, HexProperty.OneProperty oneProperty)
        {
            return false;
        }

        void IMapTile.GetTileDefenseValues(out int redDefense, out int blueDefense)
        {
            // The -1 values are the base default; no tile in this file overrides them.
            redDefense = -1;
            blueDefense = -1;
        }

        int IMapTile.DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            // All three interface overloads end up in the same virtual method, so a subclass only
            // overrides that one to change every defence query.
            return DefenseModf(map, attacker, target);
        }

        int IMapTile.DefenseModf(IHexMap map)
        {
            // Passing nulls for both pieces means an override must accept a missing attacker and
            // target.
            return DefenseModf(map, null, null);
        }

        int IMapTile.DefenseModfVsArtillery(IHexMap map, Piece target)
        {
            // The artillery case passes only the target, with a null attacker.
            return DefenseModf(map, null, target);
        }

        protected virtual int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            return 0;
        }

        bool IMapTile.SetInParser()
        {
            return false;
        }

        bool IMapTile.IsPlaceableInEditor()
        {
            return true;
        }

        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            return null;
        }

        string IMapTile.GetTreePrefix()
        {
    	  return null;
    	}

        IEnumerable<WorldCoord> IMapTile.GetBillboardCoordinates(IHexMap map, WorldCoord wcCenter)
        {
    	  return null;
    	}

        IEnumerable<WorldCoord> IMapTile.GetInstancedSceneryCoordinates(IHexMap map, WorldCoord center)
        {
    	  return null;
    	}

        IEnumerable<WorldCoord> IMapTile.GetTreeCoordinates(IHexMap map, WorldCoord center)
        {
    	  return null;
    	}

        string IMapTile.GetDecalName(MapCoord coord, IHexMap map)
        {
            return null;
        }

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 0;
        }

        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            return 0;
        }

        string IMapTile.GetTooltip()
        {
            // Returns an empty string rather than null.
            return ""; // This tile has nothing to say to the tool tips :(!
        }

        public string[] GetListModelPrefixRemove()
        {
            return null;
        }

        IEnumerable<WorldCoordAndName> IMapTile.GetModelCoordinatesAndName(IHexMap map, WorldCoord center, MapCoord? coord)
        {
            // Produces a single entry at the tile centre with a null name, lifted to the exact
            // terrain height found at that x and z.
            var list = new List<WorldCoordAndName>();
            float wcX = center.x;
            float wcZ = center.z;
            float wcY = map.GetExactTerrainHeight(new WorldCoord(wcX, 0, wcZ));
            string name = null;
            list.Add(new WorldCoordAndName(new WorldCoord(wcX, wcY, wcZ), name, null));
            return list;
        }

        protected static bool HasThis(IEnumerable<WorldCoordAndName> list, float x, float y, float z)
        {
            // Matches by WorldCoord equality, so a point only counts as present if all of x, y and
            // z are equal.
            return list.Any(a=> a.WorldCoord == new WorldCoord(x,y,z));
        }

        //coord is the coord position around center that we want to check for, and adjust if necessary. 
        //Center is the center of the tile.
        protected static void AddIfInHex(IHexMap map, Vector2 pos, MapCoord mapCoord, List<WorldCoord> list)
        {
            // Converts the planar point (X, Y becomes world x, z) to its hex and adds it only if
            // that hex is mapCoord, which keeps jittered scenery from spilling into a neighbouring
            // hex.
            var temp = new WorldCoord(pos.X, 0, pos.Y);
            var mc = (MapCoord)temp;
            if (mc == mapCoord)
            {
                // The height is looked up only after the hex check passes, at the point's own x
                // and z rather than at the hex centre.
                float y = map.GetExactTerrainHeight(new WorldCoord(pos.X, 0, pos.Y));
                list.Add(new WorldCoord(pos.X, y, pos.Y));
            }
        }

        void IMapTile.AddNatoSymbol(string tileName, Texture2D tex)
        {
            List<Texture2D> list;
            // Creates the list on the first texture for a name and appends after that, so
            // registering the same texture twice puts it in the list twice.
            if (NatoSymbols.TryGetValue(tileName, out list))
            {
                list.Add(tex);
            }
            else
            {
                list = new List<Texture2D>();
                NatoSymbols[tileName]=list;
                list.Add(tex);
            }
        }

        bool IMapTile.IgnoreGraphicsOnPaperMap()
        {
            return true;
        }

        public bool VehiclesShouldAvoid()
        {
            return false;
        }

        public float GetDecalRotation(MapCoord coord, IHexMap map)
        {
            return 0;
        }

        Texture2D IMapTile.NatoSymbol(string tileName, MapCoord coord)
        {
            List<Texture2D> all;
            if (NatoSymbols.TryGetValue(tileName, out all))
            {
                // The coordinate's hash chooses the texture, so a given hex keeps showing the same
                // symbol. The modulo is taken before Math.Abs, which keeps the index in range even
                // for negative hashes: hash -7 with 3 textures gives -7 % 3 = -1, and Abs turns
                // that into index 1.
                return all[Math.Abs(coord.GetHashCode()%all.Count)];
            }
            else
            {
                // Returns null when no texture was ever registered under tileName.
                return null;
            }
        }

        #endregion
		
        #region fields

        /// <summary>
        /// The height of active-area scenery: trees and billboards.
        /// </summary>
        protected const float ObjectHeightWorldCoord = 2f;

        /// <summary>
        /// Not serialized, so a deserialized tile has no design texture until SetDesignTexture is
        /// called again.
        /// </summary>
        [NonSerialized]
        protected Texture2D DesignTexture;

        #endregion

	}

    /// <summary>
    /// A river is recorded as edge bits in the map's river data instead of as a stored tile. Dir is
    /// the direction mask that GetDir reports.
    /// </summary>
    [Serializable]
    public class RiverTile : MapTile, IMapTile
    {
        private const string Name = @"River";

        public int Dir { get; set; }

        public RiverTile()
        {
            Dir = 0;
        }

    	string IMapTile.GetName()
    	{
    		return Name;
    	}

        int IMapTile.GetMoveCost(Piece piece)
        {
            // Infantry pays 4, wheeled and tracked movers cannot cross, and any other move type
            // (the default branch) pays 1.
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 4;
                case TerrainMoveType.WheelTerrain:
                    return ZalteVan.ModelSpace.Conflict_of_Heroes.CohConstants.InfiniteCost;
                case TerrainMoveType.TankTerrain:
                    return ZalteVan.ModelSpace.Conflict_of_Heroes.CohConstants.InfiniteCost;
                default: //air
                    return 1;
            }
        }

        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            // Every defence query made from a river hex gets -1, whatever the attacker or target.
            return -1;
        }

        Color IMapTile.GetColor()
        {
            var teal = new Color(64, 128, 128);
            return teal;
        }


        int IMapTile.GetDir()
        {
            return Dir;
        }

        bool IMapTile.IsCenterToEdge()
        {
            return true;
        }

        //No effect.
        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
        }

        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
            // Marks the crossed edge from both sides. The neighbour across the reversed direction
            // of d gets dir ORed into its river mask, and c gets the reversed direction ORed into
            // its own. OR keeps existing bits, so repeating the call changes nothing.
            Directions opp = HexDir.GetReverse(d);
            MapCoord otherC = c.AddDir(opp);
            var oppHexDir = new HexDir(opp);
            map.SetRiver(otherC, dir | map.GetRiver(otherC));
            map.SetRiver(c, oppHexDir | map.GetRiver(c));
        }

        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            //the River properties will all be cleared with this one operation
            map.ClearRiver(c);
        }

        bool IMapTile.SetInParser()
        {
            return true;
        }

        string IMapTile.GetTooltip()
        {
            return "TODO: river description";
        }

        bool IMapTile.HasShrubbery()
        {
            return true;
        }
    }

    [Serializable]
    public class OrchardTile : MapTile, IMapTile
    {
    	private const string Name = @"Orchard";

        string IMapTile.GetName()
        {
            return Name; 
        }

        int IMapTile.GetMoveCost(Piece piece)
        {
            // Infantry crosses at no extra cost, wheeled movers pay 2, and tracked movers and the
            // default (air) branch pay 1.
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 0;
                case TerrainMoveType.WheelTerrain:
                    return 2;
                case TerrainMoveType.TankTerrain:
                    return 1;
                default: //air
                    return 1;
            }
        }

        Color IMapTile.GetColor()
        {
            return Color.LightGreen;
        }

        float IMapTile.GetHeight()
        {
            // Reports the shared scenery height of 2 world units.
            return OrchardTile.ObjectHeightWorldCoord;
        }

        bool IMapTile.DoesBlockSight(float height)
        {
            // Returns true for any height passed in.
            return true;
        }

        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }

        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            // Units defending here get +1 for every defence query.
            return 1;
        }

        void IMapTile.InstancedSceneryInfo(out int number, out float scale, out Color tint)
        {
            // Asks for 15 instances. The scale averages three random floats (their sum times 0.33)
            // and then multiplies by 0.05, which keeps it just under 0.05. The tint keeps red and
            // green at 100 or above and blue at 230 or above, giving pale, bluish colours.
            number = 15;
            scale = ((FluffyRandGen.NextFloat() + FluffyRandGen.NextFloat() + FluffyRandGen.NextFloat()) * 0.33f ) * 0.05f;
            tint = new Color((byte)(FluffyRandGen.Next(155) + 100), (byte)(FluffyRandGen.Next(155) + 100), (byte)(FluffyRandGen.Next(25) + 230));
        }

        bool IMapTile.SetInParser()
        {
            return true;
        }

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 1;
        }

        string IMapTile.GetTreePrefix()
        {
            return @"Trees/Pine";
        }

        IEnumerable<WorldCoord> IMapTile.GetTreeCoordinates(IHexMap map, WorldCoord center)
        {
            return null;
        }

        IEnumerable<WorldCoord> IMapTile.GetBillboardCoordinates(IHexMap map, WorldCoord center)
        {
            return null;
        }

        [Localizable(false)]
        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            // Localizable(false) marks this model prefix as a literal asset name, not text to
            // translate.
            return new List<string>
                       {
							"LtWoods_Birch01_Resize_NoCull"
                       };
        }

        string IMapTile.GetTooltip()
        {
            // The defence and AP figures shown come from a resource string, not from GetMoveCost
            // and DefenseModf, so changing those numbers does not update the tooltip.
            return ZalteVan.Properties.Resources.OrchardTile_GetTooltip_Orchard____1_Defense__Wheeled__2_AP__Tracked__1_AP;
        }

        string IMapTile.ShrubType()
        {
            return @"LtWoods";
        }

        bool IMapTile.HasShrubbery()
        {
            return true;
        }

        IEnumerable<WorldCoord> IMapTile.GetInstancedSceneryCoordinates(IHexMap map, WorldCoord wcCenter)
        {
            // The density acts as a per-point probability: 0 places nothing, and 1 or more tests
            // every grid point.
            double scenDensity = OptionManager.Instance.SceneryDensity;

            var list = new List<WorldCoord>();
            WorldCoord hexSize = WorldCoord.GetHexSizeInWorldCoord();

            MapCoord mapCoord = (MapCoord)wcCenter;
            hexSize.z = Math.Abs(hexSize.z);


            //Seed the random number generator to the side of the object
            //This keeps the foliage consistent when loading the game
            FluffyRandGen.Seed(((int)(mapCoord.U / 4f)) + (((int)(mapCoord.V / 4f)) * 10000));

            //Change the angle to line with the side of the hexagon on the map
            var hexAngle = (float)(FluffyRandGen.NextFloat() * Math.PI * 2);
            //Change the angle to align with the points of the hexagon on the map
            var secondAngle = (float)(hexAngle + (Math.PI / 2));

            // Columns step 0.75 along the random angle and rows step 1.25 along the perpendicular,
            // so the grid turns as a whole with hexAngle.
            var unitDistance = new Vector2((float)Math.Cos(hexAngle), (float)Math.Sin(hexAngle)) * 0.75f;
            var unitDistanceBeforeIncrement = new Vector2((float)Math.Cos(secondAngle), (float)Math.Sin(secondAngle)) * 1.25f;


            //place them all on a grid
            //We can move around in the grid randomly, but 
            //You can't move too much or the model might show up on the adjacent
            //hex on the map

            //Need to place the first model on the grid, down and to the left a set distance, by using unit * 5.
            Vector2 unitIncrements = new Vector2(wcCenter.x - unitDistanceBeforeIncrement.X*5, wcCenter.z - (unitDistanceBeforeIncrement.Y*5));


            Vector2 pos = unitIncrements;

            // The distance to move up the grid
            for (int v = 0; v < 10; v++)
            {
                // Save the X position for collums
                pos = unitIncrements;
                // The distrance to move across the map
                for (int u = 0; u < 10; u++)
                {
                    // Each grid point draws one random number for the density test and, if it
                    // passes, gets a small jitter from RandomHexBox scaled by 0.05. AddIfInHex
                    // still discards it if the jitter puts it in another hex.
                    if (FluffyRandGen.NextDouble() < scenDensity)
                    {
                        WorldCoord wcTemp = WorldCoord.RandomHexBox() * .05f;
                        var honePos = new Vector2(wcTemp.x, wcTemp.z);
                        var finalPos = pos + honePos;
                        AddIfInHex(map, finalPos, mapCoord, list);
                    }

                    // Move to the next position on this row
                    pos += unitDistance;
                }
                // Move to the next row
                unitIncrements += unitDistanceBeforeIncrement;
            }

            // Go back to the Center of Map
            unitIncrements = new Vector2(wcCenter.x - unitDistanceBeforeIncrement.X * 5 - unitDistance.X, wcCenter.z - (unitDistanceBeforeIncrement.Y * 5) - unitDistance.Y);
            // The distance to move up the grid
            for (int v = 0; v < 10; v++)
            {
                // Save the X position for collums
                pos = unitIncrements;
                // The distrance to move across the map
                for (int u = 0; u < 10; u++)
                {
                    if (FluffyRandGen.NextDouble() < scenDensity)
                    {
                        WorldCoord wcTemp = WorldCoord.RandomHexBox() * .05f;
                        var honePos = new Vector2(wcTemp.x, wcTemp.z);
                        var finalPos = pos + honePos;
                        AddIfInHex(map, finalPos, mapCoord, list);
                    }

                    // Move to the next position on this row
                    pos -= unitDistance;
                }
                // Move to the next row
                unitIncrements += unitDistanceBeforeIncrement;
            }

            // Only points that passed both the density test and the hex check are returned, so the
            // list may be empty. The random calls run in a fixed order after seeding, which makes
            // the result repeat for the same hex and density.
            return list;
        }

    }
}
