/*
 * A pass-through game scene state: every update asks the context's machine for the switch command
 * to its configured next state and runs it immediately.
 */
using Microsoft.Xna.Framework;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.DORVADEX.XNA;

namespace ZalteVan.Controllers.GameStates
{
   public class PrePlayerInput : GameSceneState
   {
      public PrePlayerInput(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine, int nextState) : base(gameScene, context, machine, nextState)
      {
      }

      public override void Update(GameTime gameTime, XnaInput input)
      {
         // Neither gameTime nor input is read here.
         Context.Machine.SwitchCommand(NextStateWhenDone).Execute();
      }
   }
}
