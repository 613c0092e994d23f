/*
 * Supplies three bunker map tiles: a standard bunker, a heavy bunker and a wood bunker. Each tile
 * stores its edge facing on a hex through the map's property store. It reports fixed move, colour,
 * tooltip and defence values, and computes a defence bonus for a target inside the bunker. The
 * bonus is the higher front value when the attacker lies in the forward arc of any faced edge, and
 * the lower flank value otherwise. The facing also sets the model's rotation. The three classes
 * differ only in their property type, model prefix and numbers.
 */
using System;
using System.Collections.Generic;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Players;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ModelSpace.Pieces;

namespace ZalteVan.ModelSpace.Map
{
    /// <summary>
    /// Standard bunker. Defence 15 for both sides, a front bonus of 5 and a flank bonus of 2.
    /// </summary>
    [Serializable]    
    public class BunkerTile : MapTile, IMapTile
    {
        #region Constructors

        /// <summary>
        /// Leaves DesignTexture unassigned.
        /// </summary>
        public BunkerTile()
        {
            
        }

        /// <summary>
        /// Loads the design texture, which all three bunker tiles share.
        /// </summary>
        public BunkerTile(ContentManager content)
        {            
            DesignTexture = content.Load<Texture2D>("MapDesign\\\\bunkerDesignTexture");            
        }
        #endregion Constructors 

        #region Methods


        /// <summary>
        /// Returning true marks the tile as one that lies along hex edges, which is why SetProperty
        /// receives edge direction flags.
        /// </summary>
        bool IMapTile.IsAlongEdge()
        {
            return true;            
        }
        string IMapTile.GetName()
        {
            return Name;
        }
        /// <summary>
        /// Entering costs 1 whatever the piece.
        /// </summary>
        int IMapTile.GetMoveCost(Piece piece)
        {
            return 1;
        }
        Color IMapTile.GetColor()
        {
            return Color.Gold;
        }
        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
        }
        /// <summary>
        /// Stores the Bunker property at c with the direction flags in dir. Only dir is passed on;
        /// d is not read. GetRotation and DefenseModf later read these flags back.
        /// </summary>
        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
            map.SetProp(c, HexProperty.Types.Bunker, dir);
        }

        /// <summary>
        /// Removes only this tile's property type, so other properties on the same hex stay.
        /// </summary>
        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearProp(c, HexProperty.Types.Bunker);
        }

        /// <summary>
        /// Red and blue get the same base value.
        /// </summary>
        void IMapTile.GetTileDefenseValues(out int redDefense, out int blueDefense)
        {
            redDefense = 15;
            blueDefense = 15;
        }

        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }
        
        /// <summary>
        /// Returns 0 when the attacker or target is missing, or when the target is not in a bunker.
        /// With no map to check the facing, it returns the front value 5. Otherwise it scans every
        /// Directions value. For each edge flagged on the hex's Bunker property, it tests whether
        /// the attacker sits in that edge's forward arc; the first hit returns 5. If nothing hits,
        /// or the hex has no property, the flank value 2 is returned.
        /// </summary>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            if (attacker == null)
            {
                return 0;
            }
            if (target == null)
            {
                return 0;
            }

            if (map == null)
            {
                return 5;
            }
            if (target.InBunker == false)
            {
                return 0;
            }
            // The property is read at the target's own position, so the bunker must be on the
            // target's hex.
            HexProperty op = map.GetProp(target.MapPos);
            if (op != null)
            {
                foreach (Directions d in Enum.GetValues(typeof(Directions)))
                {
                    if (op[HexProperty.Types.Bunker].Dir.HasDir(d))
                    {
                        if (target.MapPos.InForwardArc(attacker.MapPos, (int)d))
                        {
                            return 5;
                        }
                    }
                }
            }

            return 2;
        }
        
        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            return new List<string> { Name };
        }

        /// <summary>
        /// The first flagged direction in enum order sets the angle: d·(−π/3) + π/2 radians. For
        /// example, a direction valued 0 gives π/2 ≈ 1.571, a value of 1 gives π/6 ≈ 0.524, and a
        /// value of 3 gives −π/2. With no flagged direction the rotation is 0.
        /// </summary>
        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            HexProperty op = map.GetProp(coord);
            foreach (Directions d in Enum.GetValues(typeof(Directions)))
            {
                if (op[HexProperty.Types.Bunker].Dir.HasDir(d))
                {
                    //Bring back in line with Soviet trenches
                    float dx = (float)(((float)d * (-Math.PI) / 3.0) + Math.PI / 2.0);
                    return dx;
                }
            }

            return 0f;

        }
        string IMapTile.GetTooltip()
        {
            return Properties.Resources.BunkerTile_GetTooltip_Bunker____5_Defense__Front____2_Defense__Flank_;
        }
        #endregion Methods 

        #region Fields and Consts
        private const string Name = "Bunker";
              #endregion Fields and Consts
    }

    /// <summary>
    /// Heavy bunker. Defence 16, a front bonus of 6 and a flank bonus of 3, stored under HvBunker.
    /// </summary>
    [Serializable]
    public class HvBunkerTile : MapTile, IMapTile
    {
        #region Constructors

        public HvBunkerTile()
        {
            
        }

        public HvBunkerTile(ContentManager content)
        {
            DesignTexture = content.Load<Texture2D>("MapDesign\\\\bunkerDesignTexture");
        }
        #endregion Constructors

        #region Methods


        bool IMapTile.IsAlongEdge()
        {
            return true;
        }
        string IMapTile.GetName()
        {
            return Name;
        }
        int IMapTile.GetMoveCost(Piece piece)
        {
            return 1;
        }
        Color IMapTile.GetColor()
        {
            return Color.Gold;
        }
        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
        }
        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
            map.SetProp(c, HexProperty.Types.HvBunker, dir);
        }

        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearProp(c, HexProperty.Types.HvBunker);
        }

        void IMapTile.GetTileDefenseValues(out int redDefense, out int blueDefense)
        {
            redDefense = 16;
            blueDefense = 16;
        }

        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }
        
        /// <summary>
        /// Same steps as the standard bunker: 0 with no attacker, no target or an unbunkered
        /// target, and 6 with no map. It gives 6 when the attacker is in the forward arc of a
        /// flagged HvBunker edge, and 3 otherwise.
        /// </summary>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            if (attacker == null)
            {
                return 0;
            }
            if (target == null)
            {
                return 0;
            }

            if (map == null)
            {
                return 6;
            }

            if (target.InBunker == false)
            {
                return 0;
            }
            HexProperty op = map.GetProp(target.MapPos);
            if (op != null)
            {
                foreach (Directions d in Enum.GetValues(typeof(Directions)))
                {
                    if (op[HexProperty.Types.HvBunker].Dir.HasDir(d))
                    {
                        if (target.MapPos.InForwardArc(attacker.MapPos, (int)d))
                        {
                            return 6;
                        }
                    }
                }
            }

            return 3;
        }
        
        /// <summary>
        /// Returns a fixed prefix rather than Name, which contains a space.
        /// </summary>
        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            return new List<string> { "HvBunker" };
        }

        /// <summary>
        /// Same angle formula as the standard bunker, read from the HvBunker flags.
        /// </summary>
        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            HexProperty op = map.GetProp(coord);
            foreach (Directions d in Enum.GetValues(typeof(Directions)))
            {
                if (op[HexProperty.Types.HvBunker].Dir.HasDir(d))
                {
                    //Bring back in line with Soviet trenches
                    float dx = (float)((float)d * (-Math.PI) / 3.0 + Math.PI / 2.0);
                    return dx;
                }
            }

            return 0f;

        }
        string IMapTile.GetTooltip()
        {
            return Properties.Resources.HvBunkerTile_GetTooltip_Heavy_Bunker____6_Defense__Front____3_Defense__Flank_;
        }
        #endregion Methods 

        #region Fields and Consts
        private const string Name = "Heavy Bunker";
        #endregion Fields and consts
    }

    /// <summary>
    /// Wood bunker. Defence 13, a front bonus of 4 and a flank bonus of 1, stored under WoodBunker.
    /// </summary>
    [Serializable]
    public class WoodBunkerTile : MapTile, IMapTile
    {
        #region Constructors

        public WoodBunkerTile()
        {
            
        }

        public WoodBunkerTile(ContentManager content)
        {
            DesignTexture = content.Load<Texture2D>("MapDesign\\\\bunkerDesignTexture");
        }
        #endregion Constructors 

        #region Methods 

        bool IMapTile.IsAlongEdge()
        {
            return true;
        }
        string IMapTile.GetName()
        {
            return Name;
        }
        int IMapTile.GetMoveCost(Piece piece)
        {
            return 1;
        }
        Color IMapTile.GetColor()
        {
            return Color.Gold;
        }
        void IMapTile.SetTile(IHexMap map, MapCoord c)
        {
        }
        void IMapTile.SetProperty(Directions d, HexDir dir, IHexMap map, MapCoord c)
        {
            map.SetProp(c, HexProperty.Types.WoodBunker, dir);
        }

        void IMapTile.ClearProperty(IHexMap map, MapCoord c)
        {
            map.ClearProp(c, HexProperty.Types.WoodBunker);
        }

        void IMapTile.GetTileDefenseValues(out int redDefense, out int blueDefense)
        {
            redDefense = 13;
            blueDefense = 13;
        }

        bool IMapTile.DoesProvideCoverForHiding()
        {
            return true;
        }
        
        /// <summary>
        /// Same steps again: 0 with no attacker, no target or an unbunkered target, and 4 with no
        /// map. It gives 4 within the forward arc of a flagged WoodBunker edge, and 1 otherwise.
        /// </summary>
        protected override int DefenseModf(IHexMap map, Piece attacker, Piece target)
        {
            if (attacker == null)
            {
                return 0;
            }
            if (target == null)
            {
                return 0;
            }

            if (map == null)
            {
                return 4;
            }
            if (target.InBunker == false)
            {
                return 0;
            }
            HexProperty op = map.GetProp(target.MapPos);
            if (op != null)
            {
                foreach (Directions d in Enum.GetValues(typeof(Directions)))
                {
                    if (op[HexProperty.Types.WoodBunker].Dir.HasDir(d))
                    {
                        if (target.MapPos.InForwardArc(attacker.MapPos, (int)d))
                        {
                            return 4;
                        }
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Returns a fixed model prefix that differs from the display Name.
        /// </summary>
        List<string> IMapTile.GetModelAndBillboardPrefixList()
        {
            return new List<string> { "WdBunker" };
        }

        /// <summary>
        /// Angle d·(−π/3) + π/2 from the first flagged WoodBunker direction, or 0 when none is
        /// flagged.
        /// </summary>
        float IMapTile.GetRotation(IHexMap map, MapCoord coord)
        {
            HexProperty op = map.GetProp(coord);
            foreach (Directions d in Enum.GetValues(typeof(Directions)))
            {
                if (op[HexProperty.Types.WoodBunker].Dir.HasDir(d))
                {
                    //Bring back in line with Soviet trenches
                    float dx = (float)((float)d * (-Math.PI) / 3.0 + Math.PI / 2.0);
                    return dx;
                }
            }

            return 0f;

        }
        string IMapTile.GetTooltip()
        {
            return Properties.Resources.WoodBunkerTile_GetTooltip_Wood_Bunker____4_Defense__Front____1_Defense__Flank_;
        }
        #endregion Methods 

        #region fields and consts
        private const string Name = "Wood Bunker";
        #endregion Fields and consts
    }
}
