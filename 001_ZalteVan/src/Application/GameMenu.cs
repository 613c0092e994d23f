/*
 * Builds the game's main menu tree and routes menu choices to game actions: starting scenarios,
 * loading saves, the online lobby, news, preferences and option changes. LoadContent stores the
 * device, loads the background textures, builds every menu window in ConstructMenuItems and fills
 * the options window in ConstructMenuOptions, then starts on the main menu. GameMenuWindows holds
 * all windows and the MenusRunning flag that every handler shares. Handlers that hand control to a
 * list box, a WPF window or the scene state machine clear that flag or leave it off. They bring
 * the menu back by setting it true and calling StartMenu(MenuMain) when they finish, are cancelled
 * or fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms.Integration;
using ZalteVan.Application.Browser;
using ZalteVan.Application.Security;
using ZalteVan.Controllers.CursorStuff;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Network;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.Properties;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.FTP;
using ZalteVan.DORVADEX.Sorting;
using ZalteVan.DORVADEX.XNA;
using ZalteVan.DORVADEX.XNA.Printing;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.ViewSpace.Menus;
using ZalteVan.ViewSpace.Lighting;
using ZalteVan.ViewSpace.WpfStuff;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NetworkGame;
using NetworkGame.LobbyAndForum;
using ZalteVan.DORVADEX.Fonts;

namespace ZalteVan.Application
{
    public class GameMenu
    {
        /// <summary>
        /// Scene whose state machine the handlers switch between picture, input, setup and edit
        /// states, and which opens scenarios and saved games.
        /// </summary>
        protected readonly GameScene GameScene;

        /// <summary>
        /// Loaded in LoadContent and passed to the MenuWindow constructors, so it must be set
        /// before ConstructMenuItems runs.
        /// </summary>
        protected Texture2D BackgroundImage;
        private Texture2D CreditsBackgroundImage;
        private Texture2D BigRussianBackgroundImage;
        private Texture2D BigGermanBackgroundImage;

        protected SpriteFont MenuFont;

        protected MenuWindow MenuMain;
        /// <summary>
        /// Holds every registered menu window and the MenusRunning flag that Start, Stop and each
        /// handler set.
        /// </summary>
        protected readonly GameMenuWindows GameMenuWindows = new GameMenuWindows();
        /// <summary>
        /// Set in LoadContent. ConstructMenuItems, OnGameNews and OnLoadGame read its viewport, so
        /// none of them may run before LoadContent.
        /// </summary>
        protected GraphicsDevice Device;
        protected GraphicsDeviceManager GraphicsDeviceManager;

        /// <summary>
        /// Non-null while an online lobby dialog exists. Update uses it to skip menu input until
        /// the dialog reports its window closed.
        /// </summary>
        private LobbyWpfDialog LobbyDlg;
        private Window LobbyWindow;
        
        /// <summary>
        /// Kept as a field so ConstructMenuOptions can rebuild its items later, for example when
        /// the lobby closes.
        /// </summary>
        private MenuWindow MenuOptions;

        protected GameMenu(GameScene gameScene)
        {
            GameScene = gameScene;
        }

        public void Initialize()
        {
            GameMenuWindows.Initialize();
        }
        public void Start()
        {
            GameMenuWindows.MenusRunning = true;
            GameMenuWindows.StartMenu(MenuMain);
        }
        public void Stop()
        {
            GameMenuWindows.MenusRunning = false;
        }
        public bool IsRunning()
        {
            return GameMenuWindows.MenusRunning;
        }

        /// <summary>
        /// Order matters here: Device and the textures must be set before ConstructMenuItems, and
        /// ConstructMenuItems creates MenuOptions before ConstructMenuOptions fills it.
        /// </summary>
        public virtual void LoadContent(GraphicsDevice device, ContentManager content, OptionManager optionManager, GraphicsDeviceManager graphicsDeviceManager)
        {
            Device = device;
            GraphicsDeviceManager = graphicsDeviceManager;
            GameMenuWindows.LoadContent(device, content);

            BackgroundImage = content.Load<Texture2D>("MenuBkgs\\COH_ATB_MenuBkg1");
            CreditsBackgroundImage = content.Load<Texture2D>("MenuBkgs\\COH_CreditsBkg");
            BigRussianBackgroundImage = content.Load<Texture2D>("MenuBkgs\\COH_ATB_MenuBkg_BigRussian");
            BigGermanBackgroundImage = content.Load<Texture2D>("MenuBkgs\\COH_ATB_MenuBkg_BigGerman");

            ConstructMenuItems();
            ConstructMenuOptions();
            GameMenuWindows.StartMenu(MenuMain);

            // This is a static event, so each call to LoadContent adds one more subscription, and
            // the options window is rebuilt once per subscription.
            LobbyWpfDialog.LobbyIsClosing += LobbyWpfDialog_OnLobbyIsClosing;
        }

        /// <summary>
        /// The lobby dialog is given OptionManager.Instance, so the option labels, which hold each
        /// option's value as text, are regenerated from it after the lobby closes.
        /// </summary>
        private void LobbyWpfDialog_OnLobbyIsClosing()
        {
            ConstructMenuOptions();
        }

        /// <summary>
        /// Creates all windows first, then registers them, then links them by adding items.
        /// openGameMenu and onlineLobbyMenu are never added to GameMenuWindows; they serve only as
        /// item targets paired with a handler.
        /// </summary>
        private void ConstructMenuItems()
        {
            MenuFont = FontManager.MainMenuFont;

            MenuMain = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Main_Menu, BackgroundImage);

            var startingMenu = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Start_a_New_Single_Player_Game, BackgroundImage);

            var openGameMenu =
                new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Load_a_Game, BackgroundImage);
            MenuOptions = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Options_Menu, BackgroundImage);

            var tutorialMenu = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Tutorial_Firefights, BackgroundImage);

            var awakeningTheBearMenu = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Awakening_the_Bear_Firefights, BigGermanBackgroundImage);

            var frontierFirefightsMenu = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Frontier_Firefights, BigRussianBackgroundImage);

            var commandingHeightsMenu = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_The_Commanding_Heights, BackgroundImage);

            var pointBuyFirefightsMenu = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Point_Buy_Firefights, BackgroundImage);

            var customFirefightsMenu = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Custom_Firefights, BackgroundImage);

            var otherFirefightsMenu = new MenuWindow(MenuFont, Resources.GameMenu_LoadContent_Additional_Firefights, BackgroundImage)
            {
                Description = Resources.GameMenu_LoadContent__Additional_Firefights__are_firefights_you_have_placed_in_your__My_Documents_QualeNo_Conflict_of_Heroes___Awakening_the_Bear_Data_maps_and_scenarios_directories_,
                Description2 =
                    Resources.GameMenu_LoadContent__My_Documents_QualeNo_Conflict_of_Heroes___Awakening_the_Bear_Data_Scenarios_
                    
            };

            MenuWindow creditsMenu = new MenuWindow(MenuFont, "", CreditsBackgroundImage);

            MenuWindow onlineLobbyMenu = new MenuWindow(MenuFont, Resources.GameMenu_OnOnlineLobby_Online_Lobby, BackgroundImage);

            // The credits window has an empty title and a single blank item that leads back to the
            // main menu.
            creditsMenu.AddMenuItem("   ", MenuMain);

            GameMenuWindows.Add(MenuMain);
            GameMenuWindows.Add(startingMenu);
            GameMenuWindows.Add(MenuOptions);
            GameMenuWindows.Add(tutorialMenu);
            GameMenuWindows.Add(awakeningTheBearMenu);
            GameMenuWindows.Add(frontierFirefightsMenu);
            GameMenuWindows.Add(commandingHeightsMenu);
            GameMenuWindows.Add(pointBuyFirefightsMenu);
            GameMenuWindows.Add(customFirefightsMenu);
            GameMenuWindows.Add(otherFirefightsMenu);
            GameMenuWindows.Add(creditsMenu);

            // Items that target MenuMain together with a handler, such as Remote Game Client,
            // Preferences, News and Upload, do their work in the handler, and that handler
            // restarts the main menu itself.
            MenuMain.AddMenuItem(Resources.GameMenu_LoadContent_Play_Game, startingMenu);
            MenuMain.AddMenuItem(Resources.GameMenu_LoadContent_Load_Game, openGameMenu, OnLoadGame);
            MenuMain.AddMenuItem(Resources.GameMenu_OnOnlineLobby_Online_Lobby, onlineLobbyMenu, OnOnlineLobby);
            MenuMain.AddMenuItem(Resources.GameMenu_LoadContent_Remote_Game_Client, MenuMain, OnRemoteGameClient);

            // The scenario editor entry is offered only when GodMode.Editor is set.
            if (GodMode.Editor)
                MenuMain.AddMenuItem(Resources.GameMenu_LoadContent_Edit_Map___Scenario, openGameMenu, OnEditScenario);

            MenuMain.AddMenuItem(Resources.GameMenu_LoadContent_Options, MenuOptions);
            MenuMain.AddMenuItem(Resources.Preferences, MenuMain, OnPreferences);
            MenuMain.AddMenuItem(Resources.GameMenu_LoadContent_Game_News, MenuMain, OnGameNews);
            MenuMain.AddMenuItem(Resources.GameMenu_LoadContent_Upload_Game_Results, MenuMain, OnUploadGameResults);
            MenuMain.AddMenuItem(Resources.GameMenu_LoadContent_Credits, creditsMenu);
            MenuMain.AddMenuItem(Resources.GameMenu_LoadContent_Exit_Game, null);

            startingMenu.AddMenuItem(Resources.GameMenu_LoadContent_Tutorial_Firefights, tutorialMenu);
            startingMenu.AddMenuItem(Resources.GameMenu_LoadContent_Awakening_the_Bear_Firefights, awakeningTheBearMenu);
            startingMenu.AddMenuItem(Resources.GameMenu_LoadContent_Frontier_Firefights, frontierFirefightsMenu);
            startingMenu.AddMenuItem(Resources.GameMenu_LoadContent_The_Commanding_Heights, commandingHeightsMenu);
            startingMenu.AddMenuItem(Resources.GameMenu_LoadContent_Point_Buy_Firefights, pointBuyFirefightsMenu);
            startingMenu.AddMenuItem(Resources.GameMenu_LoadContent_Custom_Firefights, customFirefightsMenu);
            startingMenu.AddMenuItem(Resources.GameMenu_LoadContent_Additional_Firefights, otherFirefightsMenu);
            startingMenu.AddMenuItem("", null);
            startingMenu.AddMenuItem(Resources.GameMenu_LoadContent_Back_to_Main_menu, MenuMain);

            //Load Custom Scenarios into Menu System
            AddScenarioFilesToMenu(MenuMain, startingMenu, tutorialMenu, @"Data\Scenarios\Tutorials\", Device);
            AddScenarioFilesToMenu(MenuMain, startingMenu, awakeningTheBearMenu, @"Data\Scenarios\AwakeningTheBear\", Device);
            AddScenarioFilesToMenu(MenuMain, startingMenu, frontierFirefightsMenu, @"Data\Scenarios\FrontierFirefights\", Device);
            AddScenarioFilesToMenu(MenuMain, startingMenu, commandingHeightsMenu, @"Data\Scenarios\TheCommandingHeights\", Device);
            AddScenarioFilesToMenu(MenuMain, startingMenu, pointBuyFirefightsMenu, @"Data\Scenarios\PointBuyFirefights\", Device);
            AddScenarioFilesToMenu(MenuMain, startingMenu, customFirefightsMenu, @"Data\Scenarios\Custom\", Device);
            // Additional firefights come from the user's custom scenario folder rather than the
            // relative data tree.
            AddScenarioFilesToMenu(MenuMain, startingMenu, otherFirefightsMenu, AppPath.CustomScenarioPath, Device);

            //Load the news text at the bottom of the MainMeu
            var webReader = new WebReader();
            // The short news text is read synchronously while content loads, and it is shown at
            // the bottom of the main menu.
            var newstext = webReader.Read(AppPath.ShortNewsFile);
            MenuMain.SetBottomMessage(newstext);
        }

        /// <summary>
        /// Clearing first lets this run again on lobby close without doubling the items. Each
        /// option item has its own MenuEventArgs carrying the option and the item, so OnGameOption
        /// can relabel exactly that item.
        /// </summary>
        private void ConstructMenuOptions()
        {
            MenuOptions.Clear();
            foreach (Option o in OptionManager.Instance)
            {
                // The label is "Name: Value". For example, an option named Sound with value On
                // reads "Sound: On".
                var mi = new MenuWindow.MenuItem(o.Name + ": " + o.Value, MenuOptions);
                MenuOptions.AddMenuItem(ref mi, OnGameOption, new MenuEventArgs { GameOption = o, MenuItem = mi });
            }
            MenuOptions.AddMenuItem("", null);
            MenuOptions.AddMenuItem(Resources.GameMenu_LoadContent_Back_to_Main_menu, MenuMain);
        }

        private bool OnOnlineLobby(object sender, MenuEventArgs e)
        {
            string serialAcct = SerialManager.ReadSerialNumberFromFile();
            System.Reflection.AssemblyName thisAssemblyName = Assembly.GetExecutingAssembly().GetName();
            System.Version ver = thisAssemblyName.Version;

            string version = ver.ToString();
            var guy = new Guy();

            ILobbyUI lobby = new Lobby(guy, serialAcct, AppPath.SettingsPath, GodMode.NoVersionCheck ? null : version);

            LobbyWindow = new Window
            {
                Title = Resources.GameMenu_OnOnlineLobby_Online_Lobby,

                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowState = System.Windows.WindowState.Maximized
            };


            var list = new List<DirectoryAndFirefight>();

            // Tutorials are not offered in the lobby, and the custom category reads
            // CustomLobbyFirefights rather than the single-player Custom folder.
            AddScenrioFilesToList(list, "Awakening the Bear", @"Data\Scenarios\AwakeningTheBear\");
            AddScenrioFilesToList(list, "Frontier Firefights", @"Data\Scenarios\FrontierFirefights\");
            AddScenrioFilesToList(list, "The Commanding Heights", @"Data\Scenarios\TheCommandingHeights\");
            AddScenrioFilesToList(list, "Point Buy Firefights", @"Data\Scenarios\PointBuyFirefights\");
            AddScenrioFilesToList(list, "Custom Lobby Firefights", @"Data\Scenarios\CustomLobbyFirefights\");

            // LaunchGameFromLobby returns false on every path that returns, so the main menu is
            // restarted here. While LobbyDlg is set, Update still skips driving the menus.
            if (!LaunchGameFromLobby(list, serialAcct, lobby, LobbyWindow, version))
            {
                GameMenuWindows.MenusRunning = true;
                GameMenuWindows.StartMenu(MenuMain);
            }

            return false;
        }

        /// <summary>
        /// Creates the lobby dialog. A WebException clears both references and shows an error box
        /// with its message. Any other exception also clears them; it is swallowed only when its
        /// message is exactly "CONNECTFAIL" and is rethrown otherwise.
        /// </summary>
        private bool LaunchGameFromLobby(List<DirectoryAndFirefight> list, string ourSerial, ILobbyUI lobby, Window window, string version)
        {
            LobbyDlg = null;
            
            try
            {
                LobbyDlg = new LobbyWpfDialog(window, GameScene, ourSerial, lobby, list, AppPath.SaveMultiPlayerGamePath, version, OptionManager.Instance);
            }
            catch (System.Net.WebException e)
            {
                LobbyDlg = null;
                LobbyWindow = null;
                MessageBox.Show(Resources.GameMenu_LaunchGameFromLobby_Error__ + e.Message, Resources.GameMenu_LaunchGameFromLobby_Web_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch(Exception e)
            {
                LobbyDlg = null;
                LobbyWindow = null;
                if(e.Message != "CONNECTFAIL")
                    throw;
               
            }
            
            if (LobbyDlg != null)
            {
                // Only reached when construction succeeded: the dialog becomes the window's
                // content and listens for a network game starting.
                window.Content = LobbyDlg;
                UserInterface.NetworkGameStarting += LobbyDlg.OnNetworkGameStarting;
                try
                {
                    // EnableModelessKeyboardInterop lets a modeless WPF window receive keyboard
                    // input when it is opened from a Windows Forms message loop. A
                    // TargetInvocationException from showing is ignored, and LobbyDlg stays set.
                    System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(window);
                    window.Show();
                }
                catch (System.Reflection.TargetInvocationException)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Each reference is checked on its own, so a dialog without a window, or the reverse, is
        /// handled without error.
        /// </summary>
        public void RestartLobby()
        {
            if (LobbyDlg != null)
                LobbyDlg.RestartLobby();
            if (LobbyWindow != null)
                LobbyWindow.Show();
        }

        /// <summary>
        /// Takes only files whose extension is exactly ".scenario". The display name drops that
        /// text and turns underscores into spaces, so "Hill_12.scenario" becomes "Hill 12".
        /// GetFiles throws if the directory is missing.
        /// </summary>
        private void AddScenrioFilesToList(List<DirectoryAndFirefight> list, string category, string contentPath)
        {
            var di = new DirectoryInfo(contentPath);
            FileInfo[] files = di.GetFiles();

            var variable =
                from f in files where f.Extension == ".scenario" select new { Name = f.Name.Replace(".scenario", "").Replace("_", " "), f.FullName };
            var firefights = variable.ToArray();
            System.Collections.IComparer ss = new AlphanumComparatorFast();
            // Entries are sorted by display name with AlphanumComparatorFast before they are
            // appended, so each category's order comes from that comparer.
            Array.Sort(firefights, (x, y) => ss.Compare(x.Name, y.Name));

            foreach (var firefight in firefights)
                list.Add(new DirectoryAndFirefight(category, firefight.Name, firefight.FullName.Replace(AppPath.ScenarioPath, "")));
        }

        private bool OnCredits(object sender, MenuEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Uploads the result files from the results folder to the configured FTP folder, passing
        /// the program GUID, then reports the returned count and restarts the main menu.
        /// </summary>
        private bool OnUploadGameResults(object sender, MenuEventArgs e)
        {
            int uploaded = FtpController.UploadAllResults(Program.OurGuid.ToString(), AppPath.FtpServer,
                AppPath.GameResultsFolder, AppPath.FtpUser, AppPath.FtpPassword, AppPath.ResultsPath, "_GameResult");
            MessageBox.Show(string.Format(Resources.GameMenu_OnUploadGameResults_Successfully_uploaded__0__files_, uploaded));

            GameMenuWindows.MenusRunning = true;
            GameMenuWindows.StartMenu(MenuMain);
            return false;
        }

        /// <summary>
        /// While a lobby dialog exists, the only work done here is polling whether it has closed.
        /// Once it has, both references are dropped and the menus resume on the next frame. The
        /// cursor manager is cleared every frame before the menus update.
        /// </summary>
        public void Update(ZalteVan game, MouseState currentMouseState, KeyboardState keyState, GamePadState gamePadState, GameTime gameTime)
        {
            if (LobbyDlg != null)
            {
                if (LobbyDlg.IsWindowClosed)
                {
                    LobbyDlg = null;
                    LobbyWindow = null;
                }
            }
            else
            {
                CursorManager.Instance.ClearAll();
                GameMenuWindows.Update(game, currentMouseState, keyState, gamePadState, gameTime);
            }
            
        }

        /// <summary>
        /// Returns whatever GameMenuWindows.Draw reports.
        /// </summary>
        public bool Draw(GameTime gameTime, GraphicsDevice device, SpriteBatch spriteBatch)
        {
            return GameMenuWindows.Draw(gameTime, device, spriteBatch);
        }

        /// <summary>
        /// Fetches the long news text, splits it into paragraphs on '\n' and wraps each paragraph
        /// to 60% of the viewport width. It then shows the lines in a modal list box while the
        /// menus are off, and restarts the menu when the box closes.
        /// </summary>
        public bool OnGameNews(object sender, MenuEventArgs e)
        {
            var webReader = new WebReader();
            var newstext = webReader.Read(AppPath.LongNewsFile);

            SpriteFont listboxFont = FontManager.ReportFont;
            IFontMeasurer fm = new FontMeasurer(listboxFont);

            var paragraphs = newstext.Split('\n');
            List<string> lines = new List<string>();
            foreach (var paragraph in paragraphs)
            {
                var crs = new List<int>();
                // BreakLine fills crs with offsets into the paragraph. Each consecutive pair forms
                // one line: for [0, 40, 75], the lines are characters 0 to 39 and 40 to 74. A
                // paragraph that yields fewer than two offsets adds no lines.
                fm.BreakLine(paragraph, (int) (Device.Viewport.Width*0.6f), crs);

                for (int i = 0; i < crs.Count - 1; ++i)
                    lines.Add(paragraph.Substring(crs[i], crs[i + 1] - crs[i]));
            }
            // A trailing empty line is appended after the last paragraph.
            lines.Add("");
            GameScene.GameSceneStateMachine.SwitchCommand((int)CohMachineFactory.States.NicePictureState).Execute();

            {
                // The box is inset 5% from the top-left corner and spans 90% of the viewport in
                // each direction.
                var listBox = new ListBoxXna(lines,
                    new Vector2(Device.Viewport.Width*0.05f, Device.Viewport.Height*0.05f),
                    new Vector2(Device.Viewport.Width*0.9f, Device.Viewport.Height*0.9f), GameScene.ZalteVan, false,
                    listboxFont);
                IModalGizmo lbso = listBox;
                GameScene.GameSceneStateMachine.GameSceneState.AddModalGizmo(lbso);

                GameMenuWindows.MenusRunning = false;

                // The closing handler is added each time this runs, and it turns the main menu
                // back on whatever was chosen.
                GameScene.GameSceneStateMachine.GameSceneState.GizmoClosingHandler += choice =>
                    {
                        GameMenuWindows.MenusRunning = true;
                        GameMenuWindows.StartMenu(MenuMain);
                    };
            }

            return false;
        }

        public bool OnPreferences(object sender, MenuEventArgs e)
        {
            // The toggler is created with the graphics manager before the preferences window
            // opens, and Done is called after it returns.
            var fullscreenToggler = new FullscreenToggler(GraphicsDeviceManager);
            
            WpfWindowManager.OpenPreferences(Device);

            fullscreenToggler.Done();

            GameMenuWindows.MenusRunning = true;
            GameMenuWindows.StartMenu(MenuMain);
            return false;
        }

        /// <summary>
        /// Lists every entry in the save folder, files and subfolders alike, newest first. Each row
        /// is the name with the save extension removed, a tab, then the last write time.
        /// </summary>
        private bool OnLoadGame(object sender, MenuEventArgs e)
        {
            DirectoryInfo di = new DirectoryInfo(AppPath.SaveGamePath);
            FileSystemInfo[] fileBase = di.GetFileSystemInfos();
            var orderByDescending = fileBase.OrderByDescending(f => f.LastWriteTime);
            var selectionlist =
                from f in orderByDescending select new {f, date = f.LastWriteTime} into a
                select a.f.Name.Replace(AppPath.SaveExtension, "") + '\t' + a.date;


            GameScene.GameSceneStateMachine.SwitchCommand((int)CohMachineFactory.States.NicePictureState).Execute();
            // The box starts at (256, 128), and its size snaps to a multiple of MsgBoxDrawer.Size.
            // For a 1280-wide viewport with a Size of 32, (1280 - 256) / 32 = 32, giving a width
            // of 1024.
            IModalGizmo lbso =
                new ListBoxXna(selectionlist.ToList(), new Vector2(256, 128),
                    new Vector2((float)(Math.Round((double)((Device.Viewport.Width - 256)/MsgBoxDrawer.Size))*MsgBoxDrawer.Size),
                        (float)(Math.Round((double)((Device.Viewport.Height - 128)/MsgBoxDrawer.Size))*MsgBoxDrawer.Size)),
                        GameScene.ZalteVan,
                    true) {LastColumnRightJustified = true};
            GameScene.GameSceneStateMachine.GameSceneState.AddModalGizmo(lbso);

            GameMenuWindows.MenusRunning = false;

            GameScene.GameSceneStateMachine.GameSceneState.GizmoClosingHandler += choice =>
                {
                    // A null choice means nothing was picked, and the main menu returns. Otherwise
                    // the text before the first tab is the save name, and the save extension is
                    // re-appended to rebuild the file path.
                    if (choice != null)
                    {
                        var fields = choice.Split('\t');
                        var t = fields[0];

                        bool loadedGame = GameScene.OpenGameFromWithinGame(Path.Combine(AppPath.SaveGamePath, t + AppPath.SaveExtension));
                        // On a successful load, play moves to the PlayerInput state and the menus
                        // stay off; a failed load falls back to the main menu.
                        if (loadedGame)
                        {
                            GameScene.GameSceneStateMachine.SwitchCommand((int)CohMachineFactory.States.PlayerInput).Execute();
                            GameMenuWindows.MenusRunning = false;
                        }
                        else
                        {
                            GameMenuWindows.MenusRunning = true;
                            GameMenuWindows.StartMenu(MenuMain);
                        }
                    }
                    else
                    {
                        GameMenuWindows.MenusRunning = true;
                        GameMenuWindows.StartMenu(MenuMain);
                    }
                };
            return false;
        }

        /// <summary>
        /// Opens a topmost, borderless 1024x768 client setup window offering the two sides.
        /// ShowDialog blocks until the window closes, and then the main menu restarts.
        /// </summary>
        public virtual bool OnRemoteGameClient(object sender, MenuEventArgs e)
        {
            var window = new Window
                             {
                                 Title = Resources.GameMenu_OnRemoteGameClient_Set_Up_Client,
                                 WindowStyle = WindowStyle.None,
                                 ResizeMode = ResizeMode.NoResize,
                                 WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                 Height = 768,
                                 Width = 1024,
                                 Topmost = true
                             };
            window.Content = new ClientWpfDialog(window, new List<string>{Resources.Germans, Resources.Russians});
            window.ShowDialog();
            GameMenuWindows.MenusRunning = true;
            GameMenuWindows.StartMenu(MenuMain);
            return false;
        }

        

        /// <summary>
        /// Clears the scene before switching to the edit state and turns the menus off.
        /// </summary>
        public bool OnEditScenario(object sender, MenuEventArgs e)
        {
            GameScene.Clear();
            GameScene.Context.Machine.SwitchCommand((int)CohMachineFactory.States.GameSceneEdit).Execute();
            GameMenuWindows.MenusRunning = false;
            return true;
        }

        /// <summary>
        /// Order: the menus turn off, the state machine moves to setup, the scene is cleared, and
        /// then e.Filename is opened. If opening fails, the main menu is restarted.
        /// </summary>
        public bool OnLoadScenario(object sender, MenuEventArgs e)
        {
            GameMenuWindows.MenusRunning = false;
            GameScene.Context.Machine.SwitchCommand((int)CohMachineFactory.States.GameSetupState).Execute();
            GameScene.Clear();
            if (!GameScene.OpenScenario(e.Filename, false, false))
            {
                GameMenuWindows.MenusRunning = true;
                GameMenuWindows.StartMenu(MenuMain);
            }
            return true;
        }

        /// <summary>
        /// Acts only when the event carries both an option and its item. It advances the option
        /// cyclically, rewrites the item's label to match, and saves all options immediately.
        /// </summary>
        public bool OnGameOption(object sender, MenuEventArgs e)
        {
            if (e.GameOption != null && e.MenuItem != null)
            {
                e.GameOption.Next();
                e.MenuItem.ItemText = e.GameOption.Name + ": " + e.GameOption.Value;
                OptionManager.Instance.SaveOptions();
            }

            return false;
        }

        public void On_UserInterfaceReceiver_StartNetworkGame(string []tokens)
        {
        }

        /// <summary>
        /// Does nothing in this class; it is virtual so a subclass can fill the scenario menus.
        /// </summary>
        protected virtual void AddScenarioFilesToMenu(MenuWindow menuMain, MenuWindow backupMenu, MenuWindow addToMenu, string contentPath, GraphicsDevice device)
        {
        }
    }
}
