/*
 * Camera contract exposing position, forward and up vectors, comparison with another camera, and
 * mouse-pan control.
 */
using Microsoft.Xna.Framework;

namespace ZalteVan.ViewSpace.Cameras
{
	public interface ICamera
	{
        Vector3 GetPosition();
        Vector3 GetForward();
        Vector3 GetUp();
        bool AreEqual(ICamera a);
        void ForgetLastMouseState();
        void PanWithLeftMouseButtonDown(bool shouldPan);
	}
}
