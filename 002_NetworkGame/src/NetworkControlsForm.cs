/*
 * Each button handler builds a borderless, non-resizable WPF Window inside this Windows Forms
 * form, sets a dialog control as its content and passes that same window to the control so it can
 * work with its host. The handler then calls ShowDialog and blocks until the window closes. The
 * only state shared across handlers is Serial, which is fixed at construction and read only by the
 * lobby handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using NetworkGame.LobbyAndForum;

namespace NetworkGame
{
    public partial class NetworkControlsForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Assigned once in the constructor and may be null or empty; the lobby handler substitutes
        /// a fallback in that case.
        /// </summary>
        private readonly string Serial;

        public NetworkControlsForm(string serial)
        {
            Serial = serial;
            InitializeComponent();
        }
        private void OpenClientButton_Click(object sender, EventArgs e)
        {
            Window window = new Window
            {
                Title = "My User Control Dialog",
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Height = 768,
                Width = 1024
            };

            // The dialog receives its host window and a fixed two-faction sample list; the server
            // handler passes the same list.
            window.Content = new ClientWpfDialog(window, new List<string>() { "Germans", "Russians" });
            // ShowDialog keeps this click handler blocked until the WPF window is closed.
            window.ShowDialog();
        }

        private void OpenServerButton_Click(object sender, EventArgs e)
        {
            Window window = new Window
            {
                Title = "My User Control Dialog",
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Height = 768,
                Width = 1024
            };

            // Passes a sample battle title, the same factions and a root directory path, with the
            // remaining arguments left null.
            window.Content = new ServerWpfDialog(null, window, null, "Battle of the Sample Name", new List<string>() { "Germans", "Russians" }, @"c:\");
            window.ShowDialog();
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            // The designer sets ControlBox to false, so this button is the only in-form way to
            // close the panel.
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // A null or empty Serial selects the fallback literal; any other value, including
            // whitespace, is used unchanged.
            string serial = !string.IsNullOrEmpty(Serial) ? Serial : "0000-0000-0000-0000";
            Guy myPlayer = new Guy();
            // The same resolved serial is passed later to LobbyWpfDialog, so the lobby object and
            // the dialog see one value.
            ILobbyUI lobby = new Lobby(myPlayer, serial, null, null);

            // Unlike the other two dialogs, this window is centered and maximized instead of being
            // a fixed 1024 by 768.
            Window window = new Window
            {
                Title = "Lobby",
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowState = System.Windows.WindowState.Maximized
            };

            // Builds two sample groups of ten and nine entries. In each entry the first and third
            // arguments match, and the second differs by a numeric suffix.
            List<DirectoryAndFirefight> directoryAndFirefights = new List<DirectoryAndFirefight>()
            {
                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans",
                    "Awakening the Bear"),

                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans2",
                    "Awakening the Bear"),

                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans3",
                    "Awakening the Bear"),
                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans4",
                    "Awakening the Bear"),
                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans5",
                    "Awakening the Bear"),
                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans6",
                    "Awakening the Bear"),
                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans7",
                    "Awakening the Bear"),
                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans8",
                    "Awakening the Bear"),
                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans9",
                    "Awakening the Bear"),
                new DirectoryAndFirefight(
                    "Awakening the Bear",
                    "Partisans10",
                    "Awakening the Bear"),


                new DirectoryAndFirefight(
                "Frontier Firefights",
                "Road to Somewhere",
                "Frontier Firefights"),
                new DirectoryAndFirefight(
                "Frontier Firefights",
                "Road to Somewhere2",
                "Frontier Firefights"),
                new DirectoryAndFirefight(
                "Frontier Firefights",
                "Road to Somewhere3",
                "Frontier Firefights"),
                new DirectoryAndFirefight(
                "Frontier Firefights",
                "Road to Somewhere4",
                "Frontier Firefights"),
                new DirectoryAndFirefight(
                "Frontier Firefights",
                "Road to Somewhere5",
                "Frontier Firefights"),
                new DirectoryAndFirefight(
                "Frontier Firefights",
                "Road to Somewhere6",
                "Frontier Firefights"),
                new DirectoryAndFirefight(
                "Frontier Firefights",
                "Road to Somewhere7",
                "Frontier Firefights"),
                new DirectoryAndFirefight(
                "Frontier Firefights",
                "Road to Somewhere8",
                "Frontier Firefights"),
                new DirectoryAndFirefight(
                "Frontier Firefights",
                "Road to Somewhere9",
                "Frontier Firefights")
            };

            // Only building and showing the dialog is guarded. An exception from creating Lobby
            // above still propagates.
            try
            {
                window.Content = new LobbyWpfDialog(window, null, serial, lobby, directoryAndFirefights, @"C:\", "TestVersion", null);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                // Matching is done on the exact message text, not the exception type, so a
                // connection failure swallowed here just ends the handler. The bare throw rethrows
                // any other error with its original stack trace.
                if (ex.Message != "CONNECTFAIL")
                    throw;
            }
        }
    }
}
