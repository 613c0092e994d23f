/*
 * Builds ordered chains of shoreline sample points from the terrain height field. The work is
 * wrapped in an Invoker stored in Executor, so nothing runs until that executor is invoked. It
 * samples the terrain texture on a 2-texel grid and flood-fills the points at or below height zero
 * into connected water regions. It then strips each region's interior points so only the edge
 * remains, and walks each edge greedily from point to nearest point, appending the visited points
 * to MakingShore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX._3DConstruction;
using Microsoft.Xna.Framework.Input;

namespace ZalteVan.ModelSpace.Command {

  public class CreateShoreRibbons_Command : ICommand {
    private readonly IHexMap Map;
    private readonly Terrain Terrain;
    List<TexCoord> UnderWaterList = new List<TexCoord>();
    List<List<TexCoord>> WaterRegions = new List<List<TexCoord>>();
    List<WorldCoord> MakingShore = new List<WorldCoord>();


    public CreateShoreRibbons_Command(GraphicsDeviceManager gdm, ContentManager cm,
      IHexMap map, Terrain terrain, RibbonManager rm, RibbonData ribbonData) {
      Map = map;
      Terrain = terrain;
      Executor = new Invoker(() => {
        const float YInterval = 2f; // linear dimension of terrain is equal to this number times texels
        const float distConnect = YInterval;
        const float sqrDist = distConnect*distConnect;

        // Sampling every YInterval texels keeps each coordinate a whole multiple of 2, so the
        // neighbour points built later by adding YInterval land on the same values.
        for (float U = 0; U < Terrain.GetTextureWidth(); U += YInterval) {
          for (float V = 0; V < Terrain.GetTextureHeight(); V += YInterval) {
            TexCoord texCoord = new TexCoord(U,V);
            WorldCoord wc = (WorldCoord)texCoord;
            if (Terrain.GetExactHeightAt(wc.x,wc.z) <= 0f) {
              UnderWaterList.Add(texCoord);
            }
          }
        }

        // Each pass seeds a region with the first remaining point and grows it until a pass adds
        // nothing. Growth links points whose squared distance is at most 4, so grid points 2 apart
        // along u or v join (2² = 4), but diagonal ones do not (2² + 2² = 8).
        while (UnderWaterList.Any()) {
          List<TexCoord> water = new List<TexCoord>() {UnderWaterList[0]};
          UnderWaterList.Remove(UnderWaterList[0]);
          bool regionGrew;
          do {
            List<TexCoord> adds = new List<TexCoord>();
            foreach (TexCoord regionPoint in water) {
              foreach (TexCoord tc in UnderWaterList) {
                if (Vector2.DistanceSquared(regionPoint,tc) <= sqrDist && !adds.Contains(tc)) {
                  adds.Add(tc);
                }
              }
            }
            water.AddRange(adds);
            // Points leave UnderWaterList only after the scan, because removing from a list while
            // enumerating it throws.
            foreach (TexCoord tc in adds) {
              UnderWaterList.Remove(tc);
            }
            regionGrew = adds.Any();
          } while (regionGrew);
          if (water.Any()) {
            WaterRegions.Add(water);
          }
        }
        foreach (List<TexCoord> region in WaterRegions) {
          List<TexCoord> toRemove = new List<TexCoord>();
          foreach (TexCoord tc in region) {
            List<TexCoord> neighbors = new List<TexCoord>() 
                              {new TexCoord(tc.u,tc.v + YInterval),    
                               new TexCoord(tc.u,tc.v - YInterval),
                               new TexCoord(tc.u + YInterval,tc.v),
                               new TexCoord(tc.u - YInterval,tc.v),
                               new TexCoord(tc.u + YInterval,tc.v + YInterval),
                               new TexCoord(tc.u - YInterval,tc.v - YInterval),
                               new TexCoord(tc.u + YInterval,tc.v - YInterval),
                               new TexCoord(tc.u - YInterval, tc.v + YInterval)};
            // A point whose eight grid neighbours are all in the region is interior; the points
            // that remain form the shore.
            if (region.Intersect(neighbors).Count() == 8) {
              toRemove.Add(tc);
            } 
          }
          foreach (TexCoord tc in toRemove) {
            region.Remove(tc);
          }
        }
        foreach (List<TexCoord> region in WaterRegions) {
          MakeRibbon(region[0],region);
        }
      });
    }

    /// <summary>
    /// Appends here to MakingShore, removes it from the region and recurses on the remaining point
    /// nearest to here. The chain follows the edge point by point until SafeAggregate yields a
    /// point that IsEmpty reports as empty.
    /// </summary>
    private void MakeRibbon(TexCoord here,List<TexCoord> region) {
      MakingShore.Add(here);
      region.Remove(here);
      TexCoord next = region.SafeAggregate((agg,next2) =>
        Vector2.DistanceSquared(here,next2) < Vector2.DistanceSquared(here,agg) ? next2 : agg);
      if (!next.IsEmpty()) {
        MakeRibbon(next,region);
      }
    }

  } // end of class

} // end of namespace
