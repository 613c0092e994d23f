/*
 * Holds one hex's map state. This covers directional terrain such as roads, rivers, walls and
 * balkas, plus a count, direction and visibility limit for each fortification or hazard type in
 * Types. Each type's entry lives in an array slot indexed by the enum's numeric value. A static
 * dictionary, filled once by InitTypeDictionary, maps each type to the shared IMapTile for it. The
 * class serializes itself by hand for the network, and ToIMapTiles and ToIMapTilesAndOneProperty
 * turn the stored state into tiles.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Models3d;
using Microsoft.Xna.Framework.Content;
using ZalteVan.ModelSpace.Map.Coordinates;

#endregion

namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// Pairs a hex's state with its map coordinate so both travel as one value.
    /// </summary>
    public class HexPropertyAndMapCoord
    {
        public HexProperty HexProperty { get; private set; }
        public MapCoord MapCoord { get; private set; }

        public HexPropertyAndMapCoord(HexProperty hexProperty, MapCoord mapCoord)
        {
            this.HexProperty = hexProperty;
            this.MapCoord = mapCoord;
        }
    }

    /// <summary>
    /// Pairs the shared tile for a type with one hex's entry for that type, as produced by
    /// ToIMapTilesAndOneProperty.
    /// </summary>
    public class MapTileAndOneProperty
    {
        public readonly IMapTile MapTile;
        public readonly HexProperty.OneProperty OneProperty;

        public MapTileAndOneProperty(IMapTile mapTile, HexProperty.OneProperty oneProperty)
        {
            this.MapTile = mapTile;
            this.OneProperty = oneProperty;
        }
    }

    [Serializable]
    public class HexProperty : ISerializable
    {
        /// <summary>
        /// Member values double as indices into Arr and as positions in the serialized array, so
        /// reordering or inserting members changes which entry a stored index means.
        /// </summary>
        public enum Types
        {
            // Данные, меняющиеся в процессе игры. Каждый project HexProperty — это значения этих данных. 
            Trench,
            BarbedWire,
            Bunker,
            GunPit,
            VehicleMine,
            FootMine,
            AnyMine,
            Smoke1,
            Smoke2,
            Roadblock,
            HvBunker,
            WoodBunker,
            Balka,
            BalkaEdge,
        }

        // В этих статических переменных (вернее, auto property) хранятся значения, не меняещиеся в процессе игры, одни на все HexProperty.
        // Эти значения хранятся в IMapTile, как и значения в Types
        public static WallTile WallTile { get; set; }
        public static RoadTile RoadTile { get; set; }
        public static RiverTile RiverTile { get; set; }
        public static TankTrapTile TankTrapTile { get; set; }
        public static PavedRoadTile PavedRoadTile { get; set; }
        public static BalkaTile BalkaTile { get; set; }

        /// <summary>
        /// Stays null until InitTypeDictionary first runs; every tile lookup by type goes through
        /// it.
        /// </summary>
        private static Dictionary<Types, IMapTile> _typeDictionary;

        // Рельеф местности
        private HexDir m_Road;
        private HexDir m_River;
        private HexDir m_TankTrap;
        private HexDir m_PavedRoad;
        private HexDir m_Wall;
        private HexDir m_Balka;
		public HexDir Road
		{
			get { return this.m_Road; }
			set { this.m_Road = value; }
		}

		public HexDir River
		{
			get { return this.m_River; }
			set { this.m_River = value; }
		}

		public HexDir TankTrap
		{
			get { return this.m_TankTrap; }
			set { this.m_TankTrap = value; }
		}

		public HexDir PavedRoad
		{
			get { return this.m_PavedRoad; }
			set { this.m_PavedRoad = value; }
		}

		public HexDir Wall
		{
			get { return this.m_Wall; }
			set { this.m_Wall = value; }
		}

		public HexDir Balka
		{
			get { return this.m_Balka; }
			set { this.m_Balka = value; }
		}

		/// <summary>
		/// Holds one entry per member of Types and is never resized after construction.
		/// </summary>
		private readonly OneProperty[] Arr;

        [Serializable]
        public class OneProperty
        {
            public HexDir Dir;
            public int Number;

            /// <summary>
            /// A null value means no limit on that axis; when both are set, both must match.
            /// </summary>
            public TeamName? OnlyVisibleToTeamName;
            public PlayerName? OnlyVisibleToPlayer;

            /// <summary>
            /// An entry counts as present when it has a positive count or any direction; a count of
            /// zero or less with an empty Dir means absent.
            /// </summary>
            public bool Exists()
            {
                return this.Number > 0 || (!this.Dir.IsEmpty());
            }

            /// <summary>
            /// An unset limit passes. For example, an entry limited to team A is hidden from a
            /// player of team B, even if that player is the one named in OnlyVisibleToPlayer.
            /// </summary>
            public bool IsVisibleTo(PlayerName player, TeamName team)
            {
                bool okPlayerName = !(this.OnlyVisibleToPlayer.HasValue) || (this.OnlyVisibleToPlayer.Value == player);
                bool okTeamName = !(this.OnlyVisibleToTeamName.HasValue) || (this.OnlyVisibleToTeamName.Value == team);
                return okPlayerName && okTeamName;
            }

            /// <summary>
            /// Checks only the team limit, so an entry limited to a single player still counts as
            /// visible to that player's whole team.
            /// </summary>
            public bool IsVisibleTo(TeamName team)
            {
                return !(this.OnlyVisibleToTeamName.HasValue) || (this.OnlyVisibleToTeamName.Value == team);
            }
        }

        public HexProperty()
        {
            // Every slot gets its own empty entry, so the indexer never returns null on a fresh
            // hex.
            this.Arr = new OneProperty[Enum.GetValues(typeof(Types)).Length];
            for (int i = 0; i < this.Arr.Length; i++)
                this.Arr[i] = new OneProperty();
        }

        /// <summary>
        /// Десериализатор, используемый сетью.
        /// </summary>
        public HexProperty(SerializationInfo info, StreamingContext ctxt)
        {
            //Get the values from info and assign them to the appropriate properties
            foreach (SerializationEntry entry in info)
            {
                // Each terrain direction is accepted under either its backing-field style name or
                // its plain name. Unknown entries are ignored, and absent ones leave the field at
                // its default.
                switch (entry.Name)
                {
                    case "<Road>k__BackingField":
                    case "Road":
                        m_Road = (HexDir)(entry.Value);
                        break;
                    case "<River>k__BackingField":
                    case "River":
                        m_River = (HexDir)(entry.Value);
                        break;
                    case "<TankTrap>k__BackingField":
                    case "TankTrap":
                        m_TankTrap = (HexDir)(entry.Value);
                        break;
                    case "<PavedRoad>k__BackingField":
                    case "PavedRoad":
                        m_PavedRoad = (HexDir)(entry.Value);
                        break;
                    case "<Wall>k__BackingField":
                    case "Wall":
                        m_Wall = (HexDir)(entry.Value);
                        break;
                    case "<Balka>k__BackingField":
                    case "Balka":
                        m_Balka = (HexDir)(entry.Value);
                        break;
                    default:
                        break;
                }
            }

            // The array is copied by position: a shorter sent array is padded with empty entries,
            // and a longer one is cut to the current number of types. A missing "Arr" entry makes
            // GetValue throw.
            OneProperty[] otherArray = (OneProperty[])info.GetValue("Arr", typeof(OneProperty[]));
            this.Arr = new OneProperty[Enum.GetValues(typeof(Types)).Length];
            for (int i = 0; i < this.Arr.Length; i++)
                if (i < otherArray.Length)
                    this.Arr[i] = otherArray[i];
                else
                    this.Arr[i] = new OneProperty();
        }

        /// <summary>
        /// Сериализатор, используемый сетью.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These names match the first case of each pair in the deserializing constructor, so
            // both sides must keep them identical.
            info.AddValue("<Road>k__BackingField", Road);
            info.AddValue("<River>k__BackingField", River);
            info.AddValue("<TankTrap>k__BackingField", TankTrap);
            info.AddValue("<PavedRoad>k__BackingField", PavedRoad);
            info.AddValue("<Wall>k__BackingField", Wall);
            info.AddValue("<Balka>k__BackingField", Balka); // Serialize custom data
            // OneProperty is marked serializable, so the whole array is written, visibility limits
            // included.
            info.AddValue("Arr", Arr);
        }

	    /// <summary>
	    /// Looks up the shared tile for a type; it fails unless InitTypeDictionary has already run.
	    /// </summary>
	    public static IMapTile IMapTileForType(Types t)
	    {
	        return _typeDictionary[t];
	    }

	    public OneProperty this[Types i]
        {
            get
            {
                // Returns the stored entry object itself, so changes made through it alter this
                // hex directly.
                return Arr[(int)i];
            }
            set
            {
                if (Arr[(int)i] == null)
                    Arr[(int)i] = new OneProperty();
                // Stores the given object in the slot, so two hexes assigned the same entry share
                // it afterwards.
                this.Arr[(int)i] = value;
            }
        }

        /// <summary>
        /// Only trenches, the three bunker kinds and gun pits count. Mines, wire, smoke and
        /// roadblocks do not, nor does a type that has only a direction set.
        /// </summary>
        public bool HasDefensiveStructure()
        {
            if (this[Types.Trench].Number > 0) return true;
            if (this[Types.Bunker].Number > 0) return true;
            if (this[Types.HvBunker].Number > 0) return true;
            if (this[Types.WoodBunker].Number > 0) return true;
            if (this[Types.GunPit].Number > 0) return true;
            return false;
        }

        /// <summary>
        /// Sets up the shared tiles. The six directional tiles are replaced on every call, but the
        /// type dictionary is built only on the first call. Later calls therefore neither reload
        /// content nor use the content or model manager passed in then. Types.Balka gets its own
        /// BalkaTile instance, separate from the static BalkaTile property.
        /// </summary>
        public static void InitTypeDictionary(ContentManager content, ModelManager modelManager)
        {
            WallTile = new WallTile();
            RoadTile = new RoadTile();
            RiverTile = new RiverTile();
            TankTrapTile = new TankTrapTile();
            PavedRoadTile = new PavedRoadTile();
            BalkaTile = new BalkaTile();

            if (_typeDictionary == null)
            {
                _typeDictionary = new Dictionary<Types, IMapTile>();
                _typeDictionary[Types.Trench] = new TrenchesTile();
                _typeDictionary[Types.BarbedWire] = new BarbedWireTile(content);
                _typeDictionary[Types.Bunker] = new BunkerTile(content);
                _typeDictionary[Types.GunPit] = new GunPitTile(content);
                _typeDictionary[Types.VehicleMine] = new VehicleMineTile(content, modelManager);
                _typeDictionary[Types.FootMine] = new FootMineTile(content, modelManager);
                _typeDictionary[Types.AnyMine] = new AnyMineTile(content, modelManager);
                _typeDictionary[Types.Smoke1] = new Smoke1Tile();
                _typeDictionary[Types.Smoke2] = new Smoke2Tile();
                _typeDictionary[Types.Roadblock] = new RoadblockTile(content);
                _typeDictionary[Types.HvBunker] = new HvBunkerTile(content);
                _typeDictionary[Types.WoodBunker] = new WoodBunkerTile(content);
                _typeDictionary[Types.Balka] = new BalkaTile();
                _typeDictionary[Types.BalkaEdge] = new BalkaEdgeTile();
            }
        }

        /// <summary>
        /// Lazily yields the shared tile of each type with a positive count, in enum order. It then
        /// yields the tile of each directional terrain feature whose direction is not empty.
        /// Entries with a direction but no count are not yielded. Because the body runs only during
        /// enumeration, an uninitialized dictionary fails then and not at the call.
        /// </summary>
        public IEnumerable<IMapTile> ToIMapTiles()
        {
            foreach (Types typeNameObj in Enum.GetValues(typeof(Types)))
            {
                Types typeName = (Types)typeNameObj;
                if (this[typeName].Number > 0 && _typeDictionary[typeName] != null)
                {
                    yield return _typeDictionary[typeName];
                }
            }
            if (!Road.IsEmpty()) yield return RoadTile;
            if (!River.IsEmpty()) yield return RiverTile;
            if (!TankTrap.IsEmpty()) yield return TankTrapTile;
            if (!PavedRoad.IsEmpty()) yield return PavedRoadTile;
            if (!Wall.IsEmpty()) yield return WallTile;
            if (!Balka.IsEmpty()) yield return BalkaTile;
        }

        /// <summary>
        /// Uses the same type filter and order as ToIMapTiles and pairs each tile with this hex's
        /// entry; directional terrain features are left out.
        /// </summary>
        public IEnumerable<MapTileAndOneProperty> ToIMapTilesAndOneProperty()
        {
            foreach (Types typeNameObj in Enum.GetValues(typeof(Types)))
            {
                Types typeName = (Types)typeNameObj;
                if (this[typeName].Number > 0 && _typeDictionary[typeName] != null)
                {
                    yield return new MapTileAndOneProperty(_typeDictionary[typeName], this[typeName]);
                }
            }
        } 
    }
}
