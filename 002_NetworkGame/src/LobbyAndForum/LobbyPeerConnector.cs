/*
 * Manages UDP text messaging between lobby peers through a singleton. ConnectPort binds a
 * listening socket to a port, and ReceivePoller reads one queued datagram at a time from it under
 * a lock. Send and SendAll deliver ASCII text to a raw endpoint, or pass it to
 * NetworkFacade.Lobby.TorletroSendText. PollLobby hands both peer lists to LobbyOfficialConnector,
 * and SendAll reads the address list when routing is off. ConnectPort must succeed before
 * ReceivePoller is used, because the listening socket is created only there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Web;
using System.Web.Script.Serialization;

namespace NetworkGame.LobbyAndForum
{
  internal class LobbyPeerConnector : IDisposable
  {
    #region Members

    private Socket Socket;
    private Socket ListenSocket;
    private EndPoint Remote;
    
    /// <summary>
    /// 0 means no port is bound yet; ConnectPort compares against this to decide whether it must
    /// close the old sockets first.
    /// </summary>
    private int ListenLobbyPort;

    #endregion

    #region Events

    public static event Action<string> StatusMessageUpdate;

    #endregion

    #region Singleton

    private static readonly object _locker = new object();
    private static LobbyPeerConnector m_Instance;
    /// <summary>
    /// The first access builds the instance with port 0, which skips binding, so nothing listens
    /// until ConnectPort runs; the getter itself takes no lock.
    /// </summary>
    public static LobbyPeerConnector Instance
    {
      get
      {
        if (m_Instance == null)
        {
          m_Instance = new LobbyPeerConnector(0);
        }
        return m_Instance;
      }
      private set { m_Instance = value; }
    }

    #endregion

    /// <summary>
    /// When true, SendAll sends one message through the lobby with Suid.Zero as the target instead
    /// of sending UDP to each peer.
    /// </summary>
    private bool UseRoutingServer = true;
    private readonly List<string> PeerAddressList = new List<string>();
    private readonly List<int> PeerUserIdList = new List<int>();

    private LobbyPeerConnector()
    {
    }

    /// <summary>
    /// An unchanged port returns true at once. A different port closes both sockets if one was
    /// bound, so ConnectToPort rebuilds them. For example, with 5000 bound, ConnectPort(5001)
    /// closes the sockets and then binds 5001. A call with 0 while unbound returns true and binds
    /// nothing.
    /// </summary>
    public bool ConnectPort(int newPort)
    {
      if (newPort == ListenLobbyPort)
      {
        return true;
      }
      else if (ListenLobbyPort != 0)
      {
        // close if the port is different than before
        Close();
      }

      return ConnectToPort(newPort);
    }

    private LobbyPeerConnector(int listenLobbyPort)
    {
      if (listenLobbyPort != 0)
      {
        ConnectToPort(listenLobbyPort);
      }
    }

    private bool ConnectToPort(int listenLobbyPort)
    {
      // Cleared first so that a failed bind leaves the instance marked as unbound.
      ListenLobbyPort = 0;

      // lobby server
      if (Socket == null)
      {
        Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
      }

      // user's peer
      if (ListenSocket == null)
      {
        // Remote is both the bind address here and the ref endpoint that ReceiveFrom later
        // overwrites with each sender.
        Remote = new IPEndPoint(IPAddress.Any, listenLobbyPort);
        ListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        try
        {
          // On failure the socket is discarded and left null, so a later call tries again. The
          // user is told to wait, and a new SocketException reaches the caller.
          ListenSocket.Bind(Remote);
        }
        catch (SocketException SE)
        {
          ListenSocket.Close();
          ListenSocket = null;
          MessageBox.Show("This socket needs to time-out.  Please wait one or two minutes and try connecting again.");
          throw new SocketException();
        }
      }

      ListenLobbyPort = listenLobbyPort;
      return true;
    }

    public static string GetOurLocalIP()
    {
      IPHostEntry hostEntry;

      // Get host name
      string localIP = "?";
      // The loop keeps the last IPv4 address in the host's list, and returns "?" when there is
      // none.
      hostEntry = Dns.GetHostEntry(Dns.GetHostName());

      // Enumerate IP addresses
      foreach (IPAddress address in hostEntry.AddressList)
      {
        if (address.AddressFamily == AddressFamily.InterNetwork)
        {
          localIP = address.ToString();
        }
      }
      return localIP;
    }

    public void Send(string msg, EndPoint ipep)
    {
      // ASCII encoding replaces any non-ASCII character with '?'.
      byte[] data = Encoding.ASCII.GetBytes(msg);
      Socket.SendTo(data, data.Length, SocketFlags.None, ipep);
    }

    public void Send(string msg, Suid torletroUserId)
    {
      NetworkFacade.Lobby.TorletroSendText(msg, torletroUserId);
    }

    internal void SendAll(string msg)
    {
      if (UseRoutingServer)
      {
        NetworkFacade.Lobby.TorletroSendText(msg, Suid.Zero);
      }
      else
      {
        // ToArray iterates a snapshot of the list. A port that is not a number, or an address that
        // is not a numeric IP, raises FormatException, which skips only that peer.
        foreach (string peerPair in PeerAddressList.ToArray())
        {
          string[] peerPair2 = peerPair.Split(' ');
          if (peerPair2.Length == 2)
          {
            string address = peerPair2[0];
            string port = peerPair2[1];
            try
            {
              int portInt = Convert.ToInt32(port);
              var ipep = GetIpAddress(address, portInt);
              if (ipep != null)
              {
                Send(msg, ipep);
              }
            }
            catch (FormatException FE)
            {
              continue;
            }
          }
        }
      }
    }

    internal string ReceivePoller()
    {
      lock (_locker)
      {
        // Checking Available keeps ReceiveFrom from blocking when nothing is queued.
        if (ListenSocket.Available != 0)
        {
          var data = new byte[2048];
          int recv = 0;
          // If the receive fails, the socket is rebuilt and rebound to the same port, and recv
          // stays 0, so null is returned.
          try { recv = ListenSocket.ReceiveFrom(data, ref Remote); }
          catch (SocketException SE)
          {
            ListenSocket.Close();
            ListenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            Remote = new IPEndPoint(IPAddress.Any, ListenLobbyPort);
            ListenSocket.Bind(Remote);
          }
          if (recv > 0)
          {
            string msg = Encoding.ASCII.GetString(data, 0, recv);
            return msg;
          }
        }
      }
      return null;
    }

    public void PollLobby()
    {
      LobbyOfficialConnector.PollLobby(PeerAddressList, PeerUserIdList);
    }

    /// <summary>
    /// Only numeric IP strings parse; a host name throws FormatException, which SendAll catches per
    /// peer.
    /// </summary>
    public IPEndPoint GetIpAddress(string address, int port)
    {
      IPAddress addy;
      if (IPAddress.TryParse(address, out addy))
      {
        var ipep = new IPEndPoint(addy, port);
        return ipep;
      }
      throw new FormatException("Bad IP Address returned from server.");
    }

    private void Close()
    {
      // This is the same lock ReceivePoller holds, so the sockets are not closed in the middle of
      // a receive. Setting them to null lets ConnectToPort create new ones.
      lock (_locker)
      {
        if (Socket != null)
        {
          if (Socket.Connected) Socket.Shutdown(SocketShutdown.Both);
          Socket.Close();
          Socket = null;
        }
        if (ListenSocket != null)
        {
          if (ListenSocket.Connected) ListenSocket.Shutdown(SocketShutdown.Both);
          ListenSocket.Close();
          ListenSocket = null;
        }
      }
    }

    public void Dispose()
    {
      Close();
    }
  }
}
