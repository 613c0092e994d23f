/*
 * Road terrain that works through directional links instead of replacing a hex's tile. Setting the
 * property records a road connection in both the target hex and its neighbor, and clearing removes
 * the road data of one hex. For movement it cancels the terrain cost for infantry, wheeled and
 * tracked movers.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class RoadTile : MapTile, IMapTile
    {
        private const string Name = "Road";

        /// <summary>
        /// GetDir reports this value; it stays 0 unless something sets it from outside.
        /// </summary>
        public int Dir { get; set; }

        public RoadTile()
        {
            Dir = 0;
        }

        #region IMapTile Members

        string IMapTile.GetName()
        {
            return Name;
        }

        /// <summary>
        /// The three listed move types cost 0 here; any other move type pays 1.
        /// </summary>
        int IMapTile.GetMoveCost(Piece piece)
        {
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 0;
                case TerrainMoveType.WheelTerrain:
                    return 0;
                case TerrainMoveType.TankTerrain:
                    return 0;
                default:
                    return 1;
            }
        }

        Color IMapTile.GetColor()
        {
            return new Color(160, 0, 0);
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
        }

        /// <summary>
        /// Links c with the hex that lies in the reverse of d. The neighbor gains dir, and c gains
        /// the direction that points back toward the neighbor. OR-ing with the existing masks keeps
        /// any roads already running through either hex.
        /// </summary>
        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
            Directions r = HexDir.GetReverse(d);
            MapCoord neighbor = c.AddDir(r);
            var from = new HexDir(r);
            map.SetRoad(neighbor, dir | map.GetRoad(neighbor));
            map.SetRoad(c, from | map.GetRoad(c));
        }

        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearRoad(c);
        }

        bool IMapTile.SetInParser()
        {
            return true;
        }

        string IMapTile.GetTooltip()
        {
            return
                Resources.RoadTile_GetTooltip_Road___Cancel_other_terrain_s_movement_costs_and_restrictions;
        }

        bool IMapTile.HasShrubbery()
        {
            return true;
        }

        #endregion
    }
}
