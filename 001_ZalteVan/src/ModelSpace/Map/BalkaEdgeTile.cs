/*
 * Edge tile named "BalkaEdge" whose effect is recorded as direction sets in the map's balka data
 * rather than in the tile itself. SetProperty marks an edge on both hexes it separates, and
 * ClearProperty removes a hex's set. The same set drives both the defense bonus and the decal
 * name. Foot movers pay 3 to enter, wheeled and tracked movers get CohConstants.InfiniteCost, and
 * any other move type pays 1.
 */
using System;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class BalkaEdgeTile : MapTile, IMapTile
    {
        /// <summary>
        /// Returned by GetDir; starts at 0 and is changed only through the setter.
        /// </summary>
        public int Dir { get; set; }

        public BalkaEdgeTile()
        {
            this.Dir = 0;
        }

        // --------------------------------------------------------------------------------------------
        // GetName
        // 
        private const string Name = "BalkaEdge";

        string IMapTile.GetName()
        {
            return Name;
        }
        // --------------------------------------------------------------------------------------------
        // GetMoveCost
        // 
        int IMapTile.GetMoveCost( Piece piece )
        {
            switch ( piece.Mover.GetTerrainMoveType() )
            {
                case TerrainMoveType.InfantryTerrain:
                    return 3;   // 1 to go into adjacent hex, 1-2 to climb wall

                case TerrainMoveType.WheelTerrain:
                    return CohConstants.InfiniteCost;

                case TerrainMoveType.TankTerrain:
                    return CohConstants.InfiniteCost;

            }

            return 1;
        }

        // --------------------------------------------------------------------------------------------
        // GetColor
        // 
        Color IMapTile.GetColor()
        {
            return new Color( 21, 21, 21 );
        }

        int IMapTile.GetDir()
        {
            return this.Dir;
        }

        bool IMapTile.IsAlongEdge()
        {
            return true;
        }

        void IMapTile.SetTile( IHexMap map, MapCoord c )
        {
        }


        // --------------------------------------------------------------------------------------------
        // SetProperty
        // 
        void IMapTile.SetProperty( Directions d, HexDir dir, IHexMap map, MapCoord c )
        {
            // d is reversed to find the neighbour across the edge. c then records the direction
            // pointing at that neighbour (d2), while the neighbour records the dir passed in. Both
            // are OR-ed with the existing sets, so earlier edges on either hex are kept.
            Directions  dDir  = HexDir.GetReverse( d );
            MapCoord    other = c.AddDir( dDir );

            HexDir    d2 = new HexDir();
            d2.SetDir( dDir );

            // The neighbour is written with TextureLocked forced to true and the earlier value
            // restored afterwards, so only the write to c runs under the caller's setting.
            var    tl = map.TextureLocked;
            map.TextureLocked = true;
            map.SetBalka( other, dir | map.GetBalka( other ) );
            map.TextureLocked = tl;

            map.SetBalka( c, d2 | map.GetBalka( c ) );
        }

        void IMapTile.ClearProperty( IHexMap map, MapCoord c )
        {
            map.ClearBalka( c );
        }

        protected override int DefenseModf( IHexMap map, Piece attacker, Piece target )
        {
            // Without both pieces there is no direction to test, so there is no bonus.
            if ( attacker == null || target == null )
                return 0;

            // Direction worked out from the target's and the attacker's positions. The bonus is 1
            // only when that direction is in the target hex's balka set, so an attack across an
            // unmarked side gets 0.
            Directions  dir = HexDir.CalcDir( target.MapPos, attacker.MapPos );

            if ( map.GetBalka( target.MapPos ).HasDir( dir ) )
                return 1;

            return 0;
        }

        string IMapTile.GetTooltip()
        {
            return Resources.WallTile_GetTooltip_Wall____1_Defense__Foot__1_AP__Wheeled_N_A__Tracked__1_AP;
        }

        bool IMapTile.HasShrubbery()
        {
            return false;
        }

        string IMapTile.GetDecalName( MapCoord coord, IHexMap map )
        {
            HexDir   set = map.GetBalka( coord );
            // Two-digit format: a set whose Dir value is 5 yields "BalkaEdge_05".
            return String.Format( "BalkaEdge_{0:00}", set.Dir );
        }

    } // end of class BalkaEdgeTile

}
