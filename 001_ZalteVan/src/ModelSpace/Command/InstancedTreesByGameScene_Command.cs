/*
 * Places instanced trees around the terrain point under the pointer. The pointer position is read
 * when the command runs, not when it is built.
 */
using ZalteVan.Controllers.GameScene;

namespace ZalteVan.ModelSpace.Command
   {

   public class InstancedTreesByGameScene_Command : ICommand
      {

      // constructor
      public InstancedTreesByGameScene_Command( GameScene scene , float radius )
         {
         Executor = () =>
            {
            InstancedTrees_Command cmd = new InstancedTrees_Command( scene , scene.Terrain.PointerWorldPos , radius );
            cmd.Execute();
            };
         }

      }

   }
