/*
 * Defines the plain terrain tile, which has zero move cost, a white colour, no map drawing and
 * shrubbery under its own name. Setting this tile clears the map hex instead of storing the
 * object, and both property setters do nothing.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.Properties;

namespace ZalteVan.ModelSpace.Map
{
	/// <summary>
	/// Derived tiles that list IMapTile again replace only the members they implement again. The
	/// others, such as GetMoveCost and GetTooltip, still resolve to this class.
	/// </summary>
	[Serializable]
    public class ClearTile : MapTile, IMapTile
    {
		private const string Name = "Clear"; 

		string IMapTile.GetName()
		{
			return Name;
		}

		int IMapTile.GetMoveCost(Piece piece)
		{
			return 0;
		}

		Color IMapTile.GetColor()
		{
			return Color.White;
		}

		bool IMapTile.ShouldDrawOnMap()
		{
			return false;
		}

		void IMapTile.SetTile(IHexMap map, MapCoord c)
		{
			map.ClearTile(c);
		}

		void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
		{                           
		}

		void IMapTile.SetProperty(IHexMap map, MapCoord c, TeamName? teamName, PlayerName? playerName)
		{
		}

        bool IMapTile.HasShrubbery()
        {
            return true;
        }

        string IMapTile.ShrubType()
        {
		    return Name;
        }

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 0;
        }

        string IMapTile.GetTooltip()
        {
            return Resources.ClearTile_GetTooltip_Clear_Terrain;
        }
    }
}
