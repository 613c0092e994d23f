/*
 * Holds the hex board's state: a dictionary of area tiles, a dictionary of hex properties, save
 * data with names and limits, four hex selections, and a Measure that converts between map, world
 * and texture coordinates. Reads fall back to a shared clear tile and an empty property, so only
 * hexes that were set are stored. The hex index gives every hex inside the texture and the limits
 * a fixed order; it is built lazily and dropped when the limits or the save data change. Tile and
 * property changes raise static events. SetTile, ClearTile, ClearProperties and the directional
 * setters also rebuild the terrain's detail texture unless it is locked, while MapChanged tells
 * that rebuild whether the saved detail map still fits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalteVan.Application;
using ZalteVan.Controllers;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Models3d;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// The hex board: the area tile and the property (fortifications, mines, smoke, roads, walls...)
    /// of each hex, the selections, the map limits and names, and heights taken from the terrain.
    /// A hex with nothing set reads as clear ground with an empty property.
    /// </summary>
    public class HexMap : IHexMap, IMapHeight
    {
        public delegate void ModifyingProperty(MapCoord coord, HexProperty prop, HexProperty.Types type, PlayerName? playerViewLimitation, TeamName? teamViewLimitation);
        /// <summary>
        /// The events are static, so they are shared by every HexMap; handlers receive the hex and
        /// its property after the change has been made.
        /// </summary>
        public static event ModifyingProperty ModifyingPropertyHandler;

        public delegate void ClearingProperty(MapCoord coord, IHexMap map);
        public static event ClearingProperty ClearingPropertyHandler;

        public delegate void ModifyingTile(MapCoord coord, IMapTile oldTile, IMapTile tile);
        /// <summary>
        /// Handlers get the tile before and after the change; a removed tile is reported as the
        /// default clear tile.
        /// </summary>
        public static event ModifyingTile ModifyingTileHandler;

        /// <summary>
        /// What a map file keeps besides its tiles and properties: names, limits and water height.
        /// </summary>
        [Serializable]
        public class SaveData
        {
            public MapCoord? MapLimitBottomLeft;
            public MapCoord? MapLimitUpperRight;
            public float? DefaultWaterPlaneHeight;
            public string MapPathName;
            public string MapName;
            public string TexName;
            public string HeightName;

            public void SetMapLimitBottomLeft(MapCoord c, HexMap map)
            {
                MapLimitBottomLeft = c;
                // Dropping the index makes the next lookup rebuild it with the new limit, and
                // MapChanged is passed to the next detail-texture build.
                map.CoordIndex = null;
                map.MapChanged = true;
            }

            public void SetMapLimitUpperRight(MapCoord c, HexMap map)
            {
                MapLimitUpperRight = c;
                map.CoordIndex = null;
                map.MapChanged = true;
            }

            /// <summary>
            /// Points MapPathName at the folder that holds the map now (a save may come from another machine).
            /// </summary>
            public void FixMapPath(string scenarioMapFilename)
            {
                if (string.IsNullOrEmpty(scenarioMapFilename))
                    return;
                // Tries the saved folder, then the custom maps folder, then the standard maps
                // folder, and takes the first that holds the file. If none does, it keeps the
                // saved folder, or uses the standard folder when that is null.
                MapPathName = new[] { MapPathName, AppPath.CustomMapsPath, AppPath.StandardMapsPath }
                    .FirstOrDefault(p => p != null && File.Exists(Path.Combine(p, scenarioMapFilename))) ?? MapPathName ?? AppPath.StandardMapsPath;
            }
        }

        /// <summary>
        /// A set of hexes computed from the map; Get returns a fresh copy each time.
        /// </summary>
        public class CoordList
        {
            /// <summary>
            /// The function runs again on every Get, so the list reflects the map at the time of
            /// the call.
            /// </summary>
            private readonly Func<IEnumerable<MapCoord>> Source;

            public CoordList(Func<IEnumerable<MapCoord>> source)
            {
                Source = source;
            }

            public List<MapCoord> Get()
            {
                return Source().ToList();
            }
        }

        /// <summary>
        /// One shared instance stands for every hex that has no tile entry.
        /// </summary>
        private static readonly IMapTile DefaultTile = new ClearTile();

        private readonly Terrain Terrain;
        private Dictionary<MapCoord, IMapTile> Tiles = new Dictionary<MapCoord, IMapTile>();
        private Dictionary<MapCoord, HexProperty> Properties = new Dictionary<MapCoord, HexProperty>();
        private SaveData m_Save = new SaveData();
        /// <summary>
        /// Null means the index must be rebuilt; the next read of Index fills it.
        /// </summary>
        private (List<MapCoord> Coords, Dictionary<MapCoord, int> Indices)? CoordIndex;
        /// <summary>
        /// The texture size the index was built for; a different size forces a rebuild.
        /// </summary>
        private Vector2 IndexedTextureSize;
        /// <summary>
        /// Set by tile edits, directional features, cleared properties and new limits; only
        /// RestoreMapTiles resets it.
        /// </summary>
        private bool MapChanged;

        /// <summary>Hexes whose property blocks sight at any height (thick smoke).</summary>
        public readonly CoordList BlockList;

        /// <summary>Hexes with smoke, which modifies fire passing through them.</summary>
        public readonly CoordList CombatAlongList;

        public HexMap(Application.ZalteVan game, Terrain terrain)
        {
            Terrain = terrain;
            Measure = new HexMapMeasure(this, terrain);
            MoveSelection = new MoveMapSelect(this);
            TargetSelection = new MapSelect(this);
            IndirectFireSelection = new MapSelect(this);
            ArtillerySelection = new MapSelect(this);
            // Both queries read the Properties field when Get runs, so they still work after
            // RestoreMapProperties replaces the dictionary.
            BlockList = new CoordList(() => Properties.Where(p => p.Value.ToIMapTiles().Any(t => t.DoesBlockSightAnyHeight())).Select(p => p.Key));
            // A hex is listed when either smoke property has a number above zero.
            CombatAlongList = new CoordList(() => Properties.Where(p => p.Value[HexProperty.Types.Smoke1].Number > 0 || p.Value[HexProperty.Types.Smoke2].Number > 0).Select(p => p.Key));
        }

        #region Names, selections, limits

        public HexMapMeasure Measure { get; private set; }

        public string HexMapFilename => Save.MapName;

        public string HeightMapFilename => Save.HeightName;

        /// <summary>Full path of the .hexmap file, or null for a map without a name.</summary>
        public string FullName => Save.MapName == null ? null : Path.Combine(Save.MapPathName ?? "", Save.MapName);

        public SaveData Save
        {
            get { return m_Save; }
            set
            {
                m_Save = value;
                // New save data may carry other limits, so the index is dropped.
                CoordIndex = null;
            }
        }

        /// <summary>
        /// Returns a copy of the keys, so callers may add or clear properties while looping over
        /// it.
        /// </summary>
        public IEnumerable<MapCoord> PropertyCoordList => Properties.Keys.ToList();

        public MapSelect MoveSelection { get; set; }
        public MapSelect TargetSelection { get; set; }
        public MapSelect IndirectFireSelection { get; set; }
        public MapSelect ArtillerySelection { get; set; }

        public IEnumerable<MapSelect> MapSelectList => new[] { MoveSelection, TargetSelection, IndirectFireSelection, ArtillerySelection };

        public bool TextureLocked { get; set; }

        /// <summary>The hex in the middle of the map (of its limits, when set).</summary>
        public MapCoord MapCenter
        {
            get
            {
                List<MapCoord> all = GetAllCoordsInIndex();
                if (all.Count == 0)
                    return new MapCoord();
                // Averages the texture positions of all indexed hexes, adds half a tile's width
                // and height, and converts back. For example, positions (0, 0) and (100, 0) with
                // 80 by 70 tiles average to (50, 0) and are looked up at (90, 35).
                Vector2 sum = all.Aggregate(Vector2.Zero, (s, c) => s + (Vector2)Measure.MapCoordToTexCoord(c));
                return Measure.TexCoordToMapCoord(new TexCoord(sum / all.Count) + new TexCoord(Measure.HexTileWidth / 2, Measure.HexTileHeight / 2));
            }
        }

        public IEnumerable<MapCoord> AllCoord => GetAllCoordsInIndex();

        public void ClearNames()
        {
            SetNames(null, null, null, null);
        }

        public void SetNames(string mapPathName, string mapName, string texName, string heightName)
        {
            Save.MapPathName = mapPathName;
            Save.MapName = mapName;
            Save.TexName = texName;
            Save.HeightName = heightName;
        }

        public bool IsWithinMapLimits(MapCoord c)
        {
            MapCoord? ur = Save.MapLimitUpperRight, bl = Save.MapLimitBottomLeft;
            // A limit that is not set leaves its two sides open; with both limits unset every hex
            // passes.
            return (ur == null || (!c.IsRightOfVertLineThrough(ur.Value) && !c.IsAboveHorizLineThrough(ur.Value)))
                   && (bl == null || (!c.IsLeftOfVertLineThrough(bl.Value) && !c.IsBelowHorizLineThrough(bl.Value)));
        }

        public bool IsWithinMapLimits(WorldCoord w)
        {
            return IsWithinMapLimits(Measure.WorldCoordToMapCoord(w));
        }

        /// <summary>
        /// bottomLeft is the outer corner with the larger x and the more negative z.
        /// </summary>
        public bool GetMapLimitsInWorldCoord(out WorldCoord bottomLeft, out WorldCoord upperRight)
        {
            MapCoord? ur = Save.MapLimitUpperRight, bl = Save.MapLimitBottomLeft;
            // bottomLeft adds a whole hex size to the bottom-left hex's world position, while
            // upperRight is the upper-right hex's position as it is. An unset limit gives the zero
            // coordinate and makes the method return false.
            bottomLeft = bl == null ? new WorldCoord() : Measure.MapCoordToWorldCoord(bl.Value) + Measure.HexSizeInWorldCoord;
            upperRight = ur == null ? new WorldCoord() : Measure.MapCoordToWorldCoord(ur.Value);
            return bl != null && ur != null;
        }

        #endregion

        #region Index of hexes

        /// <summary>
        /// Every hex whose box lies in the overlay texture and within the map limits, in a fixed order
        /// (the .los table is indexed by it). Rebuilt when the limits or the texture size change.
        /// </summary>
        private (List<MapCoord> Coords, Dictionary<MapCoord, int> Indices) Index
        {
            get
            {
                Vector2 textureSize = Measure.TextureSize;
                if (CoordIndex == null || IndexedTextureSize != textureSize)
                {
                    IndexedTextureSize = textureSize;
                    // After the first full tile, each further column adds three quarters of a tile
                    // width. For example, a 1000-wide texture with 80-wide tiles gives (1000 - 80)
                    // / 60 = 15.33, so 15, and columns 0 to 15.
                    int columns = (int)((textureSize.X - Measure.HexTileWidth) / (0.75f * Measure.HexTileWidth));
                    // Rows are counted in half-tile steps. For example, a 700-high texture with
                    // 70-high tiles gives (700 - 70) / 35 = 18.
                    int rows = (int)((textureSize.Y - Measure.HexTileHeight) / (0.5f * Measure.HexTileHeight));
                    var coords = new List<MapCoord>();
                    for (int q = 0; q <= columns; q++)
                        for (int p = q % 2; p <= rows; p += 2)
                        {
                            // p starts at q's parity and steps by 2, so p + q and p - q are both
                            // even and halve exactly. For example, q = 1 and p = 3 give
                            // MapCoord(2, 1), and q = 3 and p = 1 give MapCoord(2, -1).
                            var c = new MapCoord((p + q) / 2, (p - q) / 2);
                            if (IsWithinMapLimits(c))
                                coords.Add(c);
                        }
                    // The dictionary maps each hex back to its list position, so an index lookup
                    // costs one hash probe.
                    CoordIndex = (coords, Enumerable.Range(0, coords.Count).ToDictionary(i => coords[i]));
                }
                return CoordIndex.Value;
            }
        }

        public int GetNumberCoords()
        {
            return Index.Coords.Count;
        }

        public List<MapCoord> GetAllCoordsInIndex()
        {
            // Returns a copy, so callers cannot change the shared index.
            return new List<MapCoord>(Index.Coords);
        }

        public int GetIndexForCoord(MapCoord c)
        {
            int i;
            return Index.Indices.TryGetValue(c, out i) ? i : -1;
        }

        public int GetIndexForCoordUnsafeAndFast(MapCoord c)
        {
            // Throws KeyNotFoundException for a hex outside the index, whereas GetIndexForCoord
            // returns -1.
            return Index.Indices[c];
        }

        public bool IsOnMap(MapCoord c)
        {
            return GetIndexForCoord(c) >= 0;
        }

        /// <summary>
        /// The hexes on the map within radius of coord, coord included.
        /// </summary>
        public IEnumerable<MapCoord> GetNeighborList(MapCoord coord, int radius)
        {
            var list = new List<MapCoord>();
            // Scans the square of offsets around coord and keeps those within hex distance radius
            // that are on the map. Radius 0 gives just coord if it is on the map, and an off-map
            // coord is left out.
            for (int du = -radius; du <= radius; du++)
                for (int dv = -radius; dv <= radius; dv++)
                {
                    MapCoord c = coord + new MapCoord(du, dv);
                    if (MapCoord.Dist(coord, c) <= radius && IsOnMap(c))
                        list.Add(c);
                }
            return list;
        }

        #endregion

        #region Heights and sight

        public float GetExactTerrainHeight(WorldCoord c)
        {
            return Terrain == null ? 0 : Terrain.GetExactHeightAt(c);
        }

        public float GetViewHeight_NoTileHeight(WorldCoord c)
        {
            // Same as GetExactTerrainHeight; no tile heights are added.
            return GetExactTerrainHeight(c);
        }

        /// <summary>
        /// Terrain height plus the height of the tiles in the hex (woods and buildings add, a balka takes away).
        /// </summary>
        public float GetViewHeight(WorldCoord c)
        {
            // The hex is found from c, so any point in a hex gets that hex's tile heights added to
            // the terrain height at the point itself.
            return GetExactTerrainHeight(c) + GetIMapTiles(Measure.WorldCoordToMapCoord(c)).Sum(t => t.GetHeight());
        }

        public float GetViewHeight(MapCoord c)
        {
            return GetViewHeight(Center(c));
        }

        /// <summary>
        /// Terrain height at the hex's centre.
        /// </summary>
        public float GetHeight(MapCoord c)
        {
            return GetExactTerrainHeight(Center(c));
        }

        /// <summary>
        /// How many whole height steps a is above b (negative when below).
        /// </summary>
        public int HeightStepDifference(MapCoord a, MapCoord b)
        {
            // The cast truncates toward zero, so a difference of 1.5 divisors gives 1 and -1.5
            // gives -1.
            return (int)((GetHeight(a) - GetHeight(b)) / Terrain.HeightStepDivisor);
        }

        public bool DoesBlockSightAnyHeight(MapCoord coord)
        {
            return GetIMapTiles(coord).Any(t => t.DoesBlockSightAnyHeight());
        }

        public bool DoesBlockSight(MapCoord c, float height)
        {
            return GetIMapTiles(c).Any(t => t.DoesBlockSight(height));
        }

        private WorldCoord Center(MapCoord c)
        {
            // Adds half the hex size to the hex's world position; GetHeight, and through it
            // SetWaterTiles, samples the terrain here.
            return Measure.MapCoordToWorldCoord(c) + Measure.HexSizeInWorldCoord * 0.5f;
        }

        #endregion

        #region Tiles

        public IMapTile GetTile(MapCoord c)
        {
            IMapTile tile;
            return Tiles.TryGetValue(c, out tile) ? tile : DefaultTile;
        }

        /// <summary>
        /// The area tile followed by the tiles of the hex's property.
        /// </summary>
        public IEnumerable<IMapTile> GetIMapTiles(MapCoord c)
        {
            HexProperty prop;
            IEnumerable<IMapTile> tiles = new[] { GetTile(c) };
            // A hex without a property yields only its area tile, so the sequence always has at
            // least one element.
            return Properties.TryGetValue(c, out prop) ? tiles.Concat(prop.ToIMapTiles()) : tiles;
        }

        public void SetTile(MapCoord c, IMapTile m)
        {
            SetTileWithoutRebuilding(c, m);
            // Each call rebuilds the whole detail texture; when setting many hexes, use
            // SetTileWithoutRebuilding and rebuild once at the end.
            BuildTerrainTextureWithTiles();
        }

        public void SetTileWithoutRebuilding(MapCoord c, IMapTile m)
        {
            IMapTile old = GetTile(c);
            Tiles[c] = m;
            MapChanged = true;
            // The old tile is read before the write so handlers get both; for a hex with no entry
            // it is the default clear tile.
            ModifyingTileHandler?.Invoke(c, old, m);
        }

        public void ClearTile(MapCoord c)
        {
            ClearTileWithoutRebuilding(c);
            BuildTerrainTextureWithTiles();
        }

        public void ClearTileWithoutRebuilding(MapCoord c)
        {
            IMapTile old = GetTile(c);
            Tiles.Remove(c);
            MapChanged = true;
            ModifyingTileHandler?.Invoke(c, old, DefaultTile);
        }

        /// <summary>
        /// Floods every hex whose centre lies below the water plane.
        /// </summary>
        public void SetWaterTiles(bool hasWaterPlane, IMapTile waterTile, float waterPlaneHeight)
        {
            // When hasWaterPlane is false the filter drops every hex and nothing changes. No
            // rebuild happens here, so BuildTerrainTextureWithTiles is needed afterwards to show
            // the water.
            foreach (MapCoord c in GetAllCoordsInIndex().Where(c => hasWaterPlane && GetHeight(c) < waterPlaneHeight))
                SetTileWithoutRebuilding(c, waterTile);
        }

        /// <summary>
        /// Rebuilds the terrain's detail texture from the tiles, unless TextureLocked. A saved detail map
        /// is used as long as the map has not changed since it was restored.
        /// </summary>
        public void BuildTerrainTextureWithTiles()
        {
            if (TextureLocked || Terrain == null)
                return;
            Terrain.CreateDetailMap(FullName, MapChanged);
        }

        public Dictionary<MapCoord, IMapTile> GetMapTilesCopy()
        {
            // Only the dictionary is new; the tile objects in it are the ones the map holds.
            return new Dictionary<MapCoord, IMapTile>(Tiles);
        }

        public void RestoreMapTiles(Dictionary<MapCoord, IMapTile> v)
        {
            // Copies the given dictionary so later edits do not reach the caller's, and treats
            // null as empty. It also clears MapChanged, so the next texture build may use the
            // saved detail map.
            Tiles = new Dictionary<MapCoord, IMapTile>(v ?? new Dictionary<MapCoord, IMapTile>());
            MapChanged = false;
        }

        #endregion

        #region Properties

        public HexProperty GetProp(MapCoord c)
        {
            HexProperty prop;
            // For a hex without a property this returns a new object that is not stored, so
            // changes to it do not reach the map; SetProp stores one.
            return Properties.TryGetValue(c, out prop) ? prop : new HexProperty();
        }

        public HexProperty.OneProperty GetProp(MapCoord c, HexProperty.Types type)
        {
            return GetProp(c)[type];
        }

        public int GetPropNumber(MapCoord c, HexProperty.Types t)
        {
            return GetProp(c)[t].Number;
        }

        private HexProperty GetOrAddProp(MapCoord c)
        {
            HexProperty prop;
            // The first write to a hex creates and stores an empty property for it.
            if (!Properties.TryGetValue(c, out prop))
                Properties[c] = prop = new HexProperty();
            return prop;
        }

        public void SetProp(MapCoord c, HexProperty.Types type)
        {
            SetProp(c, type, null, null);
        }

        /// <summary>
        /// Keeps the direction and a count of at least one, and sets who may see it.
        /// </summary>
        public void SetProp(MapCoord c, HexProperty.Types type, TeamName? visibleToTeam, PlayerName? visibleToPlayer)
        {
            HexProperty.OneProperty one = GetProp(c, type);
            // Math.Max lifts a count of 0 to 1, so an untouched hex's smoke gets Number 1 and
            // shows in CombatAlongList, while a count of 3 stays 3.
            SetProp(c, type, one.Dir, Math.Max(1, one.Number), visibleToTeam, visibleToPlayer);
        }

        public void SetProp(MapCoord c, HexProperty.Types type, HexDir dir)
        {
            SetProp(c, type, dir, 1, null, null);
        }

        public void SetProp(MapCoord c, HexProperty.Types type, HexDir dir, int number)
        {
            SetProp(c, type, dir, number, null, null);
        }

        public void SetProp(MapCoord c, HexProperty.Types type, HexDir dir, int number, TeamName? visibleToTeam, PlayerName? visibleToPlayer)
        {
            HexProperty prop = GetOrAddProp(c);
            // Changes the property without setting MapChanged or rebuilding the texture, unlike
            // the directional setters; handlers are told afterwards.
            HexProperty.OneProperty one = prop[type];
            one.Dir = dir;
            one.Number = number;
            one.OnlyVisibleToTeamName = visibleToTeam;
            one.OnlyVisibleToPlayer = visibleToPlayer;
            ModifyingPropertyHandler?.Invoke(c, prop, type, visibleToPlayer, visibleToTeam);
        }

        public void ClearProp(MapCoord c, HexProperty.Types type)
        {
            HexProperty prop;
            // A hex with no property has nothing to clear and raises no event.
            if (!Properties.TryGetValue(c, out prop))
                return;
            // A fresh OneProperty puts direction, count and visibility back to their defaults, but
            // the hex keeps its entry in Properties.
            prop[type] = new HexProperty.OneProperty();
            ModifyingPropertyHandler?.Invoke(c, prop, type, null, null);
        }

        public void ClearProperties(MapCoord c)
        {
            // Removes the whole entry, unlike ClearProp, and raises the clearing event even if the
            // hex had none.
            Properties.Remove(c);
            MapChanged = true;
            ClearingPropertyHandler?.Invoke(c, this);
            BuildTerrainTextureWithTiles();
        }

        public Dictionary<MapCoord, HexProperty> GetMapPropertiesCopy()
        {
            // Copies the dictionary only, not the HexProperty values in it.
            return new Dictionary<MapCoord, HexProperty>(Properties);
        }

        public void RestoreMapProperties(Dictionary<MapCoord, HexProperty> v)
        {
            // Unlike RestoreMapTiles, this leaves MapChanged and the texture as they are.
            Properties = new Dictionary<MapCoord, HexProperty>(v ?? new Dictionary<MapCoord, HexProperty>());
        }

        /// <summary>
        /// Sets one of the directional features (roads, rivers, walls...) and redraws the map.
        /// </summary>
        private void SetDirectional(MapCoord c, Action<HexProperty> set)
        {
            set(GetOrAddProp(c));
            // The map is marked changed before the rebuild, so the rebuild is told the saved
            // detail map no longer fits.
            MapChanged = true;
            BuildTerrainTextureWithTiles();
        }

        public void SetRoad(MapCoord c, HexDir dir) => SetDirectional(c, p => p.Road = dir);
        public void SetPavedRoad(MapCoord c, HexDir dir) => SetDirectional(c, p => p.PavedRoad = dir);
        public void SetWall(MapCoord c, HexDir dir) => SetDirectional(c, p => p.Wall = dir);
        public void SetBalka(MapCoord c, HexDir dir) => SetDirectional(c, p => p.Balka = dir);
        public void SetRiver(MapCoord c, HexDir dir) => SetDirectional(c, p => p.River = dir);
        public void SetTankTrap(MapCoord c, HexDir dir) => SetDirectional(c, p => p.TankTrap = dir);

        public HexDir GetRoad(MapCoord c) => GetProp(c).Road;
        public HexDir GetPavedRoad(MapCoord c) => GetProp(c).PavedRoad;
        public HexDir GetWall(MapCoord c) => GetProp(c).Wall;
        public HexDir GetBalka(MapCoord c) => GetProp(c).Balka;
        public HexDir GetRiver(MapCoord c) => GetProp(c).River;
        public HexDir GetTankTrap(MapCoord c) => GetProp(c).TankTrap;

        /// <summary>The balka sides of c among those in dir.</summary>
        public HexDir GetBalka(MapCoord c, HexDir dir) => new HexDir(GetBalka(c).Dir & dir.Dir);

        /// <summary>
        /// Clearing goes through SetDirectional with an empty direction, so the hex keeps, or even
        /// gains, a Properties entry and the texture is rebuilt.
        /// </summary>
        public void ClearRoad(MapCoord c) => SetRoad(c, HexDir.Empty);
        public void ClearPavedRoad(MapCoord c) => SetPavedRoad(c, HexDir.Empty);
        public void ClearWall(MapCoord c) => SetWall(c, HexDir.Empty);
        public void ClearBalka(MapCoord c) => SetBalka(c, HexDir.Empty);
        public void ClearRiver(MapCoord c) => SetRiver(c, HexDir.Empty);
        public void ClearTankTrap(MapCoord c) => SetTankTrap(c, HexDir.Empty);

        #endregion

        public void Clear()
        {
            Tiles.Clear();
            Properties.Clear();
            // Assigning Save also drops the hex index; MapChanged is not reset here.
            Save = new SaveData();
            foreach (MapSelect select in MapSelectList)
                select.Clear();
        }

        public void LoadContent(ContentManager content, ModelManager modelManager)
        {
            // The move selection gets the selector model, and the other three selections share the
            // target model.
            var selector = (Model)modelManager.AddModel(content, "Models\\FrameworkModels\\", "HexSelector");
            var target = (Model)modelManager.AddModel(content, "Models\\FrameworkModels\\", "HexTargetor");
            MoveSelection.SetModel(selector);
            foreach (MapSelect select in new[] { TargetSelection, IndirectFireSelection, ArtillerySelection })
                select.SetModel(target);
        }
    }
}
