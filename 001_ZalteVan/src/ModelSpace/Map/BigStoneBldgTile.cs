using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.Properties;
using Microsoft.Xna.Framework.Graphics;


namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// StoneBldgTile
    /// Just like a forest tile, but blocks sight beyond
    /// Note that the code for artillery not being able to fire if it does not have sight
    /// -    was added by a quirk in C#.  The act of ADDING the interface IMapTile to this tile causes the code that catches
    /// -    attempts to hit a tile beyond a dense tile from being triggered.  If you remove IMapTile from this class,
    /// -    you can then target stone building tiles 2 spaces beyond a forest tile - which you shouldn't be able to do.
    /// </summary>
    [Serializable]
    public class BigStoneBldgTile : StoneBldgTile, IMapTile
    {
        string IMapTile.GetName()
        {
            return "Big Stone Building";
        }

        /// <summary>
        /// Returns the name of the model file used to represent this Tile type in-and-of itself (not a modifier on a base terrain)
        /// while tiles can be overridden to implement alternative structures, the default implementation is the same for
        /// every MapTile
        /// </summary>
        /// <returns></returns>
        List<String> IMapTile.GetModelAndBillboardPrefixList()
        {
            return new List<string>() { "BigStoneBldg" };
        }

        /// <summary>
        /// Default color manager, returns Purple
        /// </summary>
        /// <returns></returns>
        Color IMapTile.GetColor()
        {
            return new Color(255,64,255);
        }
    }
}
