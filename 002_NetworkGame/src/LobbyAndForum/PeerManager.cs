/*
 * Implements the peer-manager interface by delegating to the LobbyPeerConnector singleton. It
 * opens the lobby port given at construction, polls for other users, broadcasts and receives
 * messages, and answers join requests. The Guy and port passed to the constructor stay fixed for
 * the instance's lifetime.
 */
namespace NetworkGame.LobbyAndForum
{
    using System;

    using NetworkGame.DataObjects;

    using NetworkGame.Packets;

    internal class PeerManager:IPeerManager
    {
        #region Fields

        private readonly Guy MyGuy;
        private readonly Int32 UsingLobbyPort;


        private readonly JsonMaker<ConfirmOrRejectJoin> JsonMakerConfirmOrRejectJoin = new JsonMaker<ConfirmOrRejectJoin>();

        #endregion Fields

        #region Constructors

        public PeerManager(Guy myGuy, int usingLobbyPort)
        {
            MyGuy = myGuy;
            UsingLobbyPort = usingLobbyPort;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Attaches the handler to the connector's static status event. Each call adds another
        /// subscription, so calling twice delivers every message twice.
        /// </summary>
        public void Subscribe(Action<String> lobbyPeerConnectorStatusMessageUpdate, IPacketParser packetParser)
        {
            LobbyPeerConnector.StatusMessageUpdate += lobbyPeerConnectorStatusMessageUpdate;
        }

        #region Peer-to-Peer / Lobby server usage differential

        /// <summary>
        /// Opens the configured lobby port; a SocketException is turned into false.
        /// </summary>
        public Boolean ConnectToLobby(Suid ourSuid, NetworkFacade.Game.UpdateNetworkMessage updateNetworkMessage, NetworkFacade.Game.PacketPopping packetPopping)
        {
            try
            {
                LobbyPeerConnector.Instance.ConnectPort(UsingLobbyPort);
            }
            catch(System.Net.Sockets.SocketException)
            {
                return false;
            }
            return true;
        }

        public void PollLobbyForOtherUsers()
        {
            LobbyPeerConnector.Instance.PollLobby();
        }

        public void Broadcast(String msg)
        {
            LobbyPeerConnector.Instance.SendAll(msg);
        }

        public String Receive()
        {
            return LobbyPeerConnector.Instance.ReceivePoller();
        }

        /// <summary>
        /// Sends a "CORJ:" line with the JSON-serialized decision to the joining guy's endpoint, as
        /// resolved by the connector. If no endpoint is found, nothing is sent and no status is
        /// reported. On confirmation, an "AddGamer" game packet carrying our gamer name is also
        /// sent.
        /// </summary>
        public void SendConfirmOrRejectJoin(Guy host, Guy guyRejectedOrConfirmed, Boolean confirmed, Action<String> statusMessaging)
        {
            var corj = new ConfirmOrRejectJoin(host.Name, host.Suid, guyRejectedOrConfirmed.JoiningAddressAndPort, guyRejectedOrConfirmed.Name, confirmed);
            var msg = "CORJ:" + JsonMakerConfirmOrRejectJoin.Serialize(corj);
            var ipEndPointOfRejectedOrConfirmed = LobbyPeerConnector.Instance.GetIpAddress(guyRejectedOrConfirmed.AddressAndPort.Address, guyRejectedOrConfirmed.AddressAndPort.Port);
            if (ipEndPointOfRejectedOrConfirmed != null)
            {
                LobbyPeerConnector.Instance.Send(msg, ipEndPointOfRejectedOrConfirmed);
                if (confirmed)
                {
                    NetworkFacade.Game.SendPacketForGame(
                                    new Packet(new[] { "AddGamer", NetworkFacade.Game.OurGamerName }));
                }
                if (statusMessaging != null)
                {
                    statusMessaging(String.Format(
                        "Responding to Join Request by {0}: {1}" + System.Environment.NewLine,
                        corj.GuyNameWhoIsConfirmedOrRejected,
                        corj.Confirmed ? "CONFIRMED" : "REJECTED"));
                }
            }
        }

        /// <summary>
        /// Ignores both names and returns this instance's own guy address.
        /// </summary>
        public AddressAndPort GetGameAddress(String gameName, String hostName)
        {
            return MyGuy.AddressAndPort;
        }

        public void SendLeaveLobbyMessage(Guy me)
        {
        }

        #endregion Peer-to-Peer / Lobby server usage differential

        #endregion Methods
    }
}
