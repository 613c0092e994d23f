/*
 * Host side of a session. It binds a TCP listener on all IPv4 interfaces at the given port and
 * accepts a single peer. On accept it keeps the peer socket as RemoteSocket, starts the receive
 * loop inherited from Session, and reports the peer's address. It then announces our gamer name
 * with an AddGamer packet and the scenario with SetScenarioName. Close releases both sockets and
 * starts a new PacketBuilder, so a later session begins with no leftover partial text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using NetworkGame.DataObjects;
using NetworkGame.Packets;

namespace NetworkGame.Sessions
{
    class ServerSession : Session
    {
        Socket OurSocket;
        /// <summary>
        /// Length of the pending-connection queue passed to Listen.
        /// </summary>
        const int BacklogSize = 5;
        readonly string ScenarioName;

        public ServerSession(string scenarioName)
        {
            ScenarioName = scenarioName;
        }

        public override void Close()
        {
            if(RemoteSocket != null)
            {
                RemoteSocket.Close();
                RemoteSocket = null;
            }
            if(OurSocket != null)
            {
                OurSocket.Close();
                OurSocket = null;
            }

            PacketBuilder = new PacketBuilder();
        }

        public override IAsyncResult OpenClientSocket(string address, int port)
        {
            throw new NotImplementedException("Only call this for client sessions.");
        }

        public override IAsyncResult OpenServerSocket(int port)
        {
            OurSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            OurSocket.Bind(new IPEndPoint(IPAddress.Any, port));
            OurSocket.Listen(BacklogSize);
            // BeginAccept is issued only here and is not started again in OnServerAccept, so only
            // the first peer is accepted.
            return OurSocket.BeginAccept(OnServerAccept, OurSocket);
        }

        void OnServerAccept(IAsyncResult ar)
        {
            var listener = ar.AsyncState as Socket;
            if(listener == null)
            {
                throw new NotImplementedException();
            }
            try
            {
                RemoteSocket = listener.EndAccept(ar);

                var clientState = new ClientState(RemoteSocket);
                // The receive loop is started before the announcements below are sent.
                RemoteSocket.BeginReceive(clientState.RecieveBuffer, 0, clientState.RecieveBuffer.Length, 0, OnReceive, clientState);

                var call = RemoteSocket.RemoteEndPoint + " connected." + Environment.NewLine;
                InvokeUpdateNetworkMessageHandler(call);

                // AddGamer is sent directly on the socket, while SetScenarioName is routed through
                // NetworkFacade.Game.
                SendText((string)new Packet("AddGamer", NetworkFacade.Game.OurGamerName));
                NetworkFacade.Game.SendPacketForGame("SetScenarioName", ScenarioName);
            }
            catch(SocketException)
            {
                InvokeUpdateNetworkMessageHandler("ON ACCEPT ERROR: CONNECTION CLOSED" + Environment.NewLine);
                if(RemoteSocket != null)
                {
                    RemoteSocket.Close();
                    RemoteSocket = null;
                }
            }
            catch(ObjectDisposedException)
            {
                // when the game ends the remote socket is closed
                // and the client closes as well; late callbacks
                // on the disposed socket are ignored here
            }
        }
    }
}
