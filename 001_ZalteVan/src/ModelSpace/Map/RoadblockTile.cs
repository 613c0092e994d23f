/*
 * Road block tile that lives on the map as a hex property rather than as a tile. SetTile does
 * nothing, the SetProperty overloads set the Roadblock property with a count, and ClearProperty
 * removes it. It blocks wheeled movers, costs tracked movers 4 and costs infantry nothing. It also
 * negates roads and is drawn as one randomly rotated model.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using System;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace.Conflict_of_Heroes;

namespace ZalteVan.ModelSpace.Map
{
	[Serializable]
    public class RoadblockTile : MapTile, IMapTile
    {
        private const string Name = "Road Block";

        public RoadblockTile()
        {}

        /// <summary>
        /// Loads the design texture from content; the parameterless constructor does not load it.
        /// </summary>
        public RoadblockTile(ContentManager content)
		{
            DesignTexture = content.Load<Texture2D>("MapDesign\\BarbedWireDesignTexture");
		}

        bool IMapTile.IsAlongEdge()
        {
            return false;
        }

	    string IMapTile.GetName()
		{
            return Name;
		}

		int IMapTile.GetMoveCost(Piece piece)
		{
            // Movers with any other terrain move type fall through to a cost of 0.
            switch (piece.Mover.GetTerrainMoveType())
            {
                case TerrainMoveType.InfantryTerrain:
                    return 0;
                case TerrainMoveType.WheelTerrain:
                    return CohConstants.InfiniteCost;
                case TerrainMoveType.TankTerrain:
                    return 4;
            }
            return 0;
		}

        bool IMapTile.NegatesRoads()
        {
            return true;
        }

		Color IMapTile.GetColor()
		{
            return Color.DarkRed;
		}

		void IMapTile.SetTile(IHexMap map, MapCoord c)
		{
		}

	    void IMapTile.SetProperty(IHexMap map, MapCoord c, int number)
	    {
            map.SetProp(c, HexProperty.Types.Roadblock, default(HexDir), number);
        }

        /// <summary>
        /// This overload ignores the team and the player and always stores a count of 1.
        /// </summary>
        void IMapTile.SetProperty(IHexMap map, MapCoord c, TeamName? teamName, PlayerName? playerName)
        {
            map.SetProp(c, HexProperty.Types.Roadblock, default(HexDir), 1);
        }

        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearProp(c, HexProperty.Types.Roadblock);
        }

        /// <summary>
        /// These are fixed values that do not depend on the map or the piece.
        /// </summary>
        void IMapTile.GetTileDefenseValues(out int redDefense, out int blueDefense)
        {
            redDefense = 99;
            blueDefense = 15;
        }

        List<string> IMapTile.GetModelAndBillboardPrefixList()
	    {
	        List<string> paths = new List<string>() { "Roadblock" };
	        return paths;
	    }

        string IMapTile.GetTooltip()
        {
            return Resources.RoadblockTile_GetTooltip_Road_Block___Wheeled_N_A__Tracked__4_AP;
        }

        IEnumerable<WorldCoordAndName> IMapTile.GetModelCoordinatesAndName(IHexMap map, WorldCoord center, MapCoord? coord)
        {
            List<WorldCoordAndName> toPut = new List<WorldCoordAndName>();
            // The rotation is drawn without reseeding FluffyRandGen, so it depends on whatever
            // state the shared generator holds when this runs.
            float rotation = FluffyRandGen.NextFloat() * ((float)Math.PI * 2);
            toPut.Add(new WorldCoordAndName(center, null, "Roadblock", rotation));
            return toPut;
        }

        bool IMapTile.HasShrubbery()
        {
            return true;
        }

        bool IMapTile.IgnoreGraphicsOnPaperMap()
        {
            return false;
        }

    }
}
