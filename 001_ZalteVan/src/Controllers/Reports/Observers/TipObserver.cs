/*
 * Draws each colored string in the inherited List as outlined text in the report font, centered
 * across the viewport width and stacked downward, all inside one SpriteBatch Begin/End pair.
 */
using System.Collections.Generic;
using ZalteVan.DORVADEX.Fonts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ZalteVan.Controllers.Reports.Observers
{
    public class TipObserver : HeadlineObserver
    {
        // --------------------------------------------------------------------------------------------
        // TipObserver Constructor
        // 
        public TipObserver()
        {
        }

        public TipObserver( GraphicsDevice device, Subject subject )
            : base( device, subject )
        {
        }

        // --------------------------------------------------------------------------------------------
        // Draw
        // 
        public override void Draw( GameTime gameTime, GraphicsDevice device, SpriteBatch batch )
        {
            // Serves both as the first line's top offset and as the spacing between lines, so
            // entry n (counting from 0) lands at y = 105 * (n + 1).
            const int        TextBuffer = 105;

            int     y      = TextBuffer;

            batch.Begin();

            foreach ( ColorString colorStr in List )
            {
                // ColorString converts implicitly to string for measuring and drawing; its Back
                // color is passed as the last argument of DrawStringOutline.
                string    str  = colorStr;
                var       font = FontManager.ReportFont;
                // For centering, a 200-pixel-wide string on an 800-pixel viewport starts at x =
                // 300.
                Vector2   siz  = font.MeasureString( str );
                batch.DrawStringOutline( font
                  , str
                  , new Vector2( ( device.Viewport.Width - siz.X ) / 2, y )
                  , colorStr.Back
                );
                y += TextBuffer;
            }

            batch.End();
        }
    }
}
