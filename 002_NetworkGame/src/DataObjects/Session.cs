/*
 * Base for a single TCP peer connection that carries text as UTF-16 bytes. A subclass stores the
 * connected socket in RemoteSocket and starts a receive with OnReceive. From then on, each
 * completed read is decoded and appended to PacketBuilder, every complete packet is raised through
 * PacketPoppingHandler, and then the next read starts. Sends are asynchronous through SendText and
 * OnSend. A socket failure, or the peer closing, is reported as text through
 * UpdateNetworkMessageHandler and the socket is closed.
 */
using System;
using System.Net.Sockets;
using System.Text;
using NetworkGame.Packets;

namespace NetworkGame.DataObjects
{
    abstract class Session : ISession
    {
        protected PacketBuilder PacketBuilder = new PacketBuilder();
        private readonly Decoder receiveDecoder = Encoding.Unicode.GetDecoder();
        protected Socket RemoteSocket;
        public abstract IAsyncResult OpenServerSocket(int port);
        public abstract IAsyncResult OpenClientSocket(string address, int port);
        public abstract void Close();
        public event NetworkFacade.Game.UpdateNetworkMessage UpdateNetworkMessageHandler;
        protected void InvokeUpdateNetworkMessageHandler(string t)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot lead to a null invocation.
            var uh = UpdateNetworkMessageHandler;
            if(uh == null)
            {
                return;
            }

            uh(t);
        }

        public event NetworkFacade.Game.PacketPopping PacketPoppingHandler;
        void InvokePacketPoppingHandler(string t)
        {
            var ph = PacketPoppingHandler;
            if(ph == null)
            {
                return;
            }
            ph(t);
        }

        public bool VerifyTarget(Suid suid)
        {
            return true;
        }

        public bool Sending { get; private set; }
        /// <summary>
        /// The user id is not used; the text always goes to the single RemoteSocket.
        /// </summary>
        public void SendText(string text, int torletroUserId)
        {
            SendText(text);
        }

        public void SendText(string text)
        {
            if(RemoteSocket == null || !RemoteSocket.Connected)
            {
                var uh = UpdateNetworkMessageHandler;
                if(uh != null)
                {
                    uh("CANNOT SEND, NOT CONNECTED" + Environment.NewLine);
                }
                return;
            }

            // A new ClientState wraps the socket so that OnSend gets it back as the async state.
            var clientState = new ClientState(RemoteSocket);

            try
            {
                var data = Encoding.Unicode.GetBytes(text);
                // Sending is set before BeginSend is issued and is cleared by OnSend after
                // EndSend completes.
                Sending = true;
                clientState.ClientSocket.BeginSend(data, 0, data.Length, 0, OnSend, clientState);
            }
            catch(SocketException)
            {
                Sending = false;
                // assume connection closed
                var uh = UpdateNetworkMessageHandler;
                if(uh != null)
                {
                    uh("ON SEND TEXT ERROR: CONNECTION CLOSED" + Environment.NewLine);
                }
                clientState.ClientSocket.Close();
            }
        }

        protected void OnSend(IAsyncResult ar)
        {
            var clientState = ar.AsyncState as ClientState;
            if(clientState == null)
            {
                return;
            }
            try
            {
                clientState.ClientSocket.EndSend(ar);
                Sending = false;
            }
            catch(SocketException)
            {
                // assume connection closed
                InvokeUpdateNetworkMessageHandler("ON SEND ERROR: CONNECTION CLOSED" + Environment.NewLine);
                clientState.ClientSocket.Close();
            }
            catch(ObjectDisposedException)
            {
                // assume connection closed
                InvokeUpdateNetworkMessageHandler("ON SEND ERROR: CONNECTION CLOSED" + Environment.NewLine);
                clientState.ClientSocket.Close();
            }
        }

        protected void OnReceive(IAsyncResult ar)
        {
            var clientState = (ClientState)ar.AsyncState;
            try
            {
                var count = clientState.ClientSocket.EndReceive(ar);
                // A zero-byte read means the peer has shut down the connection, so no further
                // receive is started.
                if(count == 0)
                {
                    InvokeUpdateNetworkMessageHandler("ON RECEIVE: CONNECTION CLOSED" + Environment.NewLine);
                    clientState.ClientSocket.Close();
                    return;
                }

                var chars = new char[receiveDecoder.GetCharCount(clientState.RecieveBuffer, 0, count)];
                receiveDecoder.GetChars(clientState.RecieveBuffer, 0, count, chars, 0);
                var received = new string(chars);
                // NUL characters are removed before the text reaches PacketBuilder.
                received = received.Replace("\0", "");
                PacketBuilder.AddText(received);

                string s;
                // The loop drains every complete packet held in PacketBuilder, so one read
                // carrying two packets raises the handler twice. It stops at the first null or
                // empty result and leaves any partial packet buffered for the next read.
                do
                {
                    s = PacketBuilder.PopPacket();
                    if(!string.IsNullOrEmpty(s))
                    {
                        InvokePacketPoppingHandler(s);
                    }
                } while(!string.IsNullOrEmpty(s));

                // Only one receive is outstanding at a time. The next read starts after this
                // read's packets have been handled, and it reuses the same buffer.
                clientState.ClientSocket.BeginReceive(clientState.RecieveBuffer, 0, clientState.RecieveBuffer.Length, 0, OnReceive, clientState);
            }
            catch(SocketException ex)
            {
                // assume connection closed
                InvokeUpdateNetworkMessageHandler("ON RECEIVE ERROR: CONNECTION CLOSED" + Environment.NewLine + ex.Message);
                clientState.ClientSocket.Close();
            }
            catch(ObjectDisposedException ex)
            {
                // assume connection closed
                InvokeUpdateNetworkMessageHandler("ON RECEIVE ERROR: CONNECTION CLOSED" + Environment.NewLine + ex.Message);
                clientState.ClientSocket.Close();
            }
        }
    }
}
