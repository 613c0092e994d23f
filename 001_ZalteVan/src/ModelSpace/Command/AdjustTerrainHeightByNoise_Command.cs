/*
 * Perturbs the existing terrain with Perlin noise on a regular grid over the 0..1 coordinate
 * range. The terrain mesh is then rebuilt, and the height map is saved next to the map's own file,
 * or under a default name in the custom maps folder.
 */
namespace ZalteVan.ModelSpace.Command {
    using Controllers.GameScene;
    using Microsoft.Xna.Framework.Graphics;
    using DORVADEX.Noise;

    public class AdjustTerrainHeightByNoise_Command : ICommand {
        public AdjustTerrainHeightByNoise_Command(GameScene scene) {
            Executor = new Invoker(() => {
				{
					var p = new Perlin();
					// A step of 6/1536 is 1/256, giving about 256 samples per axis.
					for (float x = 0; x < 1.0f; x += 6/1536.0f) {
						for (float z = 0; z < 1.0f; z += 6/1536.0f) {
							var dHeight = p.noise2(x*5, z*5);
							// A noise value of 0.5 passes a factor of 1.1 to AdjustHeight; a value
							// of -0.5 passes 0.9.
							scene.Terrain.AdjustHeight(x, z, 1.0f + dHeight*0.2f);
						}
					}
					scene.Terrain.RefreshTerrainMesh();
					var path = scene.HexMap.HeightMapFilename != null
	                               ? scene.HexMap.HeightMapFilename.Replace("_height.bmp", "_height_out.bmp")
	                               : ZalteVan.Application.AppPath.CustomMapsPath + @"Unnamed_height_out.bmp";
					scene.Terrain.SaveHeightMap(path);
				}
			});
        }
    }
}
