/*
 * Scatters billboards over the terrain in clumps shaped by Perlin noise. More billboards go where
 * the noise is stronger, and none where it is zero or below.
 */
using System;
using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.DORVADEX.Noise;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Command {
   public class NoiseObjects_Command : ICommand {
      public NoiseObjects_Command(GameScene scene, BillboardManager billboardManagerToPlace) {
         Executor = new Invoker(() => {
            // With a null manager the command does nothing.
            if (billboardManagerToPlace == null) {
               return;
            }
            // A new Random and a new noise seed are made on each execution, so placement differs
            // from run to run.
            var random = new Random();
            var perlinNoise = new PerlinNoise(random.Next());
            // Scans unit cells with x from 0 to 2047 and z from 0 down to -2047, skipping cells
            // outside the hex map's limits.
            for (float x = 0; x < 2048; ++x) {
               for (float z = 0; z > -2048; --z) {
                  var y0 = scene.Terrain.GetExactHeightAt(new WorldCoord(x, 0, z));
                  var worldCoord = new WorldCoord(x, y0, z);
                  if (!scene.HexMap.IsWithinMapLimits(worldCoord)) {
                     continue;
                  }
                  // Maps world coordinates into noise space 0 to 256, one noise unit per 8 world
                  // units.
                  var noise = perlinNoise.Noise(256 * x / 2048, -256 * z / 2048);
                  if (noise <= 0) {
                     continue;
                  }
                  // The billboard count for a cell truncates noise*20: 0.37 gives 7, and anything
                  // under 0.05 gives 0.
                  var heightmax = (int)(noise * 20);
                  for (var hi = 0; hi < heightmax; hi++) {
                     // Jitters each billboard inside its cell, x forward and z backward to match
                     // the scan direction. Terrain height and normal are read at the jittered
                     // point.
                     var x2 = (float)(x + random.NextDouble());
                     var z2 = (float)(z - random.NextDouble());
                     var y = scene.Terrain.GetExactHeightAt(new WorldCoord(x2, 0, z2));
                     worldCoord = new WorldCoord(x2, y, z2);
                     Vector3 pos;
                     pos.X = x2;
                     pos.Y = y;
                     pos.Z = z2;
                     billboardManagerToPlace.AddBillboardByOptions(pos, scene.Terrain.GetNormalAt(worldCoord));
                  }
               }
            }
         });
      }
   }
}
