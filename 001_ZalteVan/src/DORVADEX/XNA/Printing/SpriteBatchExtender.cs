/*
 * Extension methods that draw a string at a horizontally adjusted position, measuring it with the
 * given font first so the text is centered on, or ends at, the given point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.DORVADEX.XNA.Printing {
	static class SpriteBatchExtender {
		public static void DrawStringCentered( this SpriteBatch batch, SpriteFont font, string msg, Vector2 pos, Color color ) {
			Vector2 msgWidth = font.MeasureString( msg );
			// Shifting left by half the measured width centers the text; Y is left unchanged, so
			// pos.Y stays the text's top edge.
			Vector2 adjustedPos = pos - new Vector2( msgWidth.X / 2, 0 );
			batch.DrawString( font, msg, adjustedPos, color );
		}
		public static void DrawStringRight( this SpriteBatch batch, SpriteFont font, string msg, Vector2 pos, Color color ) {
			Vector2 msgWidth = font.MeasureString( msg );
			Vector2 adjustedPos = pos - new Vector2( msgWidth.X, 0 );
			batch.DrawString( font, msg, adjustedPos, color );
		}
	}
}
