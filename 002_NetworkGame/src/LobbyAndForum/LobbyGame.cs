/*
 * Holds the details of one advertised game: the host's SUID and address, the host, game and
 * directory names, the opponent, and how many players have joined. It is plain data in public
 * fields, filled through its constructor.
 */
using System;
using System.Xml.Serialization;

namespace NetworkGame.LobbyAndForum
{
    //
    // This is just a network class, not tied to a Lobby as in the UI sense.
    //
    public class LobbyGame
    {
        public Suid HostSuid;
        public AddressAndPort HostAddressAndPort;
        public string HostName;
        public string GameDirName;
        public string GameName;
        public string OpponentName;
        public int NumberJoined;

        public LobbyGame(string hostName, string opponentName, Suid hostSuid, AddressAndPort hostAddressAndPort, String gameName, string gameDirName, int numberJoined)
        {
            HostName = hostName;
            OpponentName = opponentName;
            HostSuid = hostSuid;
            HostAddressAndPort = hostAddressAndPort;
            GameName = gameName;
            GameDirName = gameDirName;
            NumberJoined = numberJoined;
        }
    }
}
