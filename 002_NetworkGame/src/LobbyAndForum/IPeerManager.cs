using System;
using NetworkGame.DataObjects;
using NetworkGame.Packets;
using static NetworkGame.NetworkFacade.Game;

namespace NetworkGame.LobbyAndForum
{
    /// <summary>
    /// Internal contract for peer traffic in the lobby: connecting with our own identity and
    /// callbacks, polling for other users, broadcasting and receiving text, and sending join
    /// decisions and leave notices.
    /// </summary>
    internal interface IPeerManager
    {
        AddressAndPort GetGameAddress(string gameName, string hostName);
        bool ConnectToLobby(Suid ourSuid, UpdateNetworkMessage updateNetworkMessage, PacketPopping packetPopping);
        void PollLobbyForOtherUsers();
        void Broadcast(string msg);
        string Receive();
        /// <summary>
        /// Progress is reported through the supplied callback.
        /// </summary>
        void SendConfirmOrRejectJoin(Guy host, Guy guyRejectedOrConfirmed, bool confirmed, Action<string> statusMessaging);
        void Subscribe(Action<string> lobbyPeerConnectorStatusMessageUpdate, IPacketParser packetParser);
        void SendLeaveLobbyMessage(Guy me);
    }
}
