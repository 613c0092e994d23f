using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace
{
    /// <summary>
    /// The square target a shadow pass draws the scene's depth into (packed in the colour), seen
    /// from the light, with its own depth buffer.
    /// </summary>
    public class ShadowMap
    {
        public int Size { get; private set; }
        public RenderTarget2D RenderTarget { get; private set; }
        public DepthStencilBuffer DepthBuffer { get; private set; }

        public void Initialize()
        {
            Size = 1024;
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            RenderTarget = new RenderTarget2D(device, Size, Size, 1, SurfaceFormat.Color);
            DepthBuffer = new DepthStencilBuffer(device, Size, Size, DepthFormat.Depth24Stencil8);
        }
    }
}
