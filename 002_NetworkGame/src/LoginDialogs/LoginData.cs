/*
 * Holds a stored login as public fields for login, password, lobby port and serial, marked
 * serializable so the whole record can be serialized.
 */
using System;

namespace NetworkGame.LoginDialogs
{
    [Serializable]
    public class LoginData
    {
        public string Login;
        public string Password;
        public int LobbyPort;
        public string Serial;

        /// <summary>
        /// Leaves every field at its default.
        /// </summary>
        public LoginData()
        {
        }


        public LoginData(string login, string password, int lobbyPort, string serial)
        {
            Login = login;
            Password = password;
            LobbyPort = lobbyPort;
            Serial = serial;
        }
    }
}
