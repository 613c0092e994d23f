using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ViewSpace
{
    /// <summary>
    /// The game's shadow map: it holds nothing, as no pass draws into or reads a shadow target.
    /// </summary>
    public class ShadowMap
    {
        public void Initialize()
        {
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
        }
    }
}
