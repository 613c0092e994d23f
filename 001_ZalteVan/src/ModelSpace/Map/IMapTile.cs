using System.Collections.Generic;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ModelSpace.Map.Coordinates;
using JetBrains.Annotations;
using Microsoft.Xna.Framework.Graphics;
using System;
using ZalteVan.ModelSpace.ContextSpace;
using Microsoft.Xna.Framework;

namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// The tile can change state - e.g., block sight, number on it etc.
    /// </summary>
    public interface IMapTile
    {
        string GetName();

        int GetMoveCost([CanBeNull] Piece piece);
        
        /// <summary>
        /// Roads act differently over these tiles.
        /// </summary>
        /// <returns></returns>
        bool NegatesRoads();

        Color GetColor();

        int GetDir();

        /// <summary>
        /// Convenience function for carrying from center to edge of hex
        /// </summary>
        /// <returns></returns>
        bool IsCenterToEdge();

        /// <summary>
        /// Convenience function for walls that are along an edge
        /// They must be at least 1 height lower than the edge they are along.
        /// </summary>
        /// <returns></returns>
        bool IsAlongEdge();

        /// <summary>
        ///  false for walls, roads, and rivers
        /// </summary>
        /// <returns></returns>
        bool ShouldDrawOnMap();

        void SetTile(IHexMap map, MapCoord c);
        void SetTileWithoutRebuilding(IHexMap map, MapCoord c);

        /// <summary>
        /// Most often used by wall tiles - so that the 
        /// property knows to act only if the hex the
        /// property is in is attacked from the given direction.
        /// </summary>
        /// <param name="d"></param>
        void SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c);

        void SetProperty(IHexMap map, MapCoord c, int number);

        /// <summary>
        /// For a victory hex; these may not be constructed yet.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="c"></param>
        /// <param name="teamName"></param>
        /// <param name="playerName"></param>
        void SetProperty(IHexMap map, MapCoord c, TeamName? teamName, PlayerName? playerName);

        /// <summary>
        /// This one usually has to do with the Map Tile clearing its property because someone moved onto it. A 
        /// foxhole, for instance.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="c"></param>
        void ClearProperty(IHexMap map, MapCoord c);

        bool DoesBlockSight(float height);
        
        /// <summary>
        /// Convenience function
        /// </summary>
        /// <returns></returns>
        bool DoesBlockSightAnyHeight();

        /// <summary>
        /// Things on the map can hide behind this tile; trees and buildings 
        /// count as this
        /// </summary>
        /// <returns></returns>
        bool DoesProvideCoverForHiding();

        /// <summary>
        /// The highest height on the hex; all tiles should have a height so that
        /// you can't be at differnet heights in the same hex (grr).
        /// </summary>
        /// <returns></returns>
        float GetHeight();


        Texture2D GetDesignTexture();

        void SetDesignTexture(Texture2D tx);

        void InstancedSceneryInfo(out int number, out float scale, out Color tint);

        /// <summary>
        /// Convenience function for drawing if you know what a map tile is.
        /// </summary>
        /// <returns></returns>
        bool IsWater();

        /// <summary>
        /// Need to indicate whether it has a shrubbery instancing effect
        /// </summary>
        /// <returns></returns>
        bool HasShrubbery();

        /// <summary>
        /// Need to specify whether it is too tall not to be in the shrubbery
        /// </summary>
        /// <returns></returns>
        string ShrubType();

        /// <summary>
        /// The map tile knows the model for this tile
        /// </summary>
        /// <returns></returns>
        Model GetModelForThisTile();

        /// <summary>
        /// Some tiles, like mines and wrecks, have something special that happens
        /// when a piece enters on to them
        /// </summary>
        /// <param name="pc"></param>
        void WhenPieceEntersThis(Piece pc, IHexMap map, MapCoord inHex, MapCoord fromHex,
                        GameTime gameTime, Context context, Random rand, HexProperty.OneProperty oneProperty);

        /// <summary>
        /// Whether the Ai should avoid this piece.
        /// </summary>
        /// <param name="pc"></param>
        /// <returns></returns>
        bool AIShouldAvoid(Piece pc, HexProperty.OneProperty oneProperty);

        /// <summary>
        /// Defense values based on the map tile's location
        /// </summary>
        /// <param name="redDefense"></param>
        /// <param name="blueDefense"></param>
        void GetTileDefenseValues(out int redDefense, out int blueDefense);

        /// <summary>
        /// Gets the bonus (in tenths) to be applied to any roll
        /// </summary>
        /// <param name="map"></param>
        /// <param name="attacker"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        int DefenseModf(IHexMap map, Piece attacker, Piece target);

        /// <summary>
        /// Counter-Artillery defense modf
        /// </summary>
        /// <param name="map"></param>
        /// <returns></returns>
        int DefenseModf(IHexMap map);
        
        int DefenseModfVsArtillery(IHexMap map, Piece target);

        bool SetInParser();

        bool IsPlaceableInEditor();


        List<string> GetModelAndBillboardPrefixList();
        string GetTreePrefix();
        IEnumerable<WorldCoord> GetBillboardCoordinates(IHexMap map, WorldCoord wcCenter);
        IEnumerable<WorldCoord> GetInstancedSceneryCoordinates(IHexMap map, WorldCoord center);
        IEnumerable<WorldCoord> GetTreeCoordinates(IHexMap map, WorldCoord center);
        string GetDecalName(MapCoord coord, IHexMap map);
        /// <summary>
        /// The different model files on the disk determine what is drawn on the
        /// map. Since they have the same prefix, you determine what models can
        /// be drawn by specifying the prefix.
        /// </summary>
        /// <returns></returns>
        IEnumerable<WorldCoordAndName> GetModelCoordinatesAndName(IHexMap map, WorldCoord center, MapCoord? coord);

        /// <summary>
        /// Handles exceptions.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="coord"></param>
        /// <returns></returns>
        float GetRotation(IHexMap map, MapCoord coord);

        int GetDiffuseAtlasIndex();

        /// <summary>
        /// What to show for a tooltip
        /// </summary>
        /// <returns></returns>
        string GetTooltip();

        string[] GetListModelPrefixRemove();

        /// <summary>
        /// Null is textue isn't set
        /// </summary>
        /// <param name="tileName"></param>
        /// <param name="coord"></param>
        /// <returns></returns>
        Texture2D NatoSymbol(string tileName, MapCoord coord);

        void AddNatoSymbol(string tileName, Texture2D tex);
        /// <summary>
        /// Usually for tiles that have their own graphics but need to be removed to
        /// print a good copy.
        /// </summary>
        /// <returns></returns>
        bool IgnoreGraphicsOnPaperMap();
        bool VehiclesShouldAvoid();
        float GetDecalRotation(MapCoord coord, IHexMap map);
    }
}
