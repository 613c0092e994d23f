/*
 * Builds a command that snaps the fly camera to the moving piece's map position. It does nothing
 * when there is no moving piece or when the game's service container has no FlyCamera.
 */
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.ModelSpace.Pieces;
using ZalteVan.ViewSpace.Cameras;

namespace ZalteVan.ModelSpace.Command
{
    public class FlyToSeeMovingPiece_Command : ICommand
    {
        public FlyToSeeMovingPiece_Command(Context context)
        {
            Invoker exeInvoker = new Invoker(() =>
            {
                Piece movingPiece = context.MovingPiece;
                if (movingPiece != null)
                {
                    FlyCamera camera = context.GameScene.ZalteVan.Services.GetService(typeof (FlyCamera)) as FlyCamera;
                    if (camera != null)
                    {
                        camera.ImmediatelyLookAt(movingPiece.MapPos);
                    }
                }
            });
            Executor = exeInvoker;
        }
    }
}
