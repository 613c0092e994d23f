using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.Properties;
using Microsoft.Xna.Framework.Graphics;


namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// StoneBldgTile
    /// Just like a forest tile, but blocks sight beyond
    /// Note that the code for artillery not being able to fire if it does not have sight
    /// -    was added by a quirk in C#.  The act of ADDING the interface IMapTile to this tile causes the code that catches
    /// -    attempts to hit a tile beyond a dense tile from being triggered.  If you remove IMapTile from this class,
    /// -    you can then target stone building tiles 2 spaces beyond a forest tile - which you shouldn't be able to do.
    /// </summary>
    [Serializable]
    public class StoneBldgTile : MapTile, IMapTile
    {
        /// <summary>
        /// Parser identifier
        /// </summary>
        private const string Name = "Stone Building";


        string IMapTile.GetName()
        {
            return Name;
        }

        /// <summary>
        /// Amount of APs to get out of this tile.
        /// If the amount is equal to or larger than CohConstants.InfiniteCost, then the Piece cannot
        /// enter this hex.
        /// </summary>
        /// <returns></returns>
        int IMapTile.GetMoveCost(Pieces.Piece piece)
        {
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain :
                    return 1;

                case TerrainMoveType.WheelTerrain :
                    return CohConstants.InfiniteCost;

                case TerrainMoveType.TankTerrain :
                    return 3;

                default :
                    return 1;
            }
        }

        /// <summary>
        /// Default color manager, returns Purple
        /// </summary>
        /// <returns></returns>
        Color IMapTile.GetColor()
        {
            return new Color(255,128,255);
        }

        /// <summary>
        /// Purely to determine if LoS is blocked by terrain.
        /// </summary>
        /// <returns></returns>
        float IMapTile.GetHeight()
        {
            return 2;
        }

        /// <summary>
        /// Tells the system to care about dense tiles and LoS
        /// </summary>
        /// <param name="height"></param>
        /// <returns></returns>
        bool IMapTile.DoesBlockSight(float height)
        {
            return true;
        }

        /// <summary>
        /// Like a forest, it gives cover for hiding
        /// </summary>
        /// <returns></returns>
        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }

        /// <summary>
        /// Adds defensive modifiers to dice bonus while in this hex
        /// </summary>
        /// <returns></returns>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            return 2;
        }

        /// <summary>
        /// Called every time a new piece moves onto this tile, deals with any game effect consequences of that - STONE BUILDING EDITION
        /// </summary>
        void IMapTile.WhenPieceEntersThis(Piece piece, IHexMap map, MapCoord inHex, MapCoord fromHex, GameTime gameTime, Context context, Random rand, HexProperty.OneProperty oneProperty)
        {
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain :
                    return ; // infantry, you are safe

                case TerrainMoveType.WheelTerrain :
                case TerrainMoveType.TankTerrain :
                    int result = rand.Next(6) + rand.Next(6) + 2;

                    if (result < 6) // die 6 or greater means no immobilization
                    {
                        piece.ImmobilizedTurns = CohConstants.InfiniteCost;
                        Subject.Report(String.Format(Resources.SwampTile_WhenPieceEntersThis__0_____1____2__becomes_immobilized_, result, 6, piece.GetName()));
                    } // if need to immobilize
                    else
                        Subject.Report(String.Format(Resources.SwampTile_WhenPieceEntersThis__0_____1____2__avoids_becoming_immobilized_, result, 6, piece.GetName()));
                    return;
            }
            return;
        }

        /// <summary>
        /// Tells the system to care about vehicular movement competence on this tile
        /// </summary>
        /// <returns></returns>
        bool IMapTile.VehiclesShouldAvoid()
        {
            return true;
        }

        /// <summary>
        /// Keeps the parser aware of what this tile is
        /// </summary>
        /// <returns></returns>
        bool IMapTile.SetInParser()
        {
            return true;
        }

        /// <summary>
        /// Gets the texture index for the this tile's texture for rendering
        /// </summary>
        /// <returns></returns>
        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 13;
        }

        public StoneBldgTile() : base() {}

        /// <summary>
        /// Returns the name of the model file used to represent this Tile type in-and-of itself (not a modifier on a base terrain)
        /// while tiles can be overridden to implement alternative structures, the default implementation is the same for
        /// every MapTile
        /// </summary>
        /// <returns></returns>
        List<String> IMapTile.GetModelAndBillboardPrefixList()
        {
            return new List<string>() { "StoneBldg" };
        }

        /// <summary>
        /// Gets the tooltip displayed on the computer for this tile type
        /// </summary>
        /// <returns></returns>
        string IMapTile.GetTooltip()
        {
            return Resources.StoneBldgTile_GetTooltip_Buildings__Stone_____2_Defense__Foot__1_AP__Wheeled_N_A__Tracked__3__AP;
        }

        /// <summary>
        /// Provides a random Y axis rotation for different billboards representing building terrain
        /// </summary>
        /// <returns></returns>
        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            // there are eight different definitions for therandom rotation of the rendering.
            return MathHelper.TwoPi*FluffyRandGen.Next(8)/8;
        }
    }
}
