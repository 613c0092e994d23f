/*
 * Bundles per-connection receive state for one client socket. The socket and a 1024-byte receive
 * buffer are set once at construction and exposed read-only. The command, the count of bytes still
 * expected in the current packet, and the working byte list are public mutable fields.
 */
namespace NetworkGame
{
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;

    internal class ClientState
    {
        #region Fields

        private const Int32 BufSize = 1024;

        private readonly byte[] rcvBuffer;
        private readonly Socket clntSock;

        public Int32 DataSizeRemainingInPacket;
        public Int32 Command;
        public List<byte> WorkingBuffer = new List<byte>();

        #endregion Fields

        #region Constructors

        public ClientState(Socket clntSock)
        {
            this.clntSock = clntSock;
            rcvBuffer = new byte[BufSize];
        }

        #endregion Constructors

        #region Properties

        public byte[] RecieveBuffer
        {
            get { return rcvBuffer; }
        }

        public Socket ClientSocket
        {
            get { return clntSock; }
        }

        #endregion Properties
    }
}
