/*
 * Tile named "Balka" with fixed rules: every piece pays 1 to enter, it reports a height of -100,
 * it never blocks sight, it gives cover for hiding, and it adds no defense against direct or
 * artillery fire. It yields no tree coordinates, uses the single decal "Balka01", and picks a
 * random decal rotation.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.RandomNumbers;

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class BalkaTile : MapTile, IMapTile
    {
        // --------------------------------------------------------------------------------------------
        // GetName
        // 
        private const string Name = "Balka";

        string IMapTile.GetName()
        {
            return Name;
        }

        // --------------------------------------------------------------------------------------------
        // GetMoveCost
        // 
        int IMapTile.GetMoveCost( Piece piece )
        {
            // Same cost for every mover type; the piece is not inspected.
            return 1;
        }

        // --------------------------------------------------------------------------------------------
        // GetColor
        // 
        Color IMapTile.GetColor()
        {
            return new Color( 128, 128, 255 );
        }

        // --------------------------------------------------------------------------------------------
        // GetHeight
        // 
        float IMapTile.GetHeight()
        {
            return -100.0f;
        }

        // --------------------------------------------------------------------------------------------
        // DoesBlockSight
        // 
        bool IMapTile.DoesBlockSight( float height )
        {
            // The height argument is ignored.
            return false;
        }

        // --------------------------------------------------------------------------------------------
        // DoesProvideCoverForHiding
        // 
        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }

        // --------------------------------------------------------------------------------------------
        // DefenseModf
        // 
        protected override int DefenseModf( IHexMap map, Piece attacker, Piece target )
        {
            return 0;
        }

        // --------------------------------------------------------------------------------------------
        // DefenseModfVsArtillery
        // 
        int IMapTile.DefenseModfVsArtillery( IHexMap map, Piece target )
        {
            return 0;
        }

        bool IMapTile.SetInParser()
        {
            return true;
        }

        IEnumerable<WorldCoord> IMapTile.GetTreeCoordinates( IHexMap map, WorldCoord center )
        {
            // Returns null rather than an empty sequence, so callers must check before
            // enumerating.
            return null;
        }

        string IMapTile.GetTooltip()
        {
            // Text built from Name; its numbers match GetMoveCost and DefenseModf.
            return Name + ": +0 Defense, Foot 1 AP, Wheeled 1 AP, Tracked 1 AP";
        }

        string IMapTile.GetDecalName( MapCoord coord, IHexMap map )
        {
            return "Balka01";
        }

        float IMapTile.GetDecalRotation( MapCoord coord, IHexMap map )
        {
            // Draws from FluffyRandGen's current state, so the rotation differs between calls
            // unless the generator was seeded just before. A NextFloat of 0.25 gives 0.25 * 2π,
            // about 1.571 radians.
            return FluffyRandGen.NextFloat() * MathHelper.Pi * 2;
        }
    } // end of class BalkaTile

}
