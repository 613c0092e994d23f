/*
 * Plays a video clip centred on screen and overlays the scenario's name and word-wrapped
 * description on it, then hands control to the next state when the player presses Space or clicks.
 * SwitchTo loads the clip through the content manager and binds PrintScreen to a render-capture
 * command. It also works out the description's line breaks once, and Draw reuses them every frame
 * instead of wrapping again. Update calls Play on each update until a skip input arrives, then
 * stops the player and runs the machine's switch command. BreakLine and the private font measurer
 * do the wrapping.
 */
using System;
using System.Collections.Generic;
using ZalteVan.Controllers.GameScene;
using ZalteVan.ModelSpace;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.Keyboards;
using ZalteVan.DORVADEX.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NetworkGame;

namespace ZalteVan.Controllers.GameStates {
	public class PlayVideoState : GameSceneState {
		public string VideoName { get; set; }
		Video myVideoFile;
		readonly VideoPlayer videoPlayer = new VideoPlayer();
		IFontMeasurer FontMeasurerStencilMedium;

		public PlayVideoState(ZalteVan.Controllers.GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine, int nextState)
			: base(gameScene, context, machine, nextState) {
			// Default clip path. It is only read in SwitchTo, so a caller can replace VideoName
			// any time before the state is switched to.
			VideoName = "Video\\ATB_FireFight2 - The Gap";
		}

		#region Overrides of GameSceneState

		/// <summary>
		/// Holds boundary indices into the description, and each consecutive pair bounds one drawn
		/// line. For example [0, 42, 80] draws characters 0–41 and then 42–79. An empty description
		/// leaves just [0], so no description lines are drawn.
		/// </summary>
		List<int> ScenarioDescriptionBreakPoints;

		public override void SwitchTo() {
			// Clearing first drops the previous state's key bindings, so PrintScreen is the only
			// binding while this state is active.
			KeyboardManager.Clear();
			KeyboardManager.Add(
				new PressAction(
					Keys.PrintScreen,
					new SaveNextRenderToDisk_Command(GameScene)
				)
			);
			GraphicsDevice device = GameScene.ZalteVan.Services.GetService(typeof (GraphicsDevice)) as GraphicsDevice;
			ContentManager contentManager = GameScene.ZalteVan.Services.GetService(typeof (ContentManager)) as ContentManager;
			// The clip is loaded only when a ContentManager service is registered.
			if (contentManager != null) {
				myVideoFile = contentManager.Load<Video>(VideoName);
			}
			FontMeasurerStencilMedium = new FontMeasurer(FontManager.StencilMedium);
			ScenarioDescriptionBreakPoints = new List<int>();
			// The wrap width is 60% of the viewport, so a 1280 px wide viewport allows at most 768
			// px per line.
			BreakLine(GameScene.Scenario.Description, (int) (device.Viewport.Width*0.6f), ScenarioDescriptionBreakPoints, FontMeasurerStencilMedium);
			// BreakLine records only line end indices, so prepending 0 supplies the start of the
			// first line.
			ScenarioDescriptionBreakPoints.Insert(0, 0);
		}

		// The network start opens its scenario under this state: the map's long task pops back here.
		public override void Refresh() {
			// Refresh repeats the whole setup, rebuilding the key binding, the loaded clip and the
			// line breaks.
			SwitchTo();
		}

		public override void Update(GameTime gameTime, XnaInput input) {
			base.Update(gameTime, input);
			KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);
			// When Button4Manager saw a press this update, skip handling is bypassed, so that same
			// click neither skips the video nor reaches Play this frame.
			if (GameScene.Button4Manager.WasButtonPressedThisUpdate) return;
			// && binds tighter than ||. Space counts while held, but the mouse counts only on the
			// update where the left button goes from up to down.
			if (input.KeyState.IsKeyDown(Keys.Space) || input.MouseState.LeftButton == ButtonState.Pressed && input.LastMouseState.LeftButton != ButtonState.Pressed) {
				videoPlayer.Stop();
				Machine.SwitchCommand(NextStateWhenDone).Execute();
			} else {
				videoPlayer.Play(myVideoFile);
			}
		}

		

		public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager, bool drawUnitTooltip) {
			// During an active network game the base scene is not drawn, leaving only the video
			// overlay and the observer manager.
			if(!NetworkFacade.Game.IsActiveGame) base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);
			spriteBatch.Begin();
			// The clip and all overlay text are drawn only while the player reports Playing.
			// Otherwise only the observer manager draws after the empty sprite batch.
			if (videoPlayer.State == MediaState.Playing) {
				// The clip is scaled by 2.5 and centred. A 320x240 clip becomes 800x600, and on a
				// 1280x720 viewport its top-left corner lands at (240, 60).
				int resizedWidth = (int)(myVideoFile.Width * 2.5);
				int resizedHeight = (int)(myVideoFile.Height * 2.5);
				spriteBatch.Draw(
					videoPlayer.GetTexture(),
					new Rectangle((device.Viewport.Width - resizedWidth) / 2, (device.Viewport.Height - resizedHeight) / 2, resizedWidth, resizedHeight),
					new Color(Color.AntiqueWhite, 226)
				);
				String s;
				Vector2 textSize;
				float currentDrawDescY = 30f;
				s = GameScene.Scenario.Name;
				textSize = FontManager.StencilLarge.MeasureString(s);
				spriteBatch.DrawStringOutline(
					FontManager.StencilLarge,
					s, new Vector2((device.Viewport.Width- textSize.X)/2, currentDrawDescY),
					Color.AntiqueWhite
				);
				// Advancing by twice the title height leaves one blank title-height gap before the
				// description.
				currentDrawDescY += textSize.Y;
				currentDrawDescY += textSize.Y;
				// There are Count − 1 lines because each line needs both its own start and the
				// next boundary to get its length.
				for (int i = 0; i < ScenarioDescriptionBreakPoints.Count - 1; i++) {
					s =
						GameScene.Scenario.Description.Substring(ScenarioDescriptionBreakPoints[i],
																 ScenarioDescriptionBreakPoints[i + 1] -
																ScenarioDescriptionBreakPoints[i]);
					textSize = FontManager.StencilMedium.MeasureString(s);
					spriteBatch.DrawStringOutline(
						FontManager.StencilMedium,
						s, new Vector2((device.Viewport.Width - textSize.X) / 2, currentDrawDescY),
						Color.AntiqueWhite
					);
					currentDrawDescY += textSize.Y;
				}
			}
			spriteBatch.End();
			GameScene.GameObserverManager.Draw(gameTime);
		}

		#endregion

		/// <summary>
		/// Lets BreakLine measure widths and choose break characters without depending on a
		/// particular font.
		/// </summary>
		private interface IFontMeasurer {
			int MeasureWidth(string input, int curIndex, int length);
			bool CanBreakAfterChar(char test);
		}

		private class FontMeasurer : IFontMeasurer{
			SpriteFont SpriteFont;

			public FontMeasurer(SpriteFont spriteFont) {
				SpriteFont = spriteFont;
			}

			#region Implementation of IFontMeasurer

			/// <summary>
			/// Returns the pixel width of the substring, truncated to an int, as measured by the
			/// wrapped SpriteFont.
			/// </summary>
			public int MeasureWidth(string input, int curIndex, int length) {
				Vector2 size = SpriteFont.MeasureString(input.Substring(curIndex,length));
				return (int)size.X;
			}

			/// <summary>
			/// Only a space or a hyphen allows a break after it, and that character stays at the
			/// end of the earlier line.
			/// </summary>
			public bool CanBreakAfterChar(char test) {
				switch (test) {
					case ' ':
					case '-':
						return true;
				}
				return false;
			}

			#endregion
		}

		

		/// <summary>
		/// Greedy word wrap that appends each line's end index to breakPoints. Each pass checks
		/// whether the remaining text fits; if it does, it adds input.Length and stops. If it does
		/// not, it guesses a split in proportion to the width, backs up to a break character, grows
		/// the line word by word while it fits, and shrinks it while it does not. If no break
		/// character fits on a line, it returns early, and the text after the last recorded break
		/// is never drawn. The return value is always 0.
		/// </summary>
		static int BreakLine(string input, int maxWidth, List<int> breakPoints, IFontMeasurer m) {
			int beginIndex = 0;
			int length = input.Length;
			while (beginIndex < length) {
				int width = m.MeasureWidth(input, beginIndex, length - beginIndex);
				if (width <= maxWidth) {
					breakPoints.Add(length);
					break;
				}
				// This is a proportional guess: with 100 characters left measuring 1000 px and a
				// 600 px limit, the split is 60 characters past beginIndex. Since width exceeds
				// maxWidth here, the guess stays below length.
				int predictIndex = (length - beginIndex) * maxWidth / width + beginIndex;
				// Moves back until the character just before predictIndex is a break character, so
				// the line ends on a word boundary.
				while (predictIndex > beginIndex && !m.CanBreakAfterChar(input[predictIndex - 1]))
					--predictIndex;
				// No break character lies between the line start and the guess, so wrapping stops
				// with only the lines found so far.
				if (predictIndex == beginIndex) {
					return 0;
				}
				width = m.MeasureWidth(input, beginIndex, predictIndex - beginIndex);
				// Tries adding one more word at a time: nextWord steps past the next break
				// character. It stops at the end of the input, whose tail the next pass's fit
				// check handles, or when the longer line would overflow.
				while (width <= maxWidth) {
					int nextWord = predictIndex;
					while (nextWord < length && !m.CanBreakAfterChar(input[nextWord])) ++nextWord;
					++nextWord;
					if (nextWord >= length)
						break;
					int w = m.MeasureWidth(input, beginIndex, nextWord - beginIndex);
					if (w > maxWidth)
						break;
					width = w;
					predictIndex = nextWord;
				}
				// The guess can still be too wide because character widths differ, so whole words
				// are dropped until the line fits.
				while (width > maxWidth) {
					--predictIndex;
					while (predictIndex > beginIndex && !m.CanBreakAfterChar(input[predictIndex - 1]))
						--predictIndex;
					if (predictIndex == beginIndex) {
						return 0;
					}
					width = m.MeasureWidth(input, beginIndex, predictIndex - beginIndex);
				}
				// The break index also becomes the next line's start, so a trailing space or
				// hyphen stays on the earlier line.
				breakPoints.Add(predictIndex);
				beginIndex = predictIndex;
			}
			return 0;
		}
	}
}
