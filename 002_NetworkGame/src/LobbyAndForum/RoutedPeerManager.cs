/*
 * Carries out lobby peer operations through a routing server instead of direct peer links. The
 * routing server and the list of game servers come from the LobbyOfficialConnector passed in.
 * Lobby text, join responses and leave notices go out through NetworkFacade.Lobby, while lobby
 * polling and address lookup use the LobbyPeerConnector singleton. A confirmed join also points
 * NetworkFacade.Game at the joining player. A game server is chosen by hashing the host and game
 * names, so the same names against the same server list pick the same entry.
 */
using System;
using NetworkGame.DataObjects;
using NetworkGame.Packets;
namespace NetworkGame.LobbyAndForum {
    public class RoutedPeerManager : IPeerManager    {
        private readonly LobbyOfficialConnector OfficialConnector;
        private readonly JsonMaker<ConfirmOrRejectJoin> JsonMakerConfirmOrRejectJoin = new JsonMaker<ConfirmOrRejectJoin>();

        public RoutedPeerManager( LobbyOfficialConnector officialConnector)   {
            OfficialConnector = officialConnector;
        }

        public void Subscribe( Action<string> lobbyPeerConnectorStatusMessageUpdate, IPacketParser packetParser)   {
            NetworkFacade.Lobby.SubscribeToLobby( packetParser);
        }

        public bool ConnectToLobby(Suid ourSuid, NetworkFacade.Game.UpdateNetworkMessage updateNetworkMessage, NetworkFacade.Game.PacketPopping packetPopping)  {
            var routingServer = OfficialConnector.GetRoutingServer();
            NetworkFacade.Lobby.ConnectToLobbyOfTorletroRoutingServer( routingServer, ourSuid, updateNetworkMessage, packetPopping);
            return true;    // continue connection on timer expiration
        }

        public void PollLobbyForOtherUsers()                                                                   {
            LobbyPeerConnector.Instance.PollLobby();
        }

        public void Broadcast( string msg)  {
            NetworkFacade.Lobby.SendTextForLobby( msg);
        }
        public string Receive()             {
            return null;
        }
        public void SendConfirmOrRejectJoin( Guy host, Guy guyRejectedOrConfirmed, bool confirmed, Action<string> statusMessaging)   {
            var response = new ConfirmOrRejectJoin( host.Name, host.Suid, guyRejectedOrConfirmed.JoiningAddressAndPort, guyRejectedOrConfirmed.Name, confirmed);
            // The "CORJ:" prefix marks the JSON body as a confirm-or-reject answer to a join
            // request.
            var s = "CORJ:" + JsonMakerConfirmOrRejectJoin.Serialize( response);
            // When the lookup yields null, nothing is sent, no game target is set and no status
            // message is reported.
            var ip = LobbyPeerConnector.Instance.GetIpAddress( guyRejectedOrConfirmed.AddressAndPort.Address, guyRejectedOrConfirmed.AddressAndPort.Port);
            if (ip != null)  {
                // A single string argument binds to the raw-text Packet constructor, so the text
                // is sent as given, without validation or an added end marker.
                var packet = new Packet( s);
                NetworkFacade.Lobby.SendAndConsumePacket( packet);

                if (confirmed)   {
                    // Only a confirmed player becomes the game target, and rejection leaves the
                    // current target unchanged.
                    NetworkFacade.Game.SetTarget( guyRejectedOrConfirmed.Suid);
                }
                if (statusMessaging != null)    {
                    statusMessaging( string.Format( "Responding to Join Request by {0}: {1}", response.GuyNameWhoIsConfirmedOrRejected, (response.Confirmed ? "CONFIRMED" : "REJECTED")));
                }
            }
        }

        public AddressAndPort GetGameAddress( string gameName, string hostName) {
            // The host name comes before the game name in the key, so a host and game pair always
            // maps to the same server while the server list is unchanged.
            return GetGameAddressAndPortFromHash( hostName + gameName);
        }
        public void SendLeaveLobbyMessage( Guy me) {
            NetworkFacade.Lobby.SendTextForLobby( "LEAVE:" + me.Name);
        }

        private AddressAndPort GetGameAddressAndPortFromHash( string hashString) {
            var gameServers = OfficialConnector.GetGameServers();
            // With no game servers listed, the routing server itself hosts the game.
            if (gameServers.Count == 0) {
                return (OfficialConnector.GetRoutingServer());
            }
            var hc = Math.Abs( hashString.GetHashCode() % gameServers.Count);
            // Worked example: a hash of -7 with three servers gives -7 % 3 = -1, then Abs 1, which
            // selects the second server.
            var selector = hc % gameServers.Count;
            var selectedServer = gameServers[selector];
            return selectedServer;
        }
    }
}
