/*
 * Keeps the 3D models, billboards, instanced scenery and decals that decorate the hex map in step
 * with the map's tiles and hex properties. The constructor subscribes to static map events. A tile
 * change removes the old tile's objects and places the new one. A property change places, updates
 * or removes objects for that property's tile, and a property clear drops models at the
 * coordinate. Opening or parsing a map builds ribbons first, then rebuilds every tile's scenery
 * while billboard mesh rebuilding is held off, then rebuilds the terrain texture and finally
 * removes shrubs near ribbons. Placement picks names at random from per-prefix lists that are
 * cached on first use.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using ZalteVan.Controllers.Reports;
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Billboards;
using ZalteVan.ViewSpace.Decals;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.ViewSpace.Scenery;
using ZalteVan.ViewSpace.Trees;
using ZalteVan.DORVADEX;
using ZalteVan.DORVADEX._3DConstruction;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.DORVADEX.StringStuff;

namespace ZalteVan.Controllers.Map
{
    /// <summary>
    /// Every object this class adds carries a MapViewAssociation holding its hex coordinate and
    /// tile, and that association is how later removals and updates find the object again.
    /// </summary>
    public class MapSceneryController
    {
        readonly IHexMap Map;
        readonly Game Game;
        readonly ModelManager ModelManager;
        readonly SceneryManager SceneryManager;
        readonly BillboardManagerManager Bmm;
        readonly InstancedSceneryManagerManager Ismm;
        readonly DecalManager DecalManager;

        readonly Terrain Terrain;

        readonly RibbonManager RibbonManager;

        /// <summary>
        /// Model names per prefix, filled from ModelManager the first time PlaceForIMapTile meets
        /// the prefix and reused from then on without being refreshed.
        /// </summary>
        readonly Dictionary<string, List<string>> PrefixDict = new Dictionary<string, List<string>>();
        /// <summary>
        /// Same per-prefix cache for billboard names taken from the billboard managers.
        /// </summary>
        readonly Dictionary<string, List<string>> BillboardPrefixDict = new Dictionary<string, List<string>>();
        /// <summary>
        /// Same per-prefix cache for instanced scenery names.
        /// </summary>
        readonly Dictionary<string, List<string>> InstancedPrefixDict = new Dictionary<string, List<string>>();

        public MapSceneryController(IHexMap map, ModelManager modelManager, SceneryManager sceneryManager, BillboardManagerManager bmm,
            InstancedSceneryManagerManager ismm, TreeManager treeManager, Game game, Terrain terrain, RibbonManager ribbonManager, DecalManager decalManager)
        {
            // Only these five dependencies are checked for null; the rest are stored as given.
            if (map == null)
                throw new ArgumentNullException("map");
            if (modelManager == null)
                throw new ArgumentNullException("modelManager");
            if (sceneryManager == null)
                throw new ArgumentNullException("sceneryManager");
            if (bmm == null)
                throw new ArgumentNullException("bmm");
            if (ismm == null)
                throw new ArgumentNullException("ismm");

            this.Map = map;
            this.RibbonManager = ribbonManager;
            this.DecalManager = decalManager;

            this.Terrain = terrain;

            this.Game = game;
            this.Ismm = ismm;
            this.SceneryManager = sceneryManager;
            this.ModelManager = modelManager;
            this.Bmm = bmm;

            // These events are static, so the subscription is not tied to the Map instance passed
            // in.
            HexMap.ModifyingPropertyHandler += new HexMap.ModifyingProperty(HexMap_PropChangeEvent);
            HexMap.ClearingPropertyHandler += new HexMap.ClearingProperty(this.HexMap_ClearProperty);
            HexMap.ModifyingTileHandler += new HexMap.ModifyingTile(this.HexMap_ModifyTile);
            // Map opening and map parsing both run the same full rebuild.
            MapController.MapOpening += new MapController.MapOpeningEventHandler(this.GameScene_MapOpening);
            MapParser.MapParsing += new MapParser.MapParsingEventHandler(this.GameScene_MapOpening);
        }

        void HexMap_ModifyTile(MapCoord coord, IMapTile oldTile, IMapTile tile)
        {
            // The old tile's objects must go first, or both tiles' objects would stay on the hex.
            // The new tile is placed with no property, so its models get no view limitation.
            this.RemoveSceneryForMapTile(coord, oldTile);

            this.PlaceForIMapTile(tile, null, null, coord);
        }

        void HexMap_ClearProperty(MapCoord coord, IHexMap map)
        {
            // Selects every SceneryManager entry at the coordinate, whatever tile it came from;
            // billboards and instanced scenery are not touched here.
            var scListRemove = this.SceneryManager.SceneryList.Where(sc =>
                    sc.MapViewAssociation != null
                    && sc.MapViewAssociation.Coord == coord);

            // ToList evaluates the lazy query before Remove changes SceneryList, which the query
            // reads from.
            this.SceneryManager.Remove(scListRemove.ToList());
        }
        void HexMap_PropChangeEvent(MapCoord coord, HexProperty prop, HexProperty.Types type,
            PlayerName? playerViewLimitation,
            TeamName? teamViewLimitation)
        {
            // A positive Number means the property is present on the hex; zero or less removes its
            // scenery.
            if (prop[type].Number > 0)
            {
                // View limits are pushed onto existing models first, so a visibility change still
                // takes effect when placement is skipped below.
                this.UpdateViewAssocForMapTile(coord, HexProperty.IMapTileForType(type), playerViewLimitation, teamViewLimitation);
                // Returning here keeps a repeated change from stacking a second set of models on
                // the hex; only SceneryManager models are checked.
                if (this.ExistsSceneryForMapTile(coord, HexProperty.IMapTileForType(type)))
                    return;

                var mapTile = HexProperty.IMapTileForType(type);

                this.PlaceForIMapTile(mapTile, prop, type, coord);

            }
            else
            {
                this.RemoveSceneryForMapTile(coord, HexProperty.IMapTileForType(type));
            }
        }

        void GameScene_MapOpening(Subject subject)
        {
            // The texture lock is held while ribbons and tiles are placed, then restored to its
            // previous value just before the single BuildTerrainTextureWithTiles call.
            bool mapLocked = this.Map.TextureLocked;
            this.Map.TextureLocked = true;

            GraphicsDeviceManager gdm = Game.Services.GetService(typeof(GraphicsDeviceManager))
                as GraphicsDeviceManager;
            ContentManager content = Game.Services.GetService(typeof(ContentManager))
                as ContentManager;

            subject.Report("Creating Roads and Walls");
            CreateAllRibbons_Command command = new CreateAllRibbons_Command(gdm, content, this.Map, this.Terrain, this.RibbonManager);
            command.Execute();
            // The command's road coordinate lists are copied onto Terrain once the ribbons exist.
            this.Terrain.RoadCoordList = command.RoadCoordList;
            this.Terrain.PavedRoadCoordList = command.PavedRoadCoordList;

            // Billboard meshes stay locked during placement; each manager is unlocked and
            // refreshed once afterwards.
            foreach (BillboardManager bm in Bmm)
                bm.MeshRebuildLocked = true;

            this.PlaceAllTiles(subject);

            foreach (BillboardManager bm in Bmm)
            {
                bm.MeshRebuildLocked = false;
                bm.Refresh(null);
            }

            subject.Report("Rebuild Terrain Texture...");
            this.Map.TextureLocked = mapLocked;
            this.Map.BuildTerrainTextureWithTiles();
            subject.Report("Terrain Texture Done");

            // This runs last so that shrub billboards just placed near ribbons are removed.
            RibbonManager.StrikeShrubsNearRibbons(Bmm);
        }

        /// <summary>
        /// Rebuilds all tile scenery without progress reports, using the same mesh-rebuild lock and
        /// refresh as map opening.
        /// </summary>
        public void PlaceAllTiles()
        {
            foreach (BillboardManager bm in Bmm)
                bm.MeshRebuildLocked = true;

            this.PlaceAllTiles(null);

            foreach (BillboardManager bm in Bmm)
            {
                bm.MeshRebuildLocked = false;
                bm.Refresh(null);
            }
        }

        private void PlaceAllTiles(Subject subject)
        {
            // Everything carrying a MapViewAssociation is removed first from all three managers,
            // so a rebuild does not double objects; scenery without an association stays.
            this.SceneryManager.Remove(
                (x) => x.MapViewAssociation != null);

            this.Ismm.Remove(
                (x) => x.MapViewAssociation != null);

            // LockAll is set before the billboard removal and released only after every coordinate
            // is placed, followed by one RefreshAll.
            this.Bmm.LockAll(true);

            Bmm.Remove((x) => x.MapViewAssociation != null);

            int i = 0;

            int count = this.Map.GetAllCoordsInIndex().Count;

            foreach (MapCoord coord in this.Map.GetAllCoordsInIndex())
            {
                i++;

                IMapTile tile = this.Map.GetTile(coord);

                // The base tile goes first, then one placement per property type with a positive
                // Number; a hex with two present property types gets three placements.
                this.PlaceForIMapTile(tile, null, null, coord);

                HexProperty prop = this.Map.GetProp(coord);
                if (prop != null)
                {
                    foreach (HexProperty.Types type in Enum.GetValues(typeof(HexProperty.Types)))
                    {
                        if (prop[type].Number > 0)
                        {
                            IMapTile mapTile = HexProperty.IMapTileForType(type);
                            // Property types that map to no tile are skipped.
                            if (mapTile != null)
                                this.PlaceForIMapTile(mapTile, prop, type, coord);
                        }
                    }
                }
            }

            this.Bmm.LockAll(false);

            this.Bmm.RefreshAll();
        }

        /// <summary>
        /// Returns true as soon as any SceneryManager model at the coordinate has a name starting
        /// with one of the tile's prefixes. A null tile or null prefix list gives false, and
        /// billboards and instanced scenery are not checked.
        /// </summary>
        bool ExistsSceneryForMapTile(MapCoord coord, IMapTile mapTile)
        {
            if (mapTile == null)
                return false;

            if (mapTile.GetModelAndBillboardPrefixList() != null)
            {
                foreach (string prefix in mapTile.GetModelAndBillboardPrefixList())
                {
                    foreach (Scenery scenery in this.SceneryManager.SceneryList)
                    {
                        if (scenery.MapViewAssociation != null
                            && scenery.MapViewAssociation.Coord == coord
                            && scenery.ModelName != null
                            && scenery.ModelName.SafeStartsWith(prefix))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Overwrites both limits on each matching model at the coordinate; passing nulls clears
        /// them.
        /// </summary>
        void UpdateViewAssocForMapTile(MapCoord coord, IMapTile mapTile, PlayerName? playerViewLimitation, TeamName? teamViewLimitation)
        {
            if (mapTile == null)
                return;

            if (mapTile.GetModelAndBillboardPrefixList() != null)
            {
                foreach (string prefix in mapTile.GetModelAndBillboardPrefixList())
                {
                    foreach (Scenery scenery in this.SceneryManager.SceneryList)
                    {
                        if (scenery.MapViewAssociation != null
                            && scenery.MapViewAssociation.Coord == coord
                            && scenery.ModelName != null
                            && scenery.ModelName.SafeStartsWith(prefix))
                        {
                            scenery.MapViewAssociation.PlayerViewLimitation = playerViewLimitation;
                            scenery.MapViewAssociation.TeamViewLimitation = teamViewLimitation;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a tile's objects from the hex in three passes: models by name prefix, then
        /// billboards and instanced scenery by MapViewAssociation.MatchesTile. A null tile removes
        /// nothing.
        /// </summary>
        void RemoveSceneryForMapTile(MapCoord coord, IMapTile mapTile)
        {
            if (mapTile == null)
                return;

            if (mapTile.GetModelAndBillboardPrefixList() != null)
            {
                foreach (string prefix in mapTile.GetModelAndBillboardPrefixList())
                {
                    // Extra prefixes removed along with the tile's own: with prefix list {"tree"}
                    // and remove list {"stump"}, both "tree_a" and "stump_b" at the coordinate are
                    // removed.
                    string[] removeModelNameList = mapTile.GetListModelPrefixRemove();

                    IEnumerable<Scenery> rList
                        = from x in this.SceneryManager.SceneryList
                          where x.MapViewAssociation != null
                          && x.MapViewAssociation.Coord == coord
                          && x.ModelName != null
                          && (x.ModelName.SafeStartsWith(prefix)
                      || (mapTile != null && removeModelNameList != null
                      && removeModelNameList.Any((yyy) => x.ModelName.SafeStartsWith(yyy))))
                          select x;

                    // ToList again, so the query is evaluated before SceneryList changes.
                    this.SceneryManager.Remove(rList.ToList());
                }
            }

            // This billboard pass runs even when the tile's prefix list is null.
            this.Bmm.Remove(
                (x) => x.MapViewAssociation != null
                    && x.MapViewAssociation.Coord == coord
                    && x.MapViewAssociation.MatchesTile(mapTile));

            if (mapTile.GetModelAndBillboardPrefixList() != null)
            {
                foreach (string prefix in mapTile.GetModelAndBillboardPrefixList())
                {
                    // Instanced removal takes a prefix as well as the predicate, so it runs once
                    // for each of the tile's prefixes.
                    this.Ismm.Remove(prefix,
                        (x) => x.MapViewAssociation != null
                            && x.MapViewAssociation.Coord == coord
                            && x.MapViewAssociation.MatchesTile(mapTile));
                }
            }
        }

        /// <summary>
        /// Places all graphics for one tile on one hex: billboards, instanced scenery, models and a
        /// decal. prop and type are non-null only for property placements, and then they only
        /// supply the models' view limits.
        /// </summary>
        void PlaceForIMapTile(IMapTile tile, HexProperty prop, HexProperty.Types? type, MapCoord coord)
        {
            if (tile == null)
                return;

            // On the paper map, tiles that ask for it get no graphics at all, decals included.
            if (tile.IgnoreGraphicsOnPaperMap()
                && this.Terrain.UsingPaperMap())
                return;

            // The tile computes its positions from the hex center.
            WorldCoord wc = coord.ToCenterOfHexWorldCoord();

            if (tile.GetModelAndBillboardPrefixList() != null)
            {
                List<string> prefixList = tile.GetModelAndBillboardPrefixList();
                foreach (string prefix in prefixList)
                {
                    // The first sight of a prefix fills all three caches, so the later lookups by
                    // prefix in this call find an entry.
                    if (!this.PrefixDict.ContainsKey(prefix))
                        this.PrefixDict[prefix] = this.ModelManager.ListWithPrefix(prefix);

                    if (!this.BillboardPrefixDict.ContainsKey(prefix))
                        this.BillboardPrefixDict[prefix] = this.Bmm.ListWithPrefix(prefix);

                    if (!this.InstancedPrefixDict.ContainsKey(prefix))
                        this.InstancedPrefixDict[prefix] = this.Ismm.ListWithPrefix(prefix);
                }

                // One random prefix serves every billboard in this call, while each instanced
                // object below draws its own prefix.
                string prefo = tile.GetModelAndBillboardPrefixList().GetSingleRandom(FluffyRandGen.GetRandom());
                List<string> billboardsList = this.BillboardPrefixDict[prefo];

                IEnumerable<WorldCoord> billboardCoordinates = tile.GetBillboardCoordinates(this.Map, wc);

                // If the chosen prefix has no billboard names, no billboards are placed, even when
                // other prefixes have some.
                if (billboardCoordinates != null && billboardsList.Count > 0)
                {
                    foreach (WorldCoord billWC in billboardCoordinates)
                    {
                        // Each billboard position gets its own random name; a name with no
                        // matching BillboardManager is skipped.
                        string billboardName = billboardsList.GetSingleRandom(FluffyRandGen.GetRandom());

                        BillboardManager bm = this.Bmm.Find(billboardName);
                        if (bm != null)
                        {
                            MapViewAssociation association
                                = new MapViewAssociation(coord, tile, null);
                            bm.AddBillboardByOptions(billWC, association);
                        }
                    }
                }

                IEnumerable<WorldCoord> instancedSceneryCoords = tile.GetInstancedSceneryCoordinates(this.Map, wc);
                if (instancedSceneryCoords != null)
                {
                    foreach (WorldCoord instWC in instancedSceneryCoords)
                    {
                        prefo = tile.GetModelAndBillboardPrefixList().GetSingleRandom(FluffyRandGen.GetRandom());
                        List<string> instancedSceneryList = this.InstancedPrefixDict[prefo];
                        if (instancedSceneryList.Count > 0)
                        {
                            int littleTreeBaseColor;
                            float treeRadius;
                            Color littleTreeLeafTint;
                            tile.InstancedSceneryInfo(out littleTreeBaseColor, out treeRadius, out littleTreeLeafTint);
                            string instName = instancedSceneryList.GetSingleRandom(FluffyRandGen.GetRandom());

                            MapViewAssociation association
                                = new MapViewAssociation(coord, tile, null);
                            // The first random value is scaled by 2π as the rotation angle. Leaf
                            // tint bytes are scaled to 0..1, so R = 128 gives about 0.502. The
                            // last argument is a second random value scaled by 2π.
                            this.Ismm.AddInstance(instName, instWC,
                                (float)FluffyRandGen.NextDouble() * (float)Math.PI * 2.0f, treeRadius,
                                (float)(littleTreeLeafTint.R) / 255.0f,
                                (float)(littleTreeLeafTint.G) / 255.0f,
                                (float)(littleTreeLeafTint.B) / 255.0f,
                                (float)FluffyRandGen.NextDouble() * (float)Math.PI * 2.0f,
                                association);
                        }
                    }
                }
            }

            // Each entry has a world position and may also carry a name, a prefix and a rotation.
            IEnumerable<WorldCoordAndName> models = tile.GetModelCoordinatesAndName(this.Map, wc, coord);
            if (models != null)
            {
                foreach (WorldCoordAndName wcName in models)
                {
                    string modelName = wcName.Name;

                    // Without an explicit name, a random model is drawn from the cached list for
                    // the entry's own prefix, or else for a random tile prefix; an empty list
                    // skips the entry.
                    if (modelName == null)
                    {
                        string prefix = tile.GetModelAndBillboardPrefixList() == null ? null : tile.GetModelAndBillboardPrefixList().GetSingleRandom(FluffyRandGen.GetRandom());
                        string prefo = wcName.Prefix ?? prefix;

                        if (prefo != null)
                        {
                            List<string> modelList = this.PrefixDict[prefo];
                            if (modelList == null || modelList.Count <= 0)
                                continue;
                            modelName = modelList.GetSingleRandom(FluffyRandGen.GetRandom());
                        }
                    }

                    WorldCoord wCoord = wcName.WorldCoord;
                    TeamName? viewTeamLimit = null;
                    PlayerName? viewPlayerLimit = null;
                    // View limits come only from a property placement, so base tiles and tile
                    // swaps yield unrestricted models.
                    if (prop != null && type != null)
                    {

                        viewTeamLimit
                            = prop[type.Value].OnlyVisibleToTeamName != null
                            ? prop[type.Value].OnlyVisibleToTeamName
                            : (TeamName?)null;
                        viewPlayerLimit
                            = prop[type.Value].OnlyVisibleToPlayer != null
                            ? prop[type.Value].OnlyVisibleToPlayer
                            : (PlayerName?)null;
                    }

                    // An explicit rotation on the entry wins over the tile's rotation for the hex.
                    float rotation = wcName.Rotation != null ? wcName.Rotation.Value : tile.GetRotation(this.Map, coord);

                    this.SceneryManager.AddScenery(modelName, wCoord,
                        new MapViewAssociation(coord, tile, null, viewPlayerLimit, viewTeamLimit),
                        rotation);
                }
            }

            // A decal is added only when the tile names one. It sits at the hex coordinate
            // converted to world space plus half a hex size, at the tile's decal angle.
            string decalName = tile.GetDecalName(coord, this.Map);
            if (!string.IsNullOrEmpty(decalName))
            {
                float decalRotation = tile.GetDecalRotation(coord, this.Map);

                this.DecalManager.AddDecal(decalName, 
                    new DecalObject((WorldCoord)coord + (WorldCoord.GetHexSizeInWorldCoord() / 2.0f), 3.1f)
                    {
                        Angle = decalRotation
                    });
            }
        }
    }
}
