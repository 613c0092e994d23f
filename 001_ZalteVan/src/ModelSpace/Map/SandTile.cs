/*
 * Sand tile derived from ClearTile. Implementing IMapTile again lets it report its own name, Khaki
 * colour, atlas index and shrub type, place itself with map.SetTile and answer true to
 * SetInParser. Members it leaves out, such as the tooltip, come from ClearTile.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Map
{
	[Serializable]
    public class SandTile : ClearTile, IMapTile
	{
		private const string Name = "Sand"; 

		string IMapTile.GetName()
		{
			return Name;
		}

		Color IMapTile.GetColor()
		{
			return Color.Khaki;
		}

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 11;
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
