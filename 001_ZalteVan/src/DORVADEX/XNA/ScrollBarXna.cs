/*
 * Builds a vertical scroll bar with an up arrow at the top, a down arrow at the bottom, and a
 * draggable handle on the track between them. Clicking or dragging in the track moves the handle
 * and reports a 0-based fraction. The mouse wheel and the arrow buttons raise step events. The
 * owner subscribes to all three events and calls Update and Draw each frame.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using ZalteVan.Application;
using ZalteVan.DORVADEX.Buttons;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace ZalteVan.DORVADEX.XNA
{
	public class ScrollBarXna
	{
		readonly ZalteVan.Application.ZalteVan Game;
		readonly int Top;
		readonly int Bottom;
		readonly int Left;
		readonly int SelectorPos;
		
		Rectangle BackgroundRect;
		
		readonly Texture2D BkgTexture;
		readonly Button4Manager ButtonManager;
		readonly Button4 ScrollbarHandle;

		public event ScrollBarPosChanging ScrollBarPosChangingHandler;
		public event ScrollBarOneUpping ScrollBarOneUppingHandler;
		public event ScrollBarOneDowning ScrollBarOneDowningHandler;

		public delegate void ScrollBarPosChanging(float percent);
		public delegate void ScrollBarOneUpping();
		public delegate void ScrollBarOneDowning();

		public ScrollBarXna(int left, int top, int bottom, ZalteVan.Application.ZalteVan game)
		{
			// The handle starts at the top of the track, the position for fraction 0.
			SelectorPos = top + 25;
			Left = left;
			Bottom=bottom;
			Top = top;
			Game = game;
			
			// Both services must be registered on the game; the asserts check this only in debug
			// builds.
			ContentManager cont		= Game.Services.GetService(typeof(ContentManager)) as ContentManager;
			GraphicsDevice device	= Game.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice; 

			Debug.Assert(cont != null);
			Debug.Assert(device != null);

			Button4Manager btm = new Button4Manager(cont, device);
			ButtonManager = btm;
			
			


			// The track leaves 25 pixels at each end for the arrow buttons. For top 0 and bottom
			// 200 it spans Y 25 to 175, a height of 150.
			BackgroundRect = new Rectangle(left, Top + 25, 25, Bottom - Top - 50);
			BkgTexture = cont.Load<Texture2D>(@"Buttons\PlayerInput\ScrollbarBkg");

			ScrollbarHandle = ButtonManager.AddButton(@"Buttons\PlayerInput\ScrollbarHandle", new Vector2(left, SelectorPos), 1);
			var b = ButtonManager.AddButton(@"Buttons\PlayerInput\ScrollbarTop", new Vector2(left, top), 1);
			// All three events are raised without a null check, so each needs a subscriber before
			// an arrow is pressed or Update runs.
			b.ButtonPressingTokensHandler += delegate { ScrollBarOneUppingHandler(); };

			b = ButtonManager.AddButton(@"Buttons\PlayerInput\ScrollbarBottom", new Vector2(left, bottom - 25), 1);
			b.ButtonPressingTokensHandler += delegate { ScrollBarOneDowningHandler(); };
            
		}

		public void SetPos(float percent)
		{
			// Maps a fraction onto the track. With top 0 and bottom 200, 0.5 gives Y = 0.5 * 150 +
			// 25 = 100.
			ScrollbarHandle.Position = new Vector2(Left, percent * (Bottom - Top - 50) + Top + 25);
		}

		public void Update(GameTime gameTime, XnaInput input)
		{
			if (BackgroundRect.Contains(input.MouseState.X, input.MouseState.Y))
			{
				if (input.MouseState.LeftButton == ButtonState.Pressed)
				{
					// Subtracts 12 to roughly center the handle on the cursor. A click at Y 112
					// puts the handle at 100, which gives (100 - 25) / 150 = 0.5.
					ScrollbarHandle.Position = new Vector2(Left, MathHelper.Clamp(input.MouseState.Y - 12, Top + 25, Bottom - 50));
					float percent = (ScrollbarHandle.Position.Y - Top - 25) / (Bottom - Top - 50);

					ScrollBarPosChangingHandler(percent);
				}
			}

				// Wheel scrolling works wherever the mouse is. Any nonzero change fires three step
				// events once per frame, whatever its size.
				int scrollDelta = input.MouseState.ScrollWheelValue - input.LastMouseState.ScrollWheelValue;

				if (scrollDelta < 0)
				{
					ScrollBarOneDowningHandler();
					ScrollBarOneDowningHandler();
					ScrollBarOneDowningHandler();
				}
				else if (scrollDelta > 0)
				{
					ScrollBarOneUppingHandler();
					ScrollBarOneUppingHandler();
					ScrollBarOneUppingHandler();
				}

			ButtonManager.Update(gameTime, input);
		}

		public void Draw(SpriteBatch spriteBatch, GraphicsDevice device, GameTime gameTime)
		{
			// The background uses its own Begin/End and is drawn before the buttons, so the handle
			// and arrows appear on top of it.
			spriteBatch.Begin();
			spriteBatch.Draw(BkgTexture, new Rectangle(Left, Top + 25, 25, Bottom - Top - 50), Color.White);
			spriteBatch.End();

			ButtonManager.Draw(gameTime, spriteBatch, device);
		}
	}
}
