/*
 * Something with a name that can be read and changed.
 */
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Pieces
{
    public interface INamed
    {
        string GetName();
        void ChangeName(string name);
    }
}
