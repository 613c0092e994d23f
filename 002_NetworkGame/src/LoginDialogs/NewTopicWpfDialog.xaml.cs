/*
 * Hosts a WPF form that collects a new forum topic's name and first post and then closes the
 * window it was given. Callers read TopicName and FirstPost after the window closes, and both are
 * null when the user cancelled.
 */
using System.Windows;
using System.Windows.Controls;
namespace NetworkGame.LoginDialogs {
    
    
    /// <summary>
    /// Interaction logic for NewTopicWpfDialog.xaml
    /// </summary>
    public partial class NewTopicWpfDialog : UserControl    {

        private readonly Window Window;

        public string TopicName;
        public string FirstPost;

        public NewTopicWpfDialog( Window window)    {
            Window = window;
            InitializeComponent();
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)    {
            TopicName               = TopicNameTextBox.Text;
            FirstPost               = FirstPostTextBox.Text;
            Window.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            TopicName               = null;
            FirstPost               = null;
            Window.Close();
        }
    }
}
