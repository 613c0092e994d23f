/*
 * Collects login, password, email and lobby port for a new account; the caller reads the
 * properties after the window closes. OK is shown only while the two passwords match and both
 * login and email are filled. Cancel sets the text results to null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NetworkGame
{
    public partial class RegisterWpfDialog : System.Windows.Controls.UserControl
    {
        private readonly Window Window;

        public string Login
        {
            get;
            private set;
        }
        public string Password
        {
            get;
            private set;
        }
        public string Email
        {
            get;
            private set;
        }
        public int LobbyPort
        {
            get;
            private set;
        }

        /// <summary>
        /// The login box is prefilled only when a name is given; the lobby port starts at 1500.
        /// </summary>
        public RegisterWpfDialog(Window window, string login)
        {
            InitializeComponent();
            Window = window;
            if (!String.IsNullOrEmpty(login))
            {
                LoginTextBox.Text = login;
            }
            LobbyPort = 1500;
            LobbyPortTextBox.Text = Convert.ToString(LobbyPort);
        }


        /// <summary>
        /// Copies the boxes into the properties; LobbyPort has already been updated while typing.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Login = LoginTextBox.Text;
            Password = PasswordTextBox.Password;
            Email = EmailTextBox.Text;
            Window.Close();
        }

        /// <summary>
        /// Leaves Login, Password and Email null; LobbyPort keeps its last parsed value.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Login = null;
            Password = null;
            Email = null;
            Window.Close();
        }


        /// <summary>
        /// Text that does not parse leaves LobbyPort at its last valid value, e.g. "1500a" keeps
        /// 1500.
        /// </summary>
        private void LobbyPortTextButton_TextChanged(object sender, TextChangedEventArgs e)
        {
            int lobbyPort;
            if (int.TryParse(LobbyPortTextBox.Text, out lobbyPort))
            {
                LobbyPort = lobbyPort;
            }
        }

        private void ConfirmPasswordTextBox_TextChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            CheckOkVisibility();
        }

        /// <summary>
        /// Runs on every edit of the four fields. Two empty passwords count as matching, so only
        /// login and email then have to be filled for OK to appear.
        /// </summary>
        private void CheckOkVisibility()
        {
            OkButton.Visibility = ConfirmPasswordTextBox.Password == PasswordTextBox.Password ? Visibility.Visible : Visibility.Hidden;
            if (String.IsNullOrEmpty(LoginTextBox.Text) || String.IsNullOrEmpty(EmailTextBox.Text))
            {
                OkButton.Visibility = Visibility.Hidden;
            }
        }
        private void PasswordTextBox_TextChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            CheckOkVisibility();
        }

        private void LoginTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckOkVisibility();
        }

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckOkVisibility();
        }
    }
}
