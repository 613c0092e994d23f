/*
 * Shows a full-screen waiting screen while a worker thread runs, then returns to the previous
 * state once that thread has ended. The thread is started on the first Update, and each later
 * Update checks IsAlive; when it is false, the state clears its title and pops itself off the
 * state machine. Progress messages come from a SilentObserver registered with the given subjects.
 * Draw lists them below a centred title and scrolls by skipping the oldest lines when they run off
 * the screen.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Reports;
using ZalteVan.Controllers.Reports.Observers;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.XNA;
using ZalteVan.ViewSpace.Cameras;
using System.Threading;

namespace ZalteVan.Controllers.GameStates
{
    public class LongTaskState : GameSceneState
    {
        /// <summary>
        /// The thread is passed in unstarted. Update starts it and pops this state once it is no
        /// longer alive, and GetThread hands it back to callers.
        /// </summary>
        private readonly Thread TaskThread;

        string TaskTitle;

        bool HasCancelButton;

        /// <summary>
        /// Gathers the messages of every subject passed to the constructor, and Draw renders them
        /// each frame.
        /// </summary>
        readonly SilentObserver TaskObserver = new SilentObserver();

        readonly Texture2D BackgroundImage;

        /// <summary>
        /// Number of oldest messages Draw leaves out. It grows by one each frame in which the list
        /// runs past the bottom of the screen, and SwitchTo resets it to zero.
        /// </summary>
        int SkipMessage;

        public LongTaskState(string taskTitle, bool hasCancelButton, GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine, Thread taskThread, List<Subject> subject, int nextState)
            : base(gameScene, context, machine, nextState)
        {
            TaskTitle = taskTitle;
            HasCancelButton = hasCancelButton;
            TaskThread = taskThread;
            // A null subject list is allowed and leaves the observer with no subjects.
            if (subject != null)
            {
                foreach (Subject s in subject)
                {
                    TaskObserver.AddSubject(s);
                }
            }

            // The texture is loaded here, once, so Draw only scales and draws it. If no
            // ContentManager service is found, BackgroundImage stays null.
            var xnaContentManager = Context.GameScene.ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;
            // Preload the background texture
            if (xnaContentManager != null)
            {
                this.BackgroundImage = xnaContentManager.Load<Texture2D>(@"MenuBkgs\COH_ATB_MenuBkg3");
            }

        }

        public override bool DrawSelections()
        {
            return false;
        }

        private void PrepareToLeaveThisState()
        {
            this.TaskTitle = null;
            this.HasCancelButton = true;
        }

        public override void SwitchTo()
        {
            SwitchTo(null, null);
        }

        /// <summary>
        /// Both lists are ignored. Switching in rebuilds the buttons, clears pending keyboard state
        /// and shows the messages from the first one again.
        /// </summary>
        public void SwitchTo(List<MapCoord> invalidHexList, List<Piece> invalidPieceList)
        {
            RefreshButtons();
            KeyboardManager.Clear();
            this.SkipMessage = 0;
        }

        public void RefreshButtons()
        {
            // The button manager belongs to the scene, so clearing it removes buttons left by the
            // previous state before the optional Cancel button is added at (5, 128) with scale
            // 0.8.
            this.GameScene.Button4Manager.Clear();

            var pos = new Vector2(5, 128);
            if (this.HasCancelButton)
            {
                Button4 b = this.GameScene.Button4Manager.AddButton(@"Buttons\TestButton", pos, 0.8f);
                b.ButtonText = Resources.Cancel;
                b.Command = new Cancel_PickSomethingState_Command();
            }
        }

        public override void Update(GameTime gameTime, XnaInput input)
        {
            // Start up the thread
            if ((this.TaskThread.ThreadState & ThreadState.Unstarted) != 0)
            {
                this.TaskThread.Start();
            }
            
            // Process keyboard level keys
            KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);

            // Go back to previous state if the thread is not running anymore
            if (this.TaskThread.IsAlive == false)
            {
                PrepareToLeaveThisState();
                Context.Machine.PopStateCommand().Execute();
                return;
            }

            // Process Buttons
            this.GameScene.Button4Manager.Update(gameTime, input);
            bool skipRemainingProcessing = this.GameScene.Button4Manager.WasButtonPressedThisUpdate;
        }

        public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip)
        {
            Vector2 textSize;
            
            spriteBatch.Begin();

            // A separate scale for each axis stretches the background to fill the viewport. For
            // example, a 1024x768 image on a 1280x720 viewport gets a scale of (1.25, 0.9375).
            var scale = new Vector2((float)device.Viewport.Width / this.BackgroundImage.Width,
                                    (float)device.Viewport.Height / this.BackgroundImage.Height);
            spriteBatch.Draw(this.BackgroundImage, Vector2.Zero, null, Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 1);

            float ypos = 30;
            int ydistance = 20;
            // Draw Title
            if (this.TaskTitle != null)
            {
                textSize = FontManager.StencilLarge.MeasureString(this.TaskTitle);
                // The title is centred horizontally with x = (viewport width - text width) / 2,
                // and ypos then moves down by the title's measured height.
                spriteBatch.DrawStringOutline(FontManager.StencilLarge, this.TaskTitle, new Vector2((device.Viewport.Width - textSize.X) / 2, ypos), Color.AntiqueWhite);
                ypos += textSize.Y;
            }

            // Draw the observer messages
            if (this.TaskObserver != null)
            {
                int messageIndex = 0;
                var messages = this.TaskObserver.GetMessageListCopy();
                foreach (string message in messages)
                {
                    // messageIndex only advances while skipping. Once SkipMessage lines have been
                    // passed it stays equal to SkipMessage, so every remaining message is drawn,
                    // each 20 pixels below the last.
                    if (messageIndex < this.SkipMessage)
                    {
                        messageIndex++;
                        continue;
                    }
                    textSize = FontManager.DefaultFont.MeasureString(message);
                    spriteBatch.DrawStringOutline(FontManager.DefaultFont, message, new Vector2((device.Viewport.Width - textSize.X) / 2, ypos), Color.AntiqueWhite);
                    ypos += ydistance;
                }
            }

            // Indicate that the message list is too long, so the first message is skipped next time.
            if (ypos > device.Viewport.Height - 10)
            {
                this.SkipMessage++;
            }

            spriteBatch.End();
        }

        public Thread GetThread()
        {
            return this.TaskThread;
        }
    }
}
