/*
 * Map tile for tank traps: it gives per-mover movement costs, a reddish-brown colour and no
 * defense modifier, and it records traps on hex edges through the map. SetProperty marks both
 * hexes that share the chosen edge and merges with marks already there, while ClearProperty clears
 * the mark on a single hex. The Dir property, reported by GetDir, starts at 0.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class TankTrapTile : MapTile, IMapTile
    {
        private const string Name = "TankTrap";

        public int Dir { get; set; }

        public TankTrapTile()
        {
            Dir = 0;
        }

        #region IMapTile Members
        string IMapTile.GetName()
        {
            return Name;
        }

        int IMapTile.GetMoveCost(Piece piece)
        {
            // Infantry pays 2, wheeled and tank movers cannot enter (InfiniteCost), and any other
            // terrain move type pays 1.
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 2;
                case TerrainMoveType.WheelTerrain:
                    return CohConstants.InfiniteCost;

                case TerrainMoveType.TankTerrain:
                    return CohConstants.InfiniteCost;

                default:
                    return 1;
            }
        }
        
        protected override int DefenseModf(IHexMap map, Piece attacker,Piece target)
        {
            //Cover modifier doesn't matter for override terrain
            return 0;
        }

        Microsoft.Xna.Framework.Graphics.Color IMapTile.GetColor()
        {
            return new Microsoft.Xna.Framework.Graphics.Color(128, 64, 0); //reddish-brown
        }

        int IMapTile.GetDir()
        {
            return Dir;
        }

        bool IMapTile.IsCenterToEdge()
        {
            return true;
        }

        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
            // does nothing
        }

        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
            // Marks the edge between c and its neighbour in the reverse of d: that neighbour
            // receives the passed dir, and c receives a HexDir built from the reverse direction.
            Directions opposite = HexDir.GetReverse(d);
            MapCoord opposite_coord = c.AddDir(opposite);
            HexDir dir2 = new HexDir(opposite);

            // OR-ing with the current value keeps trap edges set earlier on the same hex instead
            // of replacing them.
            map.SetTankTrap(opposite_coord, dir | map.GetTankTrap(opposite_coord));
            map.SetTankTrap(c, dir2 | map.GetTankTrap(c));
        }

        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearTankTrap(c);
        }

        bool IMapTile.SetInParser()
        {
            return true;
        }

        string IMapTile.GetTooltip()
        {
            return "TODO: TankTrap description";
        }
        #endregion

        bool IMapTile.HasShrubbery()
        {
            return true;
        }
    }
}
