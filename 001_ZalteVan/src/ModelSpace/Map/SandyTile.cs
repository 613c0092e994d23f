/*
 * Sandy tile derived from ClearTile. It implements IMapTile again to give its own name, Beige
 * colour, atlas index and shrub type, to place itself with map.SetTile and to answer true to
 * SetInParser. Move cost and tooltip remain those of ClearTile.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Map
{
	[Serializable]
    public class SandyTile : ClearTile, IMapTile
	{
		private const string Name = "Sandy"; 

		string IMapTile.GetName()
		{
			return Name;
		}

		Color IMapTile.GetColor()
		{
			return Color.Beige;
		}

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 12;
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
