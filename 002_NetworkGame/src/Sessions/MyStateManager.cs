/*
 * Changes the local player's shared Guy state and then broadcasts it. JoinGame, HostGame and
 * Cancel each update that Guy, then call Lobby.SendStateToAll, which sends it to peers and echoes
 * it into the lobby's own guy list.
 */
using NetworkGame.LobbyAndForum;

namespace NetworkGame.Sessions
{
    public class MyStateManager
    {
        readonly Guy MeGuy;
        readonly Lobby Lobby;

        public MyStateManager(Guy meGuy, Lobby lobby)
        {
            MeGuy = meGuy;
            Lobby = lobby;
        }

        public void JoinGame(string hostAddress, int hostPort, Suid hostSuid)
        {
            MeGuy.SetStateJoined(hostAddress, hostPort, hostSuid);
            // Lobby's JoinGame and Cancel call SendStateToAll again after this method returns, so
            // that state goes out twice.
            Lobby.SendStateToAll();
        }

        public void HostGame(string gameName, string gameDirName, AddressAndPort hostingAddressAndPort)
        {
            MeGuy.SetStateHost(gameName, gameDirName, hostingAddressAndPort);
            Lobby.SendStateToAll();
        }

        public void Cancel()
        {
            MeGuy.Cancel();
            Lobby.SendStateToAll();
        }

        // Lobby uses this to determine "upload" disposition.
        public bool AmIHosting()
        {
            // Hosting is judged only by a nonempty HostingGameName.
            return !string.IsNullOrEmpty(MeGuy.HostingGameName);
        }
    }
}
