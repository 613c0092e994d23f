using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using System.Linq;
using Obj = Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture;
using ObjEnum = System.Collections.Generic.IEnumerable<Microsoft.Xna.Framework.Graphics.VertexPositionNormalTexture>;
using ZalteVan.ModelSpace.Map; // for TerrainType
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.AI.Scripts;
using RectangleF=System.Drawing.RectangleF;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    /// <summary>
    /// Find a hex within 6 hexes that is defensive terrain and will allow this Piece to get to it THIS turn
    /// Then get advance toward any enemy within that Piece to get as close to that Piece as possible
    /// This Strategy is completely optimistic - could find cover, but not get any closer to the enemy - this will fix
    /// the vehicle issue
    /// </summary>
    public class FallBackToDefensiveTerrainIfCannotFire_Script : ScriptBase
    {
        const int NearbyRadius = 6; // optimization, we can avoid measuring the distance for all ~200 tiles on the map - if the tile is without this radius, do not bother to do any more figurign out the distance.

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere )
        {
            if (piece.Mover.GetAPs() >= piece.Attacker.GetAttackCost())
                return; // I can fire this turn, nothing need to be done

            IEnumerable<int> rowIntList = Enumerable.Range((int)(piece.MapPos.U - NearbyRadius), 2 * NearbyRadius + 1);

            IEnumerable<int> colIntList = Enumerable.Range((int)(piece.MapPos.V - NearbyRadius), 2 * NearbyRadius + 1);

            //      get all the int pairs
            IEnumerable<Tuple<int,int>> rowColPairList = rowIntList.SelectMany((y) => colIntList, (x,y) => new Tuple<Int32,Int32>(x,y));
            // assemble all the coordinates from the int-pairs
            IEnumerable<Tuple<Tuple<int, int>, MapCoord>> coordList =
                rowColPairList.Select((a) => new Tuple<Tuple<int, int>, MapCoord>(a, new MapCoord(a.Item1, a.Item2)));

            //      get all the hexes on the map that are within cross::NearbyRadius hexes of piece
            IEnumerable <MapCoord> nearbyHexes = coordList.Where((a) => Context.HexMap.IsWithinMapLimits( a.Item2 ) && MapCoord.Dist(a.Item2, piece.MapPos) <= NearbyRadius
                && (Context.HexMap.GetTile(a.Item2).GetMoveCost(piece) < CohConstants.InfiniteCost)).Select((a) => a.Item2);

            // now limit it to those that are also defensive terrain
            IEnumerable<MapCoord> hexList = GetDefensiveTerrainList(Context.HexMap);
            // now do the intersection
            nearbyHexes = nearbyHexes.Intersect(hexList);

            // now take the nearbyHexes ( which are coordinates this Piece can move to and are defensive terrain ) and find the hex that
            //       has the shortest distance to an enemy Piece
            float closest = float.PositiveInfinity;
            IEnumerable<MapCoord> enemyCoords = GetEnemyCoordList(Context.PieceManager, piece.TeamName);
            if (enemyCoords != null)
            {
                foreach (MapCoord hex in nearbyHexes)
                {
                    foreach (MapCoord enemyCoord in enemyCoords)
                    {
                        float dist = MapCoord.Dist(hex, enemyCoord);
                        if (dist < closest)
                        {
                            closest = dist;
                            BestCoord = hex; // now find the shortest route toward it
                        } // if new closest
                    } // for each enemy coord
                } // for each defensive hex nearby
            } // if enemy coords != null

            MoveTowardBest(piece, ref isDone); // find the shortest route toward it and head in that direction...
            return;
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
