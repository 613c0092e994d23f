/*
 * Builds and holds the scene-wide rendering managers for one game scene: sky box, billboards,
 * scenery and instanced tree models, particle emitters, ribbons, bloom, map tiles, decals and
 * message boxes. The constructor creates the objects and registers the instanced scenery model
 * paths, handing the content manager to each of those registrations. LoadContent must run
 * afterwards, once the graphics device is ready, to initialize the rest and load what each manager
 * needs. Other code reaches the managers through the public fields. Creation order matters because
 * some objects are built from others: ActiveBillboardManager takes BillboardManagerManager, and
 * SceneEmitterRefresh takes EmitterManager.
 */
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.GUI;
using ZalteVan.ViewSpace.Particles;
using ZalteVan.ViewSpace.Scenery;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.ViewSpace.Skyboxes;
using ZalteVan.ViewSpace.Trees;
using ZalteVan.DORVADEX._3DConstruction;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ViewSpace.Bloom;
using Microsoft.Xna.Framework;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.ModelSpace.ContextSpace;

namespace ZalteVan.Controllers.GameScene
{
    public class GameWorld
    {
        // --------------------------------------------------------------------------------------------
        // Members
        //
        public readonly     SkyBox                  SkyBox;
        /// <summary>
        /// Created after the scenery and tree managers because SceneEmitterRefresh is built from
        /// it; EmitterLibrary.Initialize also receives it in LoadContent.
        /// </summary>
        public readonly     EmitterManager          EmitterManager;
        /// <summary>
        /// Not readonly, unlike most fields here, so it can be reassigned after construction;
        /// ActiveBillboardManager is created from the instance held at construction time.
        /// </summary>
        public              BillboardManagerManager BillboardManagerManager;
        /// <summary>
        /// Also assignable after construction; LoadContent loads its content right after
        /// BillboardManagerManager's.
        /// </summary>
        public              ActiveBillboardManager  ActiveBillboardManager;
        public readonly     SceneryManager          SceneryManager;
        public readonly     InstancedSceneryManagerManager      InstancedSceneryManagerManager;
        public readonly     RibbonManager           RibbonManager;
        public readonly     SceneEmitterRefresh     SceneEmitterRefresh;
        /// <summary>
        /// Starts hidden because the constructor sets Visible to false, and it stays hidden until
        /// other code sets Visible to true.
        /// </summary>
        public readonly        BloomComponent          Bloom;
        public readonly     MapTileManager          MapTileManager;
        public readonly     TreeManager             TreeManager;
        public readonly     DecalManager            DecalManager;
        /// <summary>
        /// Assignable after construction; unlike the other decal managers it gets no LoadContent
        /// call here.
        /// </summary>
        public              PersistentDecals        PersistentDecals;
        /// <summary>
        /// Loaded in LoadContent before it is handed to PieceDecalWearer.Restore.
        /// </summary>
        public readonly       PieceDecalManager       PieceDecalManager;
        public readonly     MsgBoxDrawer            MsgBoxDrawer;

        // --------------------------------------------------------------------------------------------
        // constructor
        //
        public GameWorld( ZalteVan.Application.ZalteVan zalteVan, Terrain terrain, GameScene gameScene, ContentManager content, GraphicsDevice device, Context context, HexMapMeasure measure )
        {
            // Only created here; SkyBox.Initialize runs later in LoadContent.
            this.SkyBox                    = new SkyBox( zalteVan );
            this.BillboardManagerManager   = new BillboardManagerManager( zalteVan );
            this.ActiveBillboardManager    = new ActiveBillboardManager( this.BillboardManagerManager );
            // Scenery is tied to the context's piece manager, so the context must already hold one
            // when the world is built.
            this.SceneryManager            = new SceneryManager( zalteVan, context.PieceManager );
            this.InstancedSceneryManagerManager  = new InstancedSceneryManagerManager();

            // Registers each instanced scenery model by content path, in a fixed order, passing
            // the content manager and game each time. Some calls pass a trailing value of 0.0f,
            // and the others leave it out and take Add's default.
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\GroundCover_Pine01_NoCull_Resize", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\GroundCover_Pine02_NoCull_Resize", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\GroundCover_Pine03_NoCull_Resize", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\GroundCover_Pine04_NoCull_Resize", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\GroundCover_Pine05_NoCull_Resize", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\HvWoods_pine01bare_Resize_NoCull", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\HvWoods_pine01dead_Resize_NoCull", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\HvWoods_pine01var_Resize_NoCull", content, zalteVan );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\HvWoods_pine01_Resize_NoCull", content, zalteVan );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\HvWoods_pine02bare_Resize_NoCull", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\HvWoods_pine02dead_Resize_NoCull", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\HvWoods_pine02var_Resize_NoCull", content, zalteVan );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\HvWoods_pine02_Resize_NoCull", content, zalteVan );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\LtWoods_Birch01_Resize_NoCull", content, zalteVan );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\LtWoods_Birch02_Resize_NoCull", content, zalteVan );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\LtWoods_Birch03_Resize_NoCull", content, zalteVan );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\LtWoods_Birch04deadLeaves_Resize_NoCull", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\LtWoods_Birch04dead_Resize_NoCull", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\LtWoods_Birch04fallenLeaves_Resize_NoCull", content, zalteVan );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\LtWoods_Birch04fallen_Resize_NoCull", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\LtWoods_Birch04stumpsLeaves_Resize_NoCull", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\LtWoods_Birch04stumps_Resize_NoCull", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\GroundCover_Birch01Ferns_NoCull_Resize", content, zalteVan, 0.0f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\GroundCover_Birch02Undergrowth_NoCull_Resize", content, zalteVan, 0.0f );
            // The two swamp models pass 0.049087387f as the trailing value instead of 0.0f or the
            // default.
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\Swamp_Swamp01_Resize_NoCull", content, zalteVan, 0.049087387f );
            this.InstancedSceneryManagerManager.Add( @"Models\SceneryModels\Trees\Swamp_Swamp02_Resize_NoCull", content, zalteVan, 0.049087387f );

            this.TreeManager               = new TreeManager( zalteVan );
            // Needs the graphics device, and must exist before SceneEmitterRefresh below, which is
            // built from it together with the context and hex measure.
            this.EmitterManager            = new EmitterManager( zalteVan, device );

            this.SceneEmitterRefresh       = new SceneEmitterRefresh( context, this.EmitterManager, measure );
            // Ribbons are built on the terrain passed in.
            this.RibbonManager             = new RibbonManager( terrain );
            this.Bloom                     = new BloomComponent( zalteVan );
            this.Bloom.Visible             = false;
            // These four are created without arguments; MapTileManager and the two decal managers
            // get their content later in LoadContent.
            this.MapTileManager            = new MapTileManager();
            this.DecalManager              = new DecalManager();
            this.PieceDecalManager         = new PieceDecalManager();
            this.PersistentDecals          = new PersistentDecals();
            this.MsgBoxDrawer              = new MsgBoxDrawer();
        }

        // --------------------------------------------------------------------------------------------
        // LoadContent
        //
        public void LoadContent( ContentManager content, HexMapMeasure measure, Microsoft.Xna.Framework.Game zalteVan, GraphicsDevice device )
        {
          // Load order: sky box and both billboard managers first, then the emitter library and
          // bloom, map tiles, decals, the decal restore step, and finally the message-box drawers.
          this.SkyBox.Initialize();
          this.BillboardManagerManager.LoadContent( content );
          this.ActiveBillboardManager.LoadContent( content );

          // Static setup that hands this world's emitter manager and the hex measure to
          // EmitterLibrary, so it depends on the constructor having run.
          EmitterLibrary.Initialize( this.EmitterManager, measure );
          this.Bloom.LoadContent( zalteVan, device );

          // The ModelManager is looked up from the game's services; the as-cast gives null if no
          // service of that type is registered, and that null is passed on to MapTileManager.
          var   service       = ( zalteVan.Services.GetService( typeof( ModelManager ) ) as ModelManager );
          this.MapTileManager.LoadContent( content, service );
          
          this.DecalManager.LoadContent( content, device );
          this.PieceDecalManager.LoadContent( content, device );

          // Runs after PieceDecalManager has loaded its content, so Restore works with a loaded
          // manager.
          PieceDecalWearer.Restore( this.PieceDecalManager );

          // The message-box drawers load last, through their Instance members.
          MsgBoxDrawer.Instance.LoadContent( content );
          SimpleMsgBoxDrawer.Instance.LoadContent( content );
        }


    }
}
