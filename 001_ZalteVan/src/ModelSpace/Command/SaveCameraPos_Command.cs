/*
 * Command that reads the camera's position and rotation, writes it to an XML string with
 * XmlStringerizer, and parses that string back into a CameraPositionAndRotation object.
 */
using ZalteVan.ViewSpace.Cameras;
using ZalteVan.DORVADEX.Euclid;
using ZalteVan.DORVADEX.XML;

namespace ZalteVan.ModelSpace.Command
{
    public class SaveCameraPos_Command : ICommand
    {
        public SaveCameraPos_Command(QuakeCamera camera)
        {
            Executor = new Invoker(() =>
                                       {
                                           var pos = camera.GetCameraPositionAndRotation();
                                           var st = XmlStringerizer.ToXmlString(pos);
                                           var o = XmlStringerizer.ToObject(st,typeof( CameraPositionAndRotation));
                                       });
        }
    }
}
