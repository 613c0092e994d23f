/*
 * Finishes the card being resolved. If one exists and has a texture, a five-second fade-out is
 * queued that shows the card image and a text naming the player and the card. Then the card is
 * discarded, the resolving process is cleared, and clear messages go to the headline and
 * mouse-over observers. The discard and clearing run even when no card is resolving.
 */
using System;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Command
{
    class CardCleanup_Command : ICommand
    {
        #region Event Definitions And Constructors

        public
        CardCleanup_Command()
        {
            Executor = new Invoker(
                delegate
                {
                    if (Context.GameScene.CardManager.Process.CardResolvingNow != null)
                    {
                        var startTime = Context.GameTime.TotalGameTime;
                        var endTime = Context.GameTime.TotalGameTime + new TimeSpan(0, 0, 0, 5);
                        // The card's texture, player and name are read here, before the discard
                        // and Clear below, which come afterwards.
                        var t = Context.GameScene.CardManager.Process.CardResolvingNow.GetTexture();
                        var playText = string.Format(Resources.CardCleanup_Command_CardCleanup_Command__0__play__1_, Context.GameScene.CardManager.Process.CardResolvingNow.PlayerName,
                                                Context.GameScene.CardManager.Process.CardResolvingNow.Name);
                        if (t != null)
                        {
                            var gd = Context.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
                            if (gd != null)
                            {
                                // Example: a 720-pixel viewport and a 200-pixel texture put the
                                // card at (120, 260), with the text offset (15, 125) by integer
                                // division.
                                Context.GameScene.AddFadeout(new GameSceneFadeout(t, playText, new Vector2(120, (gd.Viewport.Height - t.Height) / 2), false, new Vector2(15, 5*t.Height/8), startTime, endTime));
                            }
                        }
                    }

                    Context.GameScene.CardManager.DiscardResolving();
                    Context.GameScene.CardManager.Process.Clear();
                    HeadlineSubject.Report(new ObserverMsg { DoClear = true });
                    GameSceneState.MouseOverSubject.Report(new ObserverMsg { DoClear = true });
                });
        }
        #endregion
    }
}
