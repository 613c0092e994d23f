/*
 * Grass tile built on ClearTile. It implements IMapTile again to supply its own name, colour,
 * atlas index and shrub type, to store itself in the map when set and to report SetInParser as
 * true. Move cost and tooltip still come from ClearTile.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Map
{
	[Serializable]
    public class GrassTile : ClearTile, IMapTile
    {
		private const string Name = "Grass"; 

		string IMapTile.GetName()
		{
			return Name;
		}

		Color IMapTile.GetColor()
		{
			return Color.AntiqueWhite;
		}

		int IMapTile.GetDiffuseAtlasIndex()
		{
            return 10;
		}

		void IMapTile.SetTile(IHexMap map, MapCoord c)
		{
			map.SetTile(c,this);
		}

		bool IMapTile.SetInParser()
		{
			return true;
		}

        bool IMapTile.HasShrubbery()
        {
            return true;
        }

        string IMapTile.ShrubType()
        {
            return Name;
        }
    }
}
