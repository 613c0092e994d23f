/*
 * Keeps the terrain tile kinds known to the map. The constructor scans every loaded assembly for
 * concrete IMapTile types so MapTileList can report their names. LoadContent creates one instance
 * of each built-in tile, stores it under its class name and attaches NATO symbol textures to the
 * forest, stone building and swamp instances. GetTile looks instances up by type or name and
 * returns null for anything not added, so every lookup fails until LoadContent has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Map.TerrainStuff;
using ZalteVan.Properties;
using ZalteVan.ViewSpace.Models3d;

namespace ZalteVan.ModelSpace.Map
{
    public class MapTileManager
    {
        /// <summary>
        /// These are types found by reflection; they need not match the instances in MapDict, which
        /// holds only what AddTile was given.
        /// </summary>
        private readonly List<Type> TileList =
            new List<Type>();

        /// <summary>
        /// Keyed by the runtime type's simple Name; a later AddTile with the same class name
        /// replaces the earlier instance.
        /// </summary>
        private readonly Dictionary<string, IMapTile> MapDict =
            new Dictionary<string, IMapTile>();

        public MapTileManager()
        {
            Type type = typeof(IMapTile);
            // Every assembly in the domain is scanned, so tile classes from any loaded assembly
            // are found; IMapTile itself also passes IsAssignableFrom and is dropped by
            // IsRealClass.
            IEnumerable<Type> list = AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes())
                .Where(type.IsAssignableFrom);

            foreach (Type mapType in list.Where(IsRealClass))
            {
                TileList.Add(mapType);
            }
        }

        /// <summary>
        /// Rejects abstract classes, open generic definitions and interfaces.
        /// </summary>
        public static bool IsRealClass(Type testType)
        {
            return !testType.IsAbstract && !testType.IsGenericTypeDefinition && !testType.IsInterface;
        }

        /// <summary>
        /// Rebuilt on every get from the reflected types, in scan order.
        /// </summary>
        public List<string> MapTileList
        {
            get { return TileList.Select(m => m.Name).ToList(); }
        }

        public void AddTile(IMapTile tile)
        {
            MapDict[tile.GetType().Name] = tile;
        }

        /// <summary>
        /// Uses Type.Name, the same key AddTile writes, and returns null instead of throwing for a
        /// tile that was never added.
        /// </summary>
        public IMapTile GetTile(Type tile)
        {
            IMapTile mapTile;
            if (MapDict.TryGetValue(tile.Name, out mapTile))
            {
                return mapTile;
            }
            return null;
        }

        public IMapTile GetTile(string tileName)
        {
            IMapTile mapTile;
            if (MapDict.TryGetValue(tileName, out mapTile))
            {
                return mapTile;
            }
            return null;
        }

        /// <summary>
        /// Tiles that draw extra content receive the ContentManager, and the mine tiles also
        /// receive the ModelManager; the rest are built without arguments.
        /// </summary>
        public void LoadContent(ContentManager content, ModelManager manager)
        {
            AddTile(new ClearTile());
            AddTile(new DirtTile());

            // Woods
            IMapTile woodsTile = new ForestTile();
            AddTile(woodsTile);

            // Water
            AddTile(new WaterTile());

            // Light Woods
            IMapTile lightWoodsTile = new LtForestTile();
            AddTile(lightWoodsTile);

            // StoneBldg
            IMapTile stoneBldgTile = new StoneBldgTile();
            AddTile(stoneBldgTile);

            // BigStoneBldg
            AddTile(new BigStoneBldgTile());

            // Swamp
            IMapTile swampTile = new SwampTile();
            AddTile(swampTile);

            // WoodBldg
            IMapTile woodBldgTile = new WoodBldgTile();
            AddTile(woodBldgTile);

            // RuinWood
            AddTile(new RuinWoodTile());

            // RuinStone
            AddTile(new RuinStoneTile());

            // Wall
            AddTile(new WallTile());

            // Road
            AddTile(new RoadTile());

            // River
            AddTile(new RiverTile());

            // TankTrap
            AddTile(new TankTrapTile());

            // PavedRoad
            AddTile(new PavedRoadTile());

            // Corn
            AddTile(new CornTile());

            // Wheat
            AddTile(new WheatTile());

            // Tilled
            AddTile(new TilledTile());

            // Trench
            AddTile(new TrenchesTile(content));

            // Bunker
            AddTile(new BunkerTile(content));

            // Barbed Wire
            AddTile(new BarbedWireTile(content));

            // Pillbox
            AddTile(new GunPitTile(content));

            // Mine
            AddTile(new VehicleMineTile(content, manager));

            // FootMine
            AddTile(new FootMineTile(content, manager));

            // AnyMine
            AddTile(new AnyMineTile(content, manager));

            // Roadblock
            AddTile(new RoadblockTile(content));

            // Hv Bunkers
            AddTile(new HvBunkerTile(content));

            // Wood Bunker
            AddTile(new WoodBunkerTile(content));

            // Potato
            AddTile(new PotatoTile());

            // Grass
            AddTile(new GrassTile());

            // Sand
            AddTile(new SandTile());

            // Sandy
            AddTile(new SandyTile());

            // Paths
            AddTile(new PathsTile());

            // Balka
            AddTile(new BalkaTile());

            AddTile(new BalkaEdgeTile());

            // Cemetery
            AddTile(new CemeteryTile());

            // Orchard
            AddTile(new OrchardTile());

            // The six woods textures are all registered on the forest tile instance, once under
            // its own name and once under the light forest tile's name. The light forest instance
            // itself receives no symbols here.
            var t0 = content.Load<Texture2D>("Textures\\System\\Nato\\Woods");
            var t1 = content.Load<Texture2D>("Textures\\System\\Nato\\Woods1");
            var t2 = content.Load<Texture2D>("Textures\\System\\Nato\\Woods2");
            var t3 = content.Load<Texture2D>("Textures\\System\\Nato\\Woods3");
            var t4 = content.Load<Texture2D>("Textures\\System\\Nato\\Woods4");
            var t5 = content.Load<Texture2D>("Textures\\System\\Nato\\Woods5");
            woodsTile.AddNatoSymbol(woodsTile.GetName(), t0);
            woodsTile.AddNatoSymbol(woodsTile.GetName(), t1);
            woodsTile.AddNatoSymbol(woodsTile.GetName(), t2);
            woodsTile.AddNatoSymbol(woodsTile.GetName(), t3);
            woodsTile.AddNatoSymbol(woodsTile.GetName(), t4);
            woodsTile.AddNatoSymbol(woodsTile.GetName(), t5);
            woodsTile.AddNatoSymbol(lightWoodsTile.GetName(), t0);
            woodsTile.AddNatoSymbol(lightWoodsTile.GetName(), t1);
            woodsTile.AddNatoSymbol(lightWoodsTile.GetName(), t2);
            woodsTile.AddNatoSymbol(lightWoodsTile.GetName(), t3);
            woodsTile.AddNatoSymbol(lightWoodsTile.GetName(), t4);
            woodsTile.AddNatoSymbol(lightWoodsTile.GetName(), t5);

            // The house texture goes onto the stone building instance under both the stone and
            // wood building names; the swamp texture goes onto the swamp tile under its own name.
            Texture2D t = content.Load<Texture2D>("Textures\\System\\Nato\\House");
            stoneBldgTile.AddNatoSymbol(stoneBldgTile.GetName(), t);
            stoneBldgTile.AddNatoSymbol(woodBldgTile.GetName(), t);

            Texture2D t7 = content.Load<Texture2D>("Textures\\System\\Nato\\Swamp");
            swampTile.AddNatoSymbol(swampTile.GetName(), t7);
        }
    }
}
