/*
 * Finds a path for one piece between two hex coordinates using A*. Each call seeds the start's
 * scores and facing, then builds an avoid mask from the given list and, when AvoidPenaltyTerrain
 * is set, from terrain with a negative defense modifier plus, for vehicles, tiles vehicles should
 * avoid. Neighbours and step costs come from the piece's mover, run with a full unit AP budget
 * from the node being expanded. The facing stored at each node is the direction from its
 * predecessor, and it feeds the next mover call. Scores, predecessors and the closed set are kept
 * in instance fields.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.DORVADEX;
using Microsoft.Xna.Framework;

#endregion

namespace ZalteVan.ModelSpace.AI
{
    internal class AStarCalculator
    {
        /// <summary>
        /// Caps the number of expansions at the straight-line distance times this factor. For
        /// example, a goal 5 hexes away allows 200, so the search gives up and returns null on the
        /// 201st pass.
        /// </summary>
        private const int AbortAStarFactor = 40;

        /// <summary>
        /// Maps each reached coordinate to the node it was best reached from; ReconstructPath
        /// follows these links.
        /// </summary>
        private readonly Dictionary<MapCoord, MapCoord> CameFrom = new Dictionary<MapCoord, MapCoord>();
        private readonly List<MapCoord> ClosedSet = new List<MapCoord>();
        private readonly Dictionary<MapCoord, double> gScore = new Dictionary<MapCoord, double>();
        private readonly Dictionary<MapCoord, double> hScore = new Dictionary<MapCoord, double>();
        private readonly Dictionary<MapCoord, double> fScore = new Dictionary<MapCoord, double>();
        /// <summary>
        /// Facing the piece is assumed to have on arriving at each coordinate; the mover uses it
        /// when expanding that node.
        /// </summary>
        private readonly Dictionary<MapCoord, int> faceHere = new Dictionary<MapCoord, int>();
        private readonly IHexMap HexMap;
        public bool AvoidPenaltyTerrain { get; set; }

        public AStarCalculator(IHexMap hexMap)
        {
            HexMap = hexMap;
            AvoidPenaltyTerrain = true;
        }

        #region AStar

        public List<MapCoord> AStar(Piece piece, MapCoord start, MapCoord goal, IEnumerable<MapCoord> avoidList)
        {
            List<MapCoord> open = new List<MapCoord> { start };
            gScore[start] = 0;
            hScore[start] = MapCoord.Dist(start, goal);
            fScore[start] = hScore[start];
            faceHere[start] = piece.Face;

            ScratchMap avoid = null;
            if (avoidList != null)
            {
                avoid = new ScratchMap(HexMap);
                // The goal is excluded from the avoid list, so a listed goal can still be reached.
                foreach (var c in avoidList.Where(x => x != goal))
                {
                    avoid.Set(c, 1);
                }
            }

            // Penalty terrain is added with no exception for the goal, so the check below can
            // still reject a goal on such a tile.
            if (AvoidPenaltyTerrain)
            {
                foreach (MapCoord cord in HexMap.AllCoord)
                {
                    if (avoid == null)
                    {
                        avoid = new ScratchMap(HexMap);
                    }

                    IMapTile mt = HexMap.GetTile(cord);
                    if (mt != null)
                    {
                        if (mt.DefenseModf(HexMap) < 0)
                        {
                            avoid.Set(cord, 1);
                        }
                    }
                }

                if (piece.IsVehicle)
                {
                    foreach (MapCoord cord in HexMap.AllCoord)
                    {
                        if (avoid == null)
                        {
                            avoid = new ScratchMap(HexMap);
                        }

                        IMapTile mt = HexMap.GetTile(cord);
                        if (mt != null)
                        {
                            if (mt.VehiclesShouldAvoid())
                            {
                                avoid.Set(cord, 1);
                            }
                        }
                    }
                }
            }

            // A goal that is blocked in the mask can never be reached, so the search returns null
            // before doing any work.
            if ((avoid != null) && (avoid.Get(goal) != 0))
                return null;

            float dist = start.Dist(goal);
            int abortCount = (int) (dist*AbortAStarFactor);
            int count = 0;

            // With start equal to goal, the first pass picks the start and returns a one-element
            // path, even though abortCount is 0.
            while (open.Any())
            {
                if (count++ > abortCount)
                {
                    return null;
                }

                // Picks the open node with the lowest f score by a linear scan; with the strict
                // comparison, the earlier node wins ties.
                MapCoord bestOne = open.SafeAggregate((agg, next) => (fScore[next] < fScore[agg]) ? next : agg);

                if (bestOne == goal)
                {
                    return ReconstructPath(goal);
                }

                open.Remove(bestOne);
                ClosedSet.Add(bestOne);

                int enough = CohConstants.StandardAPsForUnit;

                // Every coordinate in the mover's resulting list is treated as a neighbour of
                // bestOne.
                piece.Mover.CalcMoveForAStar(HexMap, enough, bestOne, faceHere[bestOne], false);
                ICollection<MapCoord> neighbors = piece.Mover.GetMoveList().Keys;

                foreach (MapCoord tentativeNeighbor in neighbors)
                {
                    if (ClosedSet.Contains(tentativeNeighbor))
                    {
                        continue;
                    }

                    // The list value is the APs left after reaching that coordinate, so the step
                    // cost is the APs spent. For example, with a budget of 7 and 5 left, the step
                    // costs 2.
                    double gAdd = enough - piece.Mover.GetMoveList()[tentativeNeighbor];

                    if ((avoid != null) && (avoid.Get(tentativeNeighbor) != 0))
                        continue;

                    double tentativeG = gScore[bestOne] + gAdd;

                    bool betterPath;
                    // A coordinate seen for the first time is always accepted; an open one is
                    // updated only on a strictly lower g score.
                    if (!open.Contains(tentativeNeighbor))
                    {
                        open.Add(tentativeNeighbor);
                        betterPath = true;
                    }
                    else if (tentativeG < gScore[tentativeNeighbor])
                    {
                        betterPath = true;
                    }
                    else
                    {
                        betterPath = false;
                    }

                    if (betterPath)
                    {
                        CameFrom[tentativeNeighbor] = bestOne;
                        // The facing stored here is the direction of travel from bestOne.
                        faceHere[tentativeNeighbor] = (int) HexDir.CalcDir(bestOne, tentativeNeighbor);
                        gScore[tentativeNeighbor] = tentativeG;
                        hScore[tentativeNeighbor] = MapCoord.Dist(tentativeNeighbor, goal);
                        fScore[tentativeNeighbor] = gScore[tentativeNeighbor] + hScore[tentativeNeighbor];
                    }
                }
            }

            // The open list ran out without reaching the goal, so no path exists under the mask.
            return null;
        }

        /// <summary>
        /// Walks predecessor links back from the goal until a node with none, then reverses the
        /// list so the start comes first. For example, links B→A and C→B from C give [A, B, C].
        /// </summary>
        private List<MapCoord> ReconstructPath(MapCoord currentNode)
        {
            List<MapCoord> p = new List<MapCoord> { currentNode };
            while (CameFrom.ContainsKey(currentNode))
            {
                currentNode = CameFrom[currentNode];
                p.Add(currentNode);
            }
            p.Reverse();
            return p;
        }

        #endregion
    }
}
