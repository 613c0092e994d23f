/*
 * Runs the game as an XNA Game subclass. The constructor picks the back-buffer size from saved
 * options. Initialize styles the window, creates the scene, menu, console, shadow map, sprite
 * batch and shared services. LoadContent, which base.Initialize calls, loads assets only after a
 * serial check passes. Each frame, Update and Draw send input, simulation and rendering either to
 * the menu while it runs or to the active scene. Draw can instead show a full-screen nag image, or
 * save the next frame as a numbered screenshot. Serialize runs an object graph through
 * BinaryFormatter into a discarded stream, so it only tests that the graph can be serialized.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using ZalteVan.Application.Security;
using ZalteVan.Controllers;
using ZalteVan.Controllers.CursorStuff;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.GameStates;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Network;
using ZalteVan.Controllers.Reports.Observers;
using Lib;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.Properties;
using ZalteVan.ViewSpace;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.ViewSpace.Scenery;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.StringStuff;
using ZalteVan.DORVADEX.XNA.Console;
using Microsoft.Win32;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NetworkGame;
using Point = Microsoft.Xna.Framework.Point;

#endregion

namespace ZalteVan.Application
{
    [Serializable]
    public class ZalteVan : Game
    {
        public UserInterfaceReceiver UserInterfaceReceiver { get; private set; }

        #region Monitors

        public ShadowMap ShadowMap { get; set; }

        public GameTime GameTimeAtLastUpdate { get; set; }

        /// <summary>
        /// When true, Update returns after the console step and before any audio, menu or scene
        /// work.
        /// </summary>
        public bool SuspendUpdate { get; set; }

        /// <summary>
        /// When true, Draw returns before rendering anything, but the nag screen branch is checked
        /// first and still draws.
        /// </summary>
        public bool SuspendDraw { get; set; }

        /// <summary>
        /// Read by Draw, which renders the frame, saves it and clears this flag (and the HiDef
        /// flag) only after the file is written.
        /// </summary>
        public bool SaveNextRenderToDisk { get; set; }

        /// <summary>
        /// Chooses a .tga file instead of .jpg for the next saved screenshot; it has no effect
        /// unless SaveNextRenderToDisk is also set.
        /// </summary>
        public bool SaveNextRenderToDiskHiDef { get; set; }

        /// <summary>
        /// Created in LoadContent at the back-buffer size, with the display mode format and the
        /// device's multisampling settings.
        /// </summary>
        public RenderTarget2D PrintScreenRenderTarget
        {
            get { return m_PrintScreenRenderTarget; }
            set { m_PrintScreenRenderTarget = value; }
        }
        #endregion

        #region Nested type: ContentDoneLoading

        public delegate void ContentDoneLoading(ZalteVan game);

        #endregion

        protected Scene ActiveScene;
        protected GameScene GameScene;
        protected GraphicsDeviceManager Graphics;
        protected GameMenu Menu;
        protected GraphicsDevice Device;
        protected QuakeCamera FpsCam;
        protected FlyCamera FlyCamera;
        protected SpriteBatch SpriteBatch;
        protected RenderTarget2D m_PrintScreenRenderTarget;
        public ModelManager ModelManager { get; private set; }
        protected ZalteVanConsoleInterpreter ConsoleInterpreter;

        /// <summary>
        /// Raised with this game as the last step of LoadContent; if the serial check fails,
        /// LoadContent returns early and the event never fires.
        /// </summary>
        public static event ContentDoneLoading ContentDoneLoadingHandler;

        #region patriot mode
        /// <summary>
        /// Draw tests only whether this has a value; while it does, the nag texture replaces all
        /// other rendering.
        /// </summary>
        private TimeSpan? TheNaggingEndsAt; //null if no current patriot nag screen
        Texture2D NagTexture;

        /// <summary>
        /// Switches the scene state machine to the picture state before clearing the scene, so the
        /// scene is not left running a game state. It then restarts the menu and lobby, stops the
        /// music and forgets the last victory team.
        /// </summary>
        public void StartMainMenu()
        {
            GameScene.GameSceneStateMachine.SwitchCommand((int)CohMachineFactory.States.NicePictureState).Execute();
            CursorManager.Instance.ClearNSEW();
            Menu.Start();
            GameScene.Clear();
            Menu.RestartLobby();
         
            GameScene.MusicManager.IsPlayingMusic = false;
            GameScene.MusicManager.VictoryTeam = null;
        }

        public void StopMainMenu()
        {
            Menu.Stop();
        }

        Rectangle NagBuyItRect = new Rectangle(225, 646, 139, 54);
        Rectangle NagMoreInfoRect = new Rectangle(59, 646, 139, 54);

     
        #endregion

        /// <summary>
        /// Options and preferences are opened before anything reads the resolution or multisampling
        /// level from them. The back buffer defaults to the desktop size, and it is changed only
        /// when a supported display mode formats to the saved resolution string. For example, on a
        /// 1920x1080 desktop, a saved string matching a 1280x720 mode gives a 1280x720 back buffer.
        /// </summary>
        public ZalteVan()
        {
            LogFile.Instance.Log("ZalteVan.ctor, Current Directory: " + Environment.CurrentDirectory);
            Content.RootDirectory = "Content";

            Graphics = new GraphicsDeviceManager(this);
            Graphics.PreparingDeviceSettings += GraphicsOnPreparingDeviceSettings;

            OptionManager.Instance.OpenOptions();
            OptionManager.Instance.OpenPreferences();

            LogFile.Instance.Log("ZalteVan.ctor, 2, Current Directory: " + Environment.CurrentDirectory);


            Graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            Graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            
            string resString = OptionManager.Instance.GetResolution();

            DisplayModeCollection modes = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
            foreach (DisplayMode m in modes)
            {
                if (OptionManager.DisplayModeString(m) == resString)
                {
                    Graphics.PreferredBackBufferWidth = m.Width;
                    Graphics.PreferredBackBufferHeight = m.Height;
                    break;
                }
            }

            // Outside the PixelShader2 mode, device creation requires shader model 3.0 for both
            // vertex and pixel shaders.
            if (!GodMode.PixelShader2)
            {
                Graphics.MinimumVertexShaderProfile = ShaderProfile.VS_3_0;
                Graphics.MinimumPixelShaderProfile = ShaderProfile.PS_3_0;
            }

            LogFile.Instance.Log("ZalteVan.ctor, 3, Current Directory: " + Environment.CurrentDirectory);
        }

        /// <summary>
        /// Called while the device is being created; in PixelShader2 mode the presentation
        /// parameters are left at their defaults.
        /// </summary>
        private void GraphicsOnPreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs preparingDeviceSettingsEventArgs)
        {
            if (GodMode.PixelShader2)
            {
                return;
            }

            //MULTISAMPLING
            MultiSampleType type = 0;
            // Levels 0, 2 and 4 map to the matching sample counts; any other level leaves type at
            // the zero value assigned above. Quality is set to 0 in every case.
            switch (OptionManager.Instance.MultisamplingLevel())
            {
                case 0:
                    type = MultiSampleType.None;
                    break;
                case 2:
                    type = MultiSampleType.TwoSamples;
                    break;
                case 4:
                    type = MultiSampleType.FourSamples;
                    break;
            }
            preparingDeviceSettingsEventArgs.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = type;
            preparingDeviceSettingsEventArgs.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;            
        }

        public Form MyForm
        {
            get
            {
                // Looks up the WinForms Form that owns the XNA window handle, so callers can
                // change window properties.
                return (Form) Control.FromHandle(base.Window.Handle);
            }
        }
        /// <summary>
        /// The order of steps matters. GameScene must exist before the console interpreter and the
        /// HexMap and Terrain services read its members, and everything here must be ready before
        /// base.Initialize, which calls LoadContent.
        /// </summary>
        protected override void Initialize()
        {
            InitializeGameFactory();

            var f = (Form) Control.FromHandle(base.Window.Handle);

            if (OptionManager.Instance.IsWindowedMode)
            {
                // In windowed mode at full desktop size the window becomes borderless and
                // maximized; a smaller windowed size gets a fixed border. Minimize and maximize
                // boxes are removed in every case.
                if (Graphics.PreferredBackBufferWidth == GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width &&
                    Graphics.PreferredBackBufferHeight == GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height)
                {
                    f.FormBorderStyle = FormBorderStyle.None;
                    f.WindowState = FormWindowState.Maximized;

                    f.MinimizeBox = false;
                    f.MaximizeBox = false;
                }
                else
                {
                    f.FormBorderStyle = FormBorderStyle.FixedSingle;
                    f.WindowState = FormWindowState.Normal;

                    f.MinimizeBox = false;
                    f.MaximizeBox = false;

                }
            }
            else
            {
                f.FormBorderStyle = FormBorderStyle.None;
                f.WindowState = FormWindowState.Normal;

                f.MinimizeBox = false;
                f.MaximizeBox = false;
            }

            CursorManager.Instance.SetWindow(Window);

            // Fullscreen is entered only after the form is made borderless above, and only when
            // windowed mode is off.
            if (!OptionManager.Instance.IsWindowedMode)
            {
                Graphics.ToggleFullScreen();
            }

            IsMouseVisible = true;

            Device = Graphics.GraphicsDevice;

            Services.AddService(typeof(ContentManager), Content);
            Services.AddService(typeof(GraphicsDeviceManager), Graphics);
            Services.AddService(typeof(GraphicsDevice), Device);

            ModelManager = new ModelManager();

            GameScene = new GameScene(this, Content, Device);
            ActiveScene = GameScene;

            ConsoleInterpreter = new ZalteVanConsoleInterpreter(this, GameScene.Context,
                                                               Content.Load<SpriteFont>("Fonts/ConsoleFont"));

            Services.AddService(typeof(ModelManager), ModelManager);
            Services.AddService(typeof(HexMap), GameScene.HexMap);
            Services.AddService(typeof(Terrain), GameScene.Terrain);

            // Set as a static value, so pieces created from any later prototype use this
            // instance's model manager.
            PiecePrototype.ModelManager = ModelManager;

            //Shadow Map
            ShadowMap = new ShadowMap();
            ShadowMap.Initialize();

            InitializeMenu();

            LogFile.Instance.Log("Loading:  ZalteVan.Initialize.Menu");
            LogFile.Instance.Log("Current Directory: " + Environment.CurrentDirectory);

            SpriteBatch = new SpriteBatch(Device);
            Services.AddService(typeof(SpriteBatch), SpriteBatch);

            LogFile.Instance.Log("Loading:  ZalteVan.Initialize.Spritebatch");

            // File.Create replaces any earlier debug file at each start; the stream stays open
            // because the trace listener keeps writing to it.
            Stream file = File.Create(AppPath.DebugFile);
            var log = new TextWriterTraceListener(file);
            Debug.Listeners.Add(log);

            LogFile.Instance.Log("Loading:  ZalteVan.Initialize.DebugLog");

            UserInterfaceReceiver = new UserInterfaceReceiver(GameScene.Context, GameScene);

            // Static event, so network game starts raised by the user interface reach this menu
            // instance.
            UserInterface.StartNetworkGameHandler += Menu.On_UserInterfaceReceiver_StartNetworkGame;
           
            LogFile.Instance.Log("Loading:  ZalteVan.Initialize.UIReceiver");

            // Turns off fixed steps, so Update and Draw run once per frame with a variable elapsed
            // time.
            IsFixedTimeStep = false;

            LogFile.Instance.Log("Loading:  ZalteVan.Initialize()");
            LogFile.Instance.Log("Current Directory: " + Environment.CurrentDirectory);

            base.Initialize();
        }

        /// <summary>
        /// Virtual so a subclass can set up a different game factory before the rest of Initialize
        /// runs.
        /// </summary>
        protected virtual void InitializeGameFactory()
        {
            GameFactory.InitializeGameFactory();
        }

        /// <summary>
        /// Virtual so a subclass can supply another menu; it is called after GameScene exists
        /// because the menu is built from it.
        /// </summary>
        protected virtual void InitializeMenu()
        {
            Menu = new COHAtbMenu(GameScene);
            Menu.Initialize();
        }
        protected override void LoadContent()
        {
            // SecurityCheck has already called Exit when it returns false, so nothing below is
            // loaded.
            if (!SecurityCheck())
                return;

            FontManager.LoadContent(Content);

            LogFile.Instance.Log("Loading:  ZalteVan.LoadContent.Fonts");
            LogFile.Instance.Log("Current Directory: " + Environment.CurrentDirectory);

            PiecePrototype.LoadContent(Content, Device);

            LogFile.Instance.Log("Loading:  ZalteVan.LoadContent.PiecePrototypes");

            // Scenery models register through the ModelManager created in Initialize.
            SceneryPrototype.LoadContent(Content, ModelManager);

            LogFile.Instance.Log("Loading:  ZalteVan.LoadContent.ModelManager");
            LogFile.Instance.Log("Current Directory: " + Environment.CurrentDirectory);

            FlyingTextManager.LoadContent(Content);

            // The first-person camera starts at (-10, 50, 10) with angles π and −π/8, which is
            // -MathHelper.PiOver2 / 4.
            FpsCam = new QuakeCamera(GameScene.Terrain, this, GraphicsDevice.Viewport,
                                                 new Vector3(-10, 50, 10), MathHelper.Pi, -MathHelper.PiOver2 / 4);

            FlyCamera = new FlyCamera(this);
            Services.AddService(typeof(QuakeCamera), FpsCam);
            Services.AddService(typeof(FlyCamera), FlyCamera);

            PresentationParameters pp = Device.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            m_PrintScreenRenderTarget = new RenderTarget2D(Device,
                                                           width,
                                                           height,
                                                           1,
                                                           Device.DisplayMode.Format,
                                                           pp.MultiSampleType,
                                                           pp.MultiSampleQuality
                                                          );

            // GameScene is initialized here rather than in Initialize because its setup needs the
            // fonts, prototypes and cameras loaded above.
            GameScene.Initialize();
            GameScene.LoadContent();

            LogFile.Instance.Log("Loading:  ZalteVan.LoadContent.GameScene");

            Menu.LoadContent(Device, Content, GameScene.OptionManager, Graphics);
            ShadowMap.LoadContent(Device, Content);

            CohCards.LoadContent(Content);

            LogFile.Instance.Log("Loading:  ZalteVan.LoadContent.Cards");
            LogFile.Instance.Log("Current Directory: " + Environment.CurrentDirectory);

            TipManager.Instance.LoadContent(Content);

            if (ContentDoneLoadingHandler != null)
                ContentDoneLoadingHandler(this);
        }

        /// <summary>
        /// Returns true at once in MagicTreehouse mode. Otherwise it compares the serial stored in
        /// a file with the "authorized" value under a machine-wide registry key. The plain key is
        /// read first, and the Wow6432Node key is read only when the plain key gave no value. A
        /// mismatch or a missing value on either side shows an error box, exits the game and
        /// returns false.
        /// </summary>
        private bool SecurityCheck()
        {
            if (GodMode.MagicTreehouse)
            {
                return true;
            }
            string serialInFile = SerialManager.ReadSerialNumberFromFile();

            RegistryKey software32Key =
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SyteRen\Conflict of Heroes Awakening the Bear");

            RegistryKey software64Key =
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\SyteRen\Conflict of Heroes Awakening the Bear");

            // The actually used value, made possible by precedence.
            string serialInRegistry = null;

            if (software32Key != null)
            {
                serialInRegistry = (string) software32Key.GetValue("authorized");
                software32Key.Close();
            }

            if ((software64Key != null) && (serialInRegistry == null))
            {
                serialInRegistry = (string) software64Key.GetValue("authorized");
                software64Key.Close();
            }

            // Two null values would compare equal, so each one is also rejected on its own.
            if ((serialInFile != serialInRegistry) || (serialInFile == null) || (serialInRegistry == null))
            {
                MessageBox.Show(Resources.ZalteVan_LoadContent_Security_check_failed___Please_contact_SyteRen_support_for_further_information_, Resources.ZalteVan_LoadContent_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Exit();
                return false;
            }
            else
            {
                return true;
            }
        }

        protected override void UnloadContent()
        {
        }

        public bool Updating { get; protected set; }

        /// <summary>
        /// The console updates first; while it is open, the game, menu and cursor do not update.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (GodMode.ConsoleAvailable)
            {
                ConsoleInterpreter.Console.Update(gameTime);

                if (ConsoleInterpreter.Console.IsOpen)
                {
                    return;
                }
            }

            MouseState mouse = Mouse.GetState();

            // An unfocused window stops updating unless a network game is active, so networked
            // play keeps running in the background.
            if (!IsActive && !NetworkFacade.Game.IsActiveGame)
            {
                return;
            }

            if (SuspendUpdate)
                return;

            // Updating stays true only while audio, music, the menu or the scene update; the
            // cursor and base update come after it is cleared.
            Updating = true;

            AudioCentral.Update(FpsCam);

            GameScene.MusicManager.Update(gameTime);

            GamePadState gp = GamePad.GetState(PlayerIndex.One);
            KeyboardState kb = Keyboard.GetState();

            GameScene.Context.GameTime = gameTime;

            // While the menu runs, the scene is not updated and GameTimeAtLastUpdate keeps its
            // last in-game value.
            if (Menu.IsRunning())
            {
                Menu.Update(this, mouse, kb, gp, gameTime);
                UserInterfaceReceiver.Update("ZalteVan");
            }
            else
            {
                GameTimeAtLastUpdate = gameTime;
                ActiveScene.Update(gameTime);
            }

            Updating = false;

            CursorManager.Instance.Update();

            BaseUpdate(gameTime);
        }

        /// <summary>
        /// Lets a subclass that replaces Update still run Game.Update, and so the game components,
        /// without running this class's menu and scene logic.
        /// </summary>
        protected void BaseUpdate(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Saves the string table template and tears down the dice form and network game before
        /// Exit ends the loop.
        /// </summary>
        public void ExitFromMenu()
        {
            StringManager.Instance.SaveStringTableTemplate();
            DiceForm.Destroy();
            NetworkFacade.Game.CloseGame();
            Exit();
        }

        public void CloseNetwork()
        {
            NetworkFacade.Game.CloseGame();
        }

        public bool Drawing { get; protected set; }

        /// <summary>
        /// Order of checks: the nag screen wins over SuspendDraw, which wins over an inactive
        /// window. All three return before base.Draw.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            if (TheNaggingEndsAt != null)
            {
                SpriteBatch.Begin();
                float sw = Device.Viewport.Width;
                float sh = Device.Viewport.Height;

                // The texture is scaled evenly by the smaller ratio and centred. For example, a
                // 1920x1080 viewport with a 1024x768 texture gives ratios 1.875 and 1.40625, so it
                // is drawn 1440x1080 at x = 240, y = 0.
                float ratioX = (float) sw/NagTexture.Width;
                float ratioY = (float) sh/NagTexture.Height;

                float ratio = Math.Min(ratioX, ratioY);

                SpriteBatch.Draw(NagTexture, new Rectangle((int)((sw - NagTexture.Width * ratio)/2), 
                    (int)((sh - NagTexture.Height*ratio)/2), (int)(NagTexture.Width * ratio), (int)(NagTexture.Height * ratio)), Microsoft.Xna.Framework.Graphics.Color.White);
                SpriteBatch.End();
                return;
            }
            else if (SuspendDraw)
            {
                return;
            }
            else if (!IsActive)
            {
                return;
            }

            Drawing = true;
            // For a screenshot, the frame is rendered normally first, then the back buffer is
            // copied into a texture that can be saved.
            if (SaveNextRenderToDisk)
            {
                if (Menu.IsRunning())
                {
                    Menu.Draw(gameTime, Device, SpriteBatch);
                }
                else
                {
                    ActiveScene.Draw(gameTime);
                }

                ResolveTexture2D target = new ResolveTexture2D(
                    GraphicsDevice,
                    Device.PresentationParameters.BackBufferWidth,
                    Device.PresentationParameters.BackBufferHeight,
                    1,
                    GraphicsDevice.PresentationParameters.
                        BackBufferFormat);
                Device.ResolveBackBuffer(target);
                var directory = new DirectoryInfo(AppPath.ScreenshotsPath);

                FileInfo[] files = directory.GetFiles();
                var imageFormat = SaveNextRenderToDiskHiDef ? ImageFileFormat.Tga : ImageFileFormat.Jpg;
                var extension = SaveNextRenderToDiskHiDef ? ".tga" : ".jpg";

                // Finds the lowest free three-digit number: the file list is scanned, and each
                // time a file already has the current name the number rises and the scan restarts.
                // With files 000 and 001 present, the result is COH_Screenshot_002. With an empty
                // folder the loop body never runs and 000 is used.
                int screenShotNumber = 0;
                string screenShotFileName = "COH_Screenshot_" + screenShotNumber.ToString("D3") + extension;
                bool nameTaken = true;
                while (nameTaken)
                {
                    nameTaken = false;
                    foreach (FileInfo file in files)
                    {
                        screenShotFileName = "COH_Screenshot_" + screenShotNumber.ToString("D3") + extension;

                        if (file.Name == screenShotFileName)
                        {
                            ++screenShotNumber;
                            nameTaken = true;
                            break;
                        }
                    }
                }
                if (screenShotFileName != null)
                {
                    // The path is joined by plain concatenation, so ScreenshotsPath must end with
                    // a separator.
                    target.Save(AppPath.ScreenshotsPath + screenShotFileName, imageFormat);
                    SaveNextRenderToDisk = false;
                    SaveNextRenderToDiskHiDef = false;
                }
                target.Dispose();

            }
            else if (Menu.IsRunning())
            {
                Menu.Draw(gameTime, Device, SpriteBatch);
            }
            else
            {
                ActiveScene.Draw(gameTime);
            }

            // The console is drawn after the menu or scene so that it appears on top.
            if (GodMode.ConsoleAvailable)
            {
                ConsoleInterpreter.Console.Draw(gameTime);
            }

            Drawing = false;

            base.Draw(gameTime);
        }

        /// <summary>
        /// Any type in these object graphs that cannot be serialized causes the call to throw.
        /// </summary>
        public void TestSerialization()
        {
            Serialize(GameScene.Scenario);
            Serialize(GameScene.GameWorld.BillboardManagerManager);
        }

        //http://stackoverflow.com/questions/9488849/xna-missing-serialization-attributes
        public static void Serialize(object thing)
        {
            var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            // The stream is thrown away; the only result is whether Serialize throws.
            using (Stream mem = new MemoryStream())
            {
                bf.Serialize(mem, thing);
            }
        }
    }
}
