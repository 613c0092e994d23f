/*
 * Sets the experience of the piece under the mouse cursor. The graphics device and QuakeCamera
 * come from the game's service container, and ModelCollider picks from all managed pieces using
 * the current mouse state. Only a picked piece that is a CohPiece gets the experience given to the
 * constructor.
 */
using ZalteVan.ModelSpace.Command;
using ZalteVan.ModelSpace.Conflict_of_Heroes;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.ViewCommands
{
    public class ChangeExperienceForPieceUnderMouse_Command : ICommand
    {
        public ChangeExperienceForPieceUnderMouse_Command(PieceExperience exp)
        {
            Executor = new Invoker(() =>
                                              {
                                                  var graphics =
                                                      Context.GameScene.ZalteVan.Services.GetService(typeof(GraphicsDevice)) as GraphicsDevice;
                                                  var camera =
                                                      Context.GameScene.ZalteVan.Services.GetService(typeof(ViewSpace.Cameras.QuakeCamera)) as
                                                       ViewSpace.Cameras.QuakeCamera;
                                                  var piece = ViewSpace.Models3d.ModelCollider.PickPieceFromList(Context.PieceManager.GetEnumerable(), Context.GameScene.Input.MouseState,
                                                                                                                 graphics, camera);
                                                  // Nothing changes when no piece is under the cursor.
                                                  if (piece != null)
                                                  {
                                                      // A picked piece of another Piece type is left
                                                      // unchanged.
                                                      var cohPiece = piece as CohPiece;
                                                      if (cohPiece != null)
                                                          cohPiece.Experience = exp;
                                                  }
                                              });
        }
    }
}
