/*
 * Hosts a WPF login form that is prefilled with a login, password and lobby port, and closes the
 * window it was given on OK, Cancel or Register. After the window closes, the caller reads the
 * properties. OK fills Login, Password and LobbyPort. Cancel leaves the strings null and the port
 * at 0. Register leaves the strings null and sets CreateAccount to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NetworkGame {
    /// <summary>
    /// Interaction logic for LoginAndPasswordWpfDialog.xaml
    /// </summary>
    public partial class LoginAndPasswordWpfDialog : UserControl {

        private readonly Window Window;

        public string Login { get; private set; }
        public string Password { get; private set; }
        public bool   CreateAccount { get; private set; }
        public int    LobbyPort { get; private set; }

        public LoginAndPasswordWpfDialog( Window window, string login, string password, int port, bool allowCreateAccount) {
            // InitializeComponent must come first because the prefill steps below write into the
            // named controls it creates.
            InitializeComponent();
            Window          = window;
            CreateAccount   = false;

            if (string.IsNullOrEmpty( login) == false) {
                LoginTextBox.Text = login;
            }
            LobbyPortTextBox.Text = Convert.ToString( port);
            if (string.IsNullOrEmpty( password) == false) {
                PasswordTextBox.Password = password;
            }
        }

        private void OkButton_Click( object sender, RoutedEventArgs e) {
            Login     = LoginTextBox.Text;
            Password  = PasswordTextBox.Password;
            // Non-numeric text or values outside the int range are not accepted, and in
            // that case the properties are partly set and the window stays open.
            int port;
            if (int.TryParse( LobbyPortTextBox.Text, out port) == false) {
                return;
            }
            LobbyPort = port;
            Window.Close();
        }

        private void CancelButton_Click( object sender, RoutedEventArgs e) {
            Login     = null;
            Password  = null;
            LobbyPort = 0;
            Window.Close();
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e) {
            Login           = null;
            Password        = null;
            CreateAccount   = true;
            Window.Close();
        }

        private void LobbyPortTextBox_TextChanged(object sender, TextChangedEventArgs e) {

        }
    }
}
