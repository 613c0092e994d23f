/*
 * Carries the file name, game option and menu item tied to a menu event.
 */
using System;
using ZalteVan.ModelSpace.GameOptions;

namespace ZalteVan.ViewSpace.Menus {
    public class MenuEventArgs : EventArgs {
        public string Filename;
        public Option GameOption;
        public MenuWindow.MenuItem MenuItem;
    }
}
