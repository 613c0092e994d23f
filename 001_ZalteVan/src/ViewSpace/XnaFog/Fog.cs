using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace.XnaFog
{
    /// <summary>
    /// Here's a simple class to set Fog modes and statuses.
    /// </summary>
    public sealed class Fog
    {
        // Current fog color.
        public static Color FogColor;
        
        // Expose a public bool that lets us turn fog on and off.
        public static bool FogEnable;
        
        // Control linear fog.
        public static Single FogStart, FogEnd;

        // Setup table fog mode.
        public static FogMode FogTableMode;
        
        /// <summary>
        /// Here we set each fog value as we draw.
        /// </summary>
        /// <param name="myDevice">The GraphicsDevice to set fog for.</param>
        public static void Draw(GraphicsDevice myDevice, GameTime gameTime)
        {
            if (myDevice.RenderState.FogEnable != FogEnable)
                myDevice.RenderState.FogEnable = FogEnable;

            // Make sure we don't try to set anything if not.
            if (FogEnable)
            {
                if (myDevice.RenderState.FogColor != FogColor)
                    myDevice.RenderState.FogColor = FogColor;

                // Set start and end of fog if different from current.
                if (myDevice.RenderState.FogStart != FogStart)
                    myDevice.RenderState.FogStart = FogStart;

                if (myDevice.RenderState.FogEnd != FogEnd)
                    myDevice.RenderState.FogEnd = FogEnd;

                // Setup fog mode.
                if (myDevice.RenderState.FogTableMode != FogTableMode)
                {
                    myDevice.RenderState.FogTableMode = FogTableMode;
                }
            }
        }//method

    }//class
}
