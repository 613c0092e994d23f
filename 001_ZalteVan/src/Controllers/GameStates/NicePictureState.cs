/*
 * A game-scene state that shows a full-screen background picture with an optional centered title,
 * loading the image once when the state is built. Update passes input first to the modal gizmo and
 * reaches the keyboard manager only when the gizmo does not handle it. Draw stretches the image to
 * the viewport, draws the outlined title near the top, then draws the observers and any active
 * modal gizmo. PrepareToLeaveThisState nulls the title, which Draw then skips.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Billboards;

namespace ZalteVan.Controllers.GameStates
{
    public class NicePictureState : GameSceneState
    {
        private string TaskTitle;
        private readonly Texture2D BackgroundImage;

        public NicePictureState(string taskTitle,
            GameScene.GameScene gameScene, Context context,
            GameSceneStateMachine machine, int nextState) : base(gameScene, context, machine, nextState)
        {
            TaskTitle = taskTitle;


            // The `as` cast yields null when no ContentManager service is registered, and
            // BackgroundImage then stays unset.
            var contentManager = Context.GameScene.ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;
            if (contentManager != null)
            {
                BackgroundImage = contentManager.Load<Texture2D>(@"MenuBkgs\COH_ATB_MenuBkg3");
            }

        }

        private void PrepareToLeaveThisState()
        {
            TaskTitle = null;
        }

        /// <summary>
        /// Impliment StateMachine RefreshButtons
        /// </summary>
        public void RefreshButtons()
        {
            this.GameScene.Button4Manager.Clear();
        }


        public override void Update(GameTime gameTime, XnaInput input)
        {
            base.Update(gameTime, input);

            // A true result means the gizmo handled this update, so the keyboard manager sees no
            // input in that frame.
            if (UpdateModalGizmo(gameTime, input))
                return;

            KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);

            // If you click a button on Button4Manager then gets set.
            var otherAction = this.GameScene.Button4Manager.WasButtonPressedThisUpdate;

        }

        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch,
            BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            spriteBatch.Begin();
            // Each axis is scaled separately, so aspect ratio is not kept. For example, a 1024x768
            // image on a 1280x720 viewport gives a scale of (1.25, 0.9375).
            Vector2 scale = new Vector2(
                (float)device.Viewport.Width / (float)BackgroundImage.Width,
                (float)device.Viewport.Height / (float)BackgroundImage.Height);
            spriteBatch.Draw(BackgroundImage, new Vector2(0, 0), null, Color.White, 0f, Vector2.Zero,
                scale, SpriteEffects.None, 1.0f);


            // Display help text
            float yoff = 30;
            if (TaskTitle != null)
            {
                var measure = FontManager.StencilLarge.MeasureString(TaskTitle);
                // x = (viewport width − text width) / 2. For example, a 1280-wide viewport and
                // 400-pixel text give x = 440. yoff then moves down by the title's measured
                // height.
                spriteBatch.DrawStringOutline(FontManager.StencilLarge, TaskTitle, new Vector2((device.Viewport.Width - measure.X) / 2, yoff), Color.AntiqueWhite);
                yoff += measure.Y;
            }
            // The batch ends before the observers and the gizmo draw, and the gizmo is drawn last,
            // on top of everything else.
            spriteBatch.End();

            // Draw observers
            GameScene.GameObserverManager.Draw(gameTime);

            // Draw modal gizmo (if any)
            if (ActiveModalGizmo != null)
            {
                ActiveModalGizmo.Draw(spriteBatch, device, gameTime);
            }        }
    }
}
