/*
 * Shows one timed pop-up: an optional image plus word-wrapped message lines whose alpha rises,
 * holds and falls between a start and an end game time. The constructor stores the inputs and
 * wraps the message once into List, then sizes the box and places the text block against the
 * texture. Draw recomputes the fade from the current game time each frame and paints the image and
 * the outlined text inside its own SpriteBatch Begin/End pair. Callers poll IsDone to learn when
 * the end time has passed and the pop-up can be dropped.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.XNA.Printing;

namespace ZalteVan.Controllers.GameScene
{
    // =================================================================================
    // GameSceneFadeout
    // =================================================================================
    public class GameSceneFadeout
    {
        //============================================
        // Margin
        //============================================
        private const int Margin = 15;
        private const int HalfMargin = 7;

        //============================================
        // RowHeight
        //============================================
        private const int RowHeight = 20;

        //============================================
        // FadeAtPercent
        //============================================
        private float FadeAtPercent = 0.8f; // max when approaching 0.8 of time progress -- so fade in 0.2 and fadeout the last 0.2

        //============================================
        // Texture
        //============================================
        private Texture2D Texture;

        //============================================
        // Message
        //============================================
        private string Message;

        //============================================
        // Font
        //============================================
        private SpriteFont Font = FontManager.ReportFont;

        //============================================
        // List
        //============================================
        private List<string> List = new List<string>();

        //============================================
        // Pos
        //============================================
        private Vector2 Pos;

        //============================================
        // TextOffsetFromPos
        //============================================
        private Vector2 TextOffsetFromPos;

        //============================================
        // TextPos
        //============================================
        private Vector2 TextPos;

        //============================================
        // Center
        //============================================
        private bool Center;

        //============================================
        // EndTime
        //============================================
        private TimeSpan EndTime;

        //============================================
        // StartTime
        //============================================
        private TimeSpan StartTime;

        //============================================
        // BoxHeight
        //============================================
        private int BoxHeight;

        //============================================
        // BoxWidth
        //============================================
        private int BoxWidth;

        //============================================
        // MaxWidth
        //============================================
        private int MaxWidth;

        //////////////////////// End of Fields ////////////////////////

        /////////////////////////////////////////////
        #region Constructors
        /////////////////////////////////////////////

        //============================================
        // GameSceneFadeout
        //============================================
        public GameSceneFadeout(Texture2D texture, string message, Vector2 pos, bool center, Vector2 textOffsetFromPos, TimeSpan startTime, TimeSpan endTime)
        {
            Texture = texture;
            Message = message;
            Pos = pos;
            Center = center;
            TextOffsetFromPos = textOffsetFromPos;
            EndTime = endTime;
            StartTime = startTime;
            // Wrapping runs once here, so List and TextPos reflect the message, font and texture
            // given at construction; the message is not re-wrapped later.
            UpdateListWrapAndBoxSizes();
        }
        #endregion

        /////////////////////////////////////////////
        #region Methods
        /////////////////////////////////////////////

        //============================================
        // Draw
        //============================================
        public void Draw(GraphicsDevice device, SpriteBatch batch, GameTime gameTime)
        {
            // Draw opens and closes its own batch, so it must be called while no other Begin is
            // open on the same SpriteBatch.
            batch.Begin();

            // calculate fadepos 0 to 1 based on gametime vs start and end time
            double totalTime = this.EndTime.TotalMilliseconds - this.StartTime.TotalMilliseconds;
            double elapsed = gameTime.TotalGameTime.TotalMilliseconds - this.StartTime.TotalMilliseconds;
            // fadePos is the fraction of the StartTime..EndTime span that has passed; e.g. start
            // 10000 ms, end 15000 ms and game time 11000 ms give 1000 / 5000 = 0.2.
            float fadePos = (float)(elapsed / totalTime);
            // With FadeAtPercent 0.8 the ramp width is 0.2: fadePos 0.1 gives 0.1 / 0.2 = 0.5
            // while fading in, anything from 0.2 to 0.8 gives 1, and fadePos 0.9 gives 1 - 0.1 /
            // 0.2 = 0.5 while fading out, reaching 0 at 1.
            float fade = fadePos < 1f - this.FadeAtPercent ? fadePos / (1f - this.FadeAtPercent) : fadePos > this.FadeAtPercent ? 1f - (fadePos - this.FadeAtPercent) / (1f - this.FadeAtPercent) : 1f;
            // The image and text use white tinted by the fade alpha and the outline uses black
            // with the same alpha, so both dim together.
            Color fadeColor = new Color(Color.White, fade);
            Color fadeColorBla = new Color(Color.Black, fade);

            if (this.Texture != null)
            {
                // Centering needs the viewport, which is only available here, so it happens on the
                // first Draw rather than in the constructor.
                if (this.Center)
                {
                    // Integer division places the image's top-left corner so the image is
                    // centered; e.g. a 1280x720 viewport and a 400x200 image give Pos (440, 260).
                    this.Pos = new Vector2((device.Viewport.Width - this.Texture.Width) / 2, (device.Viewport.Height - this.Texture.Height) / 2);
                    // The text is re-anchored to the new Pos and lifted by half of (lines + 2)
                    // rows; e.g. 3 lines give (3 + 2) * 20 / 2 = 50 pixels above Pos.Y plus the
                    // offset.
                    this.TextPos = new Vector2(this.Pos.X + this.TextOffsetFromPos.X, (int)this.Pos.Y + this.TextOffsetFromPos.Y - (this.List.Count + 2) * RowHeight / 2);
                    // Clearing Center makes the centering a one-time step; later frames reuse the
                    // stored Pos and TextPos.
                    this.Center = false;
                }
                batch.Draw(this.Texture, this.Pos, null, fadeColor);
            }

            if (this.Message != null)
            {
                int x = (int)this.TextPos.X;
                int y = (int)this.TextPos.Y;

                // Each wrapped line is drawn 5 pixels right of TextPos.X and RowHeight (20) pixels
                // below the previous one.
                foreach (string s in this.List)
                {
                    batch.DrawStringOutline(Font, s, new Vector2(x + 5, y), fadeColor, fadeColorBla); 
                    y += RowHeight;
                }
            }
            batch.End();
        }

        //============================================
        // IsDone
        //============================================
        public bool IsDone(GameTime gameTime)
        {
            // The comparison is strictly greater, so at a game time equal to EndTime the pop-up is
            // not yet done.
            return TimeSpan.Compare(gameTime.TotalGameTime, this.EndTime) > 0;
        }

        //============================================
        // UpdateListWrapAndBoxSizes
        //============================================
        private void UpdateListWrapAndBoxSizes()
        {
            if (this.Message != null)
            {
                FontMeasurer fontMeasurer = new FontMeasurer(this.Font);
                // The whole message goes in as a single entry and, when there is an image, comes back
                // split into lines no wider than the texture width less 30 pixels; the returned list
                // replaces List.
                this.List.Add(this.Message);
                if (this.Texture != null)
                {
                    List<string> list = fontMeasurer.CreateWrappedList(this.List, this.Texture.Width - 30, "");
                    this.List = list;
                }
            }

            // Box sizes and TextPos are only set when there is an image and at least one line;
            // otherwise TextPos keeps its default of zero.
            if (this.Texture != null && this.List.Count > 0)
            {
                // BoxHeight is one RowHeight per line plus Margin; e.g. 4 lines give 4 * 20 + 15 =
                // 95.
                this.BoxHeight = this.List.Count * RowHeight + Margin;
                this.CalculateMaxWidth();
                // BoxWidth adds back the same 30 pixels that were taken off the wrap width.
                this.BoxWidth = this.MaxWidth + 30;
                // This is the same vertical lift as in Draw's centering step, computed here
                // against the Pos given to the constructor.
                this.TextPos = new Vector2(Pos.X + this.TextOffsetFromPos.X, (int)this.Pos.Y + this.TextOffsetFromPos.Y - (this.List.Count + 2) * RowHeight / 2);
            }
        }

        //============================================
        // CalculateMaxWidth
        //============================================
        private void CalculateMaxWidth()
        {
            // Resetting to 0 means an empty List yields a MaxWidth of 0.
            this.MaxWidth = 0;

            foreach (string s in this.List)
            {
                Vector2 v = this.Font.MeasureString(s);
                // Measured widths are truncated to whole pixels; e.g. a line measuring 212.7
                // stores 212.
                if (this.MaxWidth < v.X)
                    this.MaxWidth = (int)v.X;
            }
        }
        #endregion

    }
}
