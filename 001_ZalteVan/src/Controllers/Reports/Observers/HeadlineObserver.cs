/*
 * Keeps a list of coloured strings and draws each one centred across the screen in an outline
 * font. HeadlineObserver replaces its contents with the newest message on every update, so it
 * shows at most one headline, drawn 80 pixels below the previous line starting at y = 80.
 * BigHeadlineObserver draws the same list in a larger font, spaced by half the viewport height. It
 * starts a real-time timer on the first frame that has content and empties the list once more than
 * five seconds have passed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.DORVADEX.Fonts;

namespace ZalteVan.Controllers.Reports.Observers
{
    public class HeadlineObserver : GameObserver
    {
        protected readonly Color HeadlineColor = new Color(255, 220, 120);

        public HeadlineObserver()
        {
            // This constructor creates List itself; the device/subject constructor leaves List to
            // whatever the base constructor sets.
            List = new List<ColorString>();
        }

        public HeadlineObserver(GraphicsDevice device, Subject subject) : base(device, subject)
        {
        }

        public override void Update(ObserverMsg msg)
        {
            if (msg.DoClear)
                List.Clear();
            // Update(string) clears the list anyway, so DoClear does not change the result here.
            Update(msg.Text);
        }

        public override void Update(string msg)
        {
            // Clearing before adding keeps at most one entry; a null message just leaves the list
            // empty.
            List.Clear();
            if (msg != null)
                List.Add(new ColorString(msg,  HeadlineColor));
        }

        public override void Update(ColorString msg)
        {
            Update(msg.String);
        }

        public override void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch batch)
        {
            // Line spacing and first baseline are the same value, so lines land at y = 80, 160,
            // 240 and so on.
            int parag = 80;
            int y = parag;
            batch.Begin();

            foreach (ColorString cs in List)
            {
                SpriteFont font = FontManager.StencilMedium;
                Vector2 size = font.MeasureString(cs);
                // Centring example: on an 800-pixel-wide viewport, text measuring 200 wide starts
                // at x = 300; every line is drawn in HeadlineColor.
                batch.DrawStringOutline(font, cs, new Vector2((device.Viewport.Width - size.X)/2, y), HeadlineColor);
                y += parag;
            }          
            batch.End();
        }
    }

    public class BigHeadlineObserver : HeadlineObserver
    {
        private readonly Color TextColor = new Color(160, 160, 160);
        const int ElapseSecondsBeforeErase = 5;
        /// <summary>
        /// Null means the five-second timer is not running; it starts on the first Draw that finds
        /// content.
        /// </summary>
        GameTime StartTime;

        public override void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch batch)
        {
            if (List.Count == 0)
            {
                // Resetting here gives the next headline a fresh five seconds even if the list was
                // emptied elsewhere.
                StartTime = null;
                return;
            }

            if (StartTime == null)
                StartTime = new GameTime(gameTime.TotalRealTime, gameTime.ElapsedRealTime, gameTime.TotalGameTime, gameTime.ElapsedGameTime, false);

            // The first line sits at mid-screen; on a 600-pixel-high viewport a second line would
            // start at y = 600, the bottom edge.
            int lineIncrement = device.Viewport.Height/2;
            int y = lineIncrement;
            batch.Begin();

            foreach (ColorString cs in List)
            {
                string line = cs; // implicit conversion 
                SpriteFont font = FontManager.StencilLarge;
                Vector2 size = font.MeasureString(line);
                batch.DrawStringOutline(font, line, new Vector2((device.Viewport.Width - size.X) / 2, y), TextColor);
                y += lineIncrement;
            }

            batch.End();

            // Real time is used, so the headline clears after more than five seconds whatever the
            // game clock does.
            if (gameTime.TotalRealTime - StartTime.TotalRealTime > new System.TimeSpan(0,0,ElapseSecondsBeforeErase))
            {
                Clear();
                StartTime = null;
            }
        }
    }
}
