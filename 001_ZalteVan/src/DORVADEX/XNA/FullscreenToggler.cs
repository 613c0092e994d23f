/*
 * Leaves fullscreen mode on construction, if the device was in it, and switches back when Done is
 * called; a device that started windowed is left alone.
 */
using Microsoft.Xna.Framework;

namespace ZalteVan.DORVADEX.XNA {
	class FullscreenToggler {
		readonly bool ToggleFullScreenWhenDone;
		readonly GraphicsDeviceManager GraphicsDeviceManager;

		public FullscreenToggler(GraphicsDeviceManager graphicsDeviceManager) {
			GraphicsDeviceManager = graphicsDeviceManager;
			if(GraphicsDeviceManager.IsFullScreen) {
				GraphicsDeviceManager.ToggleFullScreen();
				ToggleFullScreenWhenDone = true;
			}
		}

		public void Done() {
			if (ToggleFullScreenWhenDone) {
				GraphicsDeviceManager.ToggleFullScreen();
			}
		}
	}
}
