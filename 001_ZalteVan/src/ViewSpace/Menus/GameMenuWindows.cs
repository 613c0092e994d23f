/*
 * Runs the menu screens. Each Update advances the timing of every registered MenuWindow, then only
 * the active window processes input by comparing this frame's keyboard, mouse and gamepad states
 * with last frame's. The window it returns becomes active, and a null return exits the game. Draw
 * renders all windows in one sprite batch and records that it ran; a selected item fires only on
 * the next Update after such a draw. Initialize must run before Add, Update or Draw because it
 * creates the list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ZalteVan.Application;
using Microsoft.Xna.Framework.Input;

namespace ZalteVan.ViewSpace.Menus
{
	public class GameMenuWindows
	{
		private List<MenuWindow> menuList;
		/// <summary>
		/// The only window whose input is processed; while null, input is ignored until StartMenu
		/// sets it.
		/// </summary>
		MenuWindow activeMenu;
		KeyboardState lastKeybState;
		MouseState lastMouseState;
		GamePadState lastGamePadState;
		MenuWindow startGameEasy;
		MenuWindow startGameNormal;
		MenuWindow startGameHard;
		bool menusRunning;
		public bool MenusRunning {
			get { return menusRunning; }
			set { menusRunning = value; }
		}
		private MenuWindow.MenuItem SelectedMenuItem;
		/// <summary>
		/// Set by Draw and cleared at the end of every Update, so it is true only when a draw
		/// happened between two updates.
		/// </summary>
		bool HasDoneDraw;

		public void Initialize()
		{
			lastKeybState = Keyboard.GetState();
			lastMouseState = Mouse.GetState();
			lastGamePadState = GamePad.GetState(PlayerIndex.One);
			menuList = new List<MenuWindow>();
			menusRunning = true;
		}

		public void LoadContent(GraphicsDevice device, ContentManager Content)
		{
			Effect particleFx = Content.Load<Effect>(@"Effects//postprocessing");

			startGameEasy = new MenuWindow(null, null, null);
			startGameNormal = new MenuWindow(null, null, null);
			startGameHard = new MenuWindow(null, null, null);
		}


		public void Add(MenuWindow item)
		{
			menuList.Add(item);
		}

		public void StartMenu(MenuWindow menu)
		{
			activeMenu = menu;
			menu.WakeUp();
			menu.IgnoringFirstInput = true;
		}

		public void Update(ZalteVan.Application.ZalteVan game, MouseState currentMouseState, KeyboardState keyState, GamePadState gamePadState, GameTime gameTime)
		{
			if (MenusRunning)
			{
				foreach (MenuWindow menu in menuList)
				{
					menu.Update(gameTime.ElapsedGameTime.TotalMilliseconds);
				}

				DoInputFromPreviousUpdateIfDrawn();

				MenuInput(game, keyState, currentMouseState, gamePadState);
			}
			
			// Stored even while menus are stopped, so the first update after a restart compares
			// input against a recent frame.
			lastKeybState = keyState;
			lastMouseState = currentMouseState;
			lastGamePadState = gamePadState;

			HasDoneDraw = false;
		}

		/// <summary>
		/// This makes sure that input is processed after the menu is drawn so that highlighting is done before the menu responds to
		/// clicking.
		/// </summary>
		private void DoInputFromPreviousUpdateIfDrawn()
		{
			if (HasDoneDraw)
				if (SelectedMenuItem != null)
					SelectedMenuItem.Selected();
		}

		private void MenuInput(ZalteVan.Application.ZalteVan game, KeyboardState currentKeybState, MouseState currentMouseState, GamePadState currentGamePadState)
		{
			if (activeMenu == null)
				return;

			MenuWindow.MenuItem selectedMenuItem;
			MenuWindow nextActiveMenu = activeMenu.ProcessInput(lastKeybState, currentKeybState, lastMouseState, currentMouseState, lastGamePadState, currentGamePadState, out selectedMenuItem);
				// Overwritten every update, so a selection from a frame that was never drawn is
				// replaced before it can fire.
				SelectedMenuItem = selectedMenuItem;//remember the menu item to handle input later if this update is drawn

			//Game is exiting.
			if (nextActiveMenu == null) {
				game.ExitFromMenu();
			}
			else if (nextActiveMenu != activeMenu)	{
				//Ending the active menu causes it to start hiding before hiding.
				activeMenu.WindowState = WindowState.Ending;
				nextActiveMenu.WakeUp();
			}

			activeMenu = nextActiveMenu;
		}

		public bool Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch spriteBatch)
		{
			// Returns false without drawing when menus are stopped, telling the caller nothing was
			// rendered.
			if (!MenusRunning)
				return false;

			HasDoneDraw = true;

			device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);

			spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.None);

			foreach (MenuWindow item in menuList)
			{
				item.Draw(device, spriteBatch, SelectedMenuItem);
			}
			spriteBatch.End();

			return true;
		}
	}
}
