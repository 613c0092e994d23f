/*
 * Raises or lowers the stored map height at the hex under the pointer by the given amount. The
 * terrain around that hex is then rebuilt.
 */
namespace ZalteVan.ModelSpace.Command {
    public class ChangeTerrainHeight_Command : ICommand {
        public ChangeTerrainHeight_Command(int change) {
            Executor = new Invoker(() => {
				                       var scene = ICommand.Context.GameScene;

				                       // The height change must come before BuildTerrain so the
				                       // rebuilt mesh reflects it.
				                       MapHeightManager.Instance.ModfHeight(scene.Terrain.PointerMapCoord, change);
				                       var pos = scene.Terrain.PointerWorldPos;
				                       var x = pos.x;
				                       var z = scene.Terrain.PointerWorldPos.z;
				                       MapHeightManager.Instance.BuildTerrain(scene.Terrain, scene, scene.Terrain.PointerMapCoord);
			                       });
        }
    }
}
