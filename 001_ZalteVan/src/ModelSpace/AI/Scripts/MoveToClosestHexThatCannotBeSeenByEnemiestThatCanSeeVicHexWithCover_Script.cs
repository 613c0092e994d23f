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
using RectangleF=System.Drawing.RectangleF;

namespace ZalteVan.ModelSpace.AI.Scripts
{
    /// <summary>
    ///  Going to just implement a Move to closest forest script as a base class
    ///  there is a lot of useful stuff in here when trying to write a MoveMeTo script...
    /// </summary>
    public class MoveToClosestHexThatCannotBeSeenByEnemiestThatCanSeeVicHexWithCover_Script : ScriptBase
    {
        const int NearbyRadius = 6; // optimization, we can avoid measuring the distance for all ~200 tiles on the map - if the tile is without this radius, do not bother to do any more figurign out the distance.

        public override void Execute(Piece piece, ref bool isDone, ref bool happyHere)
        {
            if (HasCover(piece) && HasGoodTarget(piece))
            {
                return;
            } // if I already can see my enemy *and* am hidden, no scripts need to execute

            IEnumerable<int> rowIntList = Enumerable.Range((int)(piece.MapPos.U - NearbyRadius), 2 * NearbyRadius + 1);

            IEnumerable<int> colIntList = Enumerable.Range((int)(piece.MapPos.V - NearbyRadius), 2 * NearbyRadius + 1);

            //      get all the int pairs
            IEnumerable<Tuple<int,int>> rowColPairList = rowIntList.SelectMany((y) => colIntList, (x,y) => new Tuple<Int32,Int32>(x,y));
            // assemble all the coordinates from the int-pairs
            IEnumerable<Tuple<Tuple<int, int>, MapCoord>> coordList =
                rowColPairList.Select((a) => new Tuple<Tuple<int, int>, MapCoord>(a, new MapCoord(a.Item1, a.Item2)));

            //      get all the hexes on the map that are within cross::NearbyRadius hexes of piece
            IEnumerable<MapCoord> nearbyHexes = coordList.Where((a) => Context.HexMap.IsWithinMapLimits(a.Item2) && MapCoord.Dist(a.Item2, piece.MapPos) <= NearbyRadius
                && (Context.HexMap.GetTile(a.Item2).GetMoveCost(piece) < CohConstants.InfiniteCost)).Select((a) => a.Item2);

            //      now limit it to those that are also defensive terrain
            IEnumerable<MapCoord> hexList = GetDefensiveTerrainList(Context.HexMap);
            //now do the intersection
            nearbyHexes = nearbyHexes.Intersect(hexList);

            IEnumerable<MapCoord> enemyList = GetEnemyCoordList(Context.PieceManager, piece.TeamName);

            //     Get the avoid list for a piece - make a unique List.
            IEnumerable<MapCoord> avoidList = GetAbsoluteAvoidList(piece);

             //     Find all the hexes that no enemy can see - then subtract the avoid list.
            IEnumerable<MapCoord> moveList =  nearbyHexes.Where(hex => !enemyList.Any(x => Context.GameScene.LineOfSight.CanSee(Context, x, hex)))
                                                       .Select(hex => new Tuple<MapCoord, int>(hex, 
                                                            GetVictoryHexList(Context.GameScene.Scenario).Sum(x => (Context.GameScene.LineOfSight.CanSee(Context, hex, x) ? 1 : 0)))) // find out how many of the victory hexes the person standing here would be able to see
                                                            .Where(a => a.Item2 > 0) // only keep the victory hexes which the observer could see one of those victory hexes
                                                            .Select(a => a.Item1) // strip the number of visible victory hexes item out of the result
                                                            .Except(avoidList); // remove any avoids.

            // now see if we have any place we can go that is
            if(enemyList.Any(x => Context.GameScene.LineOfSight.CanSee(Context, x, piece.MapPos))) // if can't see any enemies , no big hexes to be found, so skip all this
            {
                FindClosestCoordToPiece(moveList, piece);
                 MoveTowardBest(piece, ref isDone);
            }
            return;
        }

        public override bool IsMove()
        {
            return true;
        }
    }
}
