/*
 * Builds a command whose deferred action finds the piece under the mouse and plays its fire
 * animation, using a random point near the piece and the piece's own position.
 */
#region

using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Map.Coordinates;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.ViewSpace.Models3d;
using ZalteVan.DORVADEX.RandomNumbers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ZalteVan.ModelSpace.ViewCommands {
    public class AnimatePieceUnderMouse_Command : ICommand {
        private static Invoker _animatePieceUnderMouseCommandExecutor;

        public AnimatePieceUnderMouse_Command() {
            // Services and mouse state are read each time the invoker runs, not at construction; a
            // missing service gives null through as.
            Executor = new Invoker(() => {
                var graphicsDevice = Context.GameScene.ZalteVan.Services.GetService(typeof (GraphicsDevice)) as GraphicsDevice;
                var cam = Context.GameScene.ZalteVan.Services.GetService(typeof(QuakeCamera)) as QuakeCamera;

                Piece p = ModelCollider.PickPieceFromList(Context.PieceManager.GetEnumerable(),
                                                          Context.GameScene.Input.MouseState,
                                                          graphicsDevice, cam);

                // Nothing happens when no piece is picked. The random point lies near the piece: x
                // and z shift by 50 minus a draw, so a draw of 30 gives +20, and y shifts by 3
                // minus up to 6.
                if (p != null) {
                    p.Animator.FireAt(
                        new WorldCoord(p.WorldPos.x + 50 - FluffyRandGen.Next(100),
                                       p.WorldPos.y +  3 -FluffyRandGen.NextFloat()*6,
                                       p.WorldPos.z + 50 - FluffyRandGen.Next(100)
                            ),
                        p.WorldPos
                        );
                }
            });
        }
    }
}
