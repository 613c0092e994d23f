/*
 * Serializable settings for one billboard manager's billboards: paired size and tint values,
 * ambient light, display flags, and base size and tint. IsShrub is the flag RibbonManager uses to
 * find billboards to remove near ribbons.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ZalteVan.ViewSpace.Billboards
{
    [Serializable]
    public class BillboardOptions
    {
        public Vector2 SizeRoll1;
        public Vector2 SizeRoll2;

        public float RedTintRoll1;
        public float RedTintRoll2;

        public float GreenTintRoll1; 
        public float GreenTintRoll2;

        /// <summary>
        /// Unless set, ambient is 0.3, base size is 1 by 1 and both base tints are 1.
        /// </summary>
        public float Ambient = 0.3f;

        public bool IsCylindrical;
        public bool IsFlatOnGround;
        public bool IsShrub;
        public string ShrubType;

        public bool IsPieceSelector;

        public bool DoesIgnoreDepth;

        public bool IsText;

        public bool Blend;

        public bool RareShrub;

        public Vector2 BaseSize = new Vector2(1, 1);
        public float BaseRedTint = 1;
        public float BaseGreenTint = 1;
    }
}
