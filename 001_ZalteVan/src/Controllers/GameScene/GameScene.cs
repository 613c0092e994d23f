/*
 * Holds one running game together: the constructor builds the managers and the shared Context,
 * Initialize points the static coordinate helpers at the map and terrain and creates the map
 * controllers, and LoadContent loads their assets, so all three must run before Update and Draw.
 * Each frame, Update and Draw hand the work to whichever state the GameSceneStateMachine holds,
 * and Update also sends a network ping every 15 seconds and rebuilds map-tag billboards when the
 * MapTagsDirty flag is set. Scenarios and maps are saved and opened through file dialogs using
 * binary serialization, and scenarios also get an XML copy beside the binary file. Whole games are
 * saved or opened through GameMemento, and the same memento type keeps an in-memory snapshot that
 * can be taken and restored later. Methods that load data change the backing fields directly,
 * passing them by ref, so the public properties see the new instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using ZalteVan.Application;
using ZalteVan.Application.SaveGame;
using ZalteVan.Controllers.Map;
using ZalteVan.Controllers.GameStates.Machine;
using ZalteVan.Controllers.Network;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.AI;
using ZalteVan.ModelSpace.AI.Scripts;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.GamePreferences;
using ZalteVan.ModelSpace.History;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Replay;
using ZalteVan.ModelSpace.Scenarios;
using ZalteVan.ModelSpace.Tutor;
using ZalteVan.ViewSpace.Audio;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Drawers;
using ZalteVan.ViewSpace.Lighting;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.DORVADEX.Buttons;
using ZalteVan.DORVADEX.Fonts;
using ZalteVan.DORVADEX.RandomNumbers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NetworkGame;
using NetworkGame.Interfaces;

namespace ZalteVan.Controllers.GameScene
{
	/// <summary>
	/// The scene for one game; it also starts TCP network games through Launch, which
	/// ITcpGameLauncher requires.
	/// </summary>
	public class GameScene: Scene, NetworkGame.Interfaces.ITcpGameLauncher
	{
		/// <summary>
		/// Number of random integers drawn once, in the constructor, into GameConstantRandomsList.
		/// </summary>
		public static readonly int NoGameConstantRandoms = 100;
		/// <summary>
		/// Filled with NoGameConstantRandoms values when the scene is built. The list is public and
		/// mutable, so code that needs stable values relies on nothing replacing it.
		/// </summary>
		public List<int> GameConstantRandomsList;

		/// <summary>
		/// Interval between pings in Update: 15000 ms, which is 15 seconds.
		/// </summary>
		private const double PingTriggerTimeMs = 15000;

		public readonly Application.ZalteVan ZalteVan;
		public readonly GameSceneStateMachine GameSceneStateMachine;

		/// <summary>
		/// Holds the snapshot from the latest TakeGameState call that succeeded. It stays null
		/// until then, and RestoreGameState reads it without a null check.
		/// </summary>
		private GameCaretaker GameCaretaker;

		/// <summary>
		/// Used for both file save and open and for in-memory snapshots.
		/// </summary>
		private readonly GameMemento GameMemento = new GameMemento();
		 
		/// <summary>
		/// Backing fields such as this one exist so that restore and open routines can receive them
		/// by ref and swap in new instances.
		/// </summary>
		private MapDrawer m_MapDrawer;
		public MapDrawer MapDrawer { get { return m_MapDrawer; } private set { m_MapDrawer = value; } }

		private PieceDrawer m_PieceDrawer;
		public PieceDrawer PieceDrawer { get { return m_PieceDrawer; } private set { m_PieceDrawer = value; } }

		public GameWorld GameWorld { get; private set; }

		public Button4Manager Button4Manager { get; private set; }

		// managers of game objects
		private PieceManager m_PieceManager;
		public PieceManager PieceManager { get { return m_PieceManager; } private set { m_PieceManager = value; } }

		private PieceManager m_DeadPieceManager;
		public PieceManager DeadPieceManager { get { return m_DeadPieceManager; } private set { m_DeadPieceManager = value; } }

		private PlayerManager m_PlayerManager;
		public PlayerManager PlayerManager { get { return m_PlayerManager; } private set { m_PlayerManager = value; } }

		private CardManager m_CardManager;
		public CardManager CardManager { get { return m_CardManager; } private set { m_CardManager = value; } }

		private CohArtilleryStrikes m_ArtilleryStrikes;
		public CohArtilleryStrikes ArtilleryStrikes { get { return m_ArtilleryStrikes; } private set { m_ArtilleryStrikes = value; } }

		private IGameObserverManager m_GameObserverManager;
		public IGameObserverManager GameObserverManager { get { return m_GameObserverManager; } private set { m_GameObserverManager = value; } }

		public CohController Controller { get; private set; }

		public MusicManager MusicManager = new MusicManager();

		public MapSceneryController MapSceneryController { get; private set; }

		public MapController MapController { get; private set; }

		public Terrain Terrain { get; private set; }

		private HexMap m_HexMap;
		public HexMap HexMap { get { return m_HexMap; } private set { m_HexMap = value; } }

		public LineOfSight LineOfSight { get; private set; }

		private Scenario m_Scenario;
		public Scenario Scenario { get { return m_Scenario; } private set { m_Scenario = value; } }

		// one of these for entire game
		private ScenarioScriptManager m_ScenarioScriptManager;
		public ScenarioScriptManager ScenarioScriptManager { get { return m_ScenarioScriptManager; } private set { m_ScenarioScriptManager = value; } }

		public TutorManager TutorManager = new TutorManager();

		// this one is for one scenario...
		private PieceScriptManager m_PieceScriptManager;
		/// <summary>
		/// Unlike its neighbours this setter is public. CreatePieceScriptManagerForScenario also
		/// replaces the manager through the backing field.
		/// </summary>
		public PieceScriptManager PieceScriptManager { get { return m_PieceScriptManager; } set { m_PieceScriptManager = value; } }

		private Context m_Context;
		public Context Context { get { return m_Context; } private set { m_Context = value; } }

		/// <summary>
		/// Kept out of serialization. The property below creates the interface lazily on first
		/// access.
		/// </summary>
		[NonSerialized]
		private UserInterface m_UserInterface;
		public UserInterface UserInterface
		{
			get
			{
				// Built only once, from whatever Context is current at the first access, with this
				// scene as its owner.
				return m_UserInterface ?? (m_UserInterface = new UserInterface(m_Context, this));
			}
			private set
			{
				m_UserInterface = value;
			}
		}

		/// <summary>
		/// Cleared by Update as soon as IsDone reports true, so at most one fadeout is tracked at a
		/// time.
		/// </summary>
		public GameSceneFadeout Fadeout;

		public void AddFadeout(GameSceneFadeout fadeout)
		{
			Fadeout = fadeout;
		}

		public readonly OptionManager OptionManager;
		public readonly PreferenceManager PreferenceManager;

		public readonly IQualityManager QualityManager;
 
		/// <summary>
		/// Counts up the milliseconds elapsed since the last ping trigger, not down.
		/// </summary>
		private double PingTimeLeftMs;

		/// <summary>
		/// Set by OpenScenario and by the parameterless OpenGameFromWithinGame. Update then
		/// rebuilds the tag billboards on its next pass and clears the flag.
		/// </summary>
		private bool MapTagsDirty;

		/// <summary>
		/// Build order matters: Context needs PlayerManager, CardManager and ArtilleryStrikes need
		/// Context, GameWorld needs Terrain, HexMap and Context, and Controller needs
		/// GameWorld.SceneryManager.
		/// </summary>
		public GameScene(Application.ZalteVan game, ContentManager content, GraphicsDevice device)
		{
			GameConstantRandomsList = new List<int>(NoGameConstantRandoms);
			for ( int i = 0; i < NoGameConstantRandoms; i++ )
			{
				// Draws the random values once, so they stay the same for the whole life of this
				// scene.
				GameConstantRandomsList.Add(FluffyRandGen.Next(Int32.MaxValue));
			}
			ZalteVan = game;

			PlayerManager = new PlayerManager(content);
			
			Context = new Context(this, PlayerManager);
			// Context is handed to static holders here and below, so scripts and commands use this
			// scene's context without it being passed in.
			ScriptBase.InitializeContext(Context);

			CardManager = new CardManager(Context);
			ArtilleryStrikes = new CohArtilleryStrikes(Context);
			ICommand.SetContext(Context);
			// Context is cleared before its data template files are created.
			Context.Clear();
			Context.CreateDataTemplateFiles();

			// The `as` cast gives null if no GraphicsDeviceManager service is registered, and that
			// null is passed straight on to the terrain factory.
			GraphicsDeviceManager manager = ZalteVan.Services.GetService(typeof(GraphicsDeviceManager)) as GraphicsDeviceManager;
			Terrain = GameFactory.Instance.MakeTerrain(ZalteVan, this, manager);

			Button4Manager = new Button4Manager(content, device);

			PieceManager = new PieceManager();
			// Exposed through the PieceManager-typed DeadPieceManager property, but built as the
			// DeadPieceManager subtype.
			DeadPieceManager = new DeadPieceManager();
			GameObserverManager = new GameObserverManager(ZalteVan);
			HexMap = new HexMap(ZalteVan, Terrain);
			LineOfSight = new LineOfSight();
			Scenario = new Scenario(Context.GameScene.PlayerManager);
			ScenarioScriptManager = new ScenarioScriptManager();
			PieceScriptManager = new PieceScriptManager();
			MapDrawer = new MapDrawer(Context);
			// Both are process-wide singletons, so every scene shares the same options and
			// preferences.
			OptionManager = OptionManager.Instance;
			PreferenceManager = PreferenceManager.Instance;
			PieceDrawer = new PieceDrawer(ZalteVan, Context, device);
			// Piece keeps a static reference to this drawer, so the last scene constructed wins.
			Piece.SetPieceDrawer(PieceDrawer);

			// Receives HexMap.Measure, so the hex map must be built first.
			GameWorld = new GameWorld(ZalteVan, Terrain, this, content, device, Context, HexMap.Measure);
			GameSceneStateMachine = new GameSceneStateMachine(Context, this);

			Controller = new CohController(ZalteVan, HexMap, GameWorld.SceneryManager);
			// Works on the same piece and player managers that OpenScenario later fills, and
			// OpenScenario calls it to randomize quality.
			QualityManager = new QualityManager(PieceManager, PlayerManager);

			MapController.MapOpening += MapController_MapOpening;
		}

		private void MapController_MapOpening(Subject subject)
		{
		}

		/// <summary>
		/// Gives the coordinate types static references to this map and terrain, so that casts such
		/// as (WorldCoord)tag.MapPos can work. It also creates MapSceneryController and
		/// MapController, which stay null until this runs.
		/// </summary>
		public override void Initialize()
		{
			GraphicsDevice device = ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;

			// These static fields are shared by all coordinate values, so a second scene would
			// redirect them.
			WorldCoord.hexMap = HexMap;
			WorldCoord.terrain = Terrain;
			TexCoord.hexMap = HexMap;
			TexCoord.terrain = Terrain;
			MapCoord.InitMapAndTerrain(HexMap, Terrain);
			LightManager.Instance.Open();

			Terrain.Initialize(device, HexMap, "", "");

			GameObserverManager.Initialize(device);

			ModelManager modelManager = ZalteVan.Services.GetService(typeof(ModelManager)) as ModelManager;
			MapSceneryController = new MapSceneryController(HexMap, modelManager, GameWorld.SceneryManager, GameWorld.BillboardManagerManager,
				GameWorld.InstancedSceneryManagerManager, GameWorld.TreeManager, ZalteVan, Terrain, GameWorld.RibbonManager, GameWorld.DecalManager);
			// Needs Scenario, LineOfSight and Controller, which already exist from the
			// constructor.
			MapController = new MapController(HexMap, GameWorld, Scenario, ZalteVan, Terrain, LineOfSight, Controller, this);

			// The base class is initialized last, after the controllers it may rely on exist.
			base.Initialize();
		}

		/// <summary>
		/// Terrain and hex map content load first, then the damage library and hex property types,
		/// and only then the managers and drawers that may depend on them.
		/// </summary>
		public void LoadContent()
		{
			GraphicsDevice device = ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
			ContentManager content = ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;
			// A missing service gives null from these `as` casts, which are passed on unchecked.
			ModelManager modelManager = ZalteVan.Services.GetService(typeof(ModelManager)) as ModelManager;

			Terrain.LoadContent(content);
			HexMap.LoadContent(content, modelManager);

			CohDamageLibrary.UniqueInstance.OpenLibrary();
			// Takes ZalteVan.ModelManager from the game object rather than from the modelManager
			// service fetched above.
			HexProperty.InitTypeDictionary(content, ZalteVan.ModelManager);
			
			Context.LoadContent();

			CardManager.LoadContent(Context);

			Controller.LoadContent(content, GameWorld.ActiveBillboardManager, Context);
			MapDrawer.LoadContent(content, ZalteVan.ModelManager);
			GameWorld.LoadContent(content, HexMap.Measure, ZalteVan, device);
			MusicManager.LoadContent(content);

			PieceDrawer.LoadContent();
		}

		/// <summary>
		/// Static channel for save-result messages. SaveGame reports whether a save succeeded or
		/// failed on it.
		/// </summary>
		public static Subject IoSubject = new Subject();

		public void SaveNextRenderToDisk()
		{
			// Only raises a flag on the game object, so nothing is written during this call.
			ZalteVan.SaveNextRenderToDisk = true;
		}

		public void SaveNextRenderToDiskHiDef()
		{
			// The high-definition variant sets both flags.
			ZalteVan.SaveNextRenderToDisk = true;
			ZalteVan.SaveNextRenderToDiskHiDef = true;
		}

		/// <summary>
		/// Resets per-game state in terrain, map, managers, world sub-managers and singletons.
		/// Scenario is replaced with a new instance rather than cleared, and the model manager is
		/// cleared only when that service exists. OpenScenario(bool) and OpenMap call this first,
		/// but OpenScenario(string, …) does not, so callers of that overload handle clearing
		/// themselves.
		/// </summary>
		public void Clear()
		{
			Terrain.Clear();
			HexMap.Clear();
			Controller.Clear();
			PieceManager.Clear();
			DeadPieceManager.Clear();
			CardManager.Clear();
			Scenario = new Scenario(Context.GameScene.PlayerManager);
			ArtilleryStrikes.Clear();
			ModelManager modelManager = ZalteVan.Services.GetService(typeof(ModelManager)) as ModelManager;
			if ( modelManager != null ) modelManager.Clear();

			GameWorld.BillboardManagerManager.Clear();
			GameWorld.ActiveBillboardManager.Clear();
			GameWorld.RibbonManager.Clear();
			GameWorld.SceneryManager.Clear();
			GameWorld.InstancedSceneryManagerManager.Clear();
			GameWorld.TreeManager.Clear();
			GameWorld.EmitterManager.Clear();
			GameWorld.DecalManager.Clear();
			GameWorld.PersistentDecals.Clear();

			// Context is cleared after the world managers, and the scene singletons are reset
			// after that.
			Context.Clear();
			
			CombatStats.Instance.Clear();
			GameSceneStateMachine.Clear();
			GameObserverManager.Clear();
			ReplayManager.Instance.Clear();
			MapDrawer.Clear();
			TutorManager.Clear();
		}


		/// <summary>
		/// Returns early until the state machine has a current state. After that the order is: ping
		/// timer, pending map tags, base update, state update, fadeout check and controller.
		/// Input.EndUpdate runs last, after every consumer of this frame's input.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if ( GameSceneStateMachine == null ) return;
			if ( GameSceneStateMachine.GameSceneState == null ) return;

			PingTimeLeftMs += gameTime.ElapsedGameTime.TotalMilliseconds;
			if ( PingTimeLeftMs > PingTriggerTimeMs )
			{
                // Subtracting the interval, rather than zeroing, keeps the remainder: if the total
                // reaches 15010 ms it becomes 10 ms, so pings do not drift over time.
                PingTimeLeftMs -= PingTriggerTimeMs;
                // The timer advances in every game, but a ping is sent only when a network game is
                // active, and it carries our own gamer name.
                if (NetworkFacade.Game.IsActiveGame)
                {
                    UserInterface.Ping(new[] { NetworkFacade.Game.OurGamerName });
                }
			}

			if ( MapTagsDirty )
			{
				// Placing tags here, instead of inside the open methods, puts the billboard
				// rebuild on the update path.
				PlaceMapTags();
				MapTagsDirty = false;
			}

			base.Update(gameTime);

			GameSceneStateMachine.GameSceneState.Update(gameTime, Input);

			if ( Fadeout != null )
			{
				if ( Fadeout.IsDone(gameTime) )
				{
					Fadeout = null;
				}
			}
			Controller.Update(gameTime);
			Input.EndUpdate(gameTime);
		}

		/// <summary>
		/// Returns without drawing if no GraphicsDevice is registered. Camera and sprite batch are
		/// passed on even if they are null. base.Draw runs even when no state is active yet.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			GraphicsDevice device = ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
			QuakeCamera camera = ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
			SpriteBatch spriteBatch = ZalteVan.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
			if ( device == null ) { return; }

			base.Draw(gameTime);

			if ( GameSceneStateMachine.GameSceneState == null ) return;
			// The current state draws the whole scene, with the billboard managers and a true
			// flag.
			GameSceneStateMachine.GameSceneState.Draw(gameTime, device, camera, spriteBatch, GameWorld.BillboardManagerManager, true);
		}

		public void CreatePieceScriptManagerForScenario()
		{
			// The backing field is passed by ref so the scenario script manager can replace the
			// piece script manager for the current pieces, players and reinforcement list.
			ScenarioScriptManager.CreatePieceScriptManagerForScenario(PieceManager, PlayerManager, Scenario.ReinforcementList, ref m_PieceScriptManager);
		}

		public void SaveScenario()
		{
			// remove editor only billboards since we don't want to save them
			Controller.ClearEditorBillboards(this.GameWorld.BillboardManagerManager);

			SaveFileDialog saveDialog = new SaveFileDialog
			{
				// ReSharper disable LocalizableElement
				Title = Properties.Resources.GameScene_SaveScenario_Save_Scenario_Data,
				InitialDirectory = AppPath.CustomScenarioPath,
				Filter = Properties.Resources.GameScene_SaveScenario_Scenario_files + " (*.scenario)|*.scenario",
				// ReSharper restore LocalizableElement

				FilterIndex = 2,
				RestoreDirectory = true
			};
			// If the dialog is cancelled, nothing is written and Scenario is left unchanged.
			if (saveDialog.ShowDialog() != DialogResult.OK) return;

			string filename = saveDialog.FileName;
			// Both names are set before serializing, so the binary and XML copies record them.
			Scenario.Filename = filename;
			Scenario.MapFilename = HexMap.HexMapFilename;

			// The binary file holds the living pieces, the dead pieces and the scenario.
			SaveScenarioData data = new SaveScenarioData(PieceManager, DeadPieceManager, Scenario);
			IFormatter formatter = new BinaryFormatter();

			using (Stream file = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				formatter.Serialize(file, data);
			}


			// next we will save a version in XML so humans can edit it
			// and put in map search params, etc.
			string xmlFilename = filename.Replace(".scenario", ".xml");
			using (FileStream fileStream = File.Open(xmlFilename, FileMode.Create))
			{
				// The serializer uses the runtime type of Scenario, which matches what
				// OpenScenario deserializes.
				XmlSerializer serializer = new XmlSerializer(Scenario.GetType());
				serializer.Serialize(fileStream, Scenario);
				fileStream.Close();
			}
		}

		public delegate void ScenarioDoneLoading(Scenario scenario, bool openForEditor, bool loadingGameDuringGame);

		/// <summary>
		/// Static, so handlers outlive any one scene. It is raised by the map-loading end task in
		/// OpenScenario.
		/// </summary>
		public static event ScenarioDoneLoading ScenarioDoneLoadingHandler;

		public delegate void GameDoneLoading();

		/// <summary>
		/// Raised after a successful OpenGameFromWithinGame, and only if a handler is attached.
		/// </summary>
		public static event GameDoneLoading GameDoneLoadingHandler;

		public delegate void DoIfOpenScenarioFails();

		public DoIfOpenScenarioFails DoIfOpenScenarioFailsHandler;

		/// <summary>
		/// Returns false if the dialog is cancelled. Otherwise it clears the whole game and then
		/// loads the chosen file as a play or editor scenario, never as a game loaded during a
		/// game.
		/// </summary>
		internal bool OpenScenario(bool openForEditor)
		{
			OpenFileDialog openDialog = new OpenFileDialog
			{
				// ReSharper disable LocalizableElement
				Title = Properties.Resources.GameScene_OpenScenario_Open_Scenario_Data,
				InitialDirectory = AppPath.CustomScenarioPath,
				Filter = Properties.Resources.GameScene_SaveScenario_Scenario_files + " (*.scenario)|*.scenario",
				// ReSharper restore LocalizableElement
				FilterIndex = 2,
				RestoreDirectory = true
			};
			if ( openDialog.ShowDialog() == DialogResult.OK )
			{
				Clear();
				return OpenScenario(openDialog.FileName, openForEditor, false);
			}

			return false;
		}

		public string ScenarioNameForOpenScenario
		{
			get;
			set;
		}

		/// <summary>
		/// Reads the binary file first, which restores pieces, dead pieces and Scenario by ref. It
		/// then reads the sibling XML, which replaces Scenario entirely, so scenario settings come
		/// from the XML and pieces come from the binary. Returns false, without a message, if the
		/// content or camera service is missing. If either file is missing or malformed, it shows a
		/// message box and returns false; other exceptions propagate.
		/// </summary>
		public bool OpenScenario(string filename, bool openForEditor, bool loadingGameDuringGame)
		{
			ContentManager content = ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;
			QuakeCamera camera = ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
			GraphicsDevice device = ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
			if ( content == null ) return false;
			if ( camera == null ) return false;

			try
			{
				// The custom binder controls how type names in the file are mapped to types during
				// deserialization.
				IFormatter formatter = new BinaryFormatter { Binder = new DORVADEX.Serializers.GameFileBinder() };

				SaveScenarioData data;
				using ( Stream file = File.OpenRead(filename) )
				{
					data = (SaveScenarioData) formatter.Deserialize(file);
				}
				data.Restore(ref m_PieceManager, ref m_DeadPieceManager, ref m_Scenario);

				// then read the human-editable XML version
				string xmlFilename = filename.Replace(".scenario", ".xml");

				using ( FileStream fileStream = File.Open(xmlFilename, FileMode.Open) )
				{
					XmlSerializer serializer = new XmlSerializer(Scenario.GetType());

					// The `as` cast gives null when the XML root is not a Scenario. The block
					// below checks for that null.
					Scenario = serializer.Deserialize(fileStream) as Scenario;

					fileStream.Close();
				}
			}
			catch ( FileNotFoundException )
			{
// ReSharper disable LocalizableElement
				MessageBox.Show(Properties.Resources.GameScene_OpenScenario_Scenario_file_not_found___ + filename);
// ReSharper restore LocalizableElement
				return false;
			}
			catch ( SerializationException e )
			{
// ReSharper disable LocalizableElement
				MessageBox.Show(Properties.Resources.GameScene_OpenScenario_Invalidly_formatted_scenario_file___ + filename + " Exception: " + e.Message);
// ReSharper restore LocalizableElement
				return false;
			}
			catch ( InvalidOperationException e )
			{
// ReSharper disable LocalizableElement
				MessageBox.Show(Properties.Resources.GameScene_OpenScenario_Invalidly_formatted_scenario_file___ + filename + " Exception: " + e.Message);
// ReSharper restore LocalizableElement
				return false;
			}
			try
			{
				if ( Scenario != null )
				{
					// The XML copy does not carry runtime references, so the game object, missing
					// members, filename and water are set up again here.
					Scenario.SetZalteVan(ZalteVan);
					Scenario.InitializeNulls(PlayerManager);
					Scenario.Filename = filename;
					Terrain.RebuildWater(content, Scenario.WaterProperty);
					if ( String.IsNullOrEmpty(Scenario.DeckListFilename) )
					{
						CardManager.OpenDeck(null, Context);
					}
					else
					{
						// Decks for files under My Documents are looked up in the custom scenario
						// folder, otherwise in the standard one. For example, a custom file with
						// deck "x.deck" resolves to Path.Combine(CustomScenarioPath, "x.deck"). An
						// empty deck name opens the deck with null.
						string cardDeckName = Path.Combine(filename.Contains(AppPath.MyDocuments) ? AppPath.CustomScenarioPath : AppPath.ScenarioPath, Scenario.DeckListFilename);
						CardManager.OpenDeck(cardDeckName, Context);
					}
					if ( Scenario.StartCameraHere != null )
					{
						camera.SetCameraPositionAndRotation(Scenario.StartCameraHere);
					}

					// Each piece gets its decals set up from its player and unit names and a fresh
					// random seed, so markings can differ from one load to the next.
					foreach ( Piece piece in Context.PieceManager )
					{
						piece.PieceDecalWearer.RandomInitialize(Convert.ToString(piece.PlayerName), piece.UnitName, FluffyRandGen.Next(1000000), device);
					}

					// Piece quality is randomized only when the option is on and the scenario is
					// being played, not edited.
					if ( OptionManager.Instance.RandomQuality() && !openForEditor )
					{
						QualityManager.GameSetupRandomizeQuality();
					}
					// Runs a consistency check on the scenario once it is fully set up.
					Scenario.Validate(); // just checking if we are brain-dead
				}
				if ( Scenario != null )
				{
					PlayerManager[PlayerName.Germans].LoadOfficerMugshot(Scenario.GermanOfficerTextureName, device);
					PlayerManager[PlayerName.Russians].LoadOfficerMugshot(Scenario.RussianOfficerTextureName, device);
				}
			}
			catch ( SerializationException e )
			{
// ReSharper disable LocalizableElement
				MessageBox.Show(Properties.Resources.GameScene_OpenScenario_Invalidly_formatted_scenario_file___ + filename + " Exception: " + e.Message);
// ReSharper restore LocalizableElement
				return false;
			}

			if ( Scenario != null )
			{
				// HumanPrefer picks the human side, and NoPlayer falls back to Germans. For
				// example, with HumanPrefer set to Russians, Russians become human and every other
				// player becomes a computer.
				PlayerName humanPlayer = Scenario.HumanPrefer;
				if ( Scenario.HumanPrefer == PlayerName.NoPlayer )
				{
					humanPlayer = PlayerName.Germans;
				}
				foreach ( Player playerWalk in PlayerManager.PlayerList )
				{
					playerWalk.IsComputer = !(humanPlayer == playerWalk.Name);
				}
			}

			// The map directory is chosen the same way as the deck directory, but it is joined by
			// plain concatenation, so the map paths in AppPath must end with a separator.
			// ScenarioDoneLoadingHandler is raised only from this end task, which means only when
			// the scenario names a map.
			if ( !String.IsNullOrEmpty(Scenario.MapFilename) )
			{
				string mapDirectory = filename.Contains(AppPath.MyDocuments)
					? AppPath.CustomMapsPath
					: AppPath.StandardMapsPath;

				MapController.MapLongFilename = mapDirectory + Path.GetFileName(Scenario.MapFilename);
				// Handlers from earlier loads are dropped first, so only this scenario's
				// completion callback runs.
				MapController.ExtraEndTaskHandler = null;
				MapController.ExtraEndTaskHandler += () =>
					{
						ScenarioDoneLoadingHandler(Scenario, openForEditor, loadingGameDuringGame);
					};

				// The map opens as a long task under the state machine, which reports progress
				// through the controller and terrain loading subjects.
				GameSceneStateMachine.InvokeLongTask(MapController.OpenMapVoid,
					                                             Properties.Resources.GameScene_OpenScenario_Opening_Map___,
					                                             false,
					                                             Context,
					                                             new List<Subject> {MapController.MapControllerSubject, Terrain.LoadingSubject});
			}

			// Tag placement is left to the next Update.
			MapTagsDirty = true;
			// Intros are found by the scenario's folder and base name: "D:\s\pass.scenario" gives
			// "D:\s" and "pass".
			Scenario.LoadIntros(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(Path.GetFileName(filename)), device);
			
			// The tutor receives only the scenario's file name, not its full path.
			TutorManager.Initialize(Button4Manager, content, device, Context, Path.GetFileName(Scenario.Filename));

			return true;
		}

		/// <summary>
		/// Removes all text billboard managers and then adds one per tag, so calling this again
		/// does not duplicate tags. A null tag list leaves no tags.
		/// </summary>
		public void PlaceMapTags()
		{
			GameWorld.BillboardManagerManager.RemoveTextManagers();
			ContentManager contentManager = ZalteVan.Services.GetService(typeof(ContentManager)) as ContentManager;
			if ( Scenario.MapTagList != null )
			{
				Scenario.MapTagList.ForEach(
					delegate(MapTag tag)
					{
						ViewSpace.Billboards.BillboardManager manager = GameWorld.BillboardManagerManager.AddManagerForText(tag.Message, FontManager.StencilMedium, tag.Color, tag.Scale, contentManager);

						Vector3 pos = (WorldCoord)tag.MapPos;
						// A tag's height is the exact terrain height at its hex plus the tag's own
						// Height offset, so tags follow the ground.
						float height = HexMap.GetExactTerrainHeight((WorldCoord)tag.MapPos) + tag.Height;

						Vector3 newPos = new Vector3(pos.X, height, pos.Z);

						manager.AddBillboardByOptions(newPos);
					});
			}
		}

		// Editor methods

		public void SaveMap()
		{
// ReSharper disable LocalizableElement
			SaveFileDialog saveDialog = new SaveFileDialog
			{
				Title = Properties.Resources.GameScene_SaveMap_Save_Map_Data,
				InitialDirectory = AppPath.CustomMapsPath,
				Filter = Properties.Resources.GameScene_SaveMap_Map_files + " (*.hexmap)|*.hexmap",
// ReSharper restore LocalizableElement
				FilterIndex = 2,
				RestoreDirectory = true
			};

			// Returns without saving if the dialog is cancelled.
			if ( saveDialog.ShowDialog() != DialogResult.OK ) return;

			string filename = saveDialog.FileName;
			// Companion names come from the map name: "C:\m\hill.hexmap" gives "C:\m\hill.png" and
			// "C:\m\hill_height.bmp".
			string defaultGraphicTerrain = filename.Replace(".hexmap", ".png");
			string heightMapName = filename.Replace(".hexmap", "_height.bmp");

			// Removing CustomMapsPath stores names relative to that folder. Files saved anywhere
			// else keep their full paths.
			HexMap.SetNames(AppPath.CustomMapsPath, filename.Replace(AppPath.CustomMapsPath, ""), defaultGraphicTerrain.Replace(AppPath.CustomMapsPath, ""),
				heightMapName.Replace(AppPath.CustomMapsPath, ""));

			// Only billboards and scenery not tied to other objects are copied into the saved
			// data, along with the persistent decals.
			SaveMapData data = new SaveMapData(HexMap, GameWorld.BillboardManagerManager.MakeCopyWithOnlyUnassociatedItems(),
				GameWorld.SceneryManager.MakeCopyWithOnlyUnassociatedItems(), GameWorld.PersistentDecals);

			IFormatter formatter = new BinaryFormatter();

			using ( Stream file = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None) )
			{
				formatter.Serialize(file, data);
			}
			// The height map is written as its own file, after the binary map data.
			Terrain.SaveHeightMap(heightMapName);
		}

		internal void OpenMap()
		{
// ReSharper disable LocalizableElement
			OpenFileDialog openDialog = new OpenFileDialog
			{
				Title = Properties.Resources.GameScene_OpenMap_Open_Map_Data,
				InitialDirectory = AppPath.CustomMapsPath,
				Filter = Properties.Resources.GameScene_SaveMap_Map_files + " (*.hexmap)|*.hexmap",
// ReSharper restore LocalizableElement

				FilterIndex = 2,
				RestoreDirectory = true
			};
			string filePathAndName;
			if ( openDialog.ShowDialog() == DialogResult.OK )
			{
				filePathAndName = openDialog.FileName;
			}
			else
			{
				return;
			}

			// The whole game is cleared only after the user confirms a file.
			Clear();

			MapController.MapLongFilename = filePathAndName;
			// Clearing the end handler means opening a plain map never raises
			// ScenarioDoneLoadingHandler.
			MapController.ExtraEndTaskHandler = null;
			GameSceneStateMachine.InvokeLongTask(MapController.OpenMapVoid,
				                                             Properties.Resources.GameScene_OpenScenario_Opening_Map___,
				                                             false,
				                                             Context,
				                                             new List<Subject> {MapController.MapControllerSubject, Terrain.LoadingSubject});
		}

		internal void SaveGame()
		{
			// Passes a null filename; GameMemento.SaveGame then decides the target.
			SaveGame(null);
		}

		internal void SaveGame(string fullFilename)
		{
			GraphicsDeviceManager manager = ZalteVan.Services.GetService(typeof(GraphicsDeviceManager)) as GraphicsDeviceManager;

			bool succeeded = GameMemento.SaveGame(fullFilename, HexMap, Context, Scenario, PlayerManager, PieceManager, DeadPieceManager, GameWorld.BillboardManagerManager, CardManager, ArtilleryStrikes, Context.GameScene.ScenarioScriptManager, manager, GameObserverManager, GameWorld.PersistentDecals, ReplayManager.Instance);
			// Success or failure is reported only through IoSubject, not returned.
			IoSubject.Report(succeeded ? Properties.Resources.GameScene_SaveGame_Game_save_is_successful_: Properties.Resources.GameScene_SaveGame_Game_save_fails_);
		}

        public void Launch(string filename, string saveGame)
        {
            // Scenarios in the standard folder are sent as relative names. Other paths are sent
            // unchanged.
            if (filename.Contains(AppPath.ScenarioPath))
            {
                filename = filename.Replace(AppPath.ScenarioPath, "");
            }
            // Starts the network game with three strings: scenario name, current option string,
            // and save-game name, or UserInterface.NullString when there is none.
            UserInterface.StartNetworkGame(new[] { filename, OptionManager.Instance.GetOptionString(), saveGame ?? UserInterface.NullString });
        }

		internal bool OpenGameFromWithinGame()
		{
			GraphicsDeviceManager manager = ZalteVan.Services.GetService(typeof(GraphicsDeviceManager)) as GraphicsDeviceManager;

			MapController.ExtraEndTaskHandler = null;

			// Every managed object is replaced by ref, including world fields and
			// ReplayManager.Instance, so references held elsewhere to the old objects go stale.
			bool success = GameMemento.OpenGame(null, ref m_HexMap, ref m_Scenario, ref m_PlayerManager, ref m_PieceManager,
				ref m_DeadPieceManager, ref GameWorld.BillboardManagerManager, ref m_CardManager, ref m_ArtilleryStrikes, ref GameWorld.ActiveBillboardManager,
				ref m_Context, ref m_ScenarioScriptManager, manager, ref m_GameObserverManager, ref GameWorld.PersistentDecals, GameWorld.DecalManager,
				ref ReplayManager.Instance);

			if ( success && GameDoneLoadingHandler != null )
			{
				GameDoneLoadingHandler();
			}
			// Unlike the overload with a path, this one marks map tags for rebuild, and it does so
			// whether or not the load succeeded.
			MapTagsDirty = true;
			return success;
		}

		internal bool OpenGameFromWithinGame(string filePathAndName)
		{
			GraphicsDeviceManager manager = ZalteVan.Services.GetService(typeof(GraphicsDeviceManager)) as GraphicsDeviceManager;

			// The end handler is cleared so a previous scenario's completion callback cannot fire
			// during this load.
			MapController.ExtraEndTaskHandler = null;

			bool success = GameMemento.OpenGame(filePathAndName, ref m_HexMap, ref m_Scenario, ref m_PlayerManager, ref m_PieceManager,
				ref m_DeadPieceManager, ref GameWorld.BillboardManagerManager, ref m_CardManager, ref m_ArtilleryStrikes, ref GameWorld.ActiveBillboardManager,
				ref m_Context, ref m_ScenarioScriptManager, manager, ref m_GameObserverManager, ref GameWorld.PersistentDecals, GameWorld.DecalManager,
				ref ReplayManager.Instance);

			if ( success && GameDoneLoadingHandler != null )
			{
				GameDoneLoadingHandler();
			}

			return success;
		}

		internal void TakeGameState()
		{
			// The snapshot includes combat statistics, which the file save above does not pass.
			GameMemento memento = GameMemento.Save(new SaveGameData(HexMap, Context, PlayerManager, PieceManager, DeadPieceManager, GameWorld.BillboardManagerManager, Scenario, CardManager,
				ArtilleryStrikes, GameObserverManager, GameWorld.PersistentDecals, ReplayManager.Instance, CombatStats.Instance));
			// The caretaker is replaced only when Save returns a memento, so a failed snapshot
			// keeps the previous one.
			if ( memento != null )
			{
				GameCaretaker = new GameCaretaker(memento);
			}
		}

		internal bool RestoreGameState()
		{
			// Needs an earlier successful TakeGameState. Returns false when the restored object is
			// not SaveGameData, and otherwise returns the result of Restore, which replaces the
			// scene fields and singletons by ref.
			SaveGameData data = GameCaretaker.Memento.Restore() as SaveGameData;

			return data != null && data.Restore(ZalteVan, ref m_Context, ref m_HexMap, ref m_PlayerManager, ref m_PieceManager, ref m_DeadPieceManager,
				ref GameWorld.BillboardManagerManager, ref m_Scenario, ref m_CardManager, ref m_ArtilleryStrikes, ref m_GameObserverManager, ref GameWorld.PersistentDecals, GameWorld.DecalManager,
				ref ReplayManager.Instance, ref CombatStats.Instance);
		}
	}
}
