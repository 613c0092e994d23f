/*
 * Defines a network session that opens server or client sockets asynchronously, sends text to a
 * user id, checks a target SUID, raises message and packet events, and closes.
 */
using System;
using NetworkGame.Packets;

namespace NetworkGame.DataObjects
{
    internal interface ISession
    {
        event NetworkFacade.Game.UpdateNetworkMessage UpdateNetworkMessageHandler;
        event NetworkFacade.Game.PacketPopping PacketPoppingHandler;

        bool Sending { get; }

        IAsyncResult OpenServerSocket(int port);
        IAsyncResult OpenClientSocket(string address, int port);
        void SendText(string text, int torletroUserId);
        bool VerifyTarget(Suid suid);
        void Close();
    }
}
