namespace ZalteVan.ModelSpace.Map
{
    using System;
    using System.Collections.Generic;
    using ZalteVan.ModelSpace.Map.Coordinates;
    using ZalteVan.ModelSpace.Pieces;
    using ZalteVan.Properties;
    using ZalteVan.DORVADEX.RandomNumbers;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The gun pit defense for tanks tile.
    /// </summary>
    [Serializable]
    public class GunPitTile : MapTile, IMapTile
    {
        /// <summary>
        /// The name of the tile.
        /// </summary>
        private const string Name = "Gun Pit";

        /// <summary>
        /// Initializes a new instance of the <see cref="GunPitTile"/> class.
        /// The constructor for the tile.
        /// </summary>
        public GunPitTile()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GunPitTile"/> class.
        /// </summary>
        /// <param name="content">The content.</param>
        public GunPitTile(ContentManager content)
        {
            DesignTexture = content.Load<Texture2D>(@"MapDesign\GunPitDesignTexture");
        }

        /// <summary>
        /// Gets a value indicating whether this instance is along edge.
        /// </summary>
        /// <returns>True if along edge.</returns>
        bool IMapTile.IsAlongEdge()
        {
            return true;
        }

        /// <summary>
        /// Gets the name of the tile.  Could be localized.
        /// </summary>
        /// <returns>The name.</returns>
        string IMapTile.GetName()
        {
            return Name;
        }

        /// <summary>
        /// Gives the move cost for different piece types.
        /// </summary>
        /// <param name="piece">The piece for which we need the move cost.</param>
        /// <returns>The cost.</returns>
        int IMapTile.GetMoveCost(Piece piece)
        {
            return 1;
        }

        /// <summary>
        /// Gives the minimap or inspector color.
        /// </summary>
        /// <returns>The color.</returns>
        Color IMapTile.GetColor()
        {
            return Color.Red;
        }

        /// <summary>
        /// Sets the tile on the map.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
        }

        /// <summary>
        /// Sets a property on the map.
        /// </summary>
        /// <param name="d">The direction.</param>
        /// <param name="dir">The HexDir value.</param>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
            map.SetProp(c, HexProperty.Types.GunPit, dir, 1, null, null);
        }

        /// <summary>
        /// Removes a property on a hex.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="c">The coordinate.</param>
        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearProp(c, HexProperty.Types.GunPit);
        }

        /// <summary>
        /// The modification of the defense.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="attacker">The attacker.</param>
        /// <param name="target">The target.</param>
        /// <returns>The change.</returns>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            if (map == null)
            {
                return 3;
            }

            if (target == null)
            {
                return 3;
            }

            if (attacker == null)
            {
                return 0;
            }

            if (!target.InGunPit)
            {
                return 0;
            }

            HexProperty prop = map.GetProp(target.MapPos);
            if (prop != null)
            {
                foreach (Directions d in Enum.GetValues(typeof(Directions)))
                {
                    if (prop[HexProperty.Types.GunPit].Dir.HasDir(d))
                    {
                        if (target.MapPos.InForwardArc(attacker.MapPos, (int)d) == true)
                        {
                            return 3;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Determines whether this tile does provide cover for hiding.
        /// </summary>
        /// <returns>
        /// True if the tile does provide cover for hiding.
        /// </returns>
        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }

        /// <summary>
        /// Gets the model and billboard prefix list.
        /// </summary>
        /// <returns>The list.</returns>
        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            List<string> list = new List<string>();
            list.Add("GunPit");
            return list;
        }

        /// <summary>
        /// Gets the rotation.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="coord">The coordinate.</param>
        /// <returns>The rotation.</returns>
        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            HexProperty prop = map.GetProp(coord);
            foreach (Directions d in Enum.GetValues(typeof(Directions)))
            {
                if (prop[HexProperty.Types.GunPit].Dir.HasDir(d))
                {
                    return (float)((float)(int)d * -Math.PI / 3.0 + (Math.PI / 2.0));
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Gets the tool tip for readme.
        /// </summary>
        /// <returns>The tool tip.</returns>
        string IMapTile.GetTooltip()
        {
            return Resources.GunPitTile_GetTooltip_Gun_Pit____3_Defense__Front___Wheeled__1_AP__Tracked__2_AP;
        }
    }
}
