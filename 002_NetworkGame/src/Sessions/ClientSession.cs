/*
 * Opens a plain TCP client connection to a game server and starts an asynchronous receive into a
 * ClientState buffer, with incoming data handled by OnReceive; nothing is sent on connect.
 * Connection status and socket errors are reported as text through
 * InvokeUpdateNetworkMessageHandler rather than thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using NetworkGame.Packets;
using NetworkGame.DataObjects;

namespace NetworkGame.Sessions
{
	/// <summary>
	/// Class to handle normal packets
	/// </summary>
	internal class ClientSession : Session
	{
		public override void Close()
		{
			if ( null != RemoteSocket )
			{
				RemoteSocket.Close();
				RemoteSocket = null;
			}
			// A new PacketBuilder keeps state from this connection out of the next one.
			PacketBuilder = new PacketBuilder();
		}

		public override IAsyncResult OpenServerSocket(int port)
		{
			throw new NotImplementedException( "Only call this for server sessions." );
		}

		public override IAsyncResult OpenClientSocket( string address, int port)
		{
			IAsyncResult ret = null;
			try
			{
				IPHostEntry hostEntry = Dns.GetHostEntry( address );
				// Uses the last resolved address; an empty list throws an exception that the
				// SocketException handler does not catch.
				IPAddress ip = hostEntry.AddressList[hostEntry.AddressList.Length-1];
				RemoteSocket = new Socket( ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp );
				IPEndPoint remoteEP = new IPEndPoint( ip, port );
				RemoteSocket.Connect( remoteEP );
				InvokeUpdateNetworkMessageHandler( "Connected" + Environment.NewLine);

				ClientState state = new ClientState( RemoteSocket );
				ret = RemoteSocket.BeginReceive(
				  state.RecieveBuffer, 0, state.RecieveBuffer.Length, SocketFlags.None,
				  new AsyncCallback( OnReceive ),
				  state );
			}
			catch(SocketException ex)
			{
				 InvokeUpdateNetworkMessageHandler( ex.Message + Environment.NewLine);
			}
			// Null when DNS lookup or connect failed with a SocketException.
			return ret;
		}
	}
}
