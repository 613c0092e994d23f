using System.Collections.Generic;
using ZalteVan.Controllers;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Models3d;
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map
{
    public interface IHexMap
    {
        HexMapMeasure Measure { get; }

        string HexMapFilename { get; }

        string HeightMapFilename { get; }

        HexMap.SaveData Save { get; set; }

        /// <summary>
        /// Returns a copy of the coords with properties. Don't save the list; Save instead
        /// since it will be recomputed in the map.
        /// </summary>
        /// <returns></returns>
        IEnumerable<MapCoord> PropertyCoordList { get; }

        /// <summary>
        /// Sets up and keeps the hexes that the player has selected for moving.
        /// </summary>
        MapSelect MoveSelection { get; set; }

        /// <summary>
        /// Sets up and keeps the hexes that the player has selected for firing
        /// </summary>
        MapSelect TargetSelection { get; set; }

        MapSelect IndirectFireSelection { get; set; }

        MapSelect ArtillerySelection { get; set; }

        /// <summary>
        /// While true, the Gameboard's texture won't be rebuilt so you can add lots of
        /// terrain without monopolizing a lot of CPU time.
        /// </summary>
        bool TextureLocked { get; set; }

        /// <summary>
        /// 0, 0, on a circular grid
        /// </summary>
        MapCoord MapCenter { get; }

        IEnumerable<MapCoord> AllCoord { get; }

        void ClearNames();

        void SetNames(string mapPathName, string mapName, string texName,
            string heightName);
        
        void RestoreMapTiles(Dictionary<MapCoord, IMapTile> v);
        void RestoreMapProperties(Dictionary<MapCoord, HexProperty> v);
        
        void Clear();

        void LoadContent(ContentManager content, ModelManager modelManager);
        
        void SetWaterTiles(bool hasWaterPlane, IMapTile waterTile, float waterPlaneHeight);
        
        int GetNumberCoords();

        /// <summary>
        /// returns a copy of the list
        /// </summary>
        /// <returns></returns>
        List<MapCoord> GetAllCoordsInIndex();

        int GetIndexForCoord(MapCoord c);

        bool IsWithinMapLimits(MapCoord c);

        /// <summary>
        /// Convenience function to tell you whether it is in any map, or whether
        /// it is a real hex on the map.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        bool IsOnMap(MapCoord c);

        [CanBeNull]
        IEnumerable<MapCoord> GetNeighborList([CanBeNull] MapCoord coord, int radius);

        bool DoesBlockSightAnyHeight(MapCoord coord);

        bool DoesBlockSight(MapCoord c, float height);

        float GetViewHeight(WorldCoord c);
        float GetViewHeight_NoTileHeight(WorldCoord c);
        
        /// <summary>
        /// Gets the height of a map tile, adjusted for the
        /// highest side of the hex
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        float GetViewHeight(MapCoord c);
        float GetHeight(MapCoord c);

        int HeightStepDifference(MapCoord a, MapCoord b);
        void BuildTerrainTextureWithTiles();

        void ClearTile(MapCoord c);
        void ClearTileWithoutRebuilding(MapCoord c);
        void ClearProperties(MapCoord c);
        void SetTileWithoutRebuilding(MapCoord c, IMapTile m);
        void SetTile(MapCoord c, IMapTile m);
        IMapTile GetTile(MapCoord c);
        HexProperty GetProp(MapCoord c);
        int GetPropNumber(MapCoord c, HexProperty.Types t);
        IEnumerable<IMapTile> GetIMapTiles(MapCoord c);
        void SetRoad(MapCoord c, HexDir dir);
        void SetPavedRoad(MapCoord c, HexDir dir);
        HexDir GetRoad(MapCoord c);
        HexDir GetPavedRoad(MapCoord c);

        /// <summary>
        /// When you don't need a team or player assocated with the property
        /// </summary>
        /// <param name="c"></param>
        /// <param name="type"></param>
        void SetProp(MapCoord c, HexProperty.Types type);

        void ClearProp(MapCoord c, HexProperty.Types type);
        
        HexProperty.OneProperty GetProp(MapCoord c, HexProperty.Types type);
        /// <summary>
        /// Sets a wall, if there were a wall, it will be cleared
        /// </summary>
        /// <param name="c"></param>
        /// <param name="dir"></param>
        void SetWall(MapCoord c, HexDir dir);
        void SetBalka(MapCoord c, HexDir dir);

        HexDir GetWall(MapCoord c);
        HexDir GetBalka(MapCoord c);

        void ClearRoad(MapCoord c);
        void ClearPavedRoad(MapCoord c);

        void ClearWall(MapCoord c);
        void ClearBalka(MapCoord c);

        /// <summary>
        /// A copy so that it can be changed without affecting the map directly.
        /// </summary>
        /// <returns></returns>
        Dictionary<MapCoord, HexProperty> GetMapPropertiesCopy();

        Dictionary<MapCoord, IMapTile> GetMapTilesCopy();

        float GetExactTerrainHeight(WorldCoord c);
        /// <summary>
        /// Sets a property that is visible to all players
        /// </summary>
        /// <param name="c"></param>
        /// <param name="type"></param>
        /// <param name="visibleToTeam"></param>
        /// <param name="visibleToPlayer"></param>
        void SetProp(MapCoord c, HexProperty.Types type, TeamName? visibleToTeam, PlayerName? visibleToPlayer);

        void SetProp(MapCoord c, HexProperty.Types type, HexDir dir, int number,
            TeamName? visibleToTeam, PlayerName? visibleToPlayer);

        void SetProp(MapCoord c, HexProperty.Types type, HexDir dir);

        void SetProp(MapCoord c, HexProperty.Types type, HexDir dir, int number);

        /// <summary>
        /// Will blow up if it is off the map.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        int GetIndexForCoordUnsafeAndFast(MapCoord c);

        /// <summary>
        /// Returns false if there is no map.
        /// </summary>
        /// <param name="bottomLeft"></param>
        /// <param name="upperRight"></param>
        /// <returns></returns>
        bool GetMapLimitsInWorldCoord(out WorldCoord bottomLeft,
            out WorldCoord upperRight);
        
        void SetRiver(MapCoord c, HexDir dir);
        HexDir GetRiver(MapCoord c);
        void ClearRiver(MapCoord c);
        void ClearTankTrap(MapCoord c);
        void SetTankTrap(MapCoord c, HexDir dir);
        HexDir GetTankTrap(MapCoord c);
        HexDir GetBalka(MapCoord c, HexDir dir);
    }

    public interface IMapHeight
    {
        float GetHeight(MapCoord c);
        float GetExactTerrainHeight(WorldCoord c);
    }
}
