/*
 * Keeps the position and optional texture that messages and the subject supply. On each draw it
 * sizes a box to the widest line or texture and to the sum of their heights plus padding on every
 * side. It then clamps the box to the viewport and draws the lines in their own colours, with the
 * texture below them.
 */
using System;
using ZalteVan.DORVADEX.Fonts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.Controllers.Reports.Observers
{
	/// <summary>
	/// Draws the reported lines, and the texture a subject sets, in a dark box at the position
	/// the last message gave, kept inside the screen.
	/// </summary>
	public class TooltipObserver : GameObserver
	{
		private const int Padding = 6;
		private Vector2 Position;
		private Texture2D Texture;

		public TooltipObserver(GraphicsDevice device, Subject subject)
			: base(device, subject)
		{
		}

		public override void Update(ObserverMsg msg)
		{
			// A zero SetPosition counts as no position, so the box stays where it was; a message
			// therefore cannot place it at exactly (0, 0).
			if (msg.SetPosition != Vector2.Zero)
				Position = msg.SetPosition;
			base.Update(msg);
		}

		protected override void sub_TextureSettingHandler(Texture2D texture)
		{
			Texture = texture;
		}

		public override void Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch batch)
		{
			if (List.Count == 0 && Texture == null)
				return;
			// Created once, on the first draw, as a one-pixel texture stretched over the box.
			if (_pixel == null)
			{
				_pixel = new Texture2D(device, 1, 1, 1, TextureUsage.None, SurfaceFormat.Color);
				_pixel.SetData(new[] { new Color(1, 1, 1, 0.7f) });
			}

			SpriteFont font = FontManager.ReportFont;
			Vector2 size = Vector2.Zero;
			foreach (ColorString cs in List)
			{
				Vector2 line = font.MeasureString(cs.String);
				size.X = Math.Max(size.X, line.X);
				size.Y += line.Y;
			}
			if (Texture != null)
			{
				size.X = Math.Max(size.X, Texture.Width);
				size.Y += Texture.Height;
			}
			size += new Vector2(2 * Padding);
			// Math.Max(0, …) lets a box larger than the screen sit at 0 instead of giving an
			// inverted clamp range. For example, a viewport 800 wide, a box 300 wide and
			// Position.X 700 give x = 500.
			float x = MathHelper.Clamp(Position.X, 0, Math.Max(0, device.Viewport.Width - size.X));
			float y = MathHelper.Clamp(Position.Y, 0, Math.Max(0, device.Viewport.Height - size.Y));

			batch.Begin();
			batch.Draw(_pixel, new Rectangle((int)x, (int)y, (int)size.X, (int)size.Y), new Color(Color.Black, 0.8f));
			y += Padding;
			foreach (ColorString cs in List)
			{
				batch.DrawStringOutline(font, cs.String, new Vector2(x + Padding, y), cs.Color);
				// Advances by each line's measured height, as the sizing pass did, so the texture
				// lands just below the last line.
				y += font.MeasureString(cs.String).Y;
			}
			if (Texture != null)
				batch.Draw(Texture, new Vector2(x + Padding, y), Color.White);
			batch.End();
		}
	}
}
