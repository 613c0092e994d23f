/*
 * Keeps the game map's height grid and turns it into a drawable landscape. Heights come from the
 * red channel of a height-map image (or a flat grid) and go into HeightData. RefreshTerrainMesh
 * turns that grid into one serpentine triangle strip, smooths its normals and cuts it into 16-cell
 * SubGrids that Draw culls against the camera frustum. Water is one quad drawn from refraction and
 * reflection targets that must be rendered first in the same frame. Update and
 * FindMapWorldCoordAtScreenPos find the ground under the mouse with a clipped ray, a linear march
 * and a bisection. BuildFowTexture paints per-hex shading from line-of-sight results into CPU
 * colour arrays and uploads them. Initialize must run before LoadContent, because LoadContent
 * builds Outland pieces from HeightData and loads atlas files through Device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZalteVan.Application;
using ZalteVan.Application.OptionsForms;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.GameOptions;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Lighting;
using ZalteVan.ViewSpace.Skyboxes;
using Lib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Point = Microsoft.Xna.Framework.Point;
using ZalteVan.Properties;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace ZalteVan.ModelSpace.Map.TerrainStuff
{
    /// <summary>
    /// Shared state: HeightData is the single height source, HeightMapWidth and HeightMapHeight
    /// mirror its two dimensions, and every texture the ground shader samples reaches it only
    /// through SetTerrainGroundEffectParameters.
    /// </summary>
    public class Terrain
    {
        /// <summary>
        /// Raised by both height-map dimension setters. LoadHeightData sets the width first and
        /// then the height, so subscribers run twice per load, and on the first call they see the
        /// new width with the old height.
        /// </summary>
        public delegate void TerrainChanging();

        public const int MaxShadowCircles = 100;
        GraphicsDevice Device;
        IHexMap HexMap;
        private readonly ZalteVan.Application.ZalteVan Game;
        private readonly GameScene GameScene;

        BasicEffect BasicEffect;
        Effect TerrainGroundEffect;
        Effect WaterEffect;

        Texture2D DetailMap;
        string TextureFilename;
        Texture2D DetailTextureAtlas, DetailTextureAtlasNorm, DetailTextureAtlasSpec;
        Texture2D HexTexture;
        Texture2D[] HillTextures;
        readonly List<Outland> OutlandList = new List<Outland>();
        Texture2D OutlandTexture;
        Texture2D[] PaperTextures;
        /// <summary>
        /// These start at 512 but the constructor overwrites them with the option's overlay texture
        /// size. The readonly modifier allows that only inside the constructor, so the FoW size is
        /// fixed for the life of this object.
        /// </summary>
        private readonly int FowTextureWidth = 512;
        private readonly int FowTextureHeight = 512;
        Texture2D FowTexture;
        /// <summary>
        /// CPU copy of the FoW texture, laid out row by row with FowTextureWidth texels per row.
        /// BuildFowTexture rewrites the whole array and then uploads it in a single SetData call.
        /// </summary>
        Color[] FowTextureData;
        Texture2D m_OverlayTexture;

        /// <summary>
        /// The setter pushes all ground-shader parameters again, so a new overlay reaches the
        /// xTexture sampler at once when no paper map is active.
        /// </summary>
        public Texture2D OverlayTexture
        {
            get => m_OverlayTexture;
            set
            {
                this.m_OverlayTexture = value;
                this.SetTerrainGroundEffectParameters();
            }
        }

        /// <summary>
        /// Bump map for the ground shader. InitializeTextureMaps sets it to null and then loads the
        /// built-in "Maps//HeightSlope_n" whenever a ContentManager service exists.
        /// </summary>
        Texture2D HeightSlopeNormal;

        Texture2D PerfectTexture;
        Color[] PerfectTextureData;
        /// <summary>
        /// The perfect texture uses the FoW dimensions so that BuildFowTexture and the hex painters
        /// can use one index formula for both colour arrays.
        /// </summary>
        int PerfectTextureWidth
        {
            get { return FowTextureWidth; }
        }

        int PerfectTextureHeight
        {
            get { return FowTextureHeight; }
        }
        /// <summary>
        /// Read once from the light manager when the object is built. The two methods below read
        /// the light manager's current TerrainAmbience into this field again.
        /// </summary>
        float TerrainAmbient = LightManager.Instance.LightData.TerrainAmbience;
        public void SetRegularAmbience()
        {
            TerrainAmbient = LightManager.Instance.LightData.TerrainAmbience;
        }
        public void SetHighAmbience()
        {
            TerrainAmbient = LightManager.Instance.LightData.TerrainAmbience;
        }

        VertexDeclaration TerrainVertexDeclaration;
        VertexBuffer TerrainVertexBuffer;
        IndexBuffer TerrainIndexBuffer;
        public Texture2D HeightMap { get; private set; }

        /// <summary>
        /// Indexed [x, z], with x below HeightMapWidth and z below HeightMapHeight. The sample at
        /// [x, z] sits at world position (x, height, -z), so world Z runs negative. Loaded values
        /// are red-channel bytes times HeightScale, which gives 0 to 7.65.
        /// </summary>
        public float[,] HeightData { get; protected set; }

        public event TerrainChanging TerrainHeightSizeChangingHandler;

        int m_HeightMapWidth;
        int m_HeightMapHeight;
        public int HeightMapWidth
        {
            get { return m_HeightMapWidth; }
            private set
            {
                m_HeightMapWidth = value;
                TerrainHeightSizeChangingHandler?.Invoke();
            }
        }

        public int HeightMapHeight
        {
            get { return m_HeightMapHeight; }
            private set
            {
                m_HeightMapHeight = value;
                TerrainHeightSizeChangingHandler?.Invoke();
            }
        }

        /// <summary>
        /// Takes the smaller of 256 divided by each dimension. A 512×256 grid gives min(0.5, 1) =
        /// 0.5, and a 128×128 grid gives 2.
        /// </summary>
        public float HexToMapStretchFactor
        {
            get
            {
                return Math.Min(256f / HeightMapWidth, 256f / HeightMapHeight);
            }
        }

        /// <summary>
        /// Divides each dimension by the larger one, so the longer side is 1. A 512×256 grid gives
        /// (1, 0.5).
        /// </summary>
        public Vector2 TerrainAspectRatio
        {
            get
            {
                return new Vector2(HeightMapWidth / (float)Math.Max(HeightMapWidth, HeightMapHeight), HeightMapHeight / (float)Math.Max(HeightMapWidth, HeightMapHeight));
            }
        }

        /// <summary>
        /// Returns false with default coordinates when no hex map has been handed over yet (before
        /// Initialize). Otherwise the answer and the limits come from the hex map.
        /// </summary>
        public bool GetMapLimitsInWorldCoord(out WorldCoord bottomLeft, out WorldCoord upperRight)
        {
            if (this.HexMap == null)
            {
                bottomLeft = new WorldCoord();
                upperRight = new WorldCoord();
                return false;
            }
            return HexMap.GetMapLimitsInWorldCoord(out bottomLeft, out upperRight);
        }


        /// <summary>
        /// Its Height sets the water quad's level, both water clip planes and the clamps used by
        /// picking and by the "OrWater" height lookups.
        /// </summary>
        protected WaterProperty WaterProperty = new WaterProperty();
        protected Texture2D WaterBumpMap;

        /// <summary>
        /// Created in LoadContent at the back-buffer size of that moment. Each frame
        /// DrawRefractionMap and DrawReflectionMap resolve them into RefractionMap and
        /// ReflectionMap.
        /// </summary>
        RenderTarget2D RefractionRenderTarget;
        Texture2D RefractionMap;
        /// <summary>
        /// Built by DrawReflectionMap and read again by DrawWater, so the reflection pass has to
        /// run earlier in the same frame.
        /// </summary>
        Matrix ReflectionViewMatrix;
        RenderTarget2D ReflectionRenderTarget;
        Texture2D ReflectionMap;

        VertexBuffer WaterVertexBuffer;
        VertexDeclaration WaterVertexDeclaration;
        /// <summary>
        /// Set during CreateTerrainVertices. With the comparisons used there, BottomLeft ends as
        /// (xCount-1, 0, -(zCount-1)) and UpperRight stays at the origin.
        /// </summary>
        public Vector3 BottomLeft;
        public Vector3 UpperRight;

        /// <summary>
        /// Tiles of up to 17×17 samples that share their edge rows. Draw uses each one's bounding
        /// box for frustum culling.
        /// </summary>
        SubGrid[,] SubGrids;

        /// <summary>
        /// Kept between Update calls so the scroll-wheel change can be worked out as a difference
        /// between two frames.
        /// </summary>
        MouseState LastMouseState;

        public WorldCoord PointerWorldPos { get; set; }
        public MapCoord PointerMapCoord { get; set; }
        public Directions PointerNearestEdge { get; set; }
        public MapCoord PointerPreviousMapCoord { get; set; }
        public WorldCoord PointerCenterOffset { get; set; }


        /// <summary>
        /// Changed by the mouse wheel only while the right button is held. Each wheel unit adds
        /// 1/2000.
        /// </summary>
        float Experimentor = 0.4f;
        public List<Vector3> RoadCoordList { get; set; }
        public List<Vector3> PavedRoadCoordList { get; set; }

        /// <summary>
        /// Built in the constructor with a back reference, so its DrawShadows can ask this terrain
        /// for ground heights. Its device resources are created at the end of Initialize.
        /// </summary>
        public readonly ShadowCaster Shadow;

        #region Constructor
        /// <summary>
        /// Constructs the ShadowCaster and sizes the FoW arrays before any device work. Initialize
        /// supplies the device and maps afterwards.
        /// </summary>
        public Terrain(ZalteVan.Application.ZalteVan game, GameScene gameScene, GraphicsDeviceManager graphics)
        {
            Shadow = new ShadowCaster(this);
            Game = game;
            GameScene = gameScene;
            // Asks for the first of four depth-stencil formats that the default adapter supports.
            // The stencil bits are what ShadowCaster.PreDraw relies on. If none of the four
            // matches, SelectStencilMode throws and construction fails.
            graphics.PreferredDepthStencilFormat = ShadowCaster.SelectStencilMode();
            FowTextureWidth = OptionManager.Instance.OverlayTextureSize;
            FowTextureHeight = OptionManager.Instance.OverlayTextureSize;

            // Connects the options screen's hex-texture change to a reload of HexTexture, and the
            // scene's loading-done notice to an empty handler.
            OptionsWpfControl.HexTextureChangingHandler += OptionsWpfControl_HexTextureChangingHandler;
            GameScene.GameDoneLoadingHandler += GameScene_GameDoneLoadingHandler;
        }

        private void GameScene_GameDoneLoadingHandler()
        {
        }

        /// <summary>
        /// Loads the hex texture that the current options name and pushes it to the shader. Before
        /// LoadContent has loaded the effect, the parameter push returns early.
        /// </summary>
        private void OptionsWpfControl_HexTextureChangingHandler()
        {
            if (Game.Services.GetService(typeof(ContentManager)) is ContentManager cm)
            {
                HexTexture = cm.Load<Texture2D>(this.HexTextureName());
            }

            SetTerrainGroundEffectParameters();
        }
        #endregion Constructor

        #region Initialize
        /// <summary>
        /// The order matters here. Device has to be set before the height map and texture files are
        /// loaded, because Texture.FromFile uses it, and the height map has to be ready before
        /// LoadContent builds Outland pieces from HeightData.
        /// </summary>
        public void Initialize(GraphicsDevice device, IHexMap hexMap, string heightMapFilename, string textureFilename)
        {
            HexMap = hexMap;
            Device = device;
            BasicEffect = new BasicEffect(Device, null);

            InitializeDefaultHeightMap(heightMapFilename);

            InitializeTextureMaps(textureFilename);

            // A new texture is read back into the CPU array so the array starts with the same
            // contents and length as the GPU texture it later overwrites.
            FowTexture = new Texture2D(Device, FowTextureWidth, FowTextureHeight);
            FowTextureData = new Color[FowTextureWidth*FowTextureHeight];
            FowTexture.GetData(FowTextureData);

            PerfectTexture = new Texture2D(Device, PerfectTextureWidth, PerfectTextureHeight);
            PerfectTextureData = new Color[PerfectTextureWidth * PerfectTextureHeight];
            PerfectTexture.GetData(PerfectTextureData);

            // Creates the shadow caster's effect on the same device.
            Shadow.Initialize(Device);
        }

        /// <summary>
        /// Resets to a blank map while the effect and device stay alive. Paper samplers are
        /// detached from the effect before the paper textures are disposed. When paper is active,
        /// TerrainGroundEffect is used without a null check, so LoadContent must have run first.
        /// </summary>
        public void Clear()
        {
            ContentManager content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;

            if (UsingPaperMap())
            {
                if (this.UsingGiantPaper)
                {
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant0"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant1"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant2"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant3"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant4"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant5"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant6"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant7"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant8"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant9"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant10"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant11"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant12"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant13"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant14"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaperSamplerGiant15"].SetValue((Texture)null);
                }
                else
                {
                    this.TerrainGroundEffect.Parameters["xPaper0"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaper1"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaper2"].SetValue((Texture)null);
                    this.TerrainGroundEffect.Parameters["xPaper3"].SetValue((Texture)null);
                }
            }

            // In giant mode this returns without disposing, and the sixteen 2048² textures stay in
            // PaperTextures.
            DisposeOfPaperTextures();


            // The empty file name is passed down. If loading it fails, the catch in
            // InitializeHeightMap loads the built-in "Maps//heightmap" and the mesh is rebuilt
            // from it.
            this.InitializeDefaultHeightMap("");
            if (content != null)
            {
                // Assigning through the property pushes the blank overlay to the shader at the
                // same moment.
                OverlayTexture = content.Load<Texture2D>(this.BlankMapName());
                HeightSlopeNormal = content.Load<Texture2D>("Maps//HeightSlope_n");
                DetailMap = content.Load<Texture2D>("Textures//DetailMap");
            }
            this.RoadCoordList = null;
            this.PavedRoadCoordList = null;
        }

        /// <summary>
        /// Static, so every Terrain reports giant-paper loading progress to the same subject.
        /// </summary>
        public static Subject LoadingSubject = new Subject();

        /// <summary>
        /// Needs Device and HeightData from Initialize. Each call appends eight more Outland
        /// entries to OutlandList, because the list is never cleared here.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            TerrainGroundEffect = content.Load<Effect>("Effects\\TerrainGround");
            WaterEffect = content.Load<Effect>("Effects\\WaterAndSky");
            WaterBumpMap = content.Load<Texture2D>("Textures\\Water\\BumpyWater");

            DetailMap = content.Load<Texture2D>("Textures//DetailMap");
            HexTexture = content.Load<Texture2D>(HexTextureName());
            // The three atlas files are read straight from disk through the device, not through
            // the content pipeline. A missing file makes this method throw.
            DetailTextureAtlas = (Texture2D)Texture.FromFile(Device, "Data\\MapTextures\\DetailAtlas.dds");
            DetailTextureAtlasNorm = (Texture2D)Texture.FromFile(Device, "Data\\MapTextures\\DetailAtlas_norm.dds");
            DetailTextureAtlasSpec = (Texture2D)Texture.FromFile(Device, "Data\\MapTextures\\DetailAtlas_spec.dds");

            PresentationParameters pp = Device.PresentationParameters;
            // Both water targets copy the back buffer's size, multisampling and the display
            // format, with one mip level. DrawRefractionMap swaps in a matching depth buffer when
            // the current one differs.
            RefractionRenderTarget = new RenderTarget2D(Device,
                                                        pp.BackBufferWidth,
                                                        pp.BackBufferHeight,
                                                        1,
                                                        Device.DisplayMode.Format,
                                                        pp.MultiSampleType,
                                                        pp.MultiSampleQuality);
            ReflectionRenderTarget = new RenderTarget2D(Device,
                                                        pp.BackBufferWidth,
                                                        pp.BackBufferHeight,
                                                        1,
                                                        Device.DisplayMode.Format,
                                                        pp.MultiSampleType,
                                                        pp.MultiSampleQuality);

            // Four hill textures in a fixed order. Entries 0 to 3 are bound to xHill1 to xHill4 in
            // SetTerrainGroundEffectParameters.
            HillTextures = new Texture2D[4];
            if (OptionManager.Instance.BrownHeightTextures())
            {
                HillTextures[0] = content.Load<Texture2D>("Textures/Map/ExagHill1");
                HillTextures[1] = content.Load<Texture2D>("Textures/Map/ExagHill2");
                HillTextures[2] = content.Load<Texture2D>("Textures/Map/ExagHill3");
                HillTextures[3] = content.Load<Texture2D>("Textures/Map/ExagHill4");
            }
            else
            {
                HillTextures[0] = content.Load<Texture2D>("Textures/Map/Hill1");
                HillTextures[1] = content.Load<Texture2D>("Textures/Map/Hill2");
                HillTextures[2] = content.Load<Texture2D>("Textures/Map/Hill3");
                HillTextures[3] = content.Load<Texture2D>("Textures/Map/Hill4");
            }

            OutlandTexture = content.Load<Texture2D>("Textures/Map/Outland");
            for (int i = 0; i < 8; i++)
            {
                OutlandList.Add(new Outland(i, Device, OutlandTexture, HeightData.GetLength(0), HeightData.GetLength(1), HeightData));
            }
        }

        /// <summary>
        /// The overlay comes from the given file or else the blank map. The detail map comes from
        /// "&lt;name&gt;_detail.jpg" or else the default. The bump map is set to the built-in one.
        /// With a non-empty name and the board-game option on, paper textures are then loaded. An
        /// empty name leaves PaperTextures as it was.
        /// </summary>
        public void InitializeTextureMaps(string filename)
        {
            TextureFilename = filename;
            ContentManager content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;
            HeightSlopeNormal = null;

            LoadOverlayTextureFromFile(content, filename);
            TryToLoadDetailMapFromFile(content, filename);
            // HeightSlopeNormal was just set to null, so when a ContentManager service exists the
            // built-in bump map is loaded here.
            if (content != null && HeightSlopeNormal == null)
            {
                HeightSlopeNormal = content.Load<Texture2D>("Maps//HeightSlope_n");
            }

            if (!string.IsNullOrEmpty(filename))
            {
                if (OptionManager.Instance.UseBoardgameStyleMaps())
                {
                    // Giant mode means 16 textures of 2048×2048, each built from a raw
                    // "<name>_Paper_Giantd-<n>.byt" file holding RGB triples.
                    if (this.UsingGiantPaper)
                    {
                        if (this.PaperTextures == null)
                        {
                            // The array is allocated only when null, so the textures kept by
                            // DisposeOfPaperTextures in giant mode are reused and refilled.
                            this.PaperTextures = new Texture2D[16];
                        }
                        // One read holds 384·1024 bytes = 131072 RGB pixels, which is 2048 pixels
                        // × 64 rows. The Color array has 2·384·1024/6 = 131072 entries, one per
                        // pixel.
                        byte[] buffer = new byte[384*1024];
                        Color[] data = new Color[2*384*1024 / 6];
                        LoadingSubject.Report("Load Giant Board-Game-Style Maps...");

                        //clear textures
                        for (int k = 0; k < 16; k++)
                        {
                            // XNA refuses SetData on a texture that is still bound to the device,
                            // so all 16 sampler slots are emptied before filling.
                            this.Device.Textures[k] = null;
                        }
                        //load paper2048
                        for (int tex = 0; tex < 16; tex++)
                        {
                            // Strips ".png" from the map name, so "Maps/A.png" with n = 3 gives
                            // "Maps/A_Paper_Giantd-3.byt".
                            string paperFile = string.Format("{0}_Paper_Giantd-{1}.byt", filename.Replace(".png", ""), tex);
                            if (File.Exists(paperFile))
                            {
                                // The progress text counts textures from 0 to 15.
                                LoadingSubject.Report(string.Format("{0}/15...", tex));
                                if (this.PaperTextures != null)
                                {
                                    if (this.PaperTextures[tex] == null)
                                    {
                                        this.PaperTextures[tex] = new Texture2D(this.Device, 2048, 2048);
                                    }
                                    int x = 0, y = 0;
                                    using (FileStream fileStream = new FileStream(paperFile, FileMode.Open))
                                    {
                                        // 32 strips of 64 rows cover the 2048 rows of one texture
                                        // (32 × 64 = 2048), and y moves down 64 rows after each
                                        // strip.
                                        for (int i = 0; i < 32; i++)
                                        {
                                            fileStream.Read(buffer, 0, 384*1024);
                                            int j = 0;
                                            int xx = 0;
                                            // Each pass turns three consecutive bytes into one
                                            // pixel's R, G and B. The alpha of each entry is not
                                            // set here.
                                            while (j < 384 * 1024)
                                            {
                                                data[xx].R = buffer[j];
                                                data[xx].G = buffer[j + 1];
                                                data[xx].B = buffer[j + 2];
                                                j += 3;
                                                xx++;
                                            }

                                            // Writes one 2048×64 strip with NoOverwrite, starting
                                            // at column x = 0 and the current row y.
                                            this.PaperTextures[tex].SetData(0, new Rectangle?(new Rectangle(x, y, 2048, 64)), data, 0, 2*384*1024/6, SetDataOptions.NoOverwrite);
                                            y += 64;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A missing file sets the array to null, which switches paper mode
                                // off through UsingPaperMap. The null check above then makes every
                                // later file in this loop skip loading.
                                this.PaperTextures = null;
                            }
                        }
                    }

                    if (!this.UsingGiantPaper)
                    {
                        // Regular mode builds a fresh four-entry array on every call and fills it
                        // from "<name>_Paper0.png" to "<name>_Paper3.png".
                        PaperTextures = new Texture2D[4];
                        for (int i = 0; i < 4; i++)
                        {
                            string paperFile = string.Format("{0}_Paper{1}.png", filename.Replace(".png", ""), i);
                            if (File.Exists(paperFile))
                            {
                                try
                                {
                                    if (PaperTextures != null)
                                    {
                                        PaperTextures[i] = Texture2D.FromFile(Device, paperFile);
                                    }
                                }
                                catch
                                {
                                    // Any failure while loading one image shows the message, sets
                                    // the board-game option to "No" and sets the array to null.
                                    // The remaining iterations then load nothing.
                                    MessageBox.Show(
                                        Resources
                                            .Terrain_InitializeTextureMaps_Your_computer_does_not_have_enough_memory_to_load_the_regular_size_boardgame_style_maps___Switching_to_normal_game_graphics_);
                                    OptionManager.Instance.Set(OptionManager.PrefTypes.BoardgameStyleMaps,
                                        Resources.OptionManager_InitOptions_No);
                                    PaperTextures = null;
                                }
                            }
                            else
                            {
                                // One missing regular paper image also turns paper mode off.
                                PaperTextures = null;
                            }
                        }
                    }
                }
                else
                {
                    PaperTextures = null;
                }
            }
        }

        /// <summary>
        /// Regular paper textures are disposed and dropped. Giant ones are kept, so a later giant
        /// load can write into the same 2048² textures without allocating them again.
        /// </summary>
        private void DisposeOfPaperTextures()
        {
            if (this.UsingGiantPaper)
            {
                return;
            }

            if (PaperTextures != null)
            {
                for (var i = 0; i < PaperTextures.Length; i++)
                {
                    PaperTextures[i]?.Dispose();
                }
                PaperTextures = null;
            }
        }

        /// <summary>
        /// Showing hexes wins over showing dots. With neither option set, the plain "HexNothing"
        /// texture is used.
        /// </summary>
        protected virtual string HexTextureName()
        {
            if (OptionManager.Instance.ShowHexes())
            {
                return @"Textures\HexTexture";
            }
            else if (OptionManager.Instance.ShowDots())
            {
                return @"Textures\HexDots";
            }
            else
            {
                return @"Textures\HexNothing";
            }
        }

        /// <summary>
        /// Virtual, so a subclass can name a different content asset for the blank overlay.
        /// </summary>
        protected virtual string BlankMapName()
        {
            return @"Maps\OverlayMap";
        }
        /// <summary>
        /// A non-null PaperTextures is the only sign that paper mode is on. The loaders set it to
        /// null on any missing or failed file.
        /// </summary>
        public bool UsingPaperMap()
        {
            return PaperTextures != null;
        }

        /// <summary>
        /// Reads the option on every access, so toggling it between loading and clearing changes
        /// which sampler names and which disposal path are used.
        /// </summary>
        protected bool UsingGiantPaper => OptionManager.Instance.UseGiantBoardgameStyleMaps();
        /// <summary>
        /// Chooses the shader technique. Paper mode picks the giant or regular paper technique, and
        /// only the regular one has a pixel-shader-2 variant. Without paper, pixel shader 2 takes
        /// priority over the simple-shader option.
        /// </summary>
        protected virtual string TerrainTechnique()
        {
            if (UsingPaperMap())
            {
                if (UsingGiantPaper)
                {
                    return "PaperGiantTechnique";
                }
                else
                {
                    return GodMode.PixelShader2 ? "PaperTechniqueForPs2" : "PaperTechnique";
                }
            }
            else
            {
                if (GodMode.PixelShader2)
                {
                    return "BumpMappingDiffuseAtlas_Legacy";
                }
                else if (OptionManager.Instance.UseSimpleShader())
                {
                    return "BumpMappingDiffuseAtlas_Simpler";
                }
                else
                {
                    return "BumpMappingDiffuseAtlas";
                }
            }
        }

        protected virtual string WaterTechnique()
        {
            return GodMode.PixelShader2 ? "Water_Legacy" : "Water";
        }

        /// <summary>
        /// Virtual hook so a subclass can supply its own default height map. The base version just
        /// loads the named file.
        /// </summary>
        protected virtual void InitializeDefaultHeightMap(string filename)
        {
            InitializeHeightMap(filename);
        }

        /// <summary>
        /// Disposes only a texture that is still alive and then clears the caller's field. The
        /// Disposable* fields hold only textures made by Texture.FromFile, never ContentManager
        /// assets, because the content manager owns those.
        /// </summary>
        private void Dispose(ref Texture2D tex)
        {
            if (tex != null && !tex.IsDisposed)
            {
                tex.Dispose();
            }

            tex = null;

        }

        Texture2D DisposableHeightMap;

        /// <summary>
        /// A height map loaded earlier from a file is disposed before the new load. If the file
        /// fails, the built-in asset is used and DisposableHeightMap stays null so that asset is
        /// never disposed here. The grid and the mesh are then rebuilt from whatever HeightMap
        /// holds.
        /// </summary>
        public void InitializeHeightMap(string heightMapFilename)
        {
            Dispose(ref DisposableHeightMap);
            try
            {
                HeightMap = (Texture2D)Texture.FromFile(Device, heightMapFilename);
                DisposableHeightMap = HeightMap;
            }
            catch (Exception)
            {
                ContentManager content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;
                if (content != null)
                {
                    HeightMap = content.Load<Texture2D>("Maps//heightmap");
                }
            }

            LoadHeightData(HeightMap);
            RefreshTerrainMesh();

        }
        /// <summary>
        /// Builds a flat grid of the given size at height 1.5 and rebuilds the mesh. No image is
        /// involved.
        /// </summary>
        public void InitializeHeightMap(int width, int height)
        {
            CreateHeightData(width, height);
            RefreshTerrainMesh();
        }

        /// <summary>
        /// Percentages become indexes by truncation. On a 256-wide grid, xPercent 0.5 gives 128,
        /// and 1.0 gives 256, which is ignored. Small negative values such as -0.001 truncate to 0
        /// and are accepted. The height is in byte units, so 100 stores 3.0. RefreshTerrainMesh
        /// must be called afterwards for the mesh to show the change.
        /// </summary>
        public void SetHeight(float xPercent, float yPercent, float height)
        {
            int xCoord = (int)(HeightMapWidth * xPercent);
            int zCoord = (int)(HeightMapHeight * yPercent);

            if (xCoord >= HeightMapWidth) return;
            if (zCoord >= HeightMapHeight) return;
            if (xCoord < 0) return;
            if (zCoord < 0) return;
            HeightData[xCoord, zCoord] = height * HeightScale;
        }
        /// <summary>
        /// Same index rules as SetHeight, but adds the scaled amount to the stored height.
        /// </summary>
        public void ModfHeight(float xPercent, float yPercent, float height)
        {
            int xCoord = (int)(HeightMapWidth * xPercent);
            int zCoord = (int)(HeightMapHeight * yPercent);

            if (xCoord >= HeightMapWidth) return;
            if (zCoord >= HeightMapHeight) return;
            if (xCoord < 0) return;
            if (zCoord < 0) return;
            HeightData[xCoord, zCoord] = HeightData[xCoord, zCoord] + height * HeightScale;
        }
        /// <summary>
        /// Returns the raw stored height with no interpolation, and 0 for positions off the grid.
        /// </summary>
        public float GetHeight(float xPercent, float yPercent)
        {
            int xCoord = (int)(HeightMapWidth * xPercent);
            int zCoord = (int)(HeightMapHeight * yPercent);

            if (xCoord >= HeightMapWidth) return 0;
            if (zCoord >= HeightMapHeight) return 0;
            if (xCoord < 0) return 0;
            if (zCoord < 0) return 0;
            return HeightData[xCoord, zCoord];
        }

        /// <summary>
        /// Multiplies the stored height by xHeight. There is no range check, so the percentages
        /// must map inside the grid or the array access throws IndexOutOfRangeException.
        /// </summary>
        public void AdjustHeight(float xPercent, float yPercent, float xHeight)
        {
            int xCoord = (int)(HeightMapWidth * xPercent);
            int zCoord = (int)(HeightMapHeight * yPercent);
            HeightData[xCoord, zCoord] = HeightData[xCoord, zCoord] * xHeight;
        }
        /// <summary>
        /// Box blur over a (2k+1)² window. It reads only the original HeightData and writes into a
        /// clone, so values already blurred do not feed their neighbours. A border k samples wide
        /// keeps its old values. With k = 1 each inner sample becomes the mean of 9. The mesh is
        /// not rebuilt here.
        /// </summary>
        public void HeightBlur(int kernel)
        {
            float[,] tempData = (float[,])HeightData.Clone();
            for (int x = kernel; x < HeightMapWidth - kernel; x++)
            {
                for (int z = kernel; z < HeightMapHeight - kernel; z++)
                {
                    float sum = 0f;
                    for (int xk = -kernel; xk <= kernel; xk++)
                    {
                        for (int zk = -kernel; zk <= kernel; zk++)
                        {
                            sum += HeightData[x + xk, z + zk];
                        }
                    }
                    tempData[x, z] = sum / ((2 * kernel + 1) * (2 * kernel + 1));
                }
            }
            HeightData = tempData;
        }
        /// <summary>
        /// Reverses LoadHeightData's scaling and mirroring. A height of 3.0 becomes byte 100 at
        /// texel column W-1-x of row z, and R, G and B all get that byte. The result is written as
        /// a BMP and the temporary texture is disposed.
        /// </summary>
        public void SaveHeightMap(string filename)
        {
            Texture2D texture = new Texture2D(Device, HeightMapWidth, HeightMapHeight);
            Color[] colors = new Color[HeightMapWidth * HeightMapHeight];
            for (int x = 0; x < HeightMapWidth; x++)
            {
                for (int z = 0; z < HeightMapHeight; z++)
                {
                    colors[HeightMapWidth - 1 - x + z * HeightMapWidth].R = (byte)(HeightData[x, z] / HeightScale);
                    colors[HeightMapWidth - 1 - x + z * HeightMapWidth].G = (byte)(HeightData[x, z] / HeightScale);
                    colors[HeightMapWidth - 1 - x + z * HeightMapWidth].B = (byte)(HeightData[x, z] / HeightScale);
                }
            }
            texture.SetData(colors);
            texture.Save(filename, ImageFileFormat.Bmp);
            texture.Dispose();
        }

        /// <summary>
        /// Heights come from the red channel only, and columns are mirrored. On a 256-wide map,
        /// sample x = 0 reads texel column 255 of row z. Setting both dimensions raises the
        /// size-changing event twice.
        /// </summary>
        private void LoadHeightData(Texture2D heightMap)
        {
            float minHeight = 255f;
            float maxHeight = 0f;
            HeightMapWidth = heightMap.Width;
            HeightMapHeight = heightMap.Height;

            Color[] heightMapColors = new Color[HeightMapWidth * HeightMapHeight];
            heightMap.GetData(heightMapColors);

            // A new array replaces the old one, so references that other code took to the previous
            // HeightData keep the old heights.
            HeightData = new float[HeightMapWidth, HeightMapHeight];
            for (int x = 0; x < HeightMapWidth; x++)
            {
                for (int z = 0; z < HeightMapHeight; z++)
                {
                    HeightData[x, z] = heightMapColors[HeightMapWidth - 1 - x + z * HeightMapWidth].R * HeightScale;
                    if (HeightData[x, z] < minHeight)
                    {
                        minHeight = HeightData[x, z];
                    }

                    if (HeightData[x, z] > maxHeight)
                    {
                        maxHeight = HeightData[x, z];
                    }
                }
            }
        }
        /// <summary>
        /// Every sample is set to 1.5, which matches a byte height of 50 under HeightScale.
        /// </summary>
        private void CreateHeightData(int width, int height)
        {
            float minHeight = 255f;
            float maxHeight = 0f;
            HeightMapWidth = width;
            HeightMapHeight = height;


            HeightData = new float[HeightMapWidth, HeightMapHeight];
            for (int x = 0; x < HeightMapWidth; x++)
            {
                for (int z = 0; z < HeightMapHeight; z++)
                {
                    HeightData[x, z] = 1.5f;
                    if (HeightData[x, z] < minHeight)
                    {
                        minHeight = HeightData[x, z];
                    }

                    if (HeightData[x, z] > maxHeight)
                    {
                        maxHeight = HeightData[x, z];
                    }
                }
            }
        }
        /// <summary>
        /// The vertices are built first, then the serpentine indices, then smoothed normals (which
        /// also update the 2D vertex copy), then the GPU buffers, and finally the SubGrids built
        /// from that 2D copy. HeightData must already hold the final grid.
        /// </summary>
        public void RefreshTerrainMesh()
        {
            VertexPositionNormalTexture[,] terrainVertices2D;
            Vector2[] indexToXZ;
            VertexPositionNormalTexture[] terrainVertices = CreateTerrainVertices(out indexToXZ, out terrainVertices2D);
            int[] terrainIndices = CreateTerrainIndices();
            terrainVertices = GenerateNormalsForTriangleStrip(terrainVertices, terrainIndices, terrainVertices2D, indexToXZ);
            CreateBuffers(terrainVertices, terrainIndices);

            TerrainVertexDeclaration = new VertexDeclaration(Device, VertexPositionNormalTexture.VertexElements);

            // (n + 14) / 16 equals the number of 16-cell steps that the loops below take. A 257
            // grid gives 271 / 16 = 16, and a 256 grid gives 270 / 16 = 16.
            int x = (HeightMapWidth + 14) / 16;
            int y = (HeightMapHeight + 14) / 16;

            SubGrids = new SubGrid[x, y];

            int i = 0;
            // The loops step by 16 while a < width - 1, so each tile starts on a shared edge line
            // of the previous one.
            for (int a = 0; a < HeightMapWidth - 1; a += 16)
            {
                int j = 0;
                for (int b = 0; b < HeightMapHeight - 1; b += 16)
                {
                    // A tile spans 17 samples unless fewer remain. On a 256 grid the last tile
                    // starts at 240 and 240 + 17 > 256, so it gets 256 - 240 = 16 samples. On a
                    // 257 grid it still gets 17.
                    SubGrids[i, j] = new SubGrid(Device,
                                                 a,
                                                 b,
                                                 a + 16 + 1 > HeightMapWidth ? HeightMapWidth - a : 17,
                                                 b + 16 + 1 > HeightMapHeight ? HeightMapHeight - b : 17,
                                                 HeightData,
                                                 terrainVertices2D,
                                                 TerrainVertexDeclaration);
                    j++;
                }
                i++;
            }
        }


        /// <summary>
        /// Runs once per frame. The wheel delta is read first, then a pointer ray is built from the
        /// camera service and reduced to a surface hit, and then the hit is turned into hex
        /// coordinate, nearest edge and offset. Without a QuakeCamera service, PointerWorldPos
        /// keeps its previous value.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            MouseState mouseState = Mouse.GetState();
            QuakeCamera fpsCam = Game.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;
            // The difference between two frames' cumulative wheel values. Only the right button
            // together with scrolling changes Experimentor.
            float diff = mouseState.ScrollWheelValue - LastMouseState.ScrollWheelValue;
            if (diff != 0 && mouseState.RightButton == ButtonState.Pressed)
            {
                Experimentor += diff / 2000f;
            }

            LastMouseState = mouseState;
            Vector2 pointerCoord = new Vector2(mouseState.X, mouseState.Y);
            Ray pointerRay;
            Ray reducedRay;
            Ray specialRay;
            if (fpsCam != null)
            {
                pointerRay = fpsCam.GetPointerRay(pointerCoord);
                // The ray is cut to the span between heights 60 and 0, then marched in 500 steps,
                // then refined by bisection.
                reducedRay = ClipRay(pointerRay, 60f, 0f);
                specialRay = LinearSearch(reducedRay);
                PointerWorldPos = (WorldCoord)BinarySearch(specialRay);
            }

            // The previous hex is stored before overwriting, so callers can compare the two and
            // see when the pointer moves to another hex.
            PointerPreviousMapCoord = PointerMapCoord;
            PointerMapCoord = HexMap.Measure.WorldCoordToMapCoord(PointerWorldPos);
            // Also returns the offset from the hex centre, which is kept in PointerCenterOffset.
            PointerNearestEdge = HexMap.Measure.WorldCoordToNearestEdge(PointerWorldPos, out WorldCoord offset);
            PointerCenterOffset = offset;
        }

        /// <summary>
        /// Reloads the overlay, detail and bump maps from the last file name, but only outside
        /// paper mode. That way paper textures are not reloaded and the giant ones are not rebuilt.
        /// </summary>
        public void RestoreTexture()
        {
            if (!UsingPaperMap())
            {
                InitializeTextureMaps(TextureFilename);
            }
        }
        /// <summary>
        /// The old file-loaded overlay is disposed before the attempt, even when the new load
        /// fails. On failure the blank map from the content manager takes over and false is
        /// returned.
        /// </summary>
        private bool LoadOverlayTextureFromFile(ContentManager content, string filename)
        {
            try
            {
                Dispose(ref DisposableOverlayTexture);

                // Assigning through the property pushes the new overlay to the shader at once.
                OverlayTexture = Texture2D.FromFile(Device, filename);
                DisposableOverlayTexture = OverlayTexture;
                return true;
            }
            catch
            {
                OverlayTexture = content.Load<Texture2D>(BlankMapName());
                return false;
            }
        }
        /// <summary>
        /// Builds the bump-map name by replacing ".jpg" with "_n.jpg", so "map.jpg" gives
        /// "map_n.jpg". On failure it loads the built-in bump map and returns false.
        /// </summary>
        private bool TryToLoadNormalTextureFromFile(ContentManager content, string filename)
        {
            try
            {
                string nFilename = filename.Replace(".jpg", "_n.jpg");
                HeightSlopeNormal = Texture2D.FromFile(Device, nFilename);
                return true;
            }
            catch
            {
                HeightSlopeNormal = content.Load<Texture2D>("Maps//HeightSlope_n");
                return false;
            }
        }

        /// <summary>
        /// Each field holds only the texture that this class loaded from a file for that slot, so
        /// Dispose(ref) frees it later without touching content-manager assets.
        /// </summary>
        Texture2D DisposableOverlayTexture;
        Texture2D DisposableDetailMap;
        Texture2D DisposableWaterBumpMap;

        /// <summary>
        /// "map.jpg" gives "map_detail.jpg". The previous file-loaded detail map is disposed first.
        /// On failure the default content detail map is used and false is returned.
        /// </summary>
        private bool TryToLoadDetailMapFromFile(ContentManager content, string filename)
        {
            Dispose(ref DisposableDetailMap);
            try
            {
                string dFilename = filename.Replace(".jpg", "_detail.jpg");
                DetailMap = Texture2D.FromFile(Device, dFilename);
                DisposableDetailMap = DetailMap;
                return true;
            }
            catch
            {
                DetailMap = content.Load<Texture2D>("Textures//DetailMap");
                return false;
            }
        }
        /// <summary>
        /// Gives 0 when no overlay is loaded, so callers can test for a map without a null check.
        /// </summary>
        public int GetTextureWidth()
        {
            if (OverlayTexture == null) return 0;
            return OverlayTexture.Width;
        }
        public int GetTextureHeight()
        {
            if (OverlayTexture == null) return 0;
            return OverlayTexture.Height;
        }
        #endregion Initialize


        #region Configure
        /// <summary>
        /// Lays out vertices row by row, z outer and x inner, so the flat index is x + z·xCount,
        /// which is the numbering that CreateTerrainIndices assumes. Each vertex is also copied
        /// into the 2D array and its (x, z) is recorded for the normal pass.
        /// </summary>
        private VertexPositionNormalTexture[] CreateTerrainVertices(out Vector2[] indexToXz, out VertexPositionNormalTexture[,] twoDimVPNTArray)
        {
            BottomLeft = new Vector3();
            UpperRight = new Vector3();
            int xCount = HeightData.GetLength(0);
            int zCount = HeightData.GetLength(1);

            VertexPositionNormalTexture[] terrainVerticies = new VertexPositionNormalTexture[xCount * zCount];
            twoDimVPNTArray = new VertexPositionNormalTexture[xCount, zCount];
            indexToXz = new Vector2[xCount * zCount];
            int terrainIndex = 0;
            for (int z = 0; z < zCount; z++)//note, we need to average the normals
            {
                for (int x = 0; x < xCount; x++)
                {
                    // World Z is the negative row number, so rows run into -Z.
                    Vector3 position = new Vector3(x, HeightData[x, z], -z);
                    Vector3 normal = new Vector3(0, 1, 0);
                    // This first normal is a placeholder only. GenerateNormalsForTriangleStrip
                    // resets every normal to zero before it accumulates the real ones.
                    if (x < xCount - 1 && z > 0)
                    {
                        Vector3 v2 = new Vector3(x + 1, HeightData[x + 1, z - 1], -(z - 1));
                        Vector3 v1 = new Vector3(x + 1, HeightData[x + 1, z - 1], -(z - 1));
                        normal = Vector3.Cross(v1, v2);
                        normal.Normalize();
                    }

                    // U is mirrored and V is not. With xCount = 257, x = 0 gives u = 1 and x = 256
                    // gives u = 0. Row z = 128 of 257 gives v = 0.5.
                    Vector2 textureCoordinate = new Vector2((float)(xCount - 1 - x) / (xCount - 1),
                                                           (float)(z) / (zCount - 1));

                    indexToXz[terrainIndex] = new Vector2(x, z);
                    twoDimVPNTArray[x, z] = terrainVerticies[terrainIndex++] = new VertexPositionNormalTexture(position, normal, textureCoordinate);

                    // These comparisons push BottomLeft to the largest x and most negative z.
                    // UpperRight's conditions never hold for x ≥ 0 and z ≥ 0, so it stays at zero.
                    if (BottomLeft.X < x)
                    {
                        BottomLeft.X = x;
                    }
                    if (BottomLeft.Z > -z)
                    {
                        BottomLeft.Z = -z;
                    }
                    if (UpperRight.X > x)
                    {
                        UpperRight.X = x;
                    }
                    if (UpperRight.Z < -z)
                    {
                        UpperRight.Z = -z;
                    }
                }
            }

            // The water quad spans the grid, so it is rebuilt whenever the grid size may have
            // changed.
            SetUpWaterVertices();
            WaterVertexDeclaration = new VertexDeclaration(Device, VertexPositionTexture.VertexElements);
            return terrainVerticies;
        }

        /// <summary>
        /// One serpentine strip. Even row pairs run left to right and odd ones right to left. For a
        /// 3×3 grid the order is 0,3,1,4,2,5 and then 8,5,7,4,6,3, which is 12 = 3·2·2 entries.
        /// Where a row turns, the repeated vertex makes degenerate triangles.
        /// </summary>
        private int[] CreateTerrainIndices()
        {
            int xCount = HeightData.GetLength(0);
            int zCount = HeightData.GetLength(1);

            // Each of the zCount-1 row pairs emits two indices per column.
            int[] terrainIndices = new int[xCount * 2 * (zCount - 1)];
            int terrainIndex = 0;
            for (int z = 0; z < zCount - 1; z++)
            {
                for (int x = 0; x < xCount; x++)
                {
                    terrainIndices[terrainIndex++] = x + (z * xCount);
                    terrainIndices[terrainIndex++] = x + ((z + 1) * xCount);
                }

                // This second increment, together with the loop's own, means each pass handles two
                // row pairs. The reverse pass is skipped when the forward one was the last pair.
                z++;
                if (z < zCount - 1)
                {
                    for (int x = xCount - 1; x >= 0; x--)
                    {
                        terrainIndices[terrainIndex++] = x + ((z + 1) * xCount);
                        terrainIndices[terrainIndex++] = x + (z * xCount);
                    }
                }
            }

            return terrainIndices;
        }
        /// <summary>
        /// HeightScale maps a height-map byte to world units. 255 gives 7.65 and 100 gives 3.0.
        /// </summary>
        public const float HeightStepDivisor = 1.3f;
        public const float HeightScale = 0.03f;
        /// <summary>
        /// Every three consecutive strip indices form a triangle. Because a strip alternates its
        /// winding, every other face normal is negated to point the same way. Face normals are
        /// summed into their three vertices and then normalized, which gives smooth shading.
        /// </summary>
        private static VertexPositionNormalTexture[] GenerateNormalsForTriangleStrip(VertexPositionNormalTexture[] vertices, int[] indices, VertexPositionNormalTexture[,] terrainVertices2D, Vector2[] indexToXz)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Normal = new Vector3(0, 0, 0);
            }

            // Toggles on every triangle, degenerate ones included, so the parity stays tied to the
            // position in the strip.
            bool swapWinding = false;
            for (int i = 2; i < indices.Length; i++)
            {
                Vector3 firstVec = vertices[indices[i - 1]].Position - vertices[indices[i]].Position;
                Vector3 secondVec = vertices[indices[i - 2]].Position - vertices[indices[i]].Position;
                Vector3 normal = Vector3.Cross(firstVec, secondVec);
                normal.Normalize();
                if (swapWinding)
                {
                    normal *= -1;
                }

                // A degenerate triangle has a zero cross product, and normalizing it yields NaN.
                // Such triangles are skipped so they add nothing.
                if (!float.IsNaN(normal.X))
                {
                    vertices[indices[i]].Normal += normal;
                    vertices[indices[i - 1]].Normal += normal;
                    vertices[indices[i - 2]].Normal += normal;
                }

                swapWinding = !swapWinding;
            }

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Normal.Normalize();
            }

            // VertexPositionNormalTexture is a struct, so the 2D array holds copies without the
            // new normals. This loop writes the finished vertices back before the SubGrids read
            // them.
            for (int i = 0; i < vertices.Length; i++)
            {
                terrainVertices2D[(int)indexToXz[i].X, (int)indexToXz[i].Y] = vertices[i];
            }

            return vertices;
        }

        /// <summary>
        /// The buffers are write-only on the GPU. An out-of-memory failure is logged with both
        /// array lengths and then thrown again to the caller.
        /// </summary>
        private void CreateBuffers(VertexPositionNormalTexture[] vertices, int[] indices)
        {
            try
            {
                TerrainVertexBuffer = new VertexBuffer(Device, VertexPositionNormalTexture.SizeInBytes * vertices.Length, BufferUsage.WriteOnly);
                TerrainVertexBuffer.SetData(vertices);
                // 32-bit indices are needed because a 257×257 grid already has 66049 vertices,
                // more than 16-bit indices can address.
                TerrainIndexBuffer = new IndexBuffer(Device, typeof(int), indices.Length, BufferUsage.WriteOnly);
                TerrainIndexBuffer.SetData(indices);
            }
            catch (System.OutOfMemoryException errException)
            {
                LogFile.Instance.Log("Terrain.CreateBuffers OutOfMemoryException.  " +
                    "vertices.Length = " + vertices.Length +
                    ", indices.Length = " + indices.Length);
                throw errException;
            }

        }

        /// <summary>
        /// Changes only the height, then rebuilds the water quad and reloads the bump map through
        /// RebuildWater.
        /// </summary>
        public void SetWaterHeight(ContentManager content, float height)
        {
            WaterProperty.Height = height;
            RebuildWater(content, WaterProperty);
        }
        public float GetWaterHeight()
        {
            return WaterProperty.Height;
        }

        /// <summary>
        /// Two triangles at the water height cover the grid from (0, -0) to (W-1, -(H-1)). Like the
        /// terrain, U is mirrored: the x = 0 corners get u = 1.
        /// </summary>
        private void SetUpWaterVertices()
        {
            VertexPositionTexture[] waterVertices = new VertexPositionTexture[6];

            int x = HeightData.GetLength(0) - 1;
            int y = HeightData.GetLength(1) - 1;
            float waterHeight = WaterProperty.Height;

            waterVertices[0] = new VertexPositionTexture(new Vector3(0, waterHeight, 0), new Vector2(1, 0));
            waterVertices[2] = new VertexPositionTexture(new Vector3(x, waterHeight, -y), new Vector2(0, 1));
            waterVertices[1] = new VertexPositionTexture(new Vector3(0, waterHeight, -y), new Vector2(1, 1));

            waterVertices[3] = new VertexPositionTexture(new Vector3(0, waterHeight, 0), new Vector2(1, 0));
            waterVertices[5] = new VertexPositionTexture(new Vector3(x, waterHeight, 0), new Vector2(0, 0));
            waterVertices[4] = new VertexPositionTexture(new Vector3(x, waterHeight, -y), new Vector2(0, 1));

            WaterVertexBuffer = new VertexBuffer(Device, waterVertices.Length * VertexPositionTexture.SizeInBytes, BufferUsage.WriteOnly);
            WaterVertexBuffer.SetData(waterVertices);
        }

        /// <summary>
        /// Adopts the given settings, rebuilds the quad at their height and loads their bump map. A
        /// failed load falls back to the built-in bump texture, which is not recorded for disposal.
        /// </summary>
        public void RebuildWater(ContentManager content, WaterProperty waterProperty)
        {
            Dispose(ref DisposableWaterBumpMap);

            WaterProperty = waterProperty;
            SetUpWaterVertices();
            try
            {
                WaterBumpMap = (Texture2D)Texture.FromFile(Device, WaterProperty.BumpMapFilename);
                DisposableWaterBumpMap = WaterBumpMap;
            }
            catch
            {
                WaterBumpMap = content.Load<Texture2D>("Textures/Water/BumpyWater");
            }
        }

        /// <summary>
        /// Builds plane (n, h), flipped when clipSide is set, and moves it into clip space with the
        /// inverse transpose of view × projection. That is how plane coefficients transform, and
        /// user clip planes are compared in clip space when shaders are used.
        /// </summary>
        private static Plane CreatePlane(float height, Vector3 planeNormalDirection, Matrix currentViewMatrix, Matrix projectionMatrix, bool clipSide)
        {
            planeNormalDirection.Normalize();
            Vector4 planeCoeffs = new Vector4(planeNormalDirection, height);
            if (clipSide)
            {
                planeCoeffs *= -1;
            }

            Matrix worldViewProjection = currentViewMatrix * projectionMatrix;
            Matrix inverseWorldViewProjection = Matrix.Invert(worldViewProjection);
            inverseWorldViewProjection = Matrix.Transpose(inverseWorldViewProjection);
            planeCoeffs = Vector4.Transform(planeCoeffs, inverseWorldViewProjection);
            Plane finalPlane = new Plane(planeCoeffs);
            return finalPlane;
        }
        /// <summary>
        /// Renders the terrain below the water into the refraction target. With normal (0,-1,0) and
        /// d = h, the kept side is where -y + h ≥ 0, so for h = 2 only geometry at y ≤ 2 is drawn.
        /// </summary>
        public void DrawRefractionMap(GameTime gameTime, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix,
                                 GraphicsDevice device, QuakeCamera fpsCam)
        {
            Plane refractionPlane = CreatePlane(WaterProperty.Height, new Vector3(0, -1, 0), viewMatrix, projectionMatrix, false);
            device.ClipPlanes[0].Plane = refractionPlane;
            device.ClipPlanes[0].IsEnabled = true;

            device.SetRenderTarget(0, RefractionRenderTarget);
            // The device's depth buffer has to match the target's size and multisampling, so a new
            // one is created when any of them differs. It stays on the device after this call.
            if (device.DepthStencilBuffer.Width != RefractionRenderTarget.Width ||
                device.DepthStencilBuffer.Height != RefractionRenderTarget.Height ||
                device.DepthStencilBuffer.MultiSampleType != RefractionRenderTarget.MultiSampleType)
            {
                device.DepthStencilBuffer = new DepthStencilBuffer(device,
                                                                   RefractionRenderTarget.Width,
                                                                   RefractionRenderTarget.Height,
                                                                   device.DepthStencilBuffer.Format,
                                                                   RefractionRenderTarget.MultiSampleType,
                                                                   RefractionRenderTarget.MultiSampleQuality);
            }
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            // Terrain is drawn without a shadow list into this target.
            Draw(gameTime, worldMatrix, viewMatrix, projectionMatrix, device, fpsCam, null);

            device.ClipPlanes[0].IsEnabled = false;

            // The target is unbound before GetTexture, which resolves what was drawn into the
            // texture that DrawWater samples.
            device.SetRenderTarget(0, (RenderTarget2D)null);
            RefractionMap = RefractionRenderTarget.GetTexture();
        }
        /// <summary>
        /// Mirrors the camera and its target about the water plane, then renders the sky, the
        /// terrain and the billboards into the reflection target with geometry below the water
        /// clipped away.
        /// </summary>
        public void DrawReflectionMap(GameTime gameTime, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix,
                                 GraphicsDevice device, QuakeCamera fpsCam, SkyBox skyBox, BillboardManagerManager billboardManagerManager)
        {
            Matrix tilt = Matrix.CreateRotationX(-MathHelper.Pi * .1f) * Matrix.CreateRotationY(MathHelper.PiOver2);
            Vector3 lookAtVector = new Vector3(0, 0, -1);
            Vector3 rotatedLookAtVector = Vector3.Transform(lookAtVector, tilt);
            Vector3 up = fpsCam.Position + rotatedLookAtVector;

            Vector3 vReflectedCameraPosition = fpsCam.Position;
            // Reflecting y about h gives 2h - y. With h = 2, a camera at y = 10 moves to -6.
            vReflectedCameraPosition.Y = -fpsCam.Position.Y + WaterProperty.Height * 2;
            up = fpsCam.TargetPosition;
            Vector3 vReflectedTargetPosition = up;
            vReflectedTargetPosition.Y = -up.Y + WaterProperty.Height * 2;
            Vector3 vRight = fpsCam.SideVector;
            // The up vector is rebuilt as side × forward for the mirrored view, since reflecting
            // the positions alone would leave the camera's own up pointing the wrong way.
            Vector3 vUp = Vector3.Cross(vRight, vReflectedTargetPosition - vReflectedCameraPosition);
            ReflectionViewMatrix = Matrix.CreateLookAt(vReflectedCameraPosition, vReflectedTargetPosition, vUp);

            // The flipped plane 0.5 below the water keeps y ≥ h - 0.5. For h = 2, anything under
            // 1.5 is clipped from the reflection.
            Plane reflectionPlane = CreatePlane(WaterProperty.Height - 0.5f, new Vector3(0, -1, 0), ReflectionViewMatrix, projectionMatrix, true);
            device.ClipPlanes[0].Plane = reflectionPlane;
            device.ClipPlanes[0].IsEnabled = true;

            device.SetRenderTarget(0, ReflectionRenderTarget);
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            // The sky dome gets the real camera position together with the mirrored view.
            skyBox.DrawSkyDome(device, ReflectionViewMatrix, projectionMatrix, fpsCam.Position);
            Draw(gameTime, worldMatrix, ReflectionViewMatrix, projectionMatrix, device, fpsCam, null);
            billboardManagerManager.Draw(gameTime, ReflectionViewMatrix, projectionMatrix, fpsCam.Position, fpsCam.UpVector);

            device.ClipPlanes[0].IsEnabled = false;

            device.SetRenderTarget(0, (RenderTarget2D)null);
            ReflectionMap = ReflectionRenderTarget.GetTexture();
        }

        /// <summary>
        /// Uses the maps made earlier by DrawReflectionMap and DrawRefractionMap in this frame, so
        /// call them first. The caller's vertex declaration is saved and restored around the draw.
        /// </summary>
        public void DrawWater(GameTime gameTime, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix,
                              GraphicsDevice device, QuakeCamera fpsCam)
        {
            VertexDeclaration previousVertexDeclaration = device.VertexDeclaration;
            WaterEffect.CurrentTechnique = WaterEffect.Techniques[WaterTechnique()];
            // Time in milliseconds divided by the water's TimeDivisor drives the wave animation.
            float time = (float)gameTime.TotalGameTime.TotalMilliseconds / WaterProperty.TimeDivisor;
            WaterEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
            WaterEffect.Parameters["xView"].SetValue(viewMatrix);
            WaterEffect.Parameters["xReflectionView"].SetValue(ReflectionViewMatrix);
            WaterEffect.Parameters["xProjection"].SetValue(projectionMatrix);
            WaterEffect.Parameters["xReflectionMap"].SetValue(ReflectionMap);
            WaterEffect.Parameters["xRefractionMap"].SetValue(RefractionMap);
            WaterEffect.Parameters["xWaterBumpMap"].SetValue(WaterBumpMap);
            WaterEffect.Parameters["xWaveLength"].SetValue(WaterProperty.WaveLength);
            WaterEffect.Parameters["xWaveHeight"].SetValue(WaterProperty.WaveHeight);
            WaterEffect.Parameters["xWaveLength2"].SetValue(WaterProperty.WaveLength2);
            WaterEffect.Parameters["xWaveHeight2"].SetValue(WaterProperty.WaveHeight2);
            WaterEffect.Parameters["xCamPos"].SetValue(fpsCam.Position);
            WaterEffect.Parameters["xTime"].SetValue(time);
            WaterEffect.Parameters["xWindForce"].SetValue(WaterProperty.WindForce);
            WaterEffect.Parameters["xWindForce2"].SetValue(WaterProperty.WindForce2);
            WaterEffect.Parameters["xWindDirection"].SetValue(WaterProperty.WindDirection);
            // The second wave direction is the first one turned about +Y by 1.57/3 ≈ 0.52 radians,
            // about 30 degrees.
            WaterEffect.Parameters["xWindDirection2"].SetValue(Vector3
                .Transform(WaterProperty.WindDirection, Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), 1.57f / 3)));
            WaterEffect.Parameters["xLightDirection"].SetValue(new Vector3(0f, -1f, -1f));
            WaterEffect.Parameters["xWaterDullness"].SetValue(WaterProperty.Dullness);
            WaterEffect.Parameters["xWaterColor"].SetValue(new Vector4(WaterProperty.WaterColor.R,
                                                                       WaterProperty.WaterColor.G,
                                                                       WaterProperty.WaterColor.B,
                                                                        1));
            WaterEffect.Parameters["xHex"].SetValue(HexTexture);
            WaterEffect.Begin();
            foreach (EffectPass pass in WaterEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.Vertices[0].SetSource(WaterVertexBuffer, 0, VertexPositionTexture.SizeInBytes);
                device.VertexDeclaration = WaterVertexDeclaration;
                // The buffer size divided by the vertex size gives 6 vertices, so the division by
                // three draws 2 triangles.
                int primCount = WaterVertexBuffer.SizeInBytes / VertexPositionTexture.SizeInBytes;
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, primCount / 3);
                pass.End();
            }
            WaterEffect.End();

            device.VertexDeclaration = previousVertexDeclaration;
        }

        /// <summary>
        /// Sets the per-frame camera and light values and the blend and sampler states, then draws
        /// each SubGrid that the camera frustum touches. Texture samplers are not set here. They
        /// must have been pushed by SetTerrainGroundEffectParameters.
        /// </summary>
        public void Draw(GameTime gameTime, Matrix worldMatrix, Matrix viewMatrix, Matrix projectionMatrix,
                         GraphicsDevice device, QuakeCamera fpsCam, Vector2[] shadowList)
        {
            Vector3 skyLightDirection = GameScene.Scenario.SkyLightDirection;
            // The second light is the scenario's sky light turned about Y by the configured angle
            // in degrees.
            Vector3 skyLightDirection2 = Vector3.Transform(skyLightDirection,
                Matrix.CreateRotationY(MathHelper.ToRadians(LightManager.Instance.LightData.Light2AngleDegrees)));

            TerrainGroundEffect.CurrentTechnique = TerrainGroundEffect.Techniques[TerrainTechnique()];
            TerrainGroundEffect.Parameters["xWorld"].SetValue(Matrix.Identity);
            TerrainGroundEffect.Parameters["xView"].SetValue(viewMatrix);
            TerrainGroundEffect.Parameters["xInverseView"].SetValue(Matrix.Invert(viewMatrix));
            TerrainGroundEffect.Parameters["xProjection"].SetValue(projectionMatrix);
            TerrainGroundEffect.Parameters["xLightDirection"].SetValue(skyLightDirection);
            TerrainGroundEffect.Parameters["xLightDirection2"].SetValue(skyLightDirection2);
            TerrainGroundEffect.Parameters["xCameraPos"].SetValue(fpsCam.Position);
            TerrainGroundEffect.Parameters["xTexStretch"].SetValue(4.5f);
            TerrainGroundEffect.Parameters["xTime"].SetValue((float)gameTime.TotalGameTime.TotalMilliseconds / 250f);
            // Hex lines fade with camera height. At y = 30 the multiplier is 0.5, and from y = 60
            // up it is 1.
            TerrainGroundEffect.Parameters["xHexAlphaMultiplier"].SetValue(MathHelper.Clamp(fpsCam.Position.Y / 60f, 0f, 1f));
            TerrainGroundEffect.Parameters["xShininess"].SetValue(LightManager.Instance.LightData.TerrainShininess);
            TerrainGroundEffect.Parameters["xSpecularPower"].SetValue(LightManager.Instance.LightData.TerrainSpecPower);

            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.AlphaTestEnable = false;
            // One / InverseSourceAlpha is premultiplied-alpha blending, so the shader's colour is
            // expected to be multiplied by its alpha already.
            device.RenderState.SourceBlend = Blend.One;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            // A negative mip bias of -0.95 picks sharper mip levels. An anisotropy setting of 0
            // falls back to linear minification.
            device.SamplerStates[0].MipMapLevelOfDetailBias = -0.95f;
            device.SamplerStates[0].MinFilter = OptionManager.Instance.MaxAnisotrophy() == 0 ? TextureFilter.Linear : TextureFilter.Anisotropic;
            device.SamplerStates[0].MagFilter = TextureFilter.Linear;
            device.SamplerStates[0].MipFilter = TextureFilter.Linear;
            device.SamplerStates[0].MaxAnisotropy = OptionManager.Instance.MaxAnisotrophy();

            // A SubGrid is drawn unless its bounding box is fully outside the frustum. Null slots
            // are skipped.
            foreach (SubGrid subGrid in SubGrids)
            {
                if (subGrid != null && fpsCam.BoundingFrustum.Contains(subGrid.BoundingBox) != ContainmentType.Disjoint)
                {
                    subGrid.Draw(TerrainGroundEffect, gameTime, worldMatrix, viewMatrix, projectionMatrix, device, fpsCam, shadowList);
                }
            }
        }

        /// <summary>
        /// Pushes the static textures and proportions to the ground shader. It returns until
        /// LoadContent has loaded the effect, so property setters and option events may call it
        /// early.
        /// </summary>
        protected void SetTerrainGroundEffectParameters()
        {
            if (TerrainGroundEffect == null) return;//nothing to do yet
            // Grid size in units of 256 samples. A 512×256 grid gives (2, 1).
            Vector2 terrainProportions = new Vector2((float)HeightMapWidth / 256, (float)HeightMapHeight / 256);
            TerrainGroundEffect.Parameters["xTerrainProportions"].SetValue(terrainProportions);

            TerrainGroundEffect.Parameters["xAmbient"].SetValue(LightManager.Instance.LightData.TerrainAmbience);
            TerrainGroundEffect.Parameters["xBumpMap"].SetValue(HeightSlopeNormal);
            TerrainGroundEffect.Parameters["xBumpStretch"].SetValue(50f);

            TerrainGroundEffect.Parameters["xFowTexture"].SetValue(FowTexture);
            TerrainGroundEffect.Parameters["xPerfectMap"].SetValue(PerfectTexture);
            TerrainGroundEffect.Parameters["xDetailMap"].SetValue(DetailMap);
            TerrainGroundEffect.Parameters["xDetailAtlas"].SetValue(DetailTextureAtlas);
            TerrainGroundEffect.Parameters["xDetailAtlasNorm"].SetValue(DetailTextureAtlasNorm);
            TerrainGroundEffect.Parameters["xDetailAtlasSpec"].SetValue(DetailTextureAtlasSpec);

            TerrainGroundEffect.Parameters["xHex"].SetValue(HexTexture);
            TerrainGroundEffect.Parameters["xHill1"].SetValue(HillTextures[0]);
            TerrainGroundEffect.Parameters["xHill2"].SetValue(HillTextures[1]);
            TerrainGroundEffect.Parameters["xHill3"].SetValue(HillTextures[2]);
            TerrainGroundEffect.Parameters["xHill4"].SetValue(HillTextures[3]);

            // Giant mode reads 16 entries and regular mode reads 4, so PaperTextures has to have
            // the length that InitializeTextureMaps built for the current mode. Without paper, the
            // overlay goes to xTexture.
            if (this.UsingPaperMap())
            {
                if (this.UsingGiantPaper)
                {
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant0"].SetValue(PaperTextures[0]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant1"].SetValue(PaperTextures[1]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant2"].SetValue(PaperTextures[2]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant3"].SetValue(PaperTextures[3]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant4"].SetValue(PaperTextures[4]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant5"].SetValue(PaperTextures[5]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant6"].SetValue(PaperTextures[6]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant7"].SetValue(PaperTextures[7]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant8"].SetValue(PaperTextures[8]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant9"].SetValue(PaperTextures[9]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant10"].SetValue(PaperTextures[10]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant11"].SetValue(PaperTextures[11]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant12"].SetValue(PaperTextures[12]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant13"].SetValue(PaperTextures[13]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant14"].SetValue(PaperTextures[14]);
                    TerrainGroundEffect.Parameters["xPaperSamplerGiant15"].SetValue(PaperTextures[15]);
                }
                else
                {
                    TerrainGroundEffect.Parameters["xPaper0"].SetValue(PaperTextures[0]);
                    TerrainGroundEffect.Parameters["xPaper1"].SetValue(PaperTextures[1]);
                    TerrainGroundEffect.Parameters["xPaper2"].SetValue(PaperTextures[2]);
                    TerrainGroundEffect.Parameters["xPaper3"].SetValue(PaperTextures[3]);
                }
            }
            else
            {
                TerrainGroundEffect.Parameters["xTexture"].SetValue(OverlayTexture);
            }
        }

        #endregion Configure

        /// <summary>
        /// Truncates to the sample below and does not interpolate. Any coordinate off the grid
        /// returns 10. Unlike GetExactHeightAt, z here is a positive row index.
        /// </summary>
        public float GetClippedHeightAt(float x, float z)
        {
            bool outOfBounds = x < 0;
            outOfBounds |= z < 0;
            outOfBounds |= x > HeightData.GetLength(0) - 1;
            outOfBounds |= z > HeightData.GetLength(1) - 1;
            if (outOfBounds) return 10f;

            return HeightData[(int)x, (int)z];
        }

        #region Pointer Sensor Stuff
        /// <summary>
        /// World coordinates carry negative Z, and the overload below folds that back to a positive
        /// row.
        /// </summary>
        public float GetExactHeightAt(WorldCoord wc)
        {
            return GetExactHeightAt(wc.x, wc.z);
        }
        /// <summary>
        /// Clamps to a quarter unit under the water. With water at 2, ground at 1 gives 1.75 and
        /// ground at 3 gives 3.
        /// </summary>
        public float GetExactHeightAtOrJustUnderWater(float xCoord, float zCoord)
        {
            var val = GetExactHeightAt(xCoord, zCoord);
            return val < WaterProperty.Height - 0.25f ? WaterProperty.Height - 0.25f : val;
        }

        /// <summary>
        /// Bilinear lookup on the two triangles of a cell, split along the line pctx + pctz = 1.
        /// Negative z is mirrored into a row index. The last row and column, NaN and any outside
        /// point return 10, because interpolation needs the +1 neighbour.
        /// </summary>
        public float GetExactHeightAt(float xCoord, float zCoord)
        {
            if (HeightData == null) return 0;
            if (zCoord < 0) zCoord = -zCoord;
            bool outOfBounds = xCoord < 0;
            outOfBounds |= zCoord < 0;
            outOfBounds |= xCoord >= HeightData.GetLength(0) - 1;
            outOfBounds |= zCoord >= HeightData.GetLength(1) - 1;
            outOfBounds |= float.IsNaN(xCoord);
            outOfBounds |= float.IsNaN(zCoord);
            if (outOfBounds) return 10f;

            int ix = (int)xCoord;
            int ix1 = ix + 1;
            // ix1 - ix is 1, so this is just the fractional part. x = 3.25 gives ix = 3 and pctx =
            // 0.25.
            float pctx = (xCoord - ix)/(ix1 - ix);

            int iz = (int)zCoord;
            int iz1 = iz + 1;
            float pctz = (zCoord - iz)/(iz1 - iz);

            float lowerLeft = HeightData[ix, iz];
            float lowerRight = HeightData[ix, iz1];
            float upperLeft = HeightData[ix1, iz];
            float upperRight = HeightData[ix1, iz1];

            // With x = 3.25 and z = 5.5, the sum 0.75 < 1 picks the first triangle, giving H[3,5]
            // + 0.5·(H[3,6]−H[3,5]) + 0.25·(H[4,5]−H[3,5]).
            bool lowerTriangle = (pctx + pctz) < 1;

            return lowerTriangle
                       ? lowerLeft + pctz*(lowerRight - lowerLeft) + pctx*(upperLeft - lowerLeft)
                       : upperRight + (1 - pctz)*(upperLeft - upperRight) + (1 - pctx)*(lowerRight - upperRight);
        }
        /// <summary>
        /// Below the water the water surface height is returned, which is why picking stops on
        /// water rather than on the lake bed.
        /// </summary>
        public float GetExactHeightAtOrWater(float xCoord, float zCoord)
        {
            var val = GetExactHeightAt(xCoord, zCoord);
            return val < WaterProperty.Height ? WaterProperty.Height : val;
        }

        /// <summary>
        /// Cross product of the step to the east neighbour and the step from the north neighbour.
        /// On flat ground that is (1,0,0) × (0,0,-1) = (0,1,0). The result is not normalized, and
        /// near the grid's far edges a neighbour may return the out-of-bounds 10.
        /// </summary>
        public Vector3 GetNormalAt(WorldCoord wc)
        {
            WorldCoord northWC = wc + new WorldCoord(0, 0, -1);
            WorldCoord eastWC = wc + new WorldCoord(1, 0, 0);
            float height = GetExactHeightAt(wc);
            float heightnorth = GetExactHeightAt(northWC);
            float heighteast = GetExactHeightAt(eastWC);

            Vector3 northToCenter = new Vector3(0, heightnorth - height, -1);
            Vector3 centerToEast = new Vector3(1, heighteast - height, 0);
            Vector3 normal = Vector3.Cross(centerToEast, northToCenter);
            return normal;
        }

        #endregion Pointer Sensor Stuff

        #region Offline Picking



        /// <summary>
        /// The same ray pipeline as Update, for any screen position, without touching the pointer
        /// properties.
        /// </summary>
        public WorldCoord FindMapWorldCoordAtScreenPos(int x, int y, QuakeCamera fpsCam)
        {
            Ray pointerRay, reducedRay, finalRay;
            pointerRay = fpsCam.GetPointerRay(new Vector2(x, y));
            reducedRay = ClipRay(pointerRay, 60f, 0f);
            finalRay = LinearSearch(reducedRay);
            return (WorldCoord)BinarySearch(finalRay);
        }
        /// <summary>
        /// Replaces the ray by the segment between heights `highest` and `lowest`. For a camera at
        /// y = 100 with direction.y = -1, the start lies at t = 40 (y = 60), and start + direction
        /// reaches y = 0 at t = 100.
        /// </summary>
        private static Ray ClipRay(Ray ray, float highest, float lowest)
        {
            Vector3 cameraPos = ray.Position;

            float magic1 = -(cameraPos.Y - highest) / ray.Direction.Y;
            Vector3 pointerAtHighestPoint = cameraPos + magic1 * ray.Direction;

            float magic2 = -(cameraPos.Y - lowest) / ray.Direction.Y;
            Vector3 pointerAtLowestPoint = cameraPos + magic2 * ray.Direction;

            Vector3 pointerDirection = pointerAtLowestPoint - pointerAtHighestPoint;

            Ray result = new Ray(pointerAtHighestPoint, pointerDirection);
            return result;
        }

        /// <summary>
        /// Walks 500 equal steps down the clipped segment and stops at the first sample that is not
        /// above the ground-or-water height. The returned ray starts at the last point above it and
        /// has a one-step direction, ready for bisection.
        /// </summary>
        private Ray LinearSearch(Ray ray)
        {
            // On the 60-to-0 segment, each step drops 0.12 in height.
            ray.Direction = ray.Direction / 500f;
            Vector3 current = ray.Position + ray.Direction;
            // Height lookups take -Z because world Z is the negative row number.
            float checky = GetExactHeightAtOrWater(current.X, -current.Z);

            while (checky < current.Y)
            {
                ray.Position = current;
                current = ray.Position + ray.Direction;
                checky = GetExactHeightAtOrWater(current.X, -current.Z);
            }

            return ray;
        }

        /// <summary>
        /// Halves the step each round and moves forward only while the next point is still above
        /// the surface. It stops once the start is within 0.0001 of the surface or after 1000
        /// rounds, and returns a point just above the ground or water.
        /// </summary>
        private Vector3 BinarySearch(Ray ray)
        {
            float heightAtPoint = GetExactHeightAtOrWater(ray.Position.X, -ray.Position.Z);
            float difference = ray.Position.Y - heightAtPoint;
            int guard = 0;
            while (difference > 0.0001f)
            {
                ray.Direction = ray.Direction / 2;
                Vector3 current = ray.Position + ray.Direction;
                float checky = GetExactHeightAtOrWater(current.X, -current.Z);
                if (current.Y > checky)
                {
                    ray.Position = current;
                    difference = ray.Position.Y - checky;
                }
                if (guard++ == 1000) break;
            }
            return ray.Position;
        }
        #endregion Offline Picking

        #region LOS Experiments

        /// <summary>
        /// Fills a 2·size square of texels one SetData call at a time. With size = 2 that is u-2 to
        /// u+1 by v-2 to v+1. Points closer than size to an edge are ignored. U is used as given,
        /// without mirroring.
        /// </summary>
        public void DrawOnTexture(TexCoord tex, Color color, int size, Texture2D drawOn = null)
        {
            Texture2D textureToDrawOn = drawOn ?? OverlayTexture;
            float x = tex.u;
            float y = tex.v;
            bool outOfBounds = x < size;
            outOfBounds |= y < size;
            outOfBounds |= x >= textureToDrawOn.Width - size - 1;
            outOfBounds |= y >= textureToDrawOn.Height - size - 1;
            if (outOfBounds) return;

            float posx = x;
            float posy = y;
            Color[] data = { color };
            for (float xx = -size; xx < size; xx++)
            {
                for (float yy = -size; yy < size; yy++)
                {
                    textureToDrawOn.SetData(0, new Rectangle((int)(posx + xx), (int)(posy + yy), 1, 1), data, 0, 1, SetDataOptions.None);
                }
            }
        }

        /// <summary>
        /// Draws the outline of a square with half-side `size`. U is mirrored as Width-1-u, so u =
        /// 10 on a 1024-wide texture lands at x = 1013.
        /// </summary>
        public void DrawBoxOnTexture(TexCoord tex, Color color, int size, Texture2D drawOn = null)
        {
            Texture2D textureToDrawOn = drawOn ?? OverlayTexture;
            float x = textureToDrawOn.Width - 1 - tex.u;
            float y = tex.v;
            bool outOfBounds = x < size;
            outOfBounds |= y < size;
            outOfBounds |= x >= textureToDrawOn.Width - size - 1;
            outOfBounds |= y >= textureToDrawOn.Height - size - 1;
            if (outOfBounds) return;

            float posx = x;
            float posy = y;
            Color[] data = { color };
            for (float n = -size; n < size; n++)
            {
                textureToDrawOn.SetData(0, new Rectangle((int)(posx + n), (int)(posy - size), 1, 1), data, 0, 1, SetDataOptions.None);
                textureToDrawOn.SetData(0, new Rectangle((int)(posx + n), (int)(posy + size), 1, 1), data, 0, 1, SetDataOptions.None);
            }
            for (float n = -size; n < size; n++)
            {
                textureToDrawOn.SetData(0, new Rectangle((int)(posx + size), (int)(posy + n), 1, 1), data, 0, 1, SetDataOptions.None);
                textureToDrawOn.SetData(0, new Rectangle((int)(posx - size), (int)(posy + n), 1, 1), data, 0, 1, SetDataOptions.None);
            }
        }

        /// <summary>
        /// Like DrawBoxOnTexture, but with separate half-width and half-height, and the edge test
        /// uses each one on its own axis.
        /// </summary>
        public void DrawRectOnTexture(TexCoord tex, Color color, int width, int height, Texture2D drawOn = null)
        {
            Texture2D textureToDrawOn = drawOn ?? OverlayTexture;
            float x = (textureToDrawOn.Width - 1) - tex.u;
            float y = tex.v;
            bool outOfBounds = x < width;
            outOfBounds |= y < height;
            outOfBounds |= x >= textureToDrawOn.Width - width - 1;
            outOfBounds |= y >= textureToDrawOn.Height - height - 1;
            if (outOfBounds) return;

            float posx = x;
            float posy = y;
            Color[] data = { color };
            for (float n = -width; n < width; n++)
            {
                textureToDrawOn.SetData(0, new Rectangle((int)(posx + n), (int)(posy - height), 1, 1), data, 0, 1, SetDataOptions.None);
                textureToDrawOn.SetData(0, new Rectangle((int)(posx + n), (int)(posy + height), 1, 1), data, 0, 1, SetDataOptions.None);
            }
            for (float n = -height; n < height; n++)
            {
                textureToDrawOn.SetData(0, new Rectangle((int)(posx + width), (int)(posy + n), 1, 1), data, 0, 1, SetDataOptions.None);
                textureToDrawOn.SetData(0, new Rectangle((int)(posx - width), (int)(posy + n), 1, 1), data, 0, 1, SetDataOptions.None);
            }
        }

        /// <summary>
        /// Scales world units to overlay texels by overlay size / (samples - 1). On a 257 grid with
        /// a 1024 overlay, x = 128 gives u = 512. Z keeps its sign, so world rows give negative v.
        /// </summary>
        public TexCoord WorldCoordToTexCoord(WorldCoord a)
        {
            float xx = a.x * OverlayTexture.Width / (HeightData.GetLength(0) - 1);
            float zz = a.z * OverlayTexture.Height / (HeightData.GetLength(1) - 1);
            return new TexCoord(xx, zz);
        }
        /// <summary>
        /// Scales texels back to world units and negates v into world Z. The height comes from the
        /// interpolated lookup.
        /// </summary>
        public WorldCoord TexCoordToWorldCoord(TexCoord a)
        {
            var x = a.u * (HeightData.GetLength(0) - 1) / OverlayTexture.Width;
            var z = -a.v * (HeightData.GetLength(1) - 1) / OverlayTexture.Height;
            var y = GetExactHeightAt(x, z);
            WorldCoord result = new WorldCoord(x, y, z);
            return result;
        }


        /// <summary>
        /// Shorthand with no range, no fire centre and no attacker, so the fire overlay falls back
        /// to the plain colouring.
        /// </summary>
        public void BuildFowTexture(LineOfSight los, MapSelect mapSelect)
        {
            BuildFowTexture(los, mapSelect, 0, null, null);
        }

        public void BuildFowTexture(LineOfSight los, MapSelect mapSelect, int range, MapCoord? fireCenter,
                                    IPieceAttacker attacker)
        {
            BuildFowTexture(los, mapSelect, false, range, fireCenter, attacker);
        }

        public void BuildFowTexture(LineOfSight los, MapSelect mapSelect, bool drawValidAndInvalid,
                                    int rangeOfFire, MapCoord? fireCenter, IPieceAttacker attacker)
        {
            BuildFowTexture(los, mapSelect, drawValidAndInvalid, rangeOfFire, fireCenter, attacker, null);
        }

        /// <summary>
        /// Clears both shading arrays, makes the FoW array opaque black, paints hex shadings into
        /// the perfect-texture array in layers, then uploads both arrays and pushes shader
        /// parameters again. Layers painted later replace earlier pixels because AddAlpha is false.
        /// </summary>
        public void BuildFowTexture(LineOfSight los, MapSelect mapSelect, bool drawValidAndInvalid,
                                    int rangeOfFire, MapCoord? fireCenter, IPieceAttacker attacker,
                                    List<MapSelect> extraSelectList)
        {
            lock (new object())
            {
                var fowTextureData = FowTextureData;
                var perfectTextureData = PerfectTextureData;

                Array.Clear(FowTextureData, 0, FowTextureData.Length);
                Array.Clear(PerfectTextureData, 0, PerfectTextureData.Length);
                // Only alpha is set, so every FoW texel becomes black at alpha 255.
                for (int i = 0; i < fowTextureData.Length; i++)
                {
                    fowTextureData[i].A = 255;
                }

                // Unbinds texture 0, the indices and vertex stream 0, because XNA does not allow
                // SetData on a resource still set on the device.
                Device.Textures[0] = null;
                Device.Indices = null;
                Device.Vertices[0].SetSource(null, 0, 0);

                // Hex height in FoW texels. With a 64-texel tile, a 512 FoW and a 2048 overlay
                // this gives 64·512/2048 = 16.
                float cellSizeFow = this.HexMap.Measure.HexTileHeight * FowTextureWidth / OverlayTexture.Width;

                // Continuing the example, the cell is (int)25.6 = 25, outerFactor = 0.7·625/4 =
                // 109.375 and totalFactor = 187.5. DrawLOSHex takes outerFactor as its squared
                // radius, about 10.5 texels.
                int cellSizeHex = (int)(1.6f * cellSizeFow);
                float outerFactor = 0.7f * cellSizeHex * cellSizeHex / 4f;
                float totalFactor = 1.2f * cellSizeHex * cellSizeHex / 4f;
                float difference = totalFactor - outerFactor;

                var visibles = los.VisibleHexes.Keys;

                // Hexes missing from VisibleHexes get black at alpha 0.6 in the perfect-texture
                // array.
                foreach (MapCoord mapc in this.HexMap.GetAllCoordsInIndex())
                {
                    if (!visibles.Any(x => x == mapc))
                    {
                        DrawLOSHex(
                            false,
                            0f, 0f, 0f,
                            0.6f,
                            cellSizeHex, totalFactor, outerFactor, perfectTextureData, difference, mapc);
                    }
                }

                // Later layers use a smaller disc. In the example, 0.6·625/4 = 93.75 squared
                // texels, a radius of about 9.7.
                outerFactor = 0.6f * cellSizeHex * cellSizeHex / 4f;
                totalFactor = 1f * cellSizeHex * cellSizeHex / 4f;
                difference = totalFactor - outerFactor;

                // Marks blue, at alpha 0.2, each hex that the line of sight does not list as
                // invalid.
                if (drawValidAndInvalid)
                {
                    foreach (MapCoord mapc in this.HexMap.GetAllCoordsInIndex())
                    {
                        if (!los.InvalidHexes.Contains(mapc))
                        {
                            DrawLOSHex(
                                false,
                                0f, 0f, 1f,
                                0.2f,
                                cellSizeHex, totalFactor, outerFactor, perfectTextureData, difference, mapc);
                        }
                    }

                }

                bool valid;
                bool invalid;

                OptionManager.Instance.ShowLOSOverlay(out valid, out invalid);

                if (valid || invalid)
                {
                    // The fire overlay is more opaque (0.5) when invalid hexes are shown, and 0.2
                    // otherwise.
                    float alpha = invalid ? 0.5f : 0.2f;

                    var fires = los.FireHexes.Keys;

                    foreach (MapCoord p in fires)
                    {
                        if (fireCenter.HasValue)
                        {
                            // Hex distance truncated to an integer. Within the range is full
                            // colour, up to twice the range is dimmer, and beyond that nothing is
                            // drawn.
                            int dist = (int)MapCoord.Dist(p, fireCenter.Value);
                            // Red marks hexes outside the attacker's forward arc, and yellow marks
                            // those inside it or when there is no attacker.
                            if (attacker != null && !attacker.IsInForwardArc(p))
                            {
                                if (dist <= rangeOfFire)
                                {
                                    DrawLOSHex(false, 1f, 0f, 0f, alpha, cellSizeHex, totalFactor, outerFactor,
                                               perfectTextureData, difference, p, null, 1);
                                }
                                else if (dist <= 2 * rangeOfFire)
                                {
                                    DrawLOSHex(false, 0.66f, 0f, 0f, alpha, cellSizeHex, totalFactor, outerFactor,
                                               perfectTextureData, difference, p, null, 1);
                                }
                            }
                            else
                            {
                                if (dist <= rangeOfFire)
                                {
                                    DrawLOSHex(false, 1f, 1f, 0f, alpha, cellSizeHex, totalFactor, outerFactor,
                                               perfectTextureData, difference, p, null, 1);
                                }
                                else if (dist <= 2 * rangeOfFire)
                                {
                                    DrawLOSHex(false, 0.66f, 0.66f, 0f, alpha, cellSizeHex, totalFactor, outerFactor,
                                               perfectTextureData, difference, p, null, 1);
                                }
                            }
                        }
                        else
                        {
                            DrawLOSHex(false, 1f, 1f, 0f, alpha, cellSizeHex, totalFactor, outerFactor, perfectTextureData, difference, p, null, 1);
                        }

                    }
                    // Indirect-fire hexes not already in FireHexes get dark red at alpha 0.5.
                    fires = los.IndirectFireHexes.Keys;
                    foreach (MapCoord p in fires)
                    {
                        if (!los.FireHexes.Keys.Contains(p))
                            DrawLOSHex(false, 0.5f, 0f, 0f, alpha, cellSizeHex, totalFactor, outerFactor, perfectTextureData, difference, p);

                    }
                }

                // The current selection is painted blue at alpha 0.2 over everything drawn before.
                if (mapSelect != null)
                {
                    foreach (MapCoord p in mapSelect)
                    {
                        DrawLOSHex(false, 0f, 0f, 1f, 0.2f, cellSizeHex, totalFactor, outerFactor, perfectTextureData, difference, p);
                    }
                }

                if (extraSelectList != null)
                {
                    foreach (MapSelect extraMapSelect in extraSelectList)
                    {
                        if (extraMapSelect == null)
                        {
                            continue;
                        }

                        // Each extra list brings its own colour, converted from bytes to the 0..1
                        // range that DrawLOSHex expects.
                        var r = extraMapSelect.TextureShadeColorForExtraList.R / 255f;
                        var g = extraMapSelect.TextureShadeColorForExtraList.G / 255f;
                        var b = extraMapSelect.TextureShadeColorForExtraList.B / 255f;

                        foreach (MapCoord p in extraMapSelect)
                        {
                            DrawLOSHex(false, r, g, b, 0.2f, cellSizeHex, totalFactor, outerFactor, perfectTextureData, difference,
                                       p);
                        }
                    }
                }
                // One upload per texture for the whole rebuild. Pushing the parameters again binds
                // both textures to the shader.
                FowTexture.SetData(fowTextureData);
                PerfectTexture.SetData(perfectTextureData);

                SetTerrainGroundEffectParameters();
            }
        }


        /// <summary>
        /// Empties only the perfect-texture shading and uploads it. The FoW array is left as it
        /// was.
        /// </summary>
        public void ClearPerfectShading()
        {
            var perfectTextureData = PerfectTextureData;
            Array.Clear(PerfectTextureData, 0, PerfectTextureData.Length);

            PerfectTexture.SetData(perfectTextureData);
        }

        /// <summary>
        /// Paints a disc of squared radius radius2 into the array passed as fowTextureData, centred
        /// on the hex. The maxDist2 and range arguments are not read here. Colour components must
        /// be within 0..1 or Convert.ToByte throws, and 0.66·255 = 168.3 rounds to 168.
        /// </summary>
        private void DrawLOSHex(bool AddAlpha, float red, float green, float blue, float alpha, int cellSizeFow, float maxDist2, float radius2, Color[] fowTextureData, float range, MapCoord mapc, byte[] fowLogicalData = null, byte SetLogicalData = 0)
        {
            byte r = Convert.ToByte(red * 255);
            byte g = Convert.ToByte(green * 255);
            byte b = Convert.ToByte(blue * 255);
            var mapCoord = (TexCoord)mapc;
            // The hex's texture position plus half a tile, with 3 texels extra in x, gives the
            // tile centre in overlay texels.
            var tileCenter = mapCoord + new TexCoord(this.HexMap.Measure.HexTileWidth / 2 + 3, this.HexMap.Measure.HexTileHeight / 2);

            // Scaled to FoW texels and moved back half a cell so the cell's corner lands at (posx,
            // posy), with one texel more in x.
            int posx = (int)(tileCenter.u * this.FowTextureWidth / OverlayTexture.Width) - cellSizeFow / 2 + 1;
            int posy = (int)(tileCenter.v * this.FowTextureHeight / OverlayTexture.Height) - cellSizeFow / 2;
            // A cell that touches or crosses any FoW edge is skipped entirely rather than clipped.
            if (posx > 0 && posx + cellSizeFow < this.FowTextureWidth && posy > 0 && posy + cellSizeFow < this.FowTextureHeight)
            {
                for (int x = 0; x < cellSizeFow; x++)
                {
                    for (int y = 0; y < cellSizeFow; y++)
                    {
                        // Each round of the y loop handles the 32 rows y to y+31. The circle test
                        // in DrawLOSHexLoopInsides decides which of them are written.
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);

                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                        y++;
                        DrawLOSHexLoopInsides(cellSizeFow, posx, posy, x, y, radius2, fowTextureData, alpha, AddAlpha, r, g, b, SetLogicalData, fowLogicalData);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one texel if it lies inside the disc, measured with integer maths from the cell
        /// centre at cellSizeFow/2. The index mirrors x within the row. With W = 512, x = 100, cx =
        /// 5, y = 50 and cy = 3, the index is 512-105 + 53·512 = 27543.
        /// </summary>
        private void DrawLOSHexLoopInsides(int cellSizeFow, int x, int y, int cx, int cy, float radius2, Color[] fowTextureData, float alpha, bool AddAlpha, byte red, byte green, byte blue, byte SetLogicalData, byte[] fowLogicalData)
        {
            int intStuff = (cx - cellSizeFow / 2) * (cx - cellSizeFow / 2) +
                           (cy - cellSizeFow / 2) * (cy - cellSizeFow / 2);
            if (intStuff < radius2)
            {

                var index = this.FowTextureWidth - x - cx + (y + cy) * this.FowTextureWidth;
                if (fowTextureData != null)
                {
                    var a = alpha;
                    // In additive mode the result is the larger of current + alpha and alpha. It
                    // has to stay at or below 1, or the byte conversion below throws.
                    if (AddAlpha)
                    {
                        var currentAlpha = fowTextureData[this.FowTextureWidth - x - cx + (y + cy) * this.FowTextureWidth].A / 256f;
                        a = Math.Max((currentAlpha + a), alpha);
                    }

                    fowTextureData[index].R = red;
                    fowTextureData[index].G = green;
                    fowTextureData[index].B = blue;
                    fowTextureData[index].A = Convert.ToByte(Convert.ToByte(a * 255));
                }

                // Writes the logical marker only when a marker above zero and an array are both
                // supplied. BuildFowTexture passes marker 1 with no array.
                if (SetLogicalData > 0 && fowLogicalData != null)
                {
                    fowLogicalData[index] = SetLogicalData;
                }
            }
        }

        /// <summary>
        /// Uses a saved "&lt;map&gt;_Detail.png" next to the map or in the standard maps folder
        /// unless creation is forced. Otherwise it builds a 1024² map. R holds the tile's atlas
        /// index × 16, G the most common other index nearby, and B that index's share. The result
        /// is then saved beside the map.
        /// </summary>
        public void CreateDetailMap(string mapFullName, bool forceFileCreate)
        {
            if (OverlayTexture == null) return;
            if (mapFullName != null && !forceFileCreate)
            {
                String detailFilename = mapFullName.Replace(".hexmap", "_Detail.png");
                if (!File.Exists(detailFilename))
                {
                    // When the file is not next to the map, the same file name is looked up in the
                    // standard maps folder.
                    detailFilename = AppPath.StandardMapsPath +
                                            Path.GetFileName(detailFilename);
                }
                if (File.Exists(detailFilename))
                {
                    Dispose(ref DisposableDetailMap);
                    DetailMap = (Texture2D)Texture.FromFile(Device, detailFilename);
                    DisposableDetailMap = DetailMap;
                    SetTerrainGroundEffectParameters();
                    return;
                }
            }

            lock (new object())
            {
                // A fresh texture is built, and the device is unbound first so SetData is allowed.
                Texture2D detail = new Texture2D(Device, 1024, 1024);
                Color[] colors = new Color[1024 * 1024];

                Device.Textures[0] = null;
                Device.Indices = null;
                Device.Vertices[0].SetSource(null, 0, 0);

                int x;
                int y;

                float yCoord;
                float xCoord;

                xCoord = 0;
                // Each detail texel steps overlay-width/1024 in u and a negative
                // overlay-height/1024 in v, following the same negative-v convention used for
                // world Z.
                float xChange = (float)OverlayTexture.Width / 1024;
                float yChange = -(float)OverlayTexture.Height / 1024;

                MapCoord mapc;
                for (x = 0; x < 1023; x++)
                {
                    yCoord = 0;
                    for (y = 0; y < 1023; y++)
                    {
                        mapc = (MapCoord)new TexCoord(xCoord, yCoord);
                        if (this.HexMap.IsWithinMapLimits(mapc))
                        {
                            // Index × 16 spreads atlas indexes across the byte, so index 3 becomes
                            // 48.
                            byte diffuseAtlasIndex = (byte)(this.HexMap.GetTile(mapc).GetDiffuseAtlasIndex() * 16);

                            // A tile with index 0 takes the first non-zero index among the prop's
                            // tiles, if it has any.
                            if (diffuseAtlasIndex == 0)
                            {

                                var hp = this.HexMap.GetProp(mapc);
                                if (hp != null)
                                {

                                    foreach (IMapTile myLittleTile in hp.ToIMapTiles())
                                    {
                                        if (myLittleTile.GetDiffuseAtlasIndex() > 0)
                                        {
                                            diffuseAtlasIndex = (byte)(myLittleTile.GetDiffuseAtlasIndex() * 16);
                                            break;
                                        }
                                    }
                                }
                            }

                            colors[1024 - x + y * 1024].R = diffuseAtlasIndex;
                        }
                        else
                        {
                            // Texels outside the map limits get the fixed value 9 × 16.
                            colors[1024 - x + y * 1024].R = 9 * 16;
                        }
                        colors[1024 - x + y * 1024].G = (byte)0;
                        colors[1024 - x + y * 1024].B = (byte)0;
                        yCoord += yChange;
                    }
                    xCoord += xChange;
                }

                Color[] colors2 = new Color[1024 * 1024];
                // The neighbourhood is 33×33 texels (2·16+1), so 16-texel borders are left zero in
                // the second pass.
                int goodness = 16;
                int mostFrequentIndex;
                int mostFrequentTotal;
                for (x = goodness; x < 1023 - goodness; x++)
                {
                    for (y = goodness; y < 1023 - goodness; y++)
                    {
                        colors2[1024 - x + y * 1024].R = colors[1024 - x + y * 1024].R;
                        // A fresh 256-entry histogram per texel counts every R value in the
                        // window.
                        int[] sums = new int[256];
                        for (int xx = x - goodness; xx <= x + goodness; xx++)
                        {
                            for (int yy = y - goodness; yy <= y + goodness; yy++)
                            {
                                byte specific = colors[1024 - xx + yy * 1024].R;
                                sums[specific]++;
                            }
                        }

                        // The texel's own value is removed from the count, so the winner is the
                        // most common different neighbour. On equal counts the lower index wins.
                        sums[colors[1024 - x + y * 1024].R] = 0;
                        mostFrequentIndex = 0;
                        mostFrequentTotal = 0;
                        for (int xx = 0; xx < 256; xx++)
                        {
                            if (sums[xx] > mostFrequentTotal)
                            {
                                mostFrequentIndex = xx;
                                mostFrequentTotal = sums[xx];
                            }
                        }
                        if (mostFrequentTotal > 0)
                        {
                            colors2[1024 - x + y * 1024].G = (byte)mostFrequentIndex;
                            // The share is scaled to 0..255 over the 1089 window texels. 200
                            // matching texels give 255·200/1089 = 46.
                            int percent = 255 * mostFrequentTotal / ((2 * goodness + 1) * (2 * goodness + 1));
                            colors2[1024 - x + y * 1024].B = (byte)percent;
                        }
                        else
                        {
                            colors2[1024 - x + y * 1024].G = (byte)0;
                        }
                    }
                }

                // This generated map is not recorded in DisposableDetailMap.
                detail.SetData(colors2);
                DetailMap = detail;
                SetTerrainGroundEffectParameters();
                if (mapFullName != null)
                {
                    String detailFilename = mapFullName.Replace(".hexmap", "_Detail.png");
                    try
                    {
                        // A failed save to the map's folder is ignored, and the texture still
                        // stays in use for this session.
                        detail.Save(detailFilename, ImageFileFormat.Png);
                    }
                    catch (InvalidOperationException)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Outlines marked regions. A texel gets the colour when 1 or 2 of its 8 neighbours carry
        /// marker 1, since total/3 = 8/3 ≈ 2.67. Border rows and columns one texel wide are not
        /// visited.
        /// </summary>
        private void EdgeFromLogical(float r, float g, float b, Color[] fowTextureData, byte[] fowLogicalData)
        {
            int outlineWidth = 1;
            for (int x = outlineWidth; x < FowTextureWidth - outlineWidth; x++)
            {
                for (int y = outlineWidth; y < FowTextureHeight - outlineWidth; y++)
                {
                    int index = this.FowTextureWidth - x + y * this.FowTextureWidth;
                    float sum = 0;
                    float total = 8 * outlineWidth;
                    int n = outlineWidth;
                    int indexN = this.FowTextureWidth - x + (y - n) * this.FowTextureWidth;
                    int indexS = this.FowTextureWidth - x + (y + n) * this.FowTextureWidth;
                    int indexE = this.FowTextureWidth - (x - n) + y * this.FowTextureWidth;
                    int indexW = this.FowTextureWidth - (x + n) + y * this.FowTextureWidth;

                    int indexNE = this.FowTextureWidth - (x - n) + (y - n) * this.FowTextureWidth;
                    int indexSW = this.FowTextureWidth - (x + n) + (y + n) * this.FowTextureWidth;
                    int indexNW = this.FowTextureWidth - (x - n) + (y - n) * this.FowTextureWidth;
                    int indexSE = this.FowTextureWidth - (x + n) + (y + n) * this.FowTextureWidth;

                    if (fowLogicalData[indexN] == 1) sum++;
                    if (fowLogicalData[indexS] == 1) sum++;
                    if (fowLogicalData[indexE] == 1) sum++;
                    if (fowLogicalData[indexW] == 1) sum++;
                    if (fowLogicalData[indexNE] == 1) sum++;
                    if (fowLogicalData[indexSW] == 1) sum++;
                    if (fowLogicalData[indexNW] == 1) sum++;
                    if (fowLogicalData[indexSE] == 1) sum++;
                    if (sum > 0 && sum < total / 3) fowTextureData[index] = new Color(r, g, b);
                }
            }
        }

        /// <summary>
        /// Inside half the disc radius it writes colours made from the tile centre: R = 1 - u/2048
        /// and G = v/2048. A centre at u = 1024 gives R = 0.5.
        /// </summary>
        private void DrawPerfectHex(int cellSizeFow, float maxDist2, float radius2, Color[] perfectTextureData, float range, MapCoord mapc)
        {
            var mapCoord = (TexCoord)mapc;
            var tileCenter = mapCoord + new TexCoord(this.HexMap.Measure.HexTileWidth / 2 + 3, this.HexMap.Measure.HexTileHeight / 2);

            int posx = (int)(tileCenter.u * this.FowTextureWidth / OverlayTexture.Width) - cellSizeFow / 2;
            int posy = (int)(tileCenter.v * this.FowTextureHeight / OverlayTexture.Height) - cellSizeFow / 2;
            if (posx > 0 && posx + cellSizeFow < this.FowTextureWidth && posy > 0 && posy + cellSizeFow < this.FowTextureHeight)
            {
                for (int x = 0; x < cellSizeFow; x++)
                {
                    for (int y = 0; y < cellSizeFow; y++)
                    {
                        int intStuff = (x - cellSizeFow / 2) * (x - cellSizeFow / 2) +
                                       (y - cellSizeFow / 2) * (y - cellSizeFow / 2);
                        double value = Math.Sqrt(intStuff);
                        double radiusMax = Math.Sqrt(radius2);
                        if (value < radiusMax / 2)
                        {
                            var index = this.FowTextureWidth - posx - x + (posy + y) * this.FowTextureWidth;
                            if (perfectTextureData != null)
                            {
                                perfectTextureData[index] = new Color(1 - (float)tileCenter.u / 2048, (float)tileCenter.v / 2048, 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Soft disc. Alpha is full inside 0.6 of the radius, half up to 0.7, a third up to 0.8,
        /// and beyond that falls off linearly as (r − d)/r, so r = 10 and d = 9 give 0.1·alpha. In
        /// additive mode the sum is capped at alpha.
        /// </summary>
        private void DrawLOSHexShadow(bool AddAlpha, float red, float green, float blue, float alpha, int cellSizeFow, float maxDist2, float radius2, Color[] fowTextureData, float range, MapCoord mapc)
        {
            var mapCoord = (TexCoord)mapc;
            var tileCenter = mapCoord + new TexCoord(this.HexMap.Measure.HexTileWidth / 2 + 3, this.HexMap.Measure.HexTileHeight / 2);

            int posx = (int)(tileCenter.u * this.FowTextureWidth / OverlayTexture.Width) - cellSizeFow / 2;
            int posy = (int)(tileCenter.v * this.FowTextureHeight / OverlayTexture.Height) - cellSizeFow / 2;
            if (posx > 0 && posx + cellSizeFow < this.FowTextureWidth && posy > 0 && posy + cellSizeFow < this.FowTextureHeight)
            {
                for (int x = 0; x < cellSizeFow; x++)
                {
                    for (int y = 0; y < cellSizeFow; y++)
                    {
                        int intStuff = (x - cellSizeFow / 2) * (x - cellSizeFow / 2) +
                                       (y - cellSizeFow / 2) * (y - cellSizeFow / 2);
                        double value = Math.Sqrt(intStuff);
                        double radiusMax = Math.Sqrt(radius2);
                        if (intStuff < radius2)
                        {
                            float a = (float)(alpha * (radiusMax - value) / (radiusMax));
                            if (value < radiusMax * 0.6f)
                            {
                                a = alpha;
                            }
                            else if (value < radiusMax * 0.7f)
                            {
                                a = alpha / 2;
                            }
                            else if (value < radiusMax * 0.8f)
                            {
                                a = alpha / 3;
                            }
                            if (AddAlpha)
                            {
                                float currentAlpha = fowTextureData[this.FowTextureWidth - posx - x + (posy + y) * this.FowTextureWidth].A / 256f;
                                a = Math.Min((currentAlpha + a), alpha);
                            }
                            fowTextureData[this.FowTextureWidth - posx - x + (posy + y) * this.FowTextureWidth] = new Color(red, green, blue, a);
                        }
                    }
                }
            }
        }
        #endregion

        #region ShadowCaster
        /// <summary>
        /// Planar projected shadows for models. Call PreDraw, then InitForDrawing with the light
        /// direction, then DrawShadows for each model, then PostDraw.
        /// </summary>
        public class ShadowCaster
        {
            Plane wallPlane;
            BasicEffect basicEffect;
            public Vector3 shadowLightDir;
            public Matrix shadow;
            private Terrain Terrain;           
            public ShadowCaster(Terrain terrain)
            {
                Terrain = terrain;
            }
            public void Initialize(GraphicsDevice device)
            {
                // This starting plane is replaced by InitForDrawing before any shadow is drawn.
                wallPlane = new Plane(-Vector3.Up, 1.5f);
                basicEffect = new BasicEffect(device, null);
            }

            /// <summary>
            /// The plane with normal -Up and D = 0.8 is y = 0.8. CreateShadow flattens geometry
            /// onto it along the light direction.
            /// </summary>
            public void InitForDrawing(Vector3 lightDir)
            {
                shadowLightDir = lightDir;
                wallPlane = new Plane(-Vector3.Up, 0.8f);
                shadow = Matrix.CreateShadow(shadowLightDir, wallPlane);
            }

            /// <summary>
            /// Tries four depth-stencil formats, best first, against the current display format on
            /// hardware, and throws if the adapter supports none of them.
            /// </summary>
            public static DepthFormat SelectStencilMode()
            {
                GraphicsAdapter adapter = GraphicsAdapter.DefaultAdapter;
                SurfaceFormat format = adapter.CurrentDisplayMode.Format;

                if (adapter.CheckDepthStencilMatch(DeviceType.Hardware, format, format,
                                                          DepthFormat.Depth24Stencil8))
                    return DepthFormat.Depth24Stencil8;
                if (adapter.CheckDepthStencilMatch(DeviceType.Hardware, format, format,
                                                          DepthFormat.Depth24Stencil8Single))
                    return DepthFormat.Depth24Stencil8Single;
                if (adapter.CheckDepthStencilMatch(DeviceType.Hardware, format, format,
                                                          DepthFormat.Depth24Stencil4))
                    return DepthFormat.Depth24Stencil4;
                if (adapter.CheckDepthStencilMatch(DeviceType.Hardware, format, format,
                                                          DepthFormat.Depth15Stencil1))
                    return DepthFormat.Depth15Stencil1;
                throw new InvalidOperationException("Could Not Find Stencil Buffer for Default Adapter");
            }

            /// <summary>
            /// Since pixels pass only while their stencil is 0 and are then incremented to 1, a
            /// second shadow triangle over the same pixel fails. Overlapping shadows therefore
            /// darken once instead of stacking.
            /// </summary>
            public static void PreDraw(GraphicsDevice graphicsDevice)
            {
                // Clear the stencil buffer to 0 as this is the value we will use to
                // prevent overdraw.
                graphicsDevice.Clear(ClearOptions.Stencil, Color.Black, 0, 0);
                // Enable stencil testing
                graphicsDevice.RenderState.StencilEnable = true;

                // Setup the stencil test so that it only passes where the stencil
                // buffer's value at a pixel position equals our reference value of 0
                graphicsDevice.RenderState.ReferenceStencil = 0;
                graphicsDevice.RenderState.StencilFunction = CompareFunction.Equal;
                // Set the stencil buffer to incr when we draw our shadows
                graphicsDevice.RenderState.StencilPass = StencilOperation.Increment;

                // Setup alpha blending as we will need this for shadows
                graphicsDevice.RenderState.AlphaBlendEnable = true;
                graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                graphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            }

            /// <summary>
            /// Changes the model's own BasicEffects (no lights, no ambient, alpha 0.5), and those
            /// settings stay on the effects after this call. Each mesh is flattened by the shadow
            /// matrix and then lifted to sit on the terrain.
            /// </summary>
            public void DrawShadows(Model model, Matrix projection, Matrix view, Matrix worldMatrix)
            {
                // Setup matrices
                foreach (var mesh in model.Meshes)
                {
                    foreach (BasicEffect basicEffect in mesh.Effects)
                    {
                        basicEffect.AmbientLightColor = Vector3.Zero;
                        basicEffect.Alpha = .5f;
                        basicEffect.DirectionalLight0.Enabled = false;
                        basicEffect.DirectionalLight1.Enabled = false;
                        basicEffect.DirectionalLight2.Enabled = false;

                        basicEffect.View = view;
                        basicEffect.Projection = projection;
                        // Uses the matrix from InitForDrawing, so that must run before this draw.
                        basicEffect.World = worldMatrix * shadow;
                        // Looks up the terrain under the flattened mesh's origin, with negative
                        // world Z folded by GetExactHeightAt, and adds 0.01 so the shadow sits
                        // just above the ground.
                        float yValue = Terrain.GetExactHeightAt(basicEffect.World.Translation.X, basicEffect.World.Translation.Z) + 0.01f ;
                        // Shifts the whole flattened mesh vertically by the gap between that
                        // ground height and its current Y.
                        basicEffect.World *= Matrix.CreateTranslation(0, yValue - basicEffect.World.Translation.Y, 0);
                    }

                    mesh.Draw();
                }
            }

            /// <summary>
            /// Switches off the stencil test and blending turned on by PreDraw, so the next draws
            /// are not masked by the shadow stencil.
            /// </summary>
            public static void PostDraw(GraphicsDevice graphicsDevice)
            {
                // Disable stencil & alpha blending...we are finished drawing shadows
                graphicsDevice.RenderState.StencilEnable = false;
                graphicsDevice.RenderState.AlphaBlendEnable = false;
            }
        }
        #endregion

    }
}
