/*
 * Holds what is needed to build one ribbon and can be serialized. Both constructors set Type and
 * give a wall ribbon a height of 1 and every other type 0. The two-argument form then replaces the
 * default ribbon texture with the one given.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Map.Coordinates;

namespace ZalteVan.DORVADEX._3DConstruction
{
    /// <summary>
    /// What a ribbon is made of: its points, half width, wall height and textures.
    /// </summary>
    [Serializable]
    public class RibbonData
    {
        public List<WorldCoord> List { get; set; }
        public float Width = .56f;
        public float Height;
        public string RibbonTextureName = @"Textures\Ribbons\DirtRoad01";
        public string WallTextureName = @"Textures\Ribbons\wall01";
        public string WallTextureTopName = @"Textures\Ribbons\wall01";
        public Ribbon.RibbonType Type;

        public RibbonData(Ribbon.RibbonType type)
        {
            Type = type;
            Height = type == Ribbon.RibbonType.Wall ? 1 : 0;
            List = new List<WorldCoord>();
        }

        public RibbonData(Ribbon.RibbonType type, string ribbonTexture) : this(type)
        {
            RibbonTextureName = ribbonTexture;
        }
    }
}
