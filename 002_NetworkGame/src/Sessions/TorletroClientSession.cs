/*
 * Connects a client to a game server over TCP, starts an asynchronous receive, then sends an
 * identity message carrying OurId. Each outgoing message is built the same way: a 512-byte buffer
 * is filled with random bytes, a MakeHeader result is copied to its start, and a prefix of the
 * buffer is sent under a lock on RemoteSocket. Close drops the socket and builder so
 * OpenClientSocket can be called again.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using NetworkGame.Packets;
using NetworkGame.DataObjects;

namespace NetworkGame.Sessions
{
	/// <summary>
	/// Class to handle normal packets
	/// </summary>
	internal class TorletroClientSession : TorletroSession
	{
		/// <summary>
		/// Identity sent in the metadata message; an Id of zero or less means no metadata is sent.
		/// </summary>
		readonly Suid OurId;
		/// <summary>
		/// Running total of payload bytes sent by SendBroadcast, with the header bytes left out.
		/// </summary>
		int OutCount;
		readonly Random Random = new Random();

		public TorletroClientSession( Suid ourId )
		{
			OurId = ourId;
		}

		/// <summary>
		/// Sets RemoteSocket to null after closing it, so null checks elsewhere see the disconnect,
		/// and replaces PacketBuilder so the next connection starts from a new instance.
		/// </summary>
		public override void Close()
		{
			if ( null != RemoteSocket )
			{
				RemoteSocket.Close();
				RemoteSocket = null;
			}
			PacketBuilder = new PacketBuilder();
		}

		public override IAsyncResult OpenServerSocket(int port)
		{
			throw new NotImplementedException( "Only call this for server sessions." );
		}

		public override IAsyncResult OpenClientSocket(String address, Int32 port)
		{
			IAsyncResult ret = null;
			try
			{
				IPHostEntry hostEntry = Dns.GetHostEntry( address );
				// Takes the last resolved address; an empty list throws IndexOutOfRangeException,
				// which the SocketException handler below does not catch.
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
				// Runs after the receive is posted; send errors inside it are reported as text,
				// not thrown.
				SendMetadata();
			}
			catch(SocketException ex)
			{
				 InvokeUpdateNetworkMessageHandler( ex.Message + Environment.NewLine);
			}
			return ret;
		}

		private void SendMetadata()
		{
			byte[] m = new byte[512];
			for ( int i = 0; i < m.Length;++i)
			{
				m[i] = (byte)(Random.Next() & 255);
			}

			byte[] header = MakeHeader( 64, 0, 16 );
			header.CopyTo( m, 0 );
			// The Id is written little-endian after the header, so 0x01020304 puts bytes 04 03 02
			// 01 at positions 16 to 19.
			if ( OurId.Id > 0 )
			{
				m[16] = (byte)(OurId.Id & 255);
				m[17] = (byte)((OurId.Id>>8) & 255);
				m[18] = (byte)((OurId.Id>>16) & 255);
				m[19] = (byte)((OurId.Id>>24) & 255);
				lock (RemoteSocket)
				{
					try
					{
						// Sends the first 80 bytes: the header, the four Id bytes, then random
						// filler.
						RemoteSocket.Send( m, 16 + 64, SocketFlags.None );
					}
					catch (Exception ex)
					{
						InvokeUpdateNetworkMessageHandler( "SendMeta:" + ex.Message );
					}
				}
				InvokeUpdateNetworkMessageHandler( "Sent Meta:" + 64 + Environment.NewLine );
			}
		}

		private void SendPeerCheck( int targetId )
		{
			byte[] m = new byte[512];

			// Checked before the lock below, since locking on a null RemoteSocket would throw.
			if ( null == RemoteSocket )
			{
				InvokeUpdateNetworkMessageHandler( "Must connect first..." );
				return;
			}
			for ( int i = 0; i < 512;++i)
			{
				m[i] = (byte)(Random.Next() & 255);
			}
			byte[] header = MakeHeader( 0, targetId, 17 );
			header.CopyTo( m, 0 );
			lock (RemoteSocket)
			{
				try
				{
					// Sends only the 16 header bytes; the random fill after them is not
					// transmitted.
					RemoteSocket.Send( m, 16, SocketFlags.None );
				}
				catch (Exception ex)
				{
					InvokeUpdateNetworkMessageHandler( "SendMeta:" + ex.Message );
				}
			}
			InvokeUpdateNetworkMessageHandler( "CheckPeer:" + targetId + ":" + 0 );
		}

		private void SendBroadcast()
		{
			byte[] m = new byte[512];
			for ( int i = 0; i < 512;++i)
			{
				m[i] = (byte)(Random.Next() & 255);
			}
			// Random.Next is never negative, so n falls in 0 to 399 and n + 16 stays within the
			// 512-byte buffer; n = 100 sends 116 bytes and adds 100 to OutCount.
			int n = (Random.Next() % 400);
			byte[] header = MakeHeader( n, 0, 1 );

			header.CopyTo( m, 0 );
			lock (RemoteSocket)
			{
				try
				{
					RemoteSocket.Send( m, n + 16, SocketFlags.None );
				}
				catch (Exception ex)
				{
					InvokeUpdateNetworkMessageHandler ("SendBroadcast:" + ex.Message);
				}
			}
			OutCount += n;
			InvokeUpdateNetworkMessageHandler ("Sent B:" + n);
		}
	}
}
