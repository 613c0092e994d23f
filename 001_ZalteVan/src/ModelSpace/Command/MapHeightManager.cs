/*
 * Keeps editor height changes per hex in a shared singleton and writes them into the terrain's
 * height data later. ModfHeight only adds to a hex's pending step count. BuildTerrain applies one
 * hex and rebuilds the mesh only if something was applied. BuildTerrainAll applies every pending
 * hex and rebuilds the mesh once.
 */
using System;
using System.Collections.Generic;
using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;

namespace ZalteVan.ModelSpace.Command
{
    /// <summary>
    /// Editor hex heights: changes are kept per hex, in height-map units, until the terrain under the
    /// hex is built.
    /// </summary>
    public class MapHeightManager
    {
        public static readonly MapHeightManager Instance = new MapHeightManager();

        private readonly Dictionary<MapCoord, int> PendingSteps = new Dictionary<MapCoord, int>();

        public void ModfHeight(MapCoord coord, int change)
        {
            int steps;
            // A hex with no entry reads as 0, so calls of +1 then -2 leave -1 pending.
            PendingSteps.TryGetValue(coord, out steps);
            PendingSteps[coord] = steps + change;
        }

        public void BuildTerrain(Terrain terrain, GameScene scene, MapCoord coord)
        {
            if (Raise(terrain, coord)) terrain.RefreshTerrainMesh();
        }

        public void BuildTerrainAll(Terrain terrain, GameScene scene)
        {
            // The keys are copied first because Raise removes entries while this loop runs.
            foreach (MapCoord coord in new List<MapCoord>(PendingSteps.Keys)) Raise(terrain, coord);
            terrain.RefreshTerrainMesh();
        }

        private bool Raise(Terrain terrain, MapCoord coord)
        {
            int steps;
            // The entry is removed only once it is applied, so without height data the steps stay
            // pending.
            if (!PendingSteps.TryGetValue(coord, out steps) || terrain.HeightData == null) return false;
            PendingSteps.Remove(coord);
            // terrain vertex (x, z) sits at world (x, height, -z)
            WorldCoord center = coord.ToCenterOfHexWorldCoord();
            int r = (int)Math.Ceiling(Math.Abs(WorldCoord.GetHexSizeInWorldCoord().x));
            // Scans cells within the hex width, rounded up, of the centre, clipped to the height
            // map. Only cells that convert back to this hex are raised, each by steps times
            // HeightScale.
            for (int x = Math.Max(0, (int)center.x - r); x <= Math.Min(terrain.HeightMapWidth - 1, (int)center.x + r); x++)
                for (int z = Math.Max(0, (int)-center.z - r); z <= Math.Min(terrain.HeightMapHeight - 1, (int)-center.z + r); z++)
                    if ((MapCoord)new WorldCoord(x, 0, -z) == coord)
                        terrain.HeightData[x, z] += steps * Terrain.HeightScale;
            return true;
        }
    }
}
