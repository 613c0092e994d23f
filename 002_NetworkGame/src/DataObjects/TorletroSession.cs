/*
 * Frames text messages over a socket with a 16-byte header, and turns received bytes back into
 * packets. SendText encodes text as UTF-16, puts a MakeHeader header in front and sends it
 * asynchronously; OnSend completes the send. OnReceive adds each chunk to the ClientState working
 * buffer. It then alternates between reading a header with ReadHeader and waiting for that many
 * payload bytes, and finally starts the next receive. Subclasses open and close RemoteSocket, and
 * status text and decoded packets leave through the two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using NetworkGame.Packets;

namespace NetworkGame.DataObjects
{
	internal abstract class TorletroSession : ISession
	{
		/// <summary>
		/// Header layout is 4 magic bytes, then version, flags, command and reserved, then a 4-byte
		/// size and a 4-byte target, both little-endian.
		/// </summary>
		private const int HeaderSize = 16;

		protected Socket RemoteSocket;

		public abstract IAsyncResult OpenServerSocket(int port);
		public abstract IAsyncResult OpenClientSocket(string address, int port);
		public abstract void Close();

		public event NetworkFacade.Game.UpdateNetworkMessage UpdateNetworkMessageHandler;
		protected void InvokeUpdateNetworkMessageHandler(string t)
		{
			if(UpdateNetworkMessageHandler != null)
			{
				UpdateNetworkMessageHandler(t);
			}
		}

		public event NetworkFacade.Game.PacketPopping PacketPoppingHandler;
		protected void InvokePacketPoppingHandler(string t)
		{
			if(PacketPoppingHandler != null)
			{
				PacketPoppingHandler(t);
			}
		}

		public bool Sending { get; private set; }

		public void BroadcastText(string text)
		{
			// Target id 0 names no single user, and SendText never calls VerifyTarget, so 0 is
			// accepted here.
			SendText(text, 0);
		}

		public void SendText(string text, int torletroUserId)
		{
			if(RemoteSocket == null || !RemoteSocket.Connected)
			{
				if(UpdateNetworkMessageHandler != null)
				{
					UpdateNetworkMessageHandler($"CANNOT SEND, NOT CONNECTED{System.Environment.NewLine}");
				}
				return;
			}

			ClientState cs = new ClientState(RemoteSocket);
			try
			{
				byte[] data = Encoding.Unicode.GetBytes(text);
				// Command 1 is used for all text sent here, and size counts payload bytes, so "hi"
				// gives 4 because UTF-16 uses two bytes per character.
				byte[] header = MakeHeader(data.Length, torletroUserId, 1);
				byte[] buffer = new byte[header.Length + data.Length];
				header.CopyTo(buffer, 0);
				data.CopyTo(buffer, header.Length);

				// Set before BeginSend and cleared in OnSend after EndSend returns, so it reads
				// true while a send is in flight.
				Sending = true;
				cs.ClientSocket.BeginSend(buffer, 0, buffer.Length, 0, OnSend, cs);

			}
			catch(SocketException)
			{
				Sending = false;
				if(UpdateNetworkMessageHandler != null)
				{
					UpdateNetworkMessageHandler($"ON SEND TEXT ERROR: CONNECTION CLOSED{System.Environment.NewLine}");
				}
				cs.ClientSocket.Close();
			}
			catch(System.ObjectDisposedException)
			{
				Sending = false;
				cs.ClientSocket.Close();
			}
		}

		public bool VerifyTarget(Suid suid)
		{
			if(suid == null) return false;
			// Only a non-null Suid with a non-zero Id counts as a valid target.
			if(suid.Id == 0) return false;

			return true;
		}

		protected void OnSend(System.IAsyncResult ar)
		{
			ClientState cs = ar.AsyncState as ClientState;
			if(cs == null) return;
			try
			{
				cs.ClientSocket.EndSend(ar);
				Sending = false;

			}
			catch(SocketException)
			{
				InvokeUpdateNetworkMessageHandler($"ON SEND ERROR: CONNECTION CLOSED{System.Environment.NewLine}");
				cs.ClientSocket.Close();
			}
			catch(System.ObjectDisposedException)
			{
				cs.ClientSocket.Close();
			}
		}

		protected void OnReceive(System.IAsyncResult ar)
		{
			ClientState cs = (ClientState)ar.AsyncState;

			try
			{
				int numberOfBytesReceived = cs.ClientSocket.EndReceive(ar);
				// Zero bytes from EndReceive means the remote side shut down, so the socket is
				// closed and no further receive is started.
				if(numberOfBytesReceived == 0)
				{
					InvokeUpdateNetworkMessageHandler($"ON RECEIVE ERROR: CONNECTION CLOSED{System.Environment.NewLine}");
					cs.ClientSocket.Close();
					return;
				}
				// Only the bytes actually received are taken from the fixed receive buffer, and
				// unfinished bytes from earlier chunks stay at the front of WorkingBuffer.
				cs.WorkingBuffer.AddRange(cs.RecieveBuffer.Take(numberOfBytesReceived));

				bool keepUnpackingBuffer;
				// The loop repeats while a step made progress, so one chunk holding several frames
				// is fully unpacked, and a partial header or payload waits for the next chunk.
				do
				{
					keepUnpackingBuffer = false;

					if(cs.DataSizeRemainingInPacket > 0)
					{
						// Payload is consumed only once all of it has arrived; otherwise the loop
						// ends and the bytes stay buffered.
						if(cs.DataSizeRemainingInPacket <= cs.WorkingBuffer.Count)
						{
							int amount = cs.DataSizeRemainingInPacket;
							string ascii = Encoding.Unicode.GetString(cs.WorkingBuffer.GetRange(0, amount).ToArray());
							ascii = ascii.Replace("\0", "");

							cs.WorkingBuffer.RemoveRange(0, amount);
							cs.DataSizeRemainingInPacket = 0;
							// Only command 0 payloads are raised as packets; payloads of any other
							// command are removed and dropped.
							if(cs.Command == 0)
							{
								Packet packet = new Packet(ascii);
								InvokePacketPoppingHandler(packet);
							}
							keepUnpackingBuffer = true;
						}
					}
					else
					{
						int version;
						int flags;
						int command;
						int reserved;
						int size;
						int target;
						if(ReadHeader(cs.WorkingBuffer, out version, out flags, out command, out reserved, out size, out target))
						{
							// Size is built with signed shifts, so a top byte of 0x80 or more
							// gives a negative int, and that closes the connection.
							if(size < 0)
							{
								InvokeUpdateNetworkMessageHandler($"ON RECEIVE ERROR: CONNECTION CLOSED{System.Environment.NewLine}");
								cs.ClientSocket.Close();
								return;
							}
							// A size of 0 leaves nothing pending, so no packet is raised for that
							// frame and the next bytes are read as a header.
							cs.DataSizeRemainingInPacket = size;
							cs.Command = command;
							cs.WorkingBuffer.RemoveRange(0, HeaderSize);
							keepUnpackingBuffer = true;

						}
					}
				}
				while(keepUnpackingBuffer);

				// Receiving restarts with the same ClientState, so a partial frame carries over
				// into the next chunk.
				cs.ClientSocket.BeginReceive(cs.RecieveBuffer, 0, cs.RecieveBuffer.Length, 0, OnReceive, cs);
			}
			catch(SocketException e)
			{
				InvokeUpdateNetworkMessageHandler($"ON RECEIVE ERROR: CONNECTION CLOSED{System.Environment.NewLine}" + e.Message);
				cs.ClientSocket.Close();
			}
			catch(System.ObjectDisposedException e)
			{
				InvokeUpdateNetworkMessageHandler($"ON RECEIVE ERROR: CONNECTION CLOSED{System.Environment.NewLine}" + e.Message);
				cs.ClientSocket.Close();
			}
		}

		protected PacketBuilder PacketBuilder = new PacketBuilder();

		/// <summary>
		/// A generic routine to read the session header from a Command.
		/// Initial buffer - Command received from wire with session header and possibly the
		/// start of a packet with its header.
		/// The caller removes the 16 byte session header afterwards.
		/// </summary>
		/// <param name="buffer">Buffer containing the header as its first bytes.</param>
		/// <param name="version">Extracted Version</param>
		/// <param name="flags">Extracted Flags</param>
		/// <param name="command">Extracted Command</param>
		/// <param name="reserved">Extracted Reserved</param>
		/// <param name="size">Extracted Size</param>
		/// <param name="target">Extracted Target</param>
		private bool ReadHeader(
			List<byte> buffer,
			out int version,
			out int flags,
			out int command,
			out int reserved,
			out int size,
			out int target)
		{
			// Fewer than 16 bytes means the header is incomplete, so every output is zeroed and
			// false tells OnReceive to wait for more data.
			if(buffer.Count < HeaderSize)
			{
				version = 0;
				flags = 0;
				command = 0;
				reserved = 0;
				size = 0;
				target = 0;
				return false;
			}

			if(buffer[0] == 'S' && buffer[1] == 'P'
				&& buffer[2] == 'E' && buffer[3] == 'K')
			{
				version = buffer[4];
				flags = buffer[5];
				command = buffer[6];
				reserved = buffer[7];
				size = 0;
				// Little-endian assembly: bytes 04 00 00 00 give size 4, and 00 01 00 00 give 256.
				size = buffer[8];
				size = size + (buffer[9] << 8);
				size = size + (buffer[10] << 16);
				size = size + (buffer[11] << 24);
				target = 0;
				target = buffer[12];
				target = target + (buffer[13] << 8);
				target = target + (buffer[14] << 16);
				target = target + (buffer[15] << 24);
				return true;
			}
			else
			{
				throw new System.Exception("Invalid Torletro Routing Server Buffer Header");
			}
		}

		/// <summary>
		/// Builds the 16-byte header with version, flags and reserved at 0, and writes size and
		/// target low byte first, so size 4 becomes 04 00 00 00.
		/// </summary>
		protected byte[] MakeHeader(int size, int target, byte command)
		{
			byte[] commandBytes = new byte[HeaderSize];
			commandBytes[0] = (byte)'S';
			commandBytes[1] = (byte)'R';
			commandBytes[2] = (byte)'7';
			commandBytes[3] = (byte)'1';
			commandBytes[4] = 0;
			commandBytes[5] = 0;
			commandBytes[6] = command;
			commandBytes[7] = 0;
			int value = size;
			commandBytes[8] = (byte)(value & 0xFF);
			commandBytes[9] = (byte)((value >> 8) & 0xFF);
			commandBytes[10] = (byte)((value >> 16) & 0xFF);
			commandBytes[11] = (byte)((value >> 24) & 0xFF);
			value = target;
			commandBytes[12] = (byte)(value & 0xFF);
			commandBytes[13] = (byte)((value >> 8) & 0xFF);
			commandBytes[14] = (byte)((value >> 16) & 0xFF);
			commandBytes[15] = (byte)((value >> 24) & 0xFF);
			return commandBytes;
		}

	}
}
