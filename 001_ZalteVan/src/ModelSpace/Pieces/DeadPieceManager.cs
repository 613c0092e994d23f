/*
 * PieceManager for dead pieces. Draw does nothing while AreDrawingPieces is false. Otherwise it
 * renders each filtered piece's model through PieceDrawer.DrawAsDead with alpha blending and alpha
 * testing set on the device, then calls each piece's own Draw. Update calls Die on the animator of
 * each flavor model of every piece on every call, before updating the piece itself.
 */
using System;
using System.Linq;
using ZalteVan.ModelSpace.Map;
using ZalteVan.ModelSpace.Players;
using ZalteVan.ViewSpace.Drawers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.DORVADEX.RandomNumbers;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.GameOptions;

namespace ZalteVan.ModelSpace.Pieces
{
    [Serializable]
    public class DeadPieceManager : PieceManager
    {
        public override void Draw( GameTime gameTime, LineOfSight los, PieceDrawer drawer, Vector3 skyLightDirection, GraphicsDevice device, QuakeCamera fpsCam, SpriteBatch spriteBatch, PieceFiltering filter, Piece lastPickedPiece, FlyCamera flyCamera, PlayerManager playerManager )
        {
            if ( !AreDrawingPieces )
                return;

            // Without a device the model pass is skipped, but the per-piece Draw below still runs.
            if ( device != null )
            {
                // One / InverseSourceAlpha is premultiplied-alpha blending; these render states
                // are left set after Draw returns.
                device.RenderState.SourceBlend = Blend.One;
                device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

                device.RenderState.AlphaTestEnable = true;
                // Alpha testing uses reference 128. Which pixels pass depends on the device's
                // AlphaFunction, which is not set here.
                device.RenderState.ReferenceAlpha = 128;

                // pass 1 -- draw white models until 2D, flat rectangle counters are completed for all player(s) in game
                foreach ( Piece p in m_PieceList.Where( x => filter == null || filter( x ) ) )
                {
                    // Cases: with 2D counters off, every piece is drawn; with them on, a vehicle
                    // is drawn and a non-vehicle is skipped here.
                    var    shouldDrawModelsAsSolidWhite = OptionManager.Instance.IsUsing2DCounters() && !p.IsVehicle;      // HACK: vehicle 3D model should always display, because 2D counter can't be displayed for mounted vehicle.

                    if ( !shouldDrawModelsAsSolidWhite )
                    {
                        PieceDrawer.DrawAsDead( gameTime, fpsCam, device, p.Carrier, p.Hider, p.Animator, p.PieceDecalWearer, p, p.FlyPiece,
                            p.WorldMatrix, new PieceDrawOptions( p.MovedWithGroupMoveThisActivation, p.SelectedForMoving, p.Selected, p.InvalidSelection ), p.FlavorHolder.FlavorModelList, skyLightDirection );
                    }
                }
            }

            // pass two -- draw tooltip text
            foreach ( Piece p in m_PieceList )
            {
                // This loop ignores the filter, so pieces left out of the model pass still get
                // their own Draw.
                p.Draw( gameTime, fpsCam, flyCamera );
            }
        }

        public override void Update( GameTime gameTime, Context context )
        {
            foreach ( Piece p in m_PieceList )
            {
                if ( p.FlavorHolder.FlavorModelList != null )
                {
                    foreach ( FlavorModel flavorModel in p.FlavorHolder.FlavorModelList )
                    {
                        // Pieces without flavor models, and models without a SuperModel or
                        // animator, are skipped. Die is called again on each Update, not just
                        // once.
                        if ( flavorModel.SuperModel != null && flavorModel.SuperModel.ModelAnimator != null )
                        {
                            flavorModel.SuperModel.ModelAnimator.Die();
                        }
                    }
                }
                p.Update( gameTime, context );
            }
        }


    } // end of class DeadPieceManager

}
