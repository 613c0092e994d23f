/*
 * Tile named "Cemetery" that costs 0 to enter, gives hiding cover, has no shrubbery, and uses its
 * Name as the only model and billboard prefix. Most of its work is in GetBillboardCoordinates.
 * That method lays a rotated 10 by 10 grid of candidate points on each side of the hex's centre
 * line, keeps each point with the chance set by the scenery density option, and jitters it
 * slightly. Each kept point is handed to MapTile.AddIfInHex. The shared FluffyRandGen is seeded
 * from the map coordinate, so the layout repeats for the same hex.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace.GameOptions;

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class CemeteryTile : MapTile, IMapTile
    {
        // --------------------------------------------------------------------------------------------
        // GetName
        // 
        private const string Name = "Cemetery";

        string IMapTile.GetName()
        {
            return Name;
        }

        // --------------------------------------------------------------------------------------------
        // GetMoveCost
        // 
        int IMapTile.GetMoveCost( Piece piece )
        {
            // Zero cost for every piece.
            return 0;
        }

        // --------------------------------------------------------------------------------------------
        // GetColor
        // 
        Color IMapTile.GetColor()
        {
            return new Color( 128, 0, 128 );
        }

        // --------------------------------------------------------------------------------------------
        // SetProperty
        // 
        void IMapTile.SetProperty( Directions d, HexDir dir, IHexMap map, MapCoord c )
        {
        }

        // --------------------------------------------------------------------------------------------
        // HasShrubbery
        // 
        bool IMapTile.HasShrubbery()
        {
            return false;
        }

        // --------------------------------------------------------------------------------------------
        // GetDiffuseAtlasIndex
        // 
        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 0;
        }

        // --------------------------------------------------------------------------------------------
        // GetBillboardCoordinates
        // 
        IEnumerable<WorldCoord> IMapTile.GetBillboardCoordinates( IHexMap map, WorldCoord wcCenter )
        {
            // Each candidate point makes one NextDouble draw and is kept only when the draw falls
            // below this option value; there are 200 candidates over the two passes.
            double    thresh = OptionManager.Instance.SceneryDensity;

            List<WorldCoord>    list    = new List<WorldCoord>();

            WorldCoord          unitUp     = WorldCoord.GetHexSizeInWorldCoord();
            MapCoord            mapCenter  = ( MapCoord ) wcCenter;

            unitUp.z = Math.Abs( unitUp.z );

            // The seed uses U/4 and V/4 truncated to int, so hexes in the same 4 by 4 block of
            // coordinates share a seed, angle and draw sequence. For U = 9, V = 6 the seed is 2 +
            // 1 * 10000 = 10002.
            FluffyRandGen.Seed( ( int ) ( mapCenter.U / 4 ) + ( int ) ( mapCenter.V / 4 ) * 10000 );
            double  angle1  = FluffyRandGen.NextFloat() * ( MathHelper.Pi * 2 );
            double  angle2  = angle1 + ( MathHelper.Pi / 2 );
            // The grid axes are perpendicular: unitRight has length 0.75 along angle1, and unitUp2
            // has length 1.25 at angle1 + π/2. Rows are therefore 1.25 apart and points 0.75 apart
            // in world x/z.
            Vector2   unitRight = new Vector2( ( float ) Math.Cos( angle1 ), ( float ) Math.Sin( angle1 ) ) * 0.75f;
            Vector2   unitUp2   = new Vector2( ( float ) Math.Cos( angle2 ), ( float ) Math.Sin( angle2 ) ) * 1.25f;

            // Row starts begin 5 steps of unitUp2 behind the centre, so the 10 rows run from -5 to
            // +4 steps across it.
            Vector2   upLeft   = new Vector2( wcCenter.x - unitUp2.X * 5, wcCenter.z - unitUp2.Y * 5 );
            Vector2   pRow     = upLeft;
            for ( int r = 0; r < 10; r++ )
            {
                pRow = upLeft;
                for ( int i = 0; i < 10; i++ )
                {
                    if ( FluffyRandGen.NextDouble() < thresh )
                    {
                        // Small random offset (RandomHexBox scaled by 0.05) so points do not sit
                        // exactly on the grid.
                        WorldCoord    n2 = WorldCoord.RandomHexBox() * 0.05f;
                        Vector2       np = pRow + new Vector2( n2.x, n2.z );
                        MapTile.AddIfInHex( map, np, mapCenter, list );
                    }
                    pRow += unitRight;
                }

                upLeft += unitUp2;
            }

            // The second pass restarts at the same row origin and walks along -unitRight, covering
            // the other side of the centre line. Each row's first point, on the line itself, is a
            // candidate in both passes.
            upLeft = new Vector2( wcCenter.x - unitUp2.X * 5, wcCenter.z - unitUp2.Y * 5 );
            for ( int r = 0; r < 10; r++ )
            {
                pRow = upLeft;
                for ( int i = 0; i < 10; i++ )
                {
                    if ( FluffyRandGen.NextDouble() < thresh )
                    {
                        WorldCoord    n2 = WorldCoord.RandomHexBox() * 0.05f;
                        Vector2       np = pRow + new Vector2( n2.x, n2.z );
                        MapTile.AddIfInHex( map, np, mapCenter, list );
                    }
                    pRow -= unitRight;
                }

                upLeft += unitUp2;
            }

            return list;
        }

        // --------------------------------------------------------------------------------------------
        // GetModelAndBillboardPrefixList
        // 
        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            // One prefix, the tile's Name.
            return new List<string>()
            {
                Name
            };
        }

        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }

        bool IMapTile.SetInParser()
        {
            return true;
        }

        string IMapTile.GetTooltip()
        {
            return "Cemetery TODO";
        }

    } // end of class CemeteryTile

}
