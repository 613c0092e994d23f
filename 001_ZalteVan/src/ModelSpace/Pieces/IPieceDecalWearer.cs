/*
 * Decal textures keyed by location name, added by name or set up from names, a seed and a graphics
 * device.
 */
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Pieces
{
    public interface IPieceDecalWearer
    {
        void AddDecal(string location, string decalName);
        Texture2D GetDecal(string location);
        void RandomInitialize(string playerName, string unitName, int seed, GraphicsDevice device);
    }
}
