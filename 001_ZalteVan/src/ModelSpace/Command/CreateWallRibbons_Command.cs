/*
 * Turns the map's wall flags into wall ribbons. First every wall is mirrored so each wall side is
 * recorded on both hexes it separates. Then each side is listed once and linked to the sides that
 * touch its corners, and the links are walked into chains. Each chain becomes a list of world
 * points handed to the RibbonManager, until no link is left. AllWallHexes, ConnectionList,
 * MakingWall and RibbonData are shared fields, so the steps only work in the order the executor
 * calls them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.DORVADEX._3DConstruction;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ZalteVan.ModelSpace.Command
{
    public class CreateWallRibbons_Command : ICommand
    {
        /// <summary>
        /// Every wall side found on the map, each held once in its nw, n or ne form; rebuilt at the
        /// start of each run.
        /// </summary>
        private List<RibbonSeg> AllWallHexes;
        /// <summary>
        /// Ordered links between touching wall sides; a link and its reverse can both be present,
        /// and MakeWall removes them as it walks.
        /// </summary>
        private readonly List<SegPair> ConnectionList = new List<SegPair>();
        /// <summary>
        /// Sides of the chain being built for the current ribbon, in walk order.
        /// </summary>
        private List<RibbonSeg> MakingWall;
        private readonly IHexMap Map;
        private RibbonData RibbonData;

        public CreateWallRibbons_Command(GraphicsDeviceManager gdm, ContentManager cm, IHexMap map, RibbonManager rm)
        {
            Map = map;
            // Nothing is computed until the Invoker runs; each run rebuilds AllWallHexes but
            // reuses ConnectionList, which the loop below empties again before the run ends.
            Executor = new Invoker(delegate
                                       {
                                           AllWallHexes = new List<RibbonSeg>();
                                           EnsureWallSymmetry(Map);
                                           MakeListAllConncections();
                                           // Each pass removes at least its starting link and that
                                           // link's reverse, so the loop ends; leftover links,
                                           // such as a second branch from a side, start later
                                           // chains.
                                           while (ConnectionList.Any())
                                           {
                                               MakingWall = new List<RibbonSeg>();
                                               RibbonData = new RibbonData(Ribbon.RibbonType.Wall);
                                               MakeWall(ConnectionList[0]);
                                               MakeWallWorldList();
                                               // MakeWall always adds at least two sides, so
                                               // List[0] exists; the first and last points are then
                                               // repeated, so a chain of 3 sides yields 5 points.
                                               RibbonData.List.Insert(0, RibbonData.List[0]);
                                               RibbonData.List.Add(RibbonData.List[RibbonData.List.Count - 1]);
                                               rm.AddRibbon(gdm, cm, RibbonData);
                                           }
                                       }
                );
        }

        /// <summary>
        /// Each side becomes one point: the hex coordinate plus half a hex size, plus half the unit
        /// offset toward the neighbour in the side's direction, putting the point between the hex
        /// and that neighbour.
        /// </summary>
        private void MakeWallWorldList()
        {
            RibbonData.List = new List<WorldCoord>();
            foreach (RibbonSeg seg in MakingWall)
            {
                MapCoord xWall = HexDir.GetMapCoordForDir(seg.Dir);
                TexCoord tex = xWall;
                TexCoord snapTo = new TexCoord(tex.u*.5f, tex.v*.5f);
                WorldCoord wSnapTo = snapTo;
                WorldCoord world = seg.Coord + Map.Measure.HexSizeInWorldCoord*.5f + wSnapTo;
                RibbonData.List.Add(world);
            }
        }

        /// <summary>
        /// Recursive walk: records pair.A, removes the link in both directions so it is not walked
        /// back, then follows the first remaining link that starts at pair.B; when none remains,
        /// pair.B ends the chain. Recursion depth grows with chain length.
        /// </summary>
        private void MakeWall(SegPair pair)
        {
            RibbonSeg here = pair.A;
            MakingWall.Add(here);
            ConnectionList.Remove(pair);
            ConnectionList.Remove(new SegPair(pair.B, pair.A));

            // Deferred query, evaluated after the removals above; Any and First each run it again.
            IEnumerable<SegPair> candidates = from x in ConnectionList where x.A == pair.B select x;
            SegPair? next = null;
            if (candidates.Any()) next = candidates.First();
            if (next != null)
            {
                MakeWall(next.Value);
            }
            else
            {
                MakingWall.Add(pair.B);
            }
        }

        /// <summary>
        /// For each wall flag on a hex, sets the reverse-direction flag on the neighbour across it
        /// if that flag is missing. TextureLocked is held true during the updates and then restored
        /// to its earlier value.
        /// </summary>
        private static void EnsureWallSymmetry(IHexMap map)
        {
            bool wasLocked = map.TextureLocked;
            map.TextureLocked = true;
            foreach (MapCoord coord in map.GetAllCoordsInIndex())
            {
                HexDir walls = map.GetWall(coord);
                if (!walls.IsEmpty())
                {
                    foreach (Directions dir in Enum.GetValues(typeof (Directions)))
                    {
                        HexDir wall = map.GetWall(coord);
                        if (wall[dir])
                        {
                            MapCoord mirrorCoord = coord + dir;
                            Directions mirrorDir = HexDir.GetReverse(dir);
                            // SetWall ORs the one direction into the neighbour's existing flags
                            // and is skipped when the flag is already there.
                            if (!map.GetWall(mirrorCoord).HasDir(mirrorDir))
                                map.SetWall(mirrorCoord, map.GetWall(mirrorCoord) | mirrorDir);
                        }
                    }
                }
            }
            map.TextureLocked = wasLocked;
        }

        /// <summary>
        /// Relies on EnsureWallSymmetry having run, so that keeping only nw, n and ne sides still
        /// lists each wall side once.
        /// </summary>
        private void MakeListAllConncections()
        {
            foreach (MapCoord coord in Map.GetAllCoordsInIndex())
            {
                HexDir walls = Map.GetWall(coord);
                if (!walls.IsEmpty())
                {
                    List<Directions> downOnly = new List<Directions>();
                    downOnly.Add(Directions.nw);
                    downOnly.Add(Directions.n);
                    downOnly.Add(Directions.ne);
                    foreach (Directions dir in downOnly)
                    {
                        if (Map.GetWall(coord)[dir])
                        {
                            AllWallHexes.Add(new RibbonSeg(coord, dir));
                        }
                    }
                }
            }
            // Eight candidates are tried: the sides one turn either way on this hex and on the hex
            // across the wall, then each of those four as seen from the hex on its other side.
            // Only nw/n/ne forms are stored, so trying both forms finds the stored one.
            foreach (RibbonSeg here in AllWallHexes)
            {
                MapCoord there = here.Coord + here.Dir;
                AddToConnectionsIfThereIsInAllWallHexes(here, new RibbonSeg(here.Coord, HexDir.Clockwise(here.Dir)));
                AddToConnectionsIfThereIsInAllWallHexes(here,
                                                        new RibbonSeg(here.Coord,
                                                                      HexDir.CounterClockwise(here.Dir)));
                AddToConnectionsIfThereIsInAllWallHexes(here,
                                                        new RibbonSeg(there,
                                                                      HexDir.Clockwise(HexDir.GetReverse(here.Dir))));
                AddToConnectionsIfThereIsInAllWallHexes(here,
                                                        new RibbonSeg(there,
                                                                      HexDir.CounterClockwise(
                                                                          HexDir.GetReverse(here.Dir))));
                AddToConnectionsIfThereIsInAllWallHexes(here,
                                                        new RibbonSeg(here.Coord + HexDir.Clockwise(here.Dir),
                                                                      HexDir.GetReverse(HexDir.Clockwise(here.Dir))));
                AddToConnectionsIfThereIsInAllWallHexes(here,
                                                        new RibbonSeg(here.Coord + HexDir.CounterClockwise(here.Dir),
                                                                      HexDir.GetReverse(
                                                                          HexDir.CounterClockwise(here.Dir))));
                AddToConnectionsIfThereIsInAllWallHexes(here,
                                                        new RibbonSeg(
                                                            there + HexDir.Clockwise(HexDir.GetReverse(here.Dir)),
                                                            HexDir.GetReverse(HexDir.Clockwise(HexDir.GetReverse(here.Dir)))));
                AddToConnectionsIfThereIsInAllWallHexes(here,
                                                        new RibbonSeg(
                                                            there +
                                                            HexDir.CounterClockwise(HexDir.GetReverse(here.Dir)),
                                                            HexDir.GetReverse(
                                                                HexDir.CounterClockwise(HexDir.GetReverse(here.Dir))))
                    );
            }
        }

        /// <summary>
        /// Adds the ordered link here to there only if there is a listed wall side and that exact
        /// ordered link is absent; the reverse link can be added when there is processed.
        /// </summary>
        private void AddToConnectionsIfThereIsInAllWallHexes(RibbonSeg here, RibbonSeg there)
        {
            if (AllWallHexes.Contains(there) && !ConnectionList.Contains(new SegPair(here, there)))
                ConnectionList.Add(new SegPair(here, there));
        }

        /// <summary>
        /// Equality and hashing compare A with A and B with B, so (x, y) and (y, x) differ and must
        /// be removed separately, as MakeWall does.
        /// </summary>
        private struct SegPair : IEquatable<SegPair>
        {
            public readonly RibbonSeg A;
            public readonly RibbonSeg B;

            public SegPair(RibbonSeg a, RibbonSeg b)
            {
                A = a;
                B = b;
            }

            public SegPair Symmetric()
            {
                return new SegPair(B, A);
            }

            #region Equatable Stuff

            public bool Equals(SegPair other)
            {
                return Equals(other.A, A) && Equals(other.B, B);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (obj.GetType() != typeof (SegPair)) return false;
                return Equals((SegPair) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return ((A != null ? A.GetHashCode() : 0)*397) ^ (B != null ? B.GetHashCode() : 0);
                }
            }

            public static bool operator ==(SegPair left, SegPair right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(SegPair left, SegPair right)
            {
                return !left.Equals(right);
            }

            #endregion

            public override string ToString()
            {
                return A + " <=> " + B;
            }
        }
    }
}
