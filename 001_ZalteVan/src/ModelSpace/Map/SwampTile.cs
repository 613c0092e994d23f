/*
 * Marsh terrain with its own movement costs per mover and a fixed defense modifier. When a wheeled
 * or tracked piece enters, it rolls two six-sided dice: a low roll immobilizes the piece, and
 * either outcome is reported through Subject. It also drives scenery: it gives the count, scale
 * and tint of instanced models. It samples their positions inside the hex on the terrain surface,
 * and the number of positions grows with the scenery density option.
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

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class SwampTile : MapTile, IMapTile
    {
        private const string Name = "Marsh";

        #region IMapTile Members

        string IMapTile.GetName()
        {
            return Name;
        }

        /// <summary>
        /// Infantry and tracked movers pay 2, wheeled movers get CohConstants.InfiniteCost, and any
        /// other type pays 1.
        /// </summary>
        int IMapTile.GetMoveCost(Piece piece)
        {
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 2;
                case TerrainMoveType.WheelTerrain:
                    return CohConstants.InfiniteCost;
                case TerrainMoveType.TankTerrain:
                    return 2;
                default:
                    return 1;
            }
        }

        Color IMapTile.GetColor()
        {
            return Color.Cyan;
        }

        /// <summary>
        /// Returns a fixed modifier of 1, whatever the attacker, target and map.
        /// </summary>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            return 1;
        }

        /// <summary>
        /// Only wheeled and tracked pieces roll; infantry and other types enter with no effect and
        /// no report.
        /// </summary>
        void IMapTile.WhenPieceEntersThis(Piece piece, IHexMap map, MapCoord inHex, MapCoord fromHex, GameTime gameTime, Context context, Random rand, HexProperty.OneProperty oneProperty)
        {
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.WheelTerrain:
                case TerrainMoveType.TankTerrain:
                    {
                        // Each rand.Next(6) gives 0 to 5, so adding 2 yields a two-dice total from
                        // 2 to 12. Draws of 1 and 2 give 5, which is below 6 and immobilizes the
                        // piece. Totals of 2 to 5 come up in 10 of the 36 equally likely pairs.
                        int result = rand.Next(6) + rand.Next(6) + 2;
                        if (result < 6)
                        {
                            piece.ImmobilizedTurns = CohConstants.InfiniteCost;
                            Subject.Report(string.Format(Resources.SwampTile_WhenPieceEntersThis__0_____1____2__becomes_immobilized_, result, 6, piece.GetName()));
                        }
                        else
                        {
                            Subject.Report(string.Format(Resources.SwampTile_WhenPieceEntersThis__0_____1____2__avoids_becoming_immobilized_, result, 6, piece.GetName()));
                        }
                    }
                    break;
            }
        }

        bool IMapTile.VehiclesShouldAvoid()
        {
            return true;
        }

        bool IMapTile.SetInParser()
        {
            return true;
        }

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 5;
        }

        IEnumerable<WorldCoord> IMapTile.GetBillboardCoordinates(IHexMap map, WorldCoord center)
        {
            // Marsh has no billboards; callers get null rather than an empty sequence.
            return null;
        }

        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            return new List<string> { "Swamp" };
        }

        string IMapTile.GetTooltip()
        {
            return Resources.
                SwampTile_GetTooltip_Marsh____1_Defense__Foot__2_AP__Wheeled_N_A__Tracked__2__AP;
        }


        void IMapTile.InstancedSceneryInfo(out int number, out float scale, out Color tint)
        {
            number = 15;
            scale = (FluffyRandGen.NextFloat() * 0.33f +
                     FluffyRandGen.NextFloat() * 0.33f +
                     FluffyRandGen.NextFloat() * 0.33f) * 0.05f;

            // Red and green start at 100, while blue starts at 230 with a narrow spread, so on
            // average the tints lean toward blue.
            tint = new Color((byte)(FluffyRandGen.Next(155) + 100),
                             (byte)(FluffyRandGen.Next(155) + 100),
                             (byte)(FluffyRandGen.Next(25) + 230));
        }

        IEnumerable<WorldCoord> IMapTile.GetInstancedSceneryCoordinates(IHexMap map, WorldCoord center)
        {
            var result = new List<WorldCoord>();
            WorldCoord wc = WorldCoord.GetHexSizeInWorldCoord();
            wc.z = Math.Abs(wc.z);

            double n = ModelSpace.GameOptions.OptionManager.Instance.SceneryDensity;
            // The cast truncates toward zero: density 1.0 gives 4 points, 0.6 gives 2 (from 2.4),
            // and 0.2 gives none, so an empty list is returned.
            int count = (int) (4.0f * n);
            for (int i = 0; i < count; i++)
            {
                // For a draw r, the position is center.x + wc.x * 0.34 * (2r - 1), so r = 0.5
                // lands on the center and the spread reaches 34% of the hex size on each side.
                float x = center.x - wc.x * 0.34f + wc.x * FluffyRandGen.NextFloat() * 0.34f * 2.0f;
                float z = center.z - wc.z * 0.34f + wc.z * FluffyRandGen.NextFloat() * 0.34f * 2.0f;
                // The height comes from the terrain at that spot, so each scenery instance sits on
                // the ground.
                float y = map.GetExactTerrainHeight(new WorldCoord(x, 0, z));
                result.Add(new WorldCoord(x, y, z));
            }
            return result;
        }

       

        bool IMapTile.HasShrubbery()
        {
            return true;
        }

        string IMapTile.ShrubType()
        {
            return "Swamp";
        }

        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }

        #endregion
    }
}
