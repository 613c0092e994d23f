using System.Windows.Controls;

namespace ZalteVan.Application
{
    /// <summary>
    /// The content of the window shown while the game loads.
    /// </summary>
    public partial class LoadingSplash : UserControl
    {
        public LoadingSplash()
        {
            InitializeComponent();
            LoadingText.Text = Properties.Resources.Program_Main_Conflict_of_Heroes_is_Loading;
        }
    }
}
