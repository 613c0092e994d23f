/*
 * Builds a borderless, fixed-size, topmost 1024×768 preferences window holding the options
 * control, either showing it modally or showing and closing it once ahead of time.
 */
using ZalteVan.Properties;
using Microsoft.Xna.Framework.Graphics;
using Window=System.Windows.Window;
using WindowState=System.Windows.WindowState;
using WindowStyle=System.Windows.WindowStyle;

namespace ZalteVan.ViewSpace.WpfStuff
{
    internal static class WpfWindowManager
    {
        private static Window GetPreferences(GraphicsDevice device)
        {
            // Each call creates a new window.
            Window wnd = new Window
                             {
                                 Title = Resources.Preferences,
                                 WindowStyle = WindowStyle.None,
                                 ResizeMode = System.Windows.ResizeMode.NoResize,
                                 ShowActivated = true,
                                 Width = 1024,
                                 Height = 768,
                                 WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                                 Topmost = true,
                             };
            // The control gets the window so it can act on its host.
            wnd.Content = new Application.OptionsForms.OptionsWpfControl(wnd);
            return wnd;
        }

        public static void PrepareForLater( GraphicsDevice device)
        {
            var prefWindow = GetPreferences(device);
            // Show then Close runs the window through its load and close once without waiting for
            // the user.
            prefWindow.Show();
            // Not brilliant, but it is stuck here reporting IsVisible=true if we don't close it here.
            prefWindow.Close();

        }
        public static void OpenPreferences(GraphicsDevice device)
        {
            var prefWindow = GetPreferences(device);
            // ShowDialog blocks the caller until the user closes the window.
            prefWindow.ShowDialog();
        }
    }
}
