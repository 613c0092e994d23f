/*
 * Shows a message in a read-only text box, either as a borderless modal popup with an OK button or
 * as a bare control with no button or borders. The static Show builds the window and passes it in,
 * so that OK can close it.
 */
using System.Windows;
using System.Windows.Controls;

namespace NetworkGame
{
    public partial class MsgSplash : UserControl
    {
        public static void Show(string msg, string title)
        {
            Show(msg);
        }

        /// <summary>
        /// ShowDialog blocks until OK closes the window.
        /// </summary>
        public static void Show(string msg)
        {
            Window window = new Window();
            window.Title = "Message";
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Height = 220;
            window.Width = 450;
            window.Content = new MsgSplash(msg, true, window);
            window.ShowDialog();
        }

        public string Message
        {
            get
            {
                return m_Message;
            }
            set
            {
                m_Message = value;
                TextBox.Text = m_Message;
                // The text is set directly above and again through the dispatcher here.
                Dispatcher.Invoke(new InvokingChangeMessage(InvokeSetScenarioName), new object[] { m_Message });
            }
        }

        private readonly bool Closeable;
        private readonly Window Window;
        private string m_Message;

        /// <summary>
        /// Embeddable form: it cannot be closed and has no window, so the OK button and borders are
        /// hidden.
        /// </summary>
        public MsgSplash(string msg)
            : this (msg,  false, null)
        {
        }
        private MsgSplash(string msg, bool closeable, Window window)
        {
            Closeable = closeable;
            Window = window;
            InitializeComponent();
            m_Message = msg;
            TextBox.Text = msg;
            if (!Closeable)
            {
                OkButton.Visibility = Visibility.Hidden;
                border1.Visibility = Visibility.Hidden;
                border2.Visibility = Visibility.Hidden;
            }
        }

        delegate void InvokingChangeMessage(string msg);
        private void InvokeSetScenarioName(string msg)
        {
            TextBox.Text = msg;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (Window != null)
                Window.Close();
        }
    }
}
