/*
 * Wraps a camera mode switch as a command. The constructor only captures the camera and mode, and
 * the mode is set when Executor runs.
 */
using ZalteVan.ViewSpace.Cameras;

namespace ZalteVan.ModelSpace.Command
{
    public class ChangeCameraMode_Command : ICommand
    {
         public ChangeCameraMode_Command(QuakeCamera cam, QuakeCamera.Modes mode)
        {
            Invoker a = null;
            this.Executor = (a ?? (a = new Invoker(
            () =>
            {
                cam.Mode = mode;
            })));
        }    
    }
}
