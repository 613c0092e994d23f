/*
 * Supplies the IMapTile answers for dirt terrain as fixed values: its name, an olive display
 * color, a diffuse atlas slot, parser eligibility and a dry shrub type. IMapTile queries not
 * answered here fall back to the members inherited from ClearTile.
 */
using System;
using ZalteVan.ModelSpace.Map.Coordinates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Map
{
    [Serializable]
    public class DirtTile : ClearTile, IMapTile
    {
        private const string Name = "Dirt";

        #region IMapTile Members

        string IMapTile.GetName()
        {
            return Name;
        }

        Color IMapTile.GetColor()
        {
            return new Color(132, 137, 93);
        }

        int IMapTile.GetDiffuseAtlasIndex()
        {
            return 8;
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
            return "Dry";
        }

        #endregion
    }
}
