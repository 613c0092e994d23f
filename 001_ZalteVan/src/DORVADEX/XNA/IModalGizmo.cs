/*
 * Modal widget contract: per-frame Update with input, Draw, a closed flag, and a string result.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.DORVADEX.XNA
{
    public interface IModalGizmo
    {
        bool IsClosed();
        void Draw(SpriteBatch spriteBatch, GraphicsDevice device, GameTime gameTime);
        void Update(GameTime gameTime, XnaInput input);
        string GetResult();
    }

}
