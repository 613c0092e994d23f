/*
 * Defines the lobby contract the user interface talks to. Callers query game servers and hosting
 * state, and issue commands for chat, hosting, joining, cancelling, leaving and forum posting. The
 * implementation reports back through events carrying chat text, game lists, player lists, status
 * messages and join decisions.
 */
using System;
using System.Collections.Generic;
using NetworkGame.DataObjects;

namespace NetworkGame.LobbyAndForum
{
    public interface ILobbyUI
    {
        bool UsingRoutingServer { get; }
        bool IsSuspended { get; set; }
        List<AddressAndPort> GetGameServers();
        AddressAndPort GetGameServerAddress(string gameName, string hostName);

        /// <summary>
        /// The implementation may change the login, and it must assign the password before
        /// returning, as the ref and out keywords require.
        /// </summary>
        bool ConnectToLobby(ref string login, out string password, string version);

        void SendChat(string msg);
        void HostGame(string gameName, string gameDirName, AddressAndPort hostingAddressAndPort);
        void JoinGame(string hostAddress, int hostPort, Suid hostSuid);
        void CancelHostOrJoin();
        void LeaveTheLobby();
        bool AmIHosting();

        event Action<string> Chatting;
        event Action<List<LobbyGame>> GameListChanging;
        event Action<List<Guy>> GuyListChanging;
        event Action<string> StatusMessaging;
        event Action<ConfirmOrRejectJoin, string> ConfirmOrRejectJoining;

        bool ViewForum(string id);
        bool ViewForum();
        bool ViewTopicForum(string id);
        void ReplyToTopicForum(string topicId, string text);
        void NewTopicForum(string forumId, string topicName, string firstPost);
        Guy GetMyGuy();
    }
}
