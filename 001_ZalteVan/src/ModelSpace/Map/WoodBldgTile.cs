/*
 * Defines the wood-building terrain: its movement cost for each mover type, its appearance values,
 * sight blocking, cover for hiding, and a defense modifier of 1. GetModelCoordinatesAndName uses
 * the random generator to scatter scenery models over a hex. It chooses either one building with a
 * garden or two to four models placed on a two-by-two grid of spots. Every model name it emits
 * appears in the list returned by GetModelAndBillboardPrefixList.
 */
namespace ZalteVan.ModelSpace.Map
{
    using System;
    using System.Collections.Generic;

    using ZalteVan.ModelSpace.Conflict_of_Heroes;
    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.Properties;
    using ZalteVan.DORVADEX;
    using ZalteVan.DORVADEX.RandomNumbers;
    using ZalteVan.ModelSpace.GameOptions;

    using Microsoft.Xna.Framework.Graphics;

    [Serializable]
    public class WoodBldgTile : MapTile, IMapTile
    {
        private const string Name = "Wood Building";

        string IMapTile.GetName()
        {
            return Name;
        }

        /// <summary>
        /// Infantry pays 1, tracked units pay 2 and wheeled units cannot enter. Any other move type
        /// falls back to 1.
        /// </summary>
        int IMapTile.GetMoveCost(Piece piece)
        {
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 1;
                case TerrainMoveType.WheelTerrain:
                    return CohConstants.InfiniteCost;
                case TerrainMoveType.TankTerrain:
                    return 2;
            }

            return 1;
        }

        Color IMapTile.GetColor()
        {
            return new Color(200, 100, 200);
        }

        float IMapTile.GetHeight()
        {
            return 2.0f;
        }

        bool IMapTile.DoesBlockSight(float height)
        {
            return true;
        }

        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            return 1;
        }
        bool IMapTile.SetInParser()
        {
            return true;
        }

        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            return new List<string> { "WoodBldg", "GardenWoodBldg", "SceLtWoods", "Accessories" };
        }

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 4;
        }

        string IMapTile.GetTooltip()
        {
            return Resources.WoodBldgTile_GetTooltip_Buildings__Wood_____1_Defense__Foot__1_AP__Wheeled_N_A__Tracked__2_AP;
        }

        IEnumerable<WorldCoordAndName> IMapTile.GetModelCoordinatesAndName(IHexMap map, WorldCoord center, MapCoord? coord)
        {
            var result = new List<WorldCoordAndName>();
            var r = WorldCoord.GetHexSizeInWorldCoord();
            // Depth is made positive so the offsets below move in the same direction whatever the
            // sign of the hex size's z.
            r.z = Math.Abs(r.z);

            var SceSizeF = OptionManager.Instance.SceneryDensity;

            // Gives two to four models: 2 plus two independent draws of 0 or 1.
            var numBuildings = (int)(2 + FluffyRandGen.Next(2) + FluffyRandGen.Next(2));

            float x, z, y;

            // One base angle is shared by the buildings in this hex, so buildings turned from it
            // in quarter turns stay aligned with each other.
            float randRotate = FluffyRandGen.NextFloat() * 2 * (float)Math.PI;

            float thingX = 1.0f;
            float thingZ = 1.0f;

            // About one hex in five gets a single building with a garden instead of a cluster.
            if (FluffyRandGen.Next(100) < (int)(20))
            {
                thingX = 0.5f;
                thingZ = 0.50f;
                // With a fraction of 0.5 the offset is -0.35r + 0.175r + r/7, which is about 0.03
                // of the hex size behind the center on each axis. This pair therefore sits near
                // the middle of the hex.
                x = center.x - (r.x) * 0.35f + (r.x) * (thingX / 2) * 0.35f * 2 + r.x / 7;
                z = center.z - (r.z) * 0.35f + (r.z) * (thingZ / 2) * 0.35f * 2 + r.z / 7;
                y = map.GetExactTerrainHeight(new WorldCoord(x, 0, z));

                var divisor = 4.0f;
                var randInt = (float)FluffyRandGen.Next((int)divisor);
                var rotationY = randRotate + 2 * (float)Math.PI * randInt / divisor;

                result.Add(new WorldCoordAndName(
                  new WorldCoord(x, y, z), null, 
                  "WoodBldg",
                  rotationY));

                // The garden turns in 10-degree steps (36 per full turn) from the same base angle,
                // independently of the building's quarter turn.
                divisor = 36.0f;
                randInt = (float)FluffyRandGen.Next((int)divisor);
                rotationY = randRotate + 2 * (float)Math.PI * randInt / divisor;

                result.Add(new WorldCoordAndName(
                    new WorldCoord(x, y, z), null, 
                    "GardenWoodBldg",
                    rotationY));
            }
            else
            {
                
                for (int i = 0; i < numBuildings;)
                {
                    // Each model lands on one of four spots, picked by drawing 0 or 1 on each
                    // axis. The first model is forced onto spot (1,1).
                    thingX = FluffyRandGen.Next(2);
                    thingZ = FluffyRandGen.Next(2);
                    if (i == 0)
                    {
                        thingX = 1.0f;
                        thingZ = 1.0f;
                    }

                    // A fraction of 1 gives center + r/7 (about +0.14r), and a fraction of 0 gives
                    // center - 0.35r + r/7 (about -0.21r). The spots are therefore about 0.35 of
                    // the hex size apart.
                    x = center.x - (r.x) * 0.35f + (r.x) * (thingX / 2) * 0.35f * 2 + r.x / 7;
                    z = center.z - (r.z) * 0.35f + (r.z) * (thingZ / 2) * 0.35f * 2 + r.z / 7;
                    y = map.GetExactTerrainHeight(new WorldCoord(x, 0, z));

                    // When HasThis reports the spot as taken, the loop retries without advancing
                    // i, so each model gets its own spot. At most four models can fit on the four
                    // spots.
                    if (HasThis(result, x, y, z))
                    {
                        continue;
                    }


                    // From the third model on, 15% become accessories and 15% of the rest become
                    // light woods, about 12.75% overall. Every other model is a building.
                    if (i > 1 && FluffyRandGen.Next(100) < 15)
                    {
                        float rotationY = 2 * (float)Math.PI * FluffyRandGen.NextFloat();
                        result.Add(new WorldCoordAndName(
                            new WorldCoord(x, y, z), null, 
                            "Accessories",
                            rotationY));
                    }
                    else if (i > 1 && FluffyRandGen.Next(100) < 15)
                    {
                        float rotationY = 2 * (float)Math.PI * FluffyRandGen.NextFloat();
                        result.Add(new WorldCoordAndName(
                            new WorldCoord(x, y, z), null, 
                        "SceLtWoods",
                        rotationY));
                    }
                    else
                    {
                        var divisor = 4.0f;
                        var randInt = (float)FluffyRandGen.Next((int)divisor);
                        var rotationY = randRotate + 2 * (float)Math.PI * randInt / divisor;

                        result.Add(new WorldCoordAndName(
                              new WorldCoord(x, y, z), null, 
                              "WoodBldg",
                              rotationY));
                    }

                    i++;
                }
            }

            return result;
        }

        bool IMapTile.HasShrubbery()
        {
            return false;
        }
    }
}
