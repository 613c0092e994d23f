/*
 * Replaces the terrain height everywhere with reshaped Perlin noise. The terrain mesh is then
 * rebuilt, and the height map is saved beside the map's file or under a default name.
 */
namespace ZalteVan.ModelSpace.Command {
    using Controllers.GameScene;
    using Microsoft.Xna.Framework.Graphics;
    using DORVADEX.Noise;

    public class CreateTerrainHeightByNoise_Command : ICommand {
        public CreateTerrainHeightByNoise_Command(GameScene scene) {
            Executor = new Invoker(() => {
				{
					var p = new Perlin();
					// A step of 3/1536 is 1/512, about 512 samples per axis.
					for (float z = 0; z < 1.0f; z += 3 / 1536.0f) {
						for (float x = 0; x < 1.0f; x += 3 / 1536.0f) {
							var height = p.noise2(x*4, z*4);
							// Noise between -0.3 and 0 is flattened to 0, and deeper values are
							// raised by 0.3; for example, -0.5 becomes -0.2.
							if (height < -0.3f) {
								height += 0.3f;
							}
							else if (height < 0.0f) {
								height = 0.0f;
							}
							// The base height is 13 plus 128 times the reshaped noise: 0.5 gives
							// 77, and -0.2 gives 13 - 25.6 = -12.6.
							scene.Terrain.SetHeight(x, z, 13.0f + 256*height*0.5f);
						}
					}
					scene.Terrain.RefreshTerrainMesh();
					var path = scene.HexMap.HeightMapFilename != null
	                               ? scene.HexMap.HeightMapFilename.Replace(".bmp", "_height_out.bmp")
	                               : ZalteVan.Application.AppPath.CustomMapsPath + @"Unnamed_height_out.bmp";
					scene.Terrain.SaveHeightMap(path);
				}
			});
        }
    }
}
