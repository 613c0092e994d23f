/*
 * Shows the given firefights in a list view. When OK is pressed with a row selected, it copies
 * that row's display name, file name and category into the three Selected properties and closes
 * the window it was given. Cancel closes the window without setting them.
 */
using System.Collections.Generic;
using System.Windows;

namespace NetworkGame
{
	/// <summary>
	/// Lets the host pick one firefight; the selection is null when the dialog is cancelled.
	/// </summary>
	public partial class HostGameWpfDialog
	{
		private readonly Window Window;

		public string GameFirefightNameSelected { get; private set; }
		public string GameFilenameSelected { get; private set; }
		public string GameDirSelected { get; private set; }

		public HostGameWpfDialog(Window window, List<DirectoryAndFirefight> firefightList)
		{
			Window = window;
			this.InitializeComponent();
			FirefightListView.ItemsSource = firefightList;
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			var selected = FirefightListView.SelectedItem as DirectoryAndFirefight;
			// Pressing OK with nothing selected returns early, so the window stays open.
			if (selected == null)
				return;
			GameFirefightNameSelected = selected.Firefight;
			GameFilenameSelected = selected.Filename;
			GameDirSelected = selected.Category;
			Window.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Window.Close();
		}
	}
}
