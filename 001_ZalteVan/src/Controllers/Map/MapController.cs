/*
 * Loads a saved hex map file and rebuilds the live map, terrain and scenery state from it. The
 * public OpenMap paths fix the file path first, then derive the texture and height file names by
 * swapping ".hexmap" for another ending. DoOpenMap then deserializes a SaveMapData from the file,
 * and RestoreMap pushes that data into HexMap, the world managers, terrain, water, line of sight
 * and billboards, in that order. Progress messages go through the static MapControllerSubject.
 * MapOpening is raised near the end of a load, and ExtraEndTaskHandler runs last if it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using ZalteVan.Application;
using ZalteVan.Application.SaveGame;
using ZalteVan.Controllers.EditorForms;
using ZalteVan.Controllers.GameScene;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Path=System.IO.Path;
using ZalteVan.Properties;

namespace ZalteVan.Controllers.Map
{
    public class MapController
    {
        readonly HexMap HexMap;
        readonly GameWorld GameWorld;
        /// <summary>
        /// Read through GameScene on each access, so it always reflects the scenario the scene
        /// holds at that moment.
        /// </summary>
        ModelSpace.Scenarios.Scenario Scenario { get { return GameScene.Scenario; } }
        readonly Microsoft.Xna.Framework.Game Game;
        readonly Terrain Terrain;
        readonly ModelSpace.Map.LineOfSight LineOfSight;
        readonly CohController CohController;
        readonly GameScene.GameScene GameScene;

        /// <summary>
        /// RestoreMap invokes this without a null check, so a handler must be subscribed before any
        /// map is opened, or the load throws NullReferenceException.
        /// </summary>
        public static event MapOpeningEventHandler MapOpening;
        /// <summary>
        /// Static and shared by every MapController; all load progress and clear messages are
        /// reported through it.
        /// </summary>
        public static Subject MapControllerSubject = new Subject();

        public delegate void ExtraEndTask(); 
        public delegate void MapOpeningEventHandler(Subject subject);

        /// <summary>
        /// Optional callback that RestoreMap calls after shrubs are placed and before the final
        /// "finished" message; when it is null, that step is skipped.
        /// </summary>
        public ExtraEndTask ExtraEndTaskHandler;

        public MapController(HexMap hexMap, GameWorld gameWorld, ModelSpace.Scenarios.Scenario scenario, 
            Microsoft.Xna.Framework.Game game, Terrain terrain, ModelSpace.Map.LineOfSight lineOfSight, 
            CohController cohController, GameScene.GameScene gameScene)
        {
            HexMap = hexMap;
            GameWorld = gameWorld;
            Game = game;
            Terrain = terrain;
            LineOfSight = lineOfSight;
            CohController = cohController;
            GameScene = gameScene;
        }

        /// <summary>
        /// If the given path does not exist, only its file name is kept and looked up in the
        /// standard maps folder; for example, a missing "D:\x\foo.hexmap" becomes StandardMapsPath
        /// + "foo.hexmap".
        /// </summary>
        public bool OpenMap(string mapLongFilename)
        {
            MapLongFilename = mapLongFilename;
            if(!File.Exists(MapLongFilename))
                MapLongFilename = AppPath.StandardMapsPath + Path.GetFileName(MapLongFilename);
            return OpenMap();
        }

        /// <summary>
        /// Does the same as OpenMap() but stores the outcome in OpenMapResult instead of returning
        /// it; MapLongFilename must be set first.
        /// </summary>
        public void OpenMapVoid()
        {
            OpenMapResult = OpenMap();
        }

        public string MapLongFilename { get; set; }
        public bool OpenMapResult;

        public bool OpenMap()
        {
            object localObject = new object();
            string mapDirectory, terrainTextureFilename, terrainHeightFilename;
            SaveMapData savedData;

            lock (localObject)
            {
                // Every ".hexmap" occurrence is replaced, so "maps\foo.hexmap" gives
                // "maps\foo.png" and "maps\foo_height.bmp". These names come from MapLongFilename
                // before DoOpenMap, which can still rewrite that path.
                mapDirectory = Path.GetDirectoryName(MapLongFilename);
                terrainTextureFilename = MapLongFilename.Replace(".hexmap", ".png");
                terrainHeightFilename = MapLongFilename.Replace(".hexmap", "_height.bmp");
                // On failure nothing has been restored yet, and DoOpenMap has already shown the
                // error box.
                if(!DoOpenMap(out savedData)) return false;
                RestoreMap(terrainTextureFilename, mapDirectory, terrainHeightFilename, savedData);
            }
            return true;
        }

        /// <summary>
        /// Loads the file like OpenMap(), then replaces its tiles, properties and HexMap.Save with
        /// the caller's values before restoring. The given path is used as is, with no
        /// standard-folder fallback before the names are derived.
        /// </summary>
        public bool OpenMap(string mapLongFilename, Dictionary<MapCoord, IMapTile> mapTiles,
            Dictionary<MapCoord, HexProperty> mapProperties, HexMap.SaveData mapData)
        {
            object localObject = new object();
            string mapDirectory, terrainTextureFilename, terrainHeightFilename;
            SaveMapData savedData, combinedData;

            lock (localObject)
            {
                MapLongFilename = mapLongFilename;
                mapDirectory = Path.GetDirectoryName(MapLongFilename);
                terrainTextureFilename = MapLongFilename.Replace(".hexmap", ".png");
                terrainHeightFilename = MapLongFilename.Replace(".hexmap", "_height.bmp");
                if(!DoOpenMap(out savedData)) return false;

                // Applied to HexMap before RestoreMap, and folded into combinedData together with
                // the file's own data.
                HexMap.RestoreMapTiles(mapTiles);
                HexMap.RestoreMapProperties(mapProperties);
                HexMap.Save = mapData;

                combinedData = new SaveMapData(savedData, mapTiles, mapProperties, mapData);
                RestoreMap(terrainTextureFilename, mapDirectory, terrainHeightFilename, combinedData);
            }
            return true;
        }

        bool DoOpenMap(out SaveMapData data)
        {
            MapControllerSubject.Report(ObserverMsg.ClearMessage);
            MapControllerSubject.Report(Resources.MapController_DoOpenMap_Preparing_Map_Data___);

            // The out value must be assigned on every return path; this snapshot of the current
            // world is what callers receive when the method returns false.
            data = new SaveMapData(HexMap, GameWorld.BillboardManagerManager, GameWorld.SceneryManager, GameWorld.PersistentDecals);
            MapControllerSubject.Report(Resources.MapController_DoOpenMap_Reading_Map_Data___);

            // Same fallback as OpenMap(string), so the parameterless and overload paths also try
            // the standard maps folder.
            if (!File.Exists(MapLongFilename))
                MapLongFilename = AppPath.StandardMapsPath + Path.GetFileName(MapLongFilename);

            if (!File.Exists(MapLongFilename))
            {
                MessageBox.Show(string.Format(Resources.MapController_DoOpenMap_Error_Loading_Map__File_Not_Found___0_,
                                MapLongFilename));
                return false;
            }

            // The binder is set on the formatter, so type lookups during deserialization go
            // through GameFileBinder.
            var bFormat = new BinaryFormatter { Binder = new DORVADEX.Serializers.GameFileBinder() };
            try
            {
                using (Stream fStream = File.OpenRead(MapLongFilename))
                    data = (SaveMapData)bFormat.Deserialize(fStream);
            }
            catch (Exception me)
            {
                // Any exception from opening, reading or casting ends up here; the message is
                // shown and the load stops with false.
                MessageBox.Show(me.Message, Resources.MapController_DoOpenMap_Error_Loading_Map);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The order matters: map data is restored first, the water height is applied before
        /// terrain and water are built, LOS data is loaded before the fog texture is built from it,
        /// and MapOpening comes after terrain and LOS are ready.
        /// </summary>
        void RestoreMap(string texFilenameIn, string path, string hgtFilename, SaveMapData data)
        {
            MapControllerSubject.Report(Resources.MapController_RestoreMap_Restoring_Map_Data___); 
            // The final flag is true unless the terrain is in paper-map mode.
            data.Restore(HexMap, GameWorld.BillboardManagerManager, GameWorld.SceneryManager, GameWorld.DecalManager,  !Terrain.UsingPaperMap());
            GameWorld.RibbonManager.Clear();

            // A height stored in the map only overrides the scenario's water height when it has a
            // value; otherwise the scenario keeps its own.
            if (HexMap.Save.DefaultWaterPlaneHeight != null)
                Scenario.WaterProperty.Height = HexMap.Save.DefaultWaterPlaneHeight.Value;

            // The GraphicsDevice and the ContentManager used below are both fetched from the
            // game's service container.
            var device = (GraphicsDevice)Game.Services.GetService(typeof(GraphicsDevice));

            MapControllerSubject.Report(Resources.MapController_RestoreMap_Initializing_Terrain___);

            Terrain.Initialize(device, HexMap, hgtFilename, texFilenameIn);

            var content = (ContentManager)Game.Services.GetService(typeof(ContentManager));
            Terrain.RebuildWater(content, Scenario.WaterProperty);

            // Water tiles are only created when the scenario has a water plane and the terrain is
            // not a paper map; they use the possibly overridden height.
            if (Scenario.HasWaterPlane && !GameScene.Terrain.UsingPaperMap())
            {
                MapControllerSubject.Report(Resources.MapController_RestoreMap_Creating_Water_Tiles___);
                HexMap.SetWaterTiles(true, new WaterTile(), Scenario.WaterProperty.Height);
            }
            
            HexMap.SetNames(path, Path.GetFileName(MapLongFilename), Path.GetFileName(texFilenameIn), Path.GetFileName(hgtFilename));
            // Uses the current MapLongFilename, which may already point at the standard folder;
            // "foo.hexmap" gives "foo.los".
            var losFile = MapLongFilename.Replace(".hexmap", ".los");
            MapControllerSubject.Report(Resources.MapController_RestoreMap_Opening_Line_of_Sight_Data___);
            LineOfSight.OpenLOSFile(losFile, HexMap);
            Terrain.BuildFowTexture(LineOfSight, HexMap.MoveSelection, 0, null, null);
            MapControllerSubject.Report(Resources.MapController_RestoreMap_Creating_Detail_Textures___);
            CohController.UpdateAll();
            CohController.ClearEditorBillboards(GameWorld.BillboardManagerManager);

            MapControllerSubject.Report(Resources.MapController_RestoreMap_Initializing_Map_Objects___);
            // Handlers receive the shared subject, through which they can report their own
            // progress.
            MapOpening(MapControllerSubject);

            // Shrubs are skipped on paper maps, matching the water-tile check above.
            if (!GameScene.Terrain.UsingPaperMap())
            {
                MapControllerSubject.Report(Resources.MapController_RestoreMap_Placing_Shrubbery___);
                ShrubMaker.AddAllShrubs(GameScene, GameWorld.BillboardManagerManager);
            }

            if (ExtraEndTaskHandler != null)
                ExtraEndTaskHandler();

            MapControllerSubject.Report(Resources.MapController_RestoreMap_Finished_Loading_Map);
        }
    }
}
