/*
 * Runs the pre-game setup screen for a loaded scenario. The static scenario-loaded event prepares
 * the screen: buttons, intro video, pieces entering structures, and new-game options. SwitchTo
 * resets input, camera and line of sight, and marks every player local. RefreshButtons rebuilds
 * the whole button column from scratch. The side toggles and scroll arrows call Refresh again, so
 * labels and arrows always follow the current player and scroll state. Update drives video
 * playback and AI trials each frame, and Draw paints the title, officer mugshots, video, wrapped
 * description and intro picture from the metrics that RefreshButtons computed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZalteVan.Application;
using ZalteVan.Controllers.CursorStuff;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Network;
using ZalteVan.ModelSpace.AI;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.Keyboards;
using ZalteVan.DORVADEX.XNA;
using ZalteVan.DORVADEX.XNA.Printing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ZalteVan.Controllers.GameStates
{
	public class GameSetupState : GameSceneState
	{
		/// <summary>
		/// Used only by the server setup button to launch a network game once the dialog leaves one
		/// active.
		/// </summary>
		private readonly UserInterface UserInterface;
		private readonly UserInterfaceSender UserInterfaceSender;
		/// <summary>
		/// Both sides are looked up once, at construction; Draw reads their mugshots and IsComputer
		/// flags from these cached references.
		/// </summary>
		private Player Germans;
		private Player Russians;
		/// <summary>
		/// Loaded from the content manager whenever a scenario finishes loading, and dropped in
		/// KillVideoPlayer.
		/// </summary>
		private Video MyVideoFile;
		/// <summary>
		/// A new player is created on each scenario load; after KillVideoPlayer the disposed
		/// instance stays referenced, so Update and Draw check IsDisposed.
		/// </summary>
		private VideoPlayer VideoPlayer;
		/// <summary>
		/// Set in SwitchTo and cleared by the first Update, which rebuilds line of sight once more.
		/// </summary>
		private bool FirstUpdate;
		/// <summary>
		/// Index of the first wrapped description row shown; it is not reset by RefreshTextMetrics,
		/// so the scroll position survives button rebuilds.
		/// </summary>
		private int ScenarioTextStartingRow;
		/// <summary>
		/// Number of description rows that fit on one page; zero when the font reports zero row
		/// height.
		/// </summary>
		private int ScenarioTextPageSize;
		/// <summary>
		/// Count of wrapped description rows, used as the exclusive upper bound for drawing and
		/// scrolling.
		/// </summary>
		private int ScenarioTextLastRow;
		private float ScenarioTextRowHeightPx;
		/// <summary>
		/// Corners of the description box, recomputed from the viewport on every button rebuild.
		/// </summary>
		private Vector2 ScenarioDescBoxTopLeft;
		private Vector2 ScenarioDescBoxBotRight;
		/// <summary>
		/// Stays null until RefreshTextMetrics runs; Draw skips the description box while it is
		/// null.
		/// </summary>
		private List<string> DescriptionList;

		/// <summary>
		/// Content path of the intro video, always under the Video folder.
		/// </summary>
		public string VideoName { get; set; }

		public GameSetupState(GameScene.GameScene gameScene, Context context, GameSceneStateMachine machine,
			int nextState)
			: base(gameScene, context, machine, nextState)
		{
			// Clears the activation flag so the coming game does not start with a finished
			// activation carried over.
			Context.ActivePlayerFinishedUnitActivation = false;
			Germans = GameScene.PlayerManager[ModelSpace.Players.PlayerName.Germans];
			Russians = GameScene.PlayerManager[ModelSpace.Players.PlayerName.Russians];
			UserInterface = new UserInterface(Context, GameScene);
			UserInterfaceSender = new UserInterfaceSender();
			// The event is static on GameScene, so this instance's handler runs for any scenario
			// load reported through it.
			ZalteVan.Controllers.GameScene.GameScene.ScenarioDoneLoadingHandler +=
				GameScene_ScenarioDoneLoadingHandler;
		}

		/// <summary>
		/// Prepares the setup screen once a scenario has loaded, but only for an ordinary new game.
		/// </summary>
		private void GameScene_ScenarioDoneLoadingHandler(Scenario scenario, bool openForEditor, bool loadingGameDuringGame)
		{
			// Scenarios opened in the editor skip all setup-screen preparation.
			if (openForEditor)
			{
				return;
			}
			// A save loaded during a running game also skips it, so pieces and options are left as
			// loaded.
			if (loadingGameDuringGame)
			{
				return;
			}
			RefreshButtons();
			VideoPlayer = new VideoPlayer();
			// A scenario with no video name gets the default clip; otherwise the name is prefixed,
			// for example "Intro" becomes "Video\Intro".
			if (scenario.VideoName == null)
			{
				VideoName = @"Video\DefaultVideo";
			}
			else
			{
				VideoName = @"Video\" + scenario.VideoName;
			}

			// If no ContentManager service is registered, no video is loaded here.
			var contentManager = GameScene.ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;
			if (contentManager != null)
			{
				MyVideoFile = contentManager.Load<Video>(VideoName);
			}
			// The Cancel and Start buttons clear this flag again before leaving the screen.
			GameScene.MusicManager.IsOnSetupScreen = true;
			// Each piece tries to enter a structure at its starting position before play begins.
			foreach (var piece in GameScene.PieceManager)
			{
				CohMover.TryToEnterStructures(piece);
			}
			OptionManager.Instance.StartNewGame(Context);
			// Billboards are refreshed against current line of sight after pieces may have moved
			// into structures.
			GameScene.GameWorld.BillboardManagerManager.RefreshAll(GameScene.LineOfSight);
		}

		/// <summary>
		/// Called when the state machine activates this state. It resets key bindings, the camera
		/// mode and line of sight, and marks every player as local.
		/// </summary>
		public override void SwitchTo()
		{
			FirstUpdate = true;
			RefreshButtons();
			// Clearing first removes the previous state's key bindings, so only the PrintScreen
			// capture stays active here.
			KeyboardManager.Clear();
			KeyboardManager.Add(new PressAction(
				                    Keys.PrintScreen
				                    ,
				                    new SaveNextRenderToDisk_Command(GameScene)));
			// The camera pans with the left mouse button and stays confined to the playable map
			// while on this screen.
			var fpsCam = GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
			if (fpsCam != null)
			{
				fpsCam.PanWithLeftMouseButtonDown(true);
				fpsCam.ConfineToPlayableMap = true;
			}
			CursorManager.Instance.Wait = false;
			TipManager.Instance.StartTip();
			Context.RebuildLOSSeeAll();
			// Every player is marked local when entering setup, whatever was set before.
			foreach (var player in Context.PlayerManager)
			{
				player.IsLocal = true;
			}
		}

		/// <summary>
		/// Starts play: creates piece scripts, handles the case where both sides are computer,
		/// faces turrets forward, switches to turn setup and starts AI trials.
		/// </summary>
		private void OnBtnStartGame()
		{
			GameScene.CreatePieceScriptManagerForScenario();
			// Stays true only if every player is computer-controlled.
			var gameIsDemo = true;
			foreach (var player in Context.PlayerManager)
			{
				if (!player.IsComputer)
				{
					gameIsDemo = false;
				}
			}
			// With all sides on AI, editor mode keeps the all-AI game and sets the easiest
			// difficulty; otherwise the first listed player is forced to human.
			if (gameIsDemo)
			{
				if (GodMode.Editor)
				{
					GameScene.OptionManager.SetDifficultyToEasiest();
				}
				else
				{
					Context.PlayerManager.PlayerList[0].IsComputer = false;
				}
			}
			foreach (var piece in GameScene.PieceManager)
			{
				piece.Animator.MakeTurretForward();
			}

			// The state switch executes before the AI trials start.
			Machine.SwitchCommand((int)CohMachineFactory.States.TurnSetup).Execute();
			AITester.StartTrials();
		}

		/// <summary>
		/// Refresh only rebuilds buttons; the button commands use it to update labels and scroll
		/// arrows.
		/// </summary>
		public override void Refresh()
		{
			RefreshButtons();
		}

		/// <summary>
		/// Rebuilds every setup button from scratch and recomputes the description metrics first.
		/// It does nothing if no GraphicsDevice service exists.
		/// </summary>
		public void RefreshButtons()
		{
			var device = GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
			if (device == null)
			{
				return;
			}
			// Metrics must come first because the scroll arrows below depend on the row counts and
			// the box corners.
			RefreshTextMetrics(device);
			// Clearing drops all previous buttons and their commands, so repeated refreshes do not
			// stack duplicates.
			GameScene.Button4Manager.Clear();
			var bounds = new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height);
			// This template button is used only to measure width and height for the layout.
			var buttonType = GameScene.Button4Manager.MakeButton(@"Buttons\MenuButton", new Vector2(0, 0), 1.0f);

			// Top of the column is a quarter of the screen height minus three button heights; for
			// example, a 1080 px viewport with 60 px buttons gives 270 − 180 = 90.
			float bottom = device.Viewport.Height / 4 - buttonType.Height * 6 / 2;

			// The vertical layout starts centred on the left-quarter line; Step moves to the next
			// slot, and DividerStep moves past the divider.
			ButtonPos buttonPos = new ButtonPos(buttonType, 1.1f,
			                                    new Vector2(
				                                    device.Viewport.Width / 4 - buttonType.Width / 2, bottom),
			                                    ButtonPos.LayoutType.Vertical, bounds);

			var button = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", buttonPos, 1.0f);
			// The label reads the side name, then "Computer" or "Human", from that player's
			// current IsComputer flag.
			button.ButtonText = String.Format("{0} -- {1}", Properties.Resources.Germans,
			                                  GameScene.PlayerManager[ModelSpace.Players.PlayerName.Germans].IsComputer ? Properties.Resources.GameSetupState_RefreshButtons_Computer : Properties.Resources.GameSetupState_RefreshButtons_Human);
			button.Command = new TogglePlayerHuman_Command(ModelSpace.Players.PlayerName.Germans,
			                                               GameScene.PlayerManager);
			// Appending Refresh after the toggle rebuilds the buttons so the label shows the new
			// state.
			button.Command.AddExecutor(new Invoker(Refresh));
			buttonPos.Step();
			button = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", buttonPos, 1.0f);
			button.ButtonText = String.Format("{0} -- {1}", Properties.Resources.Russians,
			                                  GameScene.PlayerManager[PlayerName.Russians].IsComputer ? Properties.Resources.GameSetupState_RefreshButtons_Computer : Properties.Resources.GameSetupState_RefreshButtons_Human);
			button.Command = new TogglePlayerHuman_Command(PlayerName.Russians, GameScene.PlayerManager);
			button.Command.AddExecutor(new Invoker(Refresh));
			buttonPos.Step();
			GameScene.Button4Manager.AddButton(@"Buttons\MenuButtonDivider", buttonPos, 1.0f);
			buttonPos.DividerStep();
			button = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", buttonPos, 1.0f);
			button.ButtonText = Properties.Resources.GameSetupState_RefreshButtons_Server_Setup;
			// Server setup opens a borderless, topmost 1024×768 modal WPF window hosting the
			// server dialog.
			button.Command.AddExecutor(new Invoker(
				                           () =>
					                           {
						                           var window = new Window
						                                        	{
						                                        		Title = Properties.Resources.GameSetupState_RefreshButtons_Server_Setup,
						                                        		WindowStyle = WindowStyle.None,
						                                        		ResizeMode = ResizeMode.NoResize,
						                                        		WindowStartupLocation =
						                                        			WindowStartupLocation.CenterScreen,
						                                        		Height = 768,
						                                        		Width = 1024,
						                                        		Topmost = true
						                                        	};
						                           var dialog = new NetworkGame.ServerWpfDialog(null, window, null, GameScene.Scenario.Name
						                                                               , new List<String> { Properties.Resources.Germans, Properties.Resources.Russians },AppPath.SaveMultiPlayerGamePath);
						                           window.Content = dialog;
						                           // ShowDialog blocks until the dialog closes; the
						                           // code after it runs only then.
						                           window.ShowDialog();
						                           string scenarioFilePath;

						                           // Continues only if the dialog left an active
						                           // network game.
						                           if (NetworkGame.NetworkFacade.Game.IsActiveGame)
						                           {
						                           	// start network game
						                           	scenarioFilePath = GameScene.Scenario.Filename;
						                           	var currentGameFilePath = dialog.SaveGameFilename;
						                           	// The custom-scenario folder is checked first, so a
						                           	// path containing both folder names takes the custom
						                           	// branch. The folder prefix is stripped, leaving a
						                           	// relative name, and the arguments are name, option
						                           	// string, and save file or NullString.
						                           	if (scenarioFilePath.Contains(AppPath.CustomScenarioPath))
						                           	{
						                           		UserInterface.StartNetworkGameCustomScenario(new[]
						                           		                                             	{
						                           		                                             		scenarioFilePath.Replace(
						                           		                                             			AppPath.CustomScenarioPath, ""),
						                           		                                             		OptionManager.Instance.
						                           		                                             			GetOptionString(),
						                           		                                             		currentGameFilePath ??
						                           		                                             		UserInterface.NullString
						                           		                                             	});
						                           	}
						                           	else if (scenarioFilePath.Contains(AppPath.ScenarioPath))
						                           	{
						                           		UserInterface.StartNetworkGame(new[]
						                           		                                         	{
						                           		                                         		scenarioFilePath.Replace(
						                           		                                         			AppPath.ScenarioPath, ""),
						                           		                                         		OptionManager.Instance.
						                           		                                         			GetOptionString(),
						                           		                                         		currentGameFilePath ??
						                           		                                         		UserInterface.NullString
						                           		                                         	});
						                           	}
						                           	else
						                           	{
						                           		// A scenario outside both known folders shows a
						                           		// message and no network game starts.
						                           		MessageBox.Show(Properties.Resources.GameSetupState_RefreshButtons_Invalid_scenario_location___Network_setup_aborted_);
						                           	}
						                           }
					                           }));
			buttonPos.Step();

			button = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", buttonPos, 1.0f);
			button.ButtonText = Properties.Resources.Cancel_Game;
			// Cancel clears the setup music flag and stops the video before returning to the main
			// menu.
			button.Command.AddExecutor(new Invoker(
				                           () =>
				                           	{
				                           		GameScene.MusicManager.IsOnSetupScreen = false;
				                           		KillVideoPlayer();
				                           		EndGameAndReturnToMainMenu();
				                           	}));
			buttonPos.Step();
			button = GameScene.Button4Manager.AddButton(@"Buttons\MenuButton", buttonPos, 1.0f);
			button.ButtonText = Properties.Resources.GameSetupState_RefreshButtons_Start_Game;
			// Start also stops the video before OnBtnStartGame switches state.
			button.Command.AddExecutor(new Invoker(
				                           () =>
				                           	{
				                           		GameScene.MusicManager.IsOnSetupScreen = false;
				                           		KillVideoPlayer();
				                           		OnBtnStartGame();
				                           	}));
			buttonPos.Step();
			// The up arrow appears only when the view is scrolled below the first row.
			if (ScenarioTextStartingRow > 0)
			{
				button = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\ListBoxUp",
					new Vector2(
						device.Viewport.Width * .75f - 150f,
						ScenarioDescBoxTopLeft.Y + 15), 1.0f);
				button.Command.AddExecutor(new Invoker(() =>
					{
						// Moves up one page, clamped to 0..LastRow−3; for example, start 20 with
						// page 12 and 40 rows gives 8.
						ScenarioTextStartingRow = (int)MathHelper.Clamp(ScenarioTextStartingRow - ScenarioTextPageSize, 0,
						                                                ScenarioTextLastRow - 3);
						// Rebuilding recomputes which arrows appear for the new position.
						Refresh();
					}
					));
			}
			// The down arrow appears while rows remain past the current page; with 40 rows and a
			// page of 12, that holds while start is below 28.
			if (ScenarioTextStartingRow < ScenarioTextLastRow - ScenarioTextPageSize)
			{
				button = GameScene.Button4Manager.AddButton(@"Buttons\PlayerInput\ListBoxDown",
				                                            new Vector2(
					                                            device.Viewport.Width * .75f - 150f,
					                                            ScenarioDescBoxBotRight.Y - 45), 1.0f);
				button.Command.AddExecutor(new Invoker(() =>
					                           {
					                           	// Moves down one page with the same clamp; for
					                           	// example, start 20 gives 32, which lies under the
					                           	// 37 cap, so the last page shows only 8 rows.
					                           	ScenarioTextStartingRow =
					                           		(int)
					                           		MathHelper.Clamp(ScenarioTextStartingRow + ScenarioTextPageSize, 0,
					                           		                 ScenarioTextLastRow - 3);
					                           	Refresh();
					                           }
					                    ));
			}
		}

		/// <summary>
		/// Recomputes the box corners, wraps the scenario description, and derives the row height,
		/// page size and row count used by scrolling and Draw.
		/// </summary>
		private void RefreshTextMetrics(GraphicsDevice device)
		{
			// The box spans the right half of the lower half of the screen, inset 25 px on each
			// side.
			ScenarioDescBoxTopLeft = new Vector2(device.Viewport.Width / 2 + 25, device.Viewport.Height / 2);
			ScenarioDescBoxBotRight = new Vector2((device.Viewport.Width) - 25, device.Viewport.Height);
			// Corners are passed by ref so the drawer may adjust them; Draw then uses whatever
			// values come back.
			MsgBoxDrawer.Instance.Resize(ref ScenarioDescBoxTopLeft, ref ScenarioDescBoxBotRight);
			IFontMeasurer fontMeasurer = new FontMeasurer(FontManager.ReportFont);
			// The description wraps to half the viewport width minus 128 px.
			DescriptionList = fontMeasurer.CreateWrappedList(new[] {GameScene.Scenario.Description},
			                                                (int) (device.Viewport.Width*.5f) - 128, "");

			ScenarioTextRowHeightPx = FontManager.ReportFont.MeasureString("X").Y;
			// The zero check avoids dividing by zero; for example, a 1080 px viewport with 30 px
			// rows gives (540 − 150) / 30 = 13 rows.
			ScenarioTextPageSize = ScenarioTextRowHeightPx == 0
				                       ? 0
				                       : (int) ((device.Viewport.Height/2 - 150)/ScenarioTextRowHeightPx);
			ScenarioTextLastRow = DescriptionList.Count;
		}

		/// <summary>
		/// Stops and disposes the player and drops the video; a null player makes this a no-op.
		/// </summary>
		private void KillVideoPlayer()
		{
			if (VideoPlayer != null)
			{
				VideoPlayer.Stop();
				MyVideoFile = null;
				VideoPlayer.Dispose();
			}
		}

		/// <summary>
		/// Per frame: rebuilds line of sight once after activation, keeps music on, advances AI
		/// trials, updates keys, and keeps the video playing.
		/// </summary>
		public override void Update(GameTime gameTime, XnaInput input)
		{
			if (FirstUpdate)
			{
				Context.RebuildLOSSeeAll();
				FirstUpdate = false;
			}
			GameScene.MusicManager.IsPlayingMusic = true;
			// While trials are running, each frame counts a trial and, if trials are still
			// running, restarts turn setup.
			if (AITester.Running)
			{
				AITester.IncTrial();
				if (AITester.Running)
				{
					Machine.SwitchCommand((int)CohMachineFactory.States.TurnSetup).Execute();
				}
			}
			base.Update(gameTime, input);
			KeyboardManager.Update(gameTime, input.KeyState, input.LastKeyState);
			try
			{
				// Play is called every frame; an InvalidOperationException is swallowed so failed
				// playback does not stop the screen.
				if (VideoPlayer != null && !VideoPlayer.IsDisposed)
				{
					VideoPlayer.Play(MyVideoFile);
				}
			}
			catch(InvalidOperationException){}
		}

		/// <summary>
		/// Draws the title and scenario name, the video in the top-right quadrant, both mugshots,
		/// the description page and the first intro picture, then draws the buttons on top.
		/// </summary>
		public override void Draw(GameTime gameTime, GraphicsDevice device, QuakeCamera fpsCam,
		                          SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager,
		                          bool drawUnitTooltip)
		{
			base.Draw(gameTime, device, fpsCam, spriteBatch, billboardManagerManager, drawUnitTooltip);

			spriteBatch.Begin();
			// Title and scenario name stack downward from 30 px, centred on the left-quarter line.
			var deltaY = 30f;
			var str = Properties.Resources.GameSetupState_Draw_Setup_A_New_Game;
			var strSize = FontManager.StencilLarge.MeasureString(str);
			spriteBatch.DrawStringOutline(FontManager.StencilLarge, str,
			                              new Vector2(device.Viewport.Width/4 - strSize.X/2, deltaY),
			                              Color.AntiqueWhite);
			deltaY += strSize.Y;
			str = GameScene.Scenario.Name;
			strSize = FontManager.StencilMedium.MeasureString(str);
			spriteBatch.DrawStringOutline(FontManager.StencilMedium, str,
			                              new Vector2(device.Viewport.Width/4 - strSize.X/2, deltaY), Color.AntiqueWhite);
			deltaY += strSize.Y;

			// video image
			if (VideoPlayer != null && !VideoPlayer.IsDisposed && VideoPlayer.State == MediaState.Playing)
			{
				var halfWidth = device.Viewport.Width/2;
				var halfHeight = device.Viewport.Height/2;
				SimpleMsgBoxDrawer.Instance.Draw(spriteBatch, Color.White,
				                                             new Vector2((device.Viewport.Width - halfWidth), 0),
				                                             new Vector2(device.Viewport.Width, halfHeight));
				spriteBatch.Draw(VideoPlayer.GetTexture(),
				                 new Rectangle(device.Viewport.Width - halfWidth + 64, 64,
				                               halfWidth - 128,
				                               halfHeight - 128), Color.White);
			}
			var size = FontManager.ReportFont.MeasureString(Properties.Resources.GameSetupState_Draw_Human_Prefered).X;
			// Mugshots scale relative to a 1920 px wide screen; for example, 1280 px gives 0.667.
			var mugshotRatio = device.Viewport.Width / 1920f;
			if (Germans != null && Germans.OfficerMugshot != null)
			{
				// The German mugshot sits left of the quarter line; it is drawn grey when
				// computer-controlled.
				float officerImageLeft = device.Viewport.Width/4 - 120 - 256*mugshotRatio;
				// 256 is width of mugshot image
				// 120 places mugshot away from control panel image
				var officerImageTop = device.Viewport.Height/4 - 128* mugshotRatio;
				float officerImageScale = .5f*mugshotRatio;
				spriteBatch.Draw(Germans.OfficerMugshot, new Vector2(officerImageLeft, officerImageTop),
				                 null,
				                 Germans.IsComputer ? Color.Gray : Color.White, 0, Vector2.Zero,
				                 officerImageScale, SpriteEffects.None, 0);

				// The preferred-side label is centred under the mugshot using its scaled width and
				// height.
				if (GameScene.Scenario.HumanPrefer == PlayerName.Germans)
				{
					spriteBatch.DrawStringOutline(FontManager.ReportFont, Properties.Resources.GameSetupState_Draw_Human_Prefered,
					                              new Vector2(
						                              officerImageLeft + (Germans.OfficerMugshot.Width*officerImageScale - size)/
						                              2, officerImageTop + Germans.OfficerMugshot.Height*officerImageScale),
					                              Color.AntiqueWhite);
				}
			}
			if (Russians != null && Russians.OfficerMugshot != null)
			{
				// The Russian mugshot sits 120 px right of the quarter line, mirroring the German
				// one.
				var officerImageLeft = device.Viewport.Width/4 + 120;
				var officerImageTop = device.Viewport.Height/4 - 128*mugshotRatio;
				float officerImageScale = .5f*mugshotRatio;
				spriteBatch.Draw(Russians.OfficerMugshot, new Vector2(officerImageLeft, officerImageTop),
				                 null, Russians.IsComputer ? Color.Gray : Color.White, 0, Vector2.Zero,
				                 officerImageScale, SpriteEffects.None, 0);
				if (GameScene.Scenario.HumanPrefer == PlayerName.Russians)
				{
					spriteBatch.DrawStringOutline(FontManager.ReportFont, Properties.Resources.GameSetupState_Draw_Human_Prefered,
					                              new Vector2(
						                              officerImageLeft + (Russians.OfficerMugshot.Width*officerImageScale - size)/
						                              2, officerImageTop + Russians.OfficerMugshot.Height*officerImageScale),
					                              Color.AntiqueWhite);
				}
			}
			// place scenario desc box center/right and print description text
			if (DescriptionList != null)
			{
				MsgBoxDrawer.Instance.Draw(spriteBatch, new Color(1, 1, 1, .8f), ScenarioDescBoxTopLeft, ScenarioDescBoxBotRight);
				// The visible page is centred on three-quarter height, then lifted by the last
				// measured text height, the scenario name. For example, 1080 px, 30 px rows and 13
				// rows per page give 810 − 180 = 630 before the lift.
				deltaY = device.Viewport.Height *3/ 4 - ScenarioTextRowHeightPx * (MathHelper.Min(ScenarioTextPageSize, ScenarioTextLastRow) - 1) / 2;
				deltaY -= strSize.Y;
				// Rows from the scroll position are drawn until either the page or the wrapped
				// list ends.
				for (int i = ScenarioTextStartingRow; i < ScenarioTextLastRow && i < ScenarioTextStartingRow + ScenarioTextPageSize; i++)
				{
					str = DescriptionList[i];
					strSize = FontManager.ReportFont.MeasureString(str);
					spriteBatch.DrawStringOutline(FontManager.ReportFont, str,
						new Vector2(ScenarioDescBoxTopLeft.X + 32, deltaY), Color.AntiqueWhite);
					deltaY += ScenarioTextRowHeightPx;
				}
			}


			// place scenario intro picture center
			if (GameScene.Scenario.Intros.Count > 0)
			{
				var texture2D = GameScene.Scenario.Intros[0];
				if (texture2D != null)
				{
					var textureWidth = texture2D.Width;
					var textureHeight = texture2D.Height;
					var halfWidth = device.Viewport.Width / 2 - 50;
					var halfHeight = device.Viewport.Height / 2 - 50;
					var widthRatio = halfWidth / (float)textureWidth;
					var heightRatio = halfHeight / (float)textureHeight;
					// For a 1920×1080 viewport and an 800×600 picture, the ratios are 1.1375 and
					// 0.8167; the smaller wins, so it draws at about 653×490, with its top-left at
					// (153, 565).
					var ratio = Math.Min(widthRatio, heightRatio);
					var targetWidth = (int)(device.Viewport.Width / 4 - (textureWidth * ratio) / 2);
					var targetHeight = (int)((3 * device.Viewport.Height / 4) - (textureHeight * ratio) / 2);
					// The frame extends 64 px around the picture; its left edge is kept at 0 or
					// more and its right edge within the left half.
					SimpleMsgBoxDrawer.Instance.Draw(spriteBatch, Color.White,
					                                             new Vector2(Math.Max(0, targetWidth - 64),
					                                                         (targetHeight - 64)),
					                                             new Vector2(
					                                             	Math.Min(device.Viewport.Width / 2,
					                                             	         targetWidth + (int)(textureWidth * ratio) + 64),
					                                             	(targetHeight + (int)(textureHeight * ratio) + 64)));
					
					spriteBatch.Draw(texture2D,
					                 new Rectangle(targetWidth, targetHeight, (int)(textureWidth*ratio),
					                               (int)(textureHeight*ratio)), Color.White);
				}
			}
			spriteBatch.End();
			GameScene.Button4Manager.Draw(gameTime, spriteBatch, device);
		}

		/// <summary>
		/// No tutor overlay is drawn on the setup screen.
		/// </summary>
		protected override void DrawTutor(GameTime gameTime, XnaInput input)
		{
		}

		public delegate void StartingNewGame();
	}
}
