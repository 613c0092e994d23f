/*
 * Paths tile derived from ClearTile. By implementing IMapTile again it gives its own name, Linen
 * colour, atlas index and shrub type, stores itself through map.SetTile and answers true to
 * SetInParser. Members it does not list, such as move cost, fall back to ClearTile.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Map
{
	[Serializable]
    public class PathsTile : ClearTile, IMapTile
	{
		private const string Name = "Paths"; 

		string IMapTile.GetName()
		{
			return Name;
		}

		Color IMapTile.GetColor()
		{
			return Color.Linen;
		}

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 14;
        }

        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
            map.SetTile(c, this);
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
