/*
 * Answers which hexes of a hex map can be seen from a given hex, using two layers of checks.
 * BuildLOSTable walks every source hex, ray-marches across terrain heights, and saves the result
 * as a square byte table to a file beside the map. OpenLOSFile loads such a file instead. The
 * static table, its width, IndexToMapCoord and VisibleHexCountForIndex must agree with the same
 * map for lookups to be valid. Build, BuildList and CanSee then take the table's verdict and also
 * test the straight line between hex centers against the map's block list. Results go into the
 * instance dictionaries or a caller-supplied LineOfSightResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// Holds per-instance visibility and fire sets, while the precomputed sight table is static and
    /// shared by every instance.
    /// </summary>
    public class LineOfSight
    {
        /// <summary>
        /// Static progress channel; BuildLOSTable reports a cleared message, a title and a "done /
        /// total" count through it for each source hex.
        /// </summary>
        public static Controllers.Reports.Subject LOSSubject = new Controllers.Reports.Subject();

        /// <summary>
        /// With a step of 0.25, the ray march runs 105 / 0.25 = 420 steps, so a ray reaches at most
        /// 105 world units from the source center.
        /// </summary>
        private const int LosTestLength = 105;
        /// <summary>
        /// World-unit step between samples along a traced ray; smaller values sample terrain more
        /// finely but cost more steps.
        /// </summary>
        private const float LosTestAccuracy = 0.25f;

        /// <summary>
        /// Values are always 1; only the keys matter, and the dictionary acts as a set of seen
        /// hexes.
        /// </summary>
        public IDictionary<MapCoord, int> VisibleHexes { get; private set; }
        /// <summary>
        /// Kept apart from VisibleHexes so Clear and SeeAllVisibleOnly can reset what was computed
        /// while human-facing visibility survives.
        /// </summary>
        private readonly IDictionary<MapCoord, bool> HumanVisibleHexes;
        public IDictionary<MapCoord, int> FireHexes { get; private set; }
        public IDictionary<MapCoord, int> IndirectFireHexes { get; private set; }

        /// <summary>
        /// Row-major square matrix: entry [source * width + target] is 1 when target can be seen
        /// from source. It is null until built or loaded, and null again after a failed load.
        /// </summary>
        private static byte[] _coordSightTable = null;
        /// <summary>
        /// Number of map coordinates, i.e. row length of the table. 0 means no table, and
        /// CanSeeCoordFromTable then treats everything as visible.
        /// </summary>
        private static int _coordSightTableWidth = 0;

        /// <summary>
        /// A plain list, so AddInvalid and InvalidateAll may add the same hex more than once;
        /// RemoveInvalid drops every copy.
        /// </summary>
        public List<MapCoord> InvalidHexes { get; set; }

        // Look-up table from index (not coords) to map coordinates
        private MapCoord[] IndexToMapCoord;
        // Quick lookup table for how many hexes are visible from a source (background: contains the number of 1s in the _coordSightTable areas)
        private int[] VisibleHexCountForIndex = null;

        /// <summary>
        /// Must be set through SetContextForBuildLOSTable before BuildLOSTable, which dereferences
        /// it without a null check.
        /// </summary>
        private Context ContextForLOSTable;

        /// <summary>
        /// Starts with empty sets and no invalid hexes; the static table is left as it is, so a new
        /// instance shares any table already loaded.
        /// </summary>
        public LineOfSight()
        {
            VisibleHexes = new Dictionary<MapCoord, int>();
            HumanVisibleHexes = new Dictionary<MapCoord, bool>();
            FireHexes = new Dictionary<MapCoord, int>();
            IndirectFireHexes = new Dictionary<MapCoord, int>();
            InvalidHexes = new List<MapCoord>();
        }

        #region LOS Lookup Table

        /// <summary>
        /// Writes one table cell, silently ignoring indices outside 0..width-1 so a missing
        /// coordinate index of -1 does no harm.
        /// </summary>
        private static void SetCoordSight(int source, int target)
        {
            if (source < 0 || source >= _coordSightTableWidth) { return; }
            if (target < 0 || target >= _coordSightTableWidth) { return; }
            _coordSightTable[(source * _coordSightTableWidth) + target] = 1;
        }

        /// <summary>
        /// An unloaded table (width 0) means "everything visible"; out-of-range indices, such as -1
        /// for an unknown hex, read as not visible.
        /// </summary>
        private static bool CanSeeCoordFromTable(int source, int target)
        {
            if (_coordSightTableWidth == 0) { return true; }
            if (source < 0 || source >= _coordSightTableWidth) { return false; }
            if (target < 0 || target >= _coordSightTableWidth) { return false; }
            return _coordSightTable[(source * _coordSightTableWidth) + target] == 1;
        }

        #endregion

        #region Help methods

        /// <summary>
        /// Resets computed visibility and both fire sets but keeps HumanVisibleHexes.
        /// </summary>
        public void Clear()
        {
            VisibleHexes.Clear();
            ClearFire();
        }

        public void ClearHumanVisible()
        {
            HumanVisibleHexes.Clear();
        }

        /// <summary>
        /// True only when the hex has an entry and that entry is true; a missing hex reads as not
        /// visible.
        /// </summary>
        public bool IsHumanVisible(MapCoord mapCoord)
        {
            return HumanVisibleHexes.ContainsKey(mapCoord) && HumanVisibleHexes[mapCoord];
        }

        public void ClearFire()
        {
            FireHexes.Clear();
            IndirectFireHexes.Clear();
        }

        /// <summary>
        /// Fallback used when no sight table exists: every indexed hex becomes visible and
        /// human-visible. Fire sets are emptied, not filled.
        /// </summary>
        public void SeeAll(IHexMap hexMap)
        {
            Clear();

            if (hexMap != null)
            {
                foreach (MapCoord coord in hexMap.GetAllCoordsInIndex())
                {
                    VisibleHexes[coord] = 1;
                    HumanVisibleHexes[coord] = true;
                }
            }
        }

        /// <summary>
        /// Like SeeAll, but leaves FireHexes and IndirectFireHexes untouched; only VisibleHexes is
        /// cleared before refilling.
        /// </summary>
        public void SeeAllVisibleOnly(IHexMap hexMap)
        {
            VisibleHexes.Clear();

            if (hexMap != null)
            {
                foreach (MapCoord coord in hexMap.GetAllCoordsInIndex())
                {
                    VisibleHexes[coord] = 1;
                    HumanVisibleHexes[coord] = true;
                }
            }
        }

        /// <summary>
        /// Appends every indexed hex without clearing first, so repeated calls pile up duplicates.
        /// </summary>
        public void InvalidateAll(IHexMap hexMap)
        {
            foreach (MapCoord coord in hexMap.GetAllCoordsInIndex())
            {
                InvalidHexes.Add(coord);
            }
        }

        /// <summary>
        /// The map argument is unused; the whole list is emptied.
        /// </summary>
        public void InvalidateNone(IHexMap hexMap)
        {
            InvalidHexes.Clear();
        }

        public void RemoveInvalid(MapCoord coord)
        {
            InvalidHexes.RemoveAll(c => coord == c);
        }

        public void AddInvalid(MapCoord coord)
        {
            InvalidHexes.Add(coord);
        }

        public void SetContextForBuildLOSTable(Context context)
        {
            ContextForLOSTable = context;
        }

        /// <summary>
        /// Builds the full table for ContextForLOSTable's map and writes it to disk. The map needs
        /// a file name, because the table file name is derived from it.
        /// </summary>
        public void BuildLOSTable()
        {
            if (string.IsNullOrEmpty(ContextForLOSTable.HexMap.HexMapFilename))
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.LineOfSight_BuildLOSTable_The_current_map_does_not_yet_have_a_name___Please_save_the_map_first_before_building_the_line_of_sight_table_);
                return;
            }

            // The table holds width² bytes; for a map of 100 coordinates that is 10,000 bytes.
            _coordSightTableWidth = ContextForLOSTable.HexMap.GetNumberCoords();
            _coordSightTable = new byte[_coordSightTableWidth*_coordSightTableWidth];

            // Must run before BuildFromScratch, which iterates IndexToMapCoord to choose target
            // hexes.
            BuildIndexToMapCoord(ContextForLOSTable.HexMap);

            int iterations = 0;
            // Enumerates the coordinates a second time only to show the total in the progress
            // text.
            int total = ContextForLOSTable.HexMap.GetAllCoordsInIndex().Count();
            foreach (MapCoord c in ContextForLOSTable.HexMap.GetAllCoordsInIndex())
            {
                int sourceIndex = ContextForLOSTable.HexMap.GetIndexForCoord(c);
                if (sourceIndex > -1)
                {
                    // BuildFromScratch adds into the instance VisibleHexes, so it is cleared per
                    // source. After the loop it holds only the last source's set.
                    Clear();
                    BuildFromScratch(ContextForLOSTable, c);
                    foreach (MapCoord ic in VisibleHexes.Keys)
                    {
                        // Off-map keys are skipped so no -1 index reaches SetCoordSight.
                        if (ContextForLOSTable.HexMap.IsOnMap(ic))
                        {
                            // Each cell is written in both directions, so if a ray succeeds from
                            // either end the pair counts as mutually visible. This gives the
                            // symmetry Build relies on.
                            SetCoordSight(sourceIndex, ContextForLOSTable.HexMap.GetIndexForCoord(ic));
                            SetCoordSight(ContextForLOSTable.HexMap.GetIndexForCoord(ic), sourceIndex);
                        }
                    }
                }
                LOSSubject.Report(Controllers.Reports.ObserverMsg.ClearMessage);
                LOSSubject.Report(ZalteVan.Properties.Resources.LineOfSight_BuildLOSTable_Building_Line_of_Sight_Table);
                // The count is reported before incrementing, so the first message reads "0 /
                // total" and the last "total-1 / total".
                LOSSubject.Report(string.Format("{0} / {1}", iterations, total));
                iterations++;
            }

            // Row sums depend on the finished table, so this runs only after every source is
            // processed.
            InitializeVisibleHexCountForIndex();

            try
            {
                // The table file sits in the custom maps folder, with ".hexmap" in the map's file
                // name replaced by ".los".
                string filename = Application.AppPath.CustomMapsPath + ContextForLOSTable.HexMap.HexMapFilename.Replace(".hexmap", ".los");
                using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                {
                    // Raw bytes with no header; OpenLOSFile recognises a matching file only by its
                    // length being width².
                    fs.Write(_coordSightTable, 0, _coordSightTable.Length);
                }
            }
            catch (Exception ex)
            {
                // A failed write is only shown to the user; the table just built stays in memory
                // and usable.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads a table written by BuildLOSTable for the given map. Any failure leaves no table,
        /// so Build falls back to SeeAll.
        /// </summary>
        public void OpenLOSFile(string filename, IHexMap map)
        {
            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                {
                    // The whole file is read in one call into a buffer sized from the stream
                    // length.
                    _coordSightTable = new byte[fs.Length];
                    fs.Read(_coordSightTable, 0, _coordSightTable.Length);
                }

                // The width comes from the map, not the file, so the length check below is the
                // only link between the two.
                _coordSightTableWidth = map.GetNumberCoords();
                // For example, a map with 50 coordinates requires exactly 2,500 bytes; any other
                // length is reported as corrupted.
                if (_coordSightTable.Length != _coordSightTableWidth * _coordSightTableWidth)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.LineOfSight_OpenLOSFile_Line_of_sight_file__0__is_corrupted_, filename));
                    // On a corrupted file the index map and counts are not rebuilt, so earlier
                    // ones stay but are unused because the table is null.
                    OpenLOSFile_Error();
                    return;
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.LineOfSight_OpenLOSFile_Error_opening_line_of_sight_file_ + filename);
                OpenLOSFile_Error();
                return;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.LineOfSight_OpenLOSFile_Directory_for_line_of_sight_file_not_found + filename);
                OpenLOSFile_Error();
                return;
            }

            // Reached only after a successful load, so the index map and per-row counts describe
            // the same map as the table.
            BuildIndexToMapCoord(map);
            InitializeVisibleHexCountForIndex();
        }

        /// <summary>
        /// Resets to the "no table" state that Build, CanSee and CanSeeCoordFromTable check for.
        /// </summary>
        private void OpenLOSFile_Error()
        {
            _coordSightTable = null;
            _coordSightTableWidth = 0;
        }

        /// <summary>
        /// Inverts the map's coordinate-to-index lookup so table rows and columns can be turned
        /// back into hexes. Each index must fall within 0..count-1.
        /// </summary>
        private void BuildIndexToMapCoord(IHexMap map)
        {
            IndexToMapCoord = new MapCoord[map.GetAllCoordsInIndex().Count()];
            foreach (MapCoord c in map.GetAllCoordsInIndex())
            {
                IndexToMapCoord[map.GetIndexForCoord(c)] = c;
            }
        }

        /// <summary>
        /// Caches, for each source row, how many table cells are 1. This costs width² lookups once
        /// so later queries are constant time.
        /// </summary>
        private void InitializeVisibleHexCountForIndex()
        {
            if (_coordSightTableWidth == 0)
            {
                return;
            }

            VisibleHexCountForIndex = new int[_coordSightTableWidth];
            // Each count includes the source itself, since BuildFromScratch always marks its own
            // center as visible.
            for (int i = 0; i < _coordSightTableWidth; i++)
            {
                int visCount = 0;
                for (int j = 0; j < _coordSightTableWidth; j++)
                {
                    if (CanSeeCoordFromTable(i, j))
                    {
                        visCount++;
                    }
                }
                VisibleHexCountForIndex[i] = visCount;
            }
        }

        /// <summary>
        /// With no table every hex counts as visible, so the answer is the total number of indexed
        /// hexes.
        /// </summary>
        public int GetNumberVisibleHexesFromHex(IHexMap map, MapCoord here)
        {
            if (_coordSightTableWidth == 0)
            {
                return map.GetAllCoordsInIndex().Count();
            }

            int hereIndex = map.GetIndexForCoord(here);
            // The hex must have a valid index here; an unknown hex (index -1) would fail the array
            // access.
            return VisibleHexCountForIndex[hereIndex];
        }

        #endregion 

        #region Build

        /// <summary>
        /// Perpendicular distance from a point to the infinite line through (x1,y1) and (x2,y2):
        /// |cross product| / segment length. Example: point (0,1), line (0,0)-(2,0) gives |2·(0-1)
        /// - 0| / 2 = 1. The two line points must differ.
        /// </summary>
        private static float DistPointToLine(float pointX, float pointY, float x1, float y1, float x2, float y2)
        {
            return (float)(Math.Abs((x2 - x1) * (y1 - pointY) - (x1 - pointX) * (y2 - y1)) / Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)));
        }

        /// <summary>
        /// Marks a single hex in whichever sets are requested, without any sight check.
        /// </summary>
        public void SeeOnly(MapCoord c, bool markHumanVisible, bool buildFire, bool buildIndirectFire)
        {
            VisibleHexes[c] = 1;
            if (markHumanVisible) 
            {
                HumanVisibleHexes[c] = true;
            }

            if (buildFire)
            {
                FireHexes[c] = 1;
            }

            if (buildIndirectFire)
            {
                IndirectFireHexes[c] = 1;
            }
        }

        /// <summary>
        /// Visible hexes only; no fire hexes.
        /// </summary>
        public void Build(Context context, MapCoord start)
        {
            Build(context, false, start, null, false, false, null, null);
        }

        /// <summary>
        /// Visible hexes and the hexes the attacker can fire at directly.
        /// </summary>
        public void Build(Context context, MapCoord start, IPieceAttacker attacker)
        {
            // Fire hexes are built, indirect fire hexes are not.
            Build(context, start, attacker, true, false);
        }

        public void Build(Context context, MapCoord start, IPieceAttacker attacker, bool buildFire, bool buildIndirectFire)
        {
            Build(context, false, start, attacker, buildFire, buildIndirectFire, null, null);
        }

        public void Build(Context context, MapCoord start, IPieceAttacker attacker, bool buildFire, bool buildIndirectFire, Func<MapCoord, bool> seeHexTest)
        {
            Build(context, false, start, attacker, buildFire, buildIndirectFire, seeHexTest, null);
        }

        public void Build(Context context, MapCoord start, IPieceAttacker attacker, bool buildFire, bool buildIndirectFire, Func<MapCoord, bool> seeHexTest, LineOfSightResults results)
        {
            Build(context, false, start, attacker, buildFire, buildIndirectFire, seeHexTest, results);
        }

        public void Build(Context context, bool markHumanVisible, MapCoord start, IPieceAttacker attacker, bool buildFire, bool buildIndirectFire, Func<MapCoord, bool> seeHexTest)
        {
            Build(context, markHumanVisible, start, attacker, buildFire, buildIndirectFire, seeHexTest, null);
        }

        /// <summary>
        /// Build the LOS by adding MapCoords to a hash table.  
        /// These are the Hexes that can be seen from a given MapCoord, guaranteed so that if A can see B, B can see A.
        /// The visibility between every pair of hexes is taken from the precomputed line of sight table.
        /// In addition, the sight line from the center of A to the center of B is checked against the hexes
        /// in the map's block list.
        /// Only hexes that the table marks as visible from the start are tested, so we only do sight checks
        /// between A and B if it is guaranteed that both A and B can see each other.
        /// </summary>
        public void Build(Context context, bool markHumanVisible, MapCoord start, IPieceAttacker attacker, bool buildFire, bool buildIndirectFire, Func<MapCoord, bool> seeHexTest, LineOfSightResults results)
        {
            // With no table, every hex is visible. That check comes before the map-limit check, so
            // even an off-map start gets a full view.
            if (_coordSightTable == null)
            {
                SeeAll(context.HexMap);
                return;
            }

            if (!context.HexMap.IsWithinMapLimits(start))
            {
                return;
            }

            // The start hex is taken out of the blocker list so a unit standing in a blocking hex
            // can still see out.
            List<MapCoord> visList = context.HexMap.BlockList.Get();
            visList.Remove(start);
            bool anyBlocked = visList.Count > 0;

            // Hex centers are the hex's world origin plus half the hex size offset; all distances
            // below are measured between centers.
            WorldCoord loc = ((WorldCoord)start) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);
            // A blocker counts when its center lies within 0.67 of the half-offset length of the
            // sight line. For an offset of (2,0,2) that is 0.67 × √2 ≈ 0.95.
            float tileSize = 0.67f * ((Vector3)(context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f)).Length();

            // Row of the table for the start hex.
            int sourceIndex = context.HexMap.GetIndexForCoordUnsafeAndFast(start);

            for (int index = 0; index < IndexToMapCoord.Length; index++)
            {
                // Only pairs the table already marks as mutually visible get the more costly
                // blocker test.
                if (CanSeeCoordFromTable(sourceIndex, index))
                {
                    MapCoord cLoc = IndexToMapCoord[index];
                    bool blocked = false;
                    if (cLoc == start)
                    {
                        // no need to test if we can see ourselves
                    }
                    else if (anyBlocked)
                    {
                        WorldCoord cCenter = ((WorldCoord) cLoc) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);

                        // Direction of the sight line from start center to target center, used to
                        // reject blockers lying behind the viewer.
                        WorldCoord rayTest = cCenter - loc;

                        foreach (MapCoord blockingCoord in visList)
                        {
                            WorldCoord blockingCenter = ((WorldCoord)blockingCoord) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);
                            // When the filter rejects the target, no blocker is tested; the same
                            // filter below then skips the hex anyway.
                            if (seeHexTest == null || seeHexTest(cLoc))
                            {
                                float relativeBlockDistanceSq = ((Vector3)(blockingCenter - loc)).LengthSquared();
                                float relativeCLocDistanceSq = ((Vector3)(cCenter - loc)).LengthSquared();
                                // Only blockers strictly nearer than the target can cut the line,
                                // so a blocker hex that is itself the target stays visible.
                                if (relativeCLocDistanceSq > relativeBlockDistanceSq)
                                {
                                    // Distances use x and z only; height plays no part in
                                    // block-list blocking.
                                    float dist = DistPointToLine(blockingCenter.x, blockingCenter.z, cCenter.x, cCenter.z, loc.x, loc.z);
                                    if (dist < tileSize)
                                    {
                                        WorldCoord blockRayTest = blockingCenter - loc;
                                        float testResult = Vector3.Dot((Vector3)rayTest, (Vector3)blockRayTest);
                                        // A non-negative dot product puts the blocker on the
                                        // target's side of the viewer, not behind it. With the
                                        // distance checks this limits blocking to the segment
                                        // between the two centers.
                                        if (testResult >= 0)
                                        {
                                            blocked = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // One blocker is enough; the first hit ends the blocker loop via break.
                    if (blocked)
                    {
                        continue;
                    }

                    if (seeHexTest == null || seeHexTest(cLoc))
                    {
                        // A supplied results object receives every write, and the instance
                        // dictionaries stay untouched.
                        if (results != null)
                        {
                            results.VisibleHexes[cLoc] = 1;
                            if (markHumanVisible) 
                            {
                                results.HumanVisibleHexes[cLoc] = true;
                            }
                            // Fire sets need an attacker able to target the hex, ignoring line of
                            // sight, or no attacker at all; a visible hex can still be left out of
                            // them.
                            if (attacker == null || attacker.CanTargetIgnoringLOS(cLoc))
                            {
                                if (buildFire)
                                {
                                    results.FireHexes[cLoc] = 1;
                                }
                                if (buildIndirectFire)
                                {
                                    results.IndirectFireHexes[cLoc] = 1;
                                }
                            }
                        }
                        else
                        {
                            VisibleHexes[cLoc] = 1;
                            if (markHumanVisible) 
                            {
                                HumanVisibleHexes[cLoc] = true;
                            }
                            if (attacker == null || attacker.CanTargetIgnoringLOS(cLoc))
                            {
                                if (buildFire)
                                {
                                    FireHexes[cLoc] = 1;
                                }
                                if (buildIndirectFire)
                                {
                                    IndirectFireHexes[cLoc] = 1;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same selection as Build, but only adds seen hexes to the caller's dictionary. With no
        /// table it adds nothing, unlike Build's see-all fallback.
        /// </summary>
        public void BuildList(Dictionary<MapCoord, bool> dict, Context context, MapCoord start, Func<MapCoord, bool> seeHexTest)
        {
            if (_coordSightTable == null)
            {
                return;
            }

            if (!context.HexMap.IsWithinMapLimits(start))
            {
                return;
            }

            // Start is removed so the viewer's own blocking hex does not hide everything around
            // it.
            List<MapCoord> visList = context.HexMap.BlockList.Get();
            visList.Remove(start);
            bool anyBlocked = visList.Count > 0;

            WorldCoord loc = ((WorldCoord)start) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);
            float tileSize = 0.67f * ((Vector3)(context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f)).Length();

            int sourceIndex = context.HexMap.GetIndexForCoordUnsafeAndFast(start);

            for (int index = 0; index < IndexToMapCoord.Length; index++)
            {
                if (CanSeeCoordFromTable(sourceIndex, index))
                {
                    MapCoord cLoc = IndexToMapCoord[index];
                    bool blocked = false;
                    if (cLoc == start)
                    {
                        // no need to test if we can see ourselves
                    }
                    else if (anyBlocked)
                    {
                        WorldCoord cCenter = ((WorldCoord)cLoc) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);

                        WorldCoord rayTest = cCenter - loc;

                        foreach (MapCoord blockingCoord in visList)
                        {
                            WorldCoord blockingCenter = ((WorldCoord)blockingCoord) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);
                            if (seeHexTest == null || seeHexTest(cLoc))
                            {
                                float relativeBlockDistanceSq = ((Vector3)(blockingCenter - loc)).LengthSquared();
                                float relativeCLocDistanceSq = ((Vector3)(cCenter - loc)).LengthSquared();
                                if (relativeCLocDistanceSq > relativeBlockDistanceSq)
                                {
                                    float dist = DistPointToLine(blockingCenter.x, blockingCenter.z, cCenter.x, cCenter.z, loc.x, loc.z);
                                    if (dist < tileSize)
                                    {
                                        WorldCoord blockRayTest = blockingCenter - loc;
                                        float testResult = Vector3.Dot((Vector3)rayTest, (Vector3)blockRayTest);
                                        if (testResult >= 0)
                                        {
                                            blocked = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (blocked)
                    {
                        continue;
                    }

                    // Target hexes rejected by the filter are never added, even when nothing
                    // blocks them.
                    if (seeHexTest == null || seeHexTest(cLoc))
                    {
                        dict[cLoc] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Single-pair version of Build's test, with no filter and no map-limit check. With no
        /// table it answers true.
        /// </summary>
        public bool CanSee(Context context, MapCoord start, MapCoord target)
        {
            if (_coordSightTable == null)
            {
                return true;
            }

            List<MapCoord> visList = context.HexMap.BlockList.Get();
            visList.Remove(start);
            bool anyBlocked = visList.Count > 0;

            WorldCoord loc = ((WorldCoord)start) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);
            float tileSize = 0.67f * ((Vector3)(context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f)).Length();

            int sourceIndex = context.HexMap.GetIndexForCoordUnsafeAndFast(start);

            MapCoord cLoc = target;
            // The table must mark the pair visible first; otherwise the answer is false with no
            // blocker test.
            if (CanSeeCoordFromTable(sourceIndex, context.HexMap.GetIndexForCoordUnsafeAndFast(cLoc)))
            {
                if (cLoc == start)
                {
                    // no need to test if we can see ourselves
                }
                else if (anyBlocked)
                {
                    WorldCoord cCenter = ((WorldCoord)cLoc) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);

                    WorldCoord rayTest = cCenter - loc;

                    foreach (MapCoord blockingCoord in visList)
                    {
                        WorldCoord blockingCenter = ((WorldCoord)blockingCoord) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);

                        float relativeBlockDistanceSq = ((Vector3)(blockingCenter - loc)).LengthSquared();
                        float relativeCLocDistanceSq = ((Vector3)(cCenter - loc)).LengthSquared();
                        if (relativeCLocDistanceSq > relativeBlockDistanceSq)
                        {
                            float dist = DistPointToLine(blockingCenter.x, blockingCenter.z, cCenter.x, cCenter.z, loc.x, loc.z);
                            // Same rule as in Build: the blocker is nearer than the target, close
                            // to the center line and on the target's side of the viewer.
                            if (dist < tileSize && Vector3.Dot((Vector3)rayTest, (Vector3)(blockingCenter - loc)) >= 0)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Lists the CombatAlongList hexes lying along the line from start to target, using the
        /// same geometry as the blocker test. The result is empty when the table marks the pair as
        /// not visible.
        /// </summary>
        public List<MapCoord> GetCombatAlongModifiersBetweenCoordinates(Context context, MapCoord start, MapCoord target)
        {
            List<MapCoord> results = new List<MapCoord>();
            // Start is not removed here, unlike the visibility methods. A listed start hex is
            // therefore returned too: its distance and dot product are both 0.
            List<MapCoord> visList = context.HexMap.CombatAlongList.Get();
            bool anyBlocked = visList.Count > 0;

            WorldCoord loc = ((WorldCoord)start) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);
            float tileSize = 0.67f * ((Vector3)(context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f)).Length();

            int sourceIndex = context.HexMap.GetIndexForCoordUnsafeAndFast(start);

            MapCoord cLoc = target;
            if (CanSeeCoordFromTable(sourceIndex, context.HexMap.GetIndexForCoordUnsafeAndFast(cLoc)))
            {
                if (anyBlocked)
                {
                    WorldCoord cCenter = ((WorldCoord)cLoc) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);

                    WorldCoord rayTest = cCenter - loc;

                    foreach (MapCoord blockingCoord in visList)
                    {
                        WorldCoord blockingCenter = ((WorldCoord)blockingCoord) + (context.HexMap.Measure.HexSizeOffsetInWorldCoord * 0.5f);

                        float relativeBlockDistanceSq = ((Vector3)(blockingCenter - loc)).LengthSquared();
                        float relativeCLocDistanceSq = ((Vector3)(cCenter - loc)).LengthSquared();
                        // Uses >= rather than >, so a listed hex at the target's own distance,
                        // including the target itself, is returned.
                        if (relativeCLocDistanceSq >= relativeBlockDistanceSq)
                        {
                            float dist = DistPointToLine(blockingCenter.x, blockingCenter.z, cCenter.x, cCenter.z, loc.x, loc.z);
                            if (dist < tileSize && Vector3.Dot((Vector3)rayTest, (Vector3)(blockingCenter - loc)) >= 0)
                            {
                                results.Add(blockingCoord);
                            }
                        }
                    }
                }

                // Every hit is collected rather than stopping at the first, so one line can yield
                // several modifier hexes.
                return results;
            }

            return results;
        }

        #endregion

        /// <summary>
        /// Terrain-based visibility for one source, used only while building the table. Adjacent
        /// hexes are always visible; farther ones need one of two ray tests to succeed.
        /// </summary>
        private void BuildFromScratch(Context context, MapCoord center)
        {
            VisibleHexes[center] = 1;
            // Uses the raw hex origin rather than the center; both ends carry the same offset, so
            // the angle below matches the center-to-center angle.
            WorldCoord pt1 = (WorldCoord)center;

            foreach (MapCoord coord in IndexToMapCoord)
            {
                // Distance 0 or 1 covers the hex itself and its neighbours, which are seen without
                // any height test.
                if (MapCoord.Dist(center, coord) <= 1)
                {
                    VisibleHexes[coord] = 1;
                }
                else
                {
                    WorldCoord pt2 = (WorldCoord)coord;
                    double angle = Math.Atan2(pt2.z - pt1.z, pt2.x - pt1.x);

                    // Skips hexes already found, which saves a pair of ray marches.
                    if (!VisibleHexes.ContainsKey(coord))
                    {
                        if (CanTraceRay(context.HexMap, center, coord, angle) || CanTraceRay_Offset(context.HexMap, center, coord, angle))
                        {
                            VisibleHexes[coord] = 1;
                        }
                    }
                }
            }
        }

        #region LOS Test

        /// <summary>
        /// Return true if we can get from source to dest on the given angle.
        /// </summary>
        private static bool CanTraceRay(IHexMap map, MapCoord source, MapCoord dest, double angle)
        {
            WorldCoord destLoc = (WorldCoord)dest + map.Measure.HexSizeOffsetInWorldCoord * 0.5f;
            WorldCoord sourceLoc = (WorldCoord)source + map.Measure.HexSizeOffsetInWorldCoord * 0.5f;

            // Eye height is ground height (tile height left out) plus 0.5 at both ends. The sight
            // line runs straight between these two heights.
            float sourceY = map.GetViewHeight_NoTileHeight(sourceLoc) + 0.5f;
            float destY = map.GetViewHeight_NoTileHeight(destLoc) + 0.5f;

            WorldCoord rayVector = (WorldCoord)dest - (WorldCoord)source;
            Microsoft.Xna.Framework.Vector2 lineVector = new Microsoft.Xna.Framework.Vector2(rayVector.x, rayVector.z);
            // Height change per step: the end-to-end rise divided by the horizontal distance,
            // times the step size. Example: a rise of 2 over 8 units gives 2 / 8 × 0.25 = 0.0625
            // per step.
            float heightIncrement = ((float)(destY - sourceY) / lineVector.Length()) * LosTestAccuracy;


            // One horizontal step of 0.25 units along the angle; y stays 0 because height is
            // tracked separately in sourceY.
            WorldCoord delta = new WorldCoord((float)Math.Cos(angle) * LosTestAccuracy, 0, (float)Math.Sin(angle) * LosTestAccuracy);
            WorldCoord pt = sourceLoc;

            // At most 420 samples; a target not reached within that range counts as not visible.
            for (int i = 0; i < LosTestLength / LosTestAccuracy; i++)
            {
                pt += delta;
                sourceY += heightIncrement;

                MapCoord fromPt = (MapCoord)pt;

                // Success once a sample falls in the destination hex and passes the closeness
                // check against its center.
                if (fromPt == dest && MathHelper.Distance(pt.x - destLoc.x, pt.z - destLoc.z) < 1)
                {
                    return true;
                }

                // Samples still inside the source hex are never tested, so the viewer's own
                // terrain cannot block.
                if (fromPt != source)
                {
                    // In the destination hex its tile height is left out, so a target's own
                    // feature does not hide it; elsewhere full view height, tiles included, is
                    // used.
                    float testY = fromPt == dest ? map.GetViewHeight_NoTileHeight(pt) : map.GetViewHeight(pt);
                    
                    // Any terrain above the sight line at a sample ends the ray as blocked.
                    if (testY > sourceY)
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Second chance for rays that pass between hexes. Hexes near the center line block as
        /// usual; off-line hexes block only together with their mirrored neighbour across the line.
        /// </summary>
        private static bool CanTraceRay_Offset(IHexMap map, MapCoord source, MapCoord dest, double angle)
        {
            WorldCoord sourceLoc = (WorldCoord)source + map.Measure.HexSizeOffsetInWorldCoord * 0.5f;
            WorldCoord destLoc = (WorldCoord)dest + map.Measure.HexSizeOffsetInWorldCoord * 0.5f;
            
            float sourceY = map.GetViewHeight_NoTileHeight(sourceLoc) + 0.5f;
            float destY = map.GetViewHeight_NoTileHeight(destLoc) + 0.5f;

            WorldCoord rayVector = (WorldCoord)dest - (WorldCoord)source;
            Microsoft.Xna.Framework.Vector2 lineVector = new Microsoft.Xna.Framework.Vector2(rayVector.x, rayVector.z);
            float heightIncrement = ((float)(destY - sourceY) / lineVector.Length()) * LosTestAccuracy;


            WorldCoord delta = new WorldCoord((float)Math.Cos(angle) * LosTestAccuracy, 0, (float)Math.Sin(angle) * LosTestAccuracy);
            WorldCoord pt = sourceLoc;

            // Slightly tighter than the 0.67 factor used in Build, so more sampled hexes go
            // through the mirrored-pair test instead of blocking directly.
            float tileSize = 0.6f * ((Vector3)(map.Measure.HexSizeOffsetInWorldCoord * 0.5f)).Length();

            for (int i = 0; i < LosTestLength / LosTestAccuracy; i++)
            {
                pt += delta;
                sourceY += heightIncrement;

                MapCoord fromPt = (MapCoord)pt;

                if (fromPt == dest && MathHelper.Distance(pt.x - destLoc.x, pt.z - destLoc.z) < 1)
                {
                    return true;
                }

                WorldCoord ptLoc = (WorldCoord)fromPt + map.Measure.HexSizeOffsetInWorldCoord * 0.5f;
                // Tests the center of the hex containing the sample, not the sample point itself,
                // against the line between the source and destination centers.
                float distance = DistPointToLine(ptLoc.x, ptLoc.z, destLoc.x, destLoc.z, sourceLoc.x, sourceLoc.z);
                if (distance < tileSize)
                {
                    // Unlike CanTraceRay, samples in the source hex are also tested in this
                    // near-line branch.
                    float testY = fromPt == dest ? map.GetViewHeight_NoTileHeight(pt) : map.GetViewHeight(pt);                    
                    if (testY > sourceY)
                    {
                        return false;
                    }
                }
                else
                {
                    Microsoft.Xna.Framework.Vector2 v = new Microsoft.Xna.Framework.Vector2(destLoc.x - sourceLoc.x, destLoc.z - sourceLoc.z);
                    v.Normalize();
                    // These values are replaced below by the perpendicular-foot construction
                    // before reflectedPt is used.
                    float newX = ((v.X * v.X - v.Y * v.Y) * ptLoc.x + 2 * v.X * v.Y * ptLoc.z) / (v.X * v.X + v.Y * v.Y);
                    float newY = (2 * v.X * v.Y * ptLoc.x + (v.Y * v.Y - v.X * v.X) * ptLoc.z) / (v.X * v.X + v.Y * v.Y);

                    Microsoft.Xna.Framework.Vector2 reflectedPt = new Microsoft.Xna.Framework.Vector2(newX, newY);

                    // Slope of the sight line in the x-z plane, used to find the foot of the
                    // perpendicular from the hex center.
                    float slope = (destLoc.z - sourceLoc.z) / (destLoc.x - sourceLoc.x);
                    float b = ptLoc.x + (ptLoc.z - sourceLoc.z) * slope;
                    float a = 1 + slope * slope;
                    // b - sourceLoc.x equals dx + slope·dz, so this is t = (dx + m·dz) / (1 + m²),
                    // the x-offset of the foot along the line.
                    float intersectionX = (b - sourceLoc.x) / a;
                    float intersectionZ = sourceLoc.z + intersectionX * slope;
                    intersectionX = (sourceLoc.x + intersectionX);

                    // Mirror point = 2 × foot − hex center, which places the hex's reflection on
                    // the other side of the sight line.
                    reflectedPt.X = intersectionX + (intersectionX - ptLoc.x);
                    reflectedPt.Y = intersectionZ - (ptLoc.z - intersectionZ);

                    WorldCoord reflectCoord = new WorldCoord(reflectedPt.X, 0, reflectedPt.Y);
                    MapCoord reflectMapCoord = (MapCoord)reflectCoord;

                    if (fromPt != source)
                    {
                        float reflectHeight = map.GetViewHeight(reflectCoord);
                        float ptHeight = map.GetViewHeight(pt);
                        float distance2 = MapCoord.Dist(fromPt, reflectMapCoord);

                        // Blocks only when the mirrored hex is a different, adjacent hex and both
                        // it and the sample point rise above the sight line. A ray slipping past a
                        // single high hex therefore survives.
                        if (distance2 == 1 && reflectHeight > sourceY && ptHeight > sourceY && reflectMapCoord != fromPt)
                        {
                            return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Mirrors a point across the line through the origin along unitVector: 2(p·u)u − p. This
        /// holds only when unitVector has length 1.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 Reflect(Microsoft.Xna.Framework.Vector2 unitVector, Microsoft.Xna.Framework.Vector2 reflectionPoint)
        {
            float dp = Microsoft.Xna.Framework.Vector2.Dot(reflectionPoint, unitVector);
            Microsoft.Xna.Framework.Vector2 final = Microsoft.Xna.Framework.Vector2.Multiply(unitVector, 2 * dp);
            final = Microsoft.Xna.Framework.Vector2.Subtract(final, reflectionPoint);
            return final;
        }

        #endregion
    }
}
