using System;
using System.Windows;
using System.Windows.Controls;

namespace ZalteVan.Help
{
    /// <summary>
    /// Shows the help file in its window until Close is pressed.
    /// </summary>
    public partial class HelpReader : UserControl
    {
        private readonly Window Window;

        public HelpReader(Window window, string path)
        {
            InitializeComponent();
            Window = window;
            HelpBrowser.Navigate(new Uri(path));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Window.Close();
        }
    }
}
