/*
 * Stone ruins terrain: a hex 2 high that blocks sight, gives cover for hiding and has a defense
 * modifier of 2. Foot pieces pay 2 to enter, tracked pieces 4, wheeled pieces get
 * CohConstants.InfiniteCost, and other move types pay 1. A wheeled or tracked piece that enters
 * rolls two dice and may become immobilized. The model's rotation is a random multiple of 45°.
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
	public class RuinStoneTile : MapTile, IMapTile
	{
	    private const string Name = "Stone Ruins";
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
	                return 4;
	            default:
	                return 1;
	        }
	    }

	    Color IMapTile.GetColor() { return Color.DarkViolet; }

	    float IMapTile.GetHeight() { return 2f; }
	    bool IMapTile.DoesBlockSight(float height) { return true; }
	     
	    bool IMapTile.DoesProvideCoverForHiding() { return true; }

	    protected override int DefenseModf(IHexMap map, Piece attacker, Piece target) { return 2; }

	    void IMapTile.WhenPieceEntersThis(Piece piece, IHexMap map, MapCoord inHex, MapCoord fromHex, GameTime gameTime, Context context, Random rand, HexProperty.OneProperty oneProperty)
	    {
	        switch (piece.Mover.GetTerrainMoveType())
	        {
	            case TerrainMoveType.WheelTerrain:
	            case TerrainMoveType.TankTerrain:
	                // Each rand.Next(6) gives 0 to 5, so the sum plus 2 matches two six-sided dice
	                // and ranges from 2 to 12.
	                int roll = rand.Next(6) + rand.Next(6) + 2;
	                // Rolls of 2 to 5 immobilize, which is 10 of the 36 outcomes; a roll of 6 or
	                // more escapes.
	                if (roll < 6)
	                {
                        // InfiniteCost is used as the immobilized turn count; foot pieces never
                        // roll.
                        piece.ImmobilizedTurns = CohConstants.InfiniteCost;
	                    MapTile.Subject.Report(string.Format(Resources.RuinStoneTile_WhenPieceEntersThis__0_____1____2__becomes_immobilized_, roll, 6, piece.GetName()));
	                }
	                else
	                {
                        MapTile.Subject.Report(string.Format(Resources.RuinStoneTile_WhenPieceEntersThis__0_____1____2__avoids_becoming_immobilized_, roll, 6, piece.GetName()));
	                }
	                break;
	        } 
        }
        bool IMapTile.VehiclesShouldAvoid() { return true; }
	    bool IMapTile.SetInParser() { return true; }
        int IMapTile.GetDiffuseAtlasIndex() { return (int)DiffuseAtlasCodes.StoneRuins; }
        List<string> IMapTile.GetModelAndBillboardPrefixList() { return new List<string>() { "Ruins_Brick" }; }
        string IMapTile.GetTooltip() { return Resources.RuinStoneTile_GetTooltip_Ruins__Stone_____2_Defense__Foot__2_AP__Wheeled_N_A__Tracked__4__AP; }

        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            // Draws from FluffyRandGen without using map or coord, so repeated calls for the same
            // hex can give different angles.
            int i = FluffyRandGen.Next(8);
            return MathHelper.TwoPi/8f*i;
        }
	}
}
