/*
 * Draws text with a one-pixel outline: the text is drawn in the outline colour shifted one pixel
 * left and one pixel right, then in the main colour on top. Every underscore in the text is shown
 * as a space.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.DORVADEX.Fonts
{
    static class SpriteBatchExtensions
    {
        public static void DrawStringOutline(this SpriteBatch batch, SpriteFont font,
            string text, Vector2 position, Color color)
        {
            batch.DrawStringOutline(font, text, position, color, Color.Black);
        }

        public static void DrawStringOutline(this SpriteBatch batch, SpriteFont font,
            string text, Vector2 position, Color color, Color outlineColor)
        {
            // Only horizontal offsets are drawn, so the outline appears at the left and right
            // edges of the glyphs and not above or below them.
            batch.DrawStringFormatted(font, text, position + new Vector2(-1, 0), outlineColor);
            batch.DrawStringFormatted(font, text, position + new Vector2(1, 0), outlineColor);
            batch.DrawStringFormatted(font, text, position, color);
        }

        public static void DrawStringFormatted(this SpriteBatch batch, SpriteFont font,
            string text, Vector2 position, Color color)
        {
            // Replaces every underscore, not only the first one.
            batch.DrawString(font, text.Replace('_', ' '), position, color);
        }
    }
}
