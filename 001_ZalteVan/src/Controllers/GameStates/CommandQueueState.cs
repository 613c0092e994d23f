/*
 * Game state that runs queued commands one per update and, once the queue is empty, executes the
 * machine's pop-state command to leave. On entry it rebuilds its single button, clears the
 * keyboard and calls Context.RebuildLOS; while active it draws red status text and the report
 * observers over the base scene.
 */
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace ZalteVan.Controllers.GameStates
{
    public class CommandQueueState : GameSceneState
    {
        private readonly Queue<ICommand> Queue;

        public CommandQueueState(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine, int nextState)
            : base(gameScene, context, machine, nextState)
        {
            Queue = new Queue<ICommand>();
        }

        public override void SwitchTo()
        {
            RefreshButtons();
            KeyboardManager.Clear();
            Context.RebuildLOS();
        }

        public void Enqueue(ICommand com)
        {
            // Null commands are dropped, so the queue only ever holds commands that Update can
            // execute directly.
            if (com == null)
                return;
            Queue.Enqueue(com);
        }

        public void RefreshButtons()
        {
            // Clearing first removes the previous state's buttons, leaving only this one in the
            // shared manager.
            GameScene.Button4Manager.Clear();

            var pos = new Vector2(5, 128);

            var repTargetB = GameScene.Button4Manager.AddButton("Buttons\\TestButton", pos, 0.8f);
            repTargetB.ButtonText = Resources.CommandQueueState_RefreshButtons_Cancel_Special_Action;
        }

        public override void Update(GameTime gameTime, XnaInput input)
        {
            base.Update(gameTime, input);
            KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);

            // Exactly one command runs per update, so a queue of three takes three updates and the
            // fourth pops the state; an empty queue pops on the first update.
            if (Queue.Count > 0)
            {
                ICommand com = Queue.Dequeue();
                com.Execute();
            }else
                Context.Machine.PopStateCommand().Execute();
        }

        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);

            spriteBatch.Begin();

            // Text lines are 20 pixels apart starting at y 30, so the active-player line sits at y
            // 50.
            int y = 30;
            spriteBatch.DrawString(FontManager.DefaultFont, Resources.CommandQueueState_Draw_Play_Special_Action, new Vector2(50, y), Color.Red);
            y += 20;

            if (Context.ActivePlayer != null)
            {
                string s = string.Format(Resources.CommandQueueState_Draw_Active_Player___0____1__, Context.ActivePlayer.DisplayName, Context.ActivePlayer.TeamName);
                spriteBatch.DrawString(FontManager.DefaultFont, s, new Vector2(50, y), Color.Red);
            }
            spriteBatch.End();

            GameScene.GameObserverManager.Draw(gameTime);
        }
    }
}
