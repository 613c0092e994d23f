/*
 * Builds 3D road ribbons from the road directions of each hex. When executed, it collects one
 * segment for each road direction of every hex. It then keeps taking the first unused segment and
 * follows the connected segments hex by hex with MakeRoad. MakeRoadWorldList turns each chain into
 * jittered points on the terrain, and the RibbonManager receives them. AllRoadHexes,
 * AlreadyRoadList and MakingRoad are shared by these steps and are rebuilt on each run of the
 * executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX._3DConstruction;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ZalteVan.ModelSpace.Command
{
    public class CreateRoadRibbons_Command : ICommand
    {
        /// <summary>
        /// Returns the road directions leaving a hex; an empty result means the hex has no road.
        /// </summary>
        public delegate HexDir GetDirection(MapCoord coord);

        /// <summary>
        /// Collects the points returned by AddRibbon across every ribbon built, and is not cleared
        /// between runs.
        /// </summary>
        public List<Vector3> RoadCoordList = new List<Vector3>();
        /// <summary>
        /// Segments not yet placed in a ribbon; the outer loop runs until this list is empty.
        /// </summary>
        private List<RibbonSeg> AllRoadHexes;
        /// <summary>
        /// Segments already used, including reverse halves, so the same stretch of road is not
        /// followed twice.
        /// </summary>
        private List<RibbonSeg> AlreadyRoadList;
        /// <summary>
        /// The segments of the ribbon being built, in road order.
        /// </summary>
        private List<RibbonSeg> MakingRoad;
        private readonly IHexMap Map;
        private readonly Terrain Terrain;
        /// <summary>
        /// When true, the random offsets are zeroed, so every hex gets the same fixed offset.
        /// </summary>
        private readonly bool MakeStraight;

        public CreateRoadRibbons_Command(GraphicsDeviceManager gdm, ContentManager cm, IHexMap map, Terrain terrain,
            RibbonManager rm, GetDirection getDirection, RibbonData ribbonData)
            : this(gdm, cm, map, terrain, rm, getDirection, ribbonData, false)
        {
        }

        public CreateRoadRibbons_Command(GraphicsDeviceManager gdm, ContentManager cm, IHexMap map, Terrain terrain,
            RibbonManager rm, GetDirection getDirection, RibbonData ribbonData, bool makeStraight)
        {
            this.Map = map;
            Terrain = terrain;
            MakeStraight = makeStraight;
            Executor = delegate
            {
                    AllRoadHexes = new List<RibbonSeg>();
                    AlreadyRoadList = new List<RibbonSeg>();
                    foreach (var loc in map.GetAllCoordsInIndex())
                    {
                        var dir = getDirection(loc);
                        if (dir.IsEmpty()) continue;
                        foreach (var dr in Enum.GetValues(typeof (Directions)))
                        {
                            // Adds one segment per set direction. The first flag is true only when
                            // both northern diagonals are set and both southern ones are clear;
                            // the second flag is the reverse.
                            if (getDirection(loc)[(Directions) dr])
                            {
                                // ReSharper disable once UseObjectOrCollectionInitializer
                                AllRoadHexes.Add(new RibbonSeg(loc, (Directions)dr,
                                    getDirection(loc)[Directions.nw] 
                                    && getDirection(loc)[Directions.ne] 
                                    && !getDirection(loc)[Directions.sw]
                                    && !getDirection(loc)[Directions.se]

                                    , !getDirection(loc)[Directions.nw]
                                    && !getDirection(loc)[Directions.ne]
                                    && getDirection(loc)[Directions.sw]
                                    && getDirection(loc)[Directions.se]
                                    ));
                            }
                        }
                    }
                    // Each pass builds one ribbon from the first remaining segment; MakeRoad
                    // removes at least that segment, so the loop ends.
                    while(AllRoadHexes.Any())
                    {
                        MakingRoad = new List<RibbonSeg>();
                        ribbonData.List.Clear();
                        MakeRoad(AllRoadHexes[0]);
                        MakeRoadWorldList(ribbonData);
                        // The list always has a point here because MakeRoad adds its starting
                        // segment. The first and last points are each copied twice more, so A,B,C
                        // becomes A,A,A,B,C,C,C.
                        ribbonData.List.Insert(0, ribbonData.List[0]);
                        ribbonData.List.Insert(0, ribbonData.List[0]);
                        ribbonData.List.Add(ribbonData.List[ribbonData.List.Count - 1]);
                        ribbonData.List.Add(ribbonData.List[ribbonData.List.Count - 1]);
                        var roadlist = rm.AddRibbon(gdm, cm, ribbonData);
                        // A null result from AddRibbon adds nothing.
                        if(roadlist != null)RoadCoordList.AddRange(roadlist);
                    }
            };
        }
        /// <summary>
        /// Turns MakingRoad into one world point per segment, offset from the hex. Each offset
        /// comes from a Random seeded by the hex coordinate's hash, so a hex gets the same jitter
        /// on every run, and two segments in the same hex share it.
        /// </summary>
        private void MakeRoadWorldList(RibbonData ribbonData)
        {
            // The jitter half-width is a fifth of the hex width; a hex 10 units wide gives x
            // offsets from -2 up to just under +2.
            float size = Map.Measure.HexSizeInWorldCoord.x/5;
            ribbonData.List = new List<WorldCoord>();
            foreach(var rs in MakingRoad)
            {
                var seg = rs;
                var wc = (WorldCoord) seg.Coord + Map.Measure.HexSizeInWorldCoord*.5f;
                var ran1 = new Random(seg.Coord.GetHashCode());
                var val1 = (float)ran1.NextDouble();
                // The second generator is seeded one higher so the z jitter differs from the x
                // jitter.
                var ran2 = new Random(seg.Coord.GetHashCode() + 1);
                var val2 = (float)ran2.NextDouble();
                if (MakeStraight)
                {
                    val1 = 0;
                    val2 = 0;
                }
                // A nudged segment keeps its x jitter but moves by 0.27 of the hex z size,
                // negative for the first flag and positive for the second, in place of the random
                // z.
                if (seg.NudgeNorth) wc += new WorldCoord(-size + val1*2*size, 0, -Map.Measure.HexSizeInWorldCoord.z*.27f);
                else
                    if (seg.NudgeSouth) wc += new WorldCoord(-size + val1 * 2 * size, 0, Map.Measure.HexSizeInWorldCoord.z * .27f);
                else
                                    wc += new WorldCoord(-size + val1*2*size, 0, -size + val2*2*size);
                // Points sit 0.01 above the terrain height at their x and z.
                wc.y = Terrain.GetExactHeightAt(wc.x, wc.z) + 0.01f;
                ribbonData.List.Add(wc);
            }
        }

        /// <summary>
        /// Follows the road recursively. It records this segment, removes it and the matching
        /// reverse segment in the neighbour hex, then continues with a remaining segment in that
        /// neighbour. At a dead end it appends the reverse segment so the ribbon reaches the last
        /// hex. Recursion depth grows with road length.
        /// </summary>
        private void MakeRoad(RibbonSeg here)
        {
            MakingRoad.Add(here);
            AlreadyRoadList.Add(here);
            AllRoadHexes.Remove(here);
            var dir = here.Dir;
            var there = here.Coord + dir;
            var reverse = new RibbonSeg(there, HexDir.GetReverse(here.Dir));
            // The neighbour's segment pointing back here is the same stretch of road, so it is
            // dropped from the pool.
            AllRoadHexes.RemoveAll(x=>x == reverse);
            // Takes the first remaining segment in the neighbour; at a fork the other branches
            // stay in AllRoadHexes and later become ribbons of their own.
            var nextseg = AllRoadHexes.Find(x => x.Coord == there);
            if(nextseg != null)
            {
                if (!AlreadyRoadList.Contains(nextseg))
                {
                    // The reverse is marked used here but is not added to MakingRoad.
                    AlreadyRoadList.Add(reverse);
                    MakeRoad(nextseg);
                }
            }
            else
                if (!AlreadyRoadList.Contains(reverse))
                {
                    MakingRoad.Add(reverse);
                    AlreadyRoadList.Add(reverse);
                }

        }
    }
}
