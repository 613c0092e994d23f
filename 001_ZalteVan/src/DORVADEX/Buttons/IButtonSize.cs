/*
 * Something whose size can be read and set as a Vector2.
 */
using Microsoft.Xna.Framework;

namespace ZalteVan.DORVADEX.Buttons
{
    public interface IButtonSize
    {
        Vector2 Size { get; set; }
    }
}
