/*
 * A map tile type for trenches. It reports the tile's atlas index, name, colour and tooltip, sets
 * a move cost for each terrain move type, and writes or clears the Trench hex property. Its
 * defense modifier gives +2 to targets that are in a trench. GetModelCoordinatesAndName checks the
 * six neighbouring hexes for trenches and places edge scenery chosen from centre, solo, left and
 * right pieces.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class TrenchesTile : MapTile, IMapTile
    {
        private const string Name = "Trenches";

        public TrenchesTile()
        {
            // no content manager -- no texture -- used to get the name for design
        }

        /// <summary>
        /// Loads the design texture. The parameterless constructor leaves it unset.
        /// </summary>
        public TrenchesTile(ContentManager content)
        {
            DesignTexture = content.Load<Texture2D>("MapDesign\\trenchesDesignTexture");
        }

        #region IMapTile Members
        int IMapTile.GetDiffuseAtlasIndex()
        {
            return (int) DiffuseAtlasCodes.Trenches;
        }

        string IMapTile.GetName()
        {
            return Name;
        }

        /// <summary>
        /// Infantry and tank movers pay 1, wheeled movers pay InfiniteCost, and any other move type
        /// pays 0.
        /// </summary>
        int IMapTile.GetMoveCost(Piece piece)
        {
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 1;
                case TerrainMoveType.WheelTerrain:
                    return Conflict_of_Heroes.CohConstants.InfiniteCost;
                case TerrainMoveType.TankTerrain:
                    return 1;
                default:
                    return 0;
            }
        }

        Color IMapTile.GetColor()
        {
            return Color.Thistle;
        }

        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
        }

        /// <summary>
        /// Stores the given number. HasTrench treats any number above 0 as a trench.
        /// </summary>
        void IMapTile.SetProperty(IHexMap map, MapCoord c, int number)
        {
            map.SetProp(c, HexProperty.Types.Trench, default(HexDir), number, null, null);
        }

        /// <summary>
        /// The team-based overload always stores 1.
        /// </summary>
        void IMapTile.SetProperty(IHexMap map, MapCoord c, TeamName? teamName, PlayerName? playerName)
        {
            map.SetProp(c, HexProperty.Types.Trench, default(HexDir), 1, null, null);
        }

        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearProp(c, HexProperty.Types.Trench);
        }

        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }

        /// <summary>
        /// A null target gives 0. A null map gives 2 without checking InTrench. Otherwise the
        /// result is 2 only when the target is in a trench.
        /// </summary>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            if (target == null)
            {
                return 0;
            }
            if (map == null)
            {
                return 2;
            }
            if (!target.InTrench)
            {
                return 0;
            }
            return 2;
        }

        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            return new List<string>
                {
                    "CenterTrench_Trench04Centre_Blend_Resize_Scenery",
                    "SoloTrench_Trench04Solo_Resize_Blend_Scenery",
                    "LeftTrench_Trench04Left_Resize_Blend_Scenery",
                    "RightTrench_Trench04Right_Resize_Blend_Scenery"
                };
        }

        string IMapTile.GetTooltip()
        {
            return Properties.Resources.TrenchesTile_GetTooltip_Trench____2_Defense__Foot_;
        }

        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            // Returns π minus 2π times FluffyRandGen.NextFloat(). For a value in 0..1, the result
            // spans -π to π.
            return (float)(Math.PI - ((FluffyRandGen.NextFloat() * 2) * Math.PI));
        }

        class DirAngle
        {
            public Directions Dir;
            public float Angle;
            public WorldCoord Nudge;
            public float Rotation;
        }

        /// <summary>
        /// Checks the neighbour in the given direction. A missing property gives false, and a
        /// Trench number above 0 gives true.
        /// </summary>
        protected bool HasTrench(IHexMap map, MapCoord coord, Directions dir )
        {
            var c = coord.AddDir(dir);
            var prop = map.GetProp(c);
            return prop != null && prop[HexProperty.Types.Trench].Number > 0;
        }

        [System.ComponentModel.Localizable(false)]
        IEnumerable<WorldCoordAndName> IMapTile.GetModelCoordinatesAndName(IHexMap map, WorldCoord center, MapCoord? coord)
        {
            if (coord == null)
            {
                return null;
            }
            var result = new List<WorldCoordAndName>();
            var ns = WorldCoord.GetHexSizeInWorldCoord();
            // The absolute value is taken so that the sign of the z offset comes only from the
            // sine.
            ns.z = Math.Abs(ns.z);
            var sceneryDensity = OptionManager.Instance.SceneryDensity;
            int i = 0;
            const float w = -0.5235988f;
            float angle = 0;
            // The angle advances by h on each of the six iterations, and 6 × 1.0471976 is about
            // 2π, so one full turn is covered.
            const float h = 1.0471976f;

            const string center_name = "CenterTrench_Trench04Centre_Blend_Resize_Scenery";

            for (; i < 6; i++)
            {
                // A segment is placed for step i only when the neighbour in direction (i+5)%6 has
                // no trench. For example, i=0 checks direction 5.
                var opposite = (i + 5) % 6;
                if (!HasTrench(map, coord.Value, (Directions) opposite))
                {
                    // Places the model inward from the centre along angle - w, at 0.67 of half the
                    // hex width in x and 0.78 of half the depth in z.
                    var x = (float)(center.x + Math.Cos(angle - w) * ns.x * .67f / 2);
                    var z = (float)(center.z + Math.Sin(angle - w) * ns.z * .78f / 2);

                    // Samples the terrain height at that point so the model sits on the ground.
                    var y = map.GetExactTerrainHeight(new WorldCoord(x, 0, z));

                    // For i=0, left is direction 4 and right is direction 0. Note that right
                    // always equals i.
                    int left = (i + 4) % 6;
                    int right = (i + 6) % 6;
                    string name = center_name;
                    // Trenches on both neighbours give the solo piece, only left gives the left
                    // piece, only right gives the right piece, and neither gives the centre piece.
                    if (HasTrench(map, coord.Value, (Directions)left) && HasTrench(map, coord.Value, (Directions)right))
                    {
                        name = "SoloTrench_Trench04Solo_Resize_Blend_Scenery";
                    }
                    else if (HasTrench(map, coord.Value, (Directions) left))
                    {
                        name = "LeftTrench_Trench04Left_Resize_Blend_Scenery";
                    }
                    else if (HasTrench(map, coord.Value, (Directions) right))
                    {
                        name = "RightTrench_Trench04Right_Resize_Blend_Scenery";
                    }

                    // The model's rotation is -angle + w + π, which turns it to match its edge.
                    result.Add(new WorldCoordAndName(new WorldCoord(x, y, z), name, null, -angle + w + (float) Math.PI));
                }

                angle += h;
            }

            return result;
        }

        /// <summary>
        /// Returning false keeps the trench graphics visible on the paper map.
        /// </summary>
        bool IMapTile.IgnoreGraphicsOnPaperMap()
        {
            return false;
        }
        #endregion
    }
}
