/*
 * Contract for a unit tooltip bound to a settable Piece: it is cleared, updated with input each
 * frame, reports its height and is drawn for the active player. A flag query named
 * WasMouseOverIconThisUpdate is also exposed.
 */
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Menus;
using ZalteVan.ViewSpace.Billboards;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.DORVADEX.XNA;

namespace ZalteVan.ViewSpace.COHGizmos
{
    public interface IUnitTooltip
    {
        Piece Piece { get; set; }
        void Clear();

        int GetHeight();

        /// <summary>
        /// Draw takes ypos from the caller, so the caller sets the vertical placement, for example
        /// by stacking with GetHeight.
        /// </summary>
        void Draw(GameTime gameTime, PlayerName activePlayer, GraphicsDevice device,
                        QuakeCamera fpsCam, SpriteBatch spriteBatch, BillboardManagerManager billboardManagerManager,
                        PlayerManager playerManager, int ypos);

        void Update(GameTime gameTime, GraphicsDevice device, XnaInput input);

        bool WasMouseOverIconThisUpdate();
    }
}
