using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NetworkGame.Gamers;
using NetworkGame.DataObjects;
using NetworkGame.LobbyAndForum;
using NetworkGame.Packets;
using NetworkGame.Sessions;

namespace NetworkGame
{
	public static class NetworkFacade
	{
		private static Suid _ourTorletroUserId;

		public static string GetOurLocalIP()
		{
			string localIP = null;
			IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
			foreach (IPAddress ip in host.AddressList)
			{
				if (ip.AddressFamily == AddressFamily.InterNetwork)
				{
					localIP = ip.ToString();
				}
			}
			return localIP;
		}

		public static class Lobby
		{
			private static readonly List<IPacketParser> _LobbyParserList = new List<IPacketParser>();

			private static ISession _lobbySession;

			/// <summary>
			/// Allows registration of packet parsers for data received in the global lobby.
			/// </summary>
			public static void SubscribeToLobby(IPacketParser parser)
			{
				if(!_LobbyParserList.Contains(parser))
				{
					_LobbyParserList.Add(parser);
				}
			}

			/// <summary>
			/// Allows unsubscription from network messages and packet parsing for data received in the lobby.
			/// </summary>
			public static void UnsubscribeFromLobby(Game.UpdateNetworkMessage updateNetworkMessage, Game.PacketPopping packetPopping)
			{
				if(_lobbySession != null)
				{
					_lobbySession.UpdateNetworkMessageHandler -= updateNetworkMessage;
				}

				if(_lobbySession != null)
				{
					_lobbySession.PacketPoppingHandler -= packetPopping;
				}
			}

			private static void SubscribeToLobby(Game.UpdateNetworkMessage updateNetworkMessage, Game.PacketPopping packetPopping)
			{
				_lobbySession.UpdateNetworkMessageHandler += updateNetworkMessage;
				_lobbySession.PacketPoppingHandler += packetPopping;
			}

			/// <summary>
			/// Connect to the Global Lobby.
			/// </summary>
			/// <param name="addressAndPort">IP address and port of server/host.</param>
			/// <param name="ourTorletroUserId">Our TorletroUserId</param>
			/// <param name="updateNetworkMessage">Registered to event for network status messages.</param>
			/// <param name="packetPopping">Registered to event for incoming network packets.</param>
			public static IAsyncResult ConnectToLobbyOfTorletroRoutingServer(AddressAndPort addressAndPort, Suid ourTorletroUserId, Game.UpdateNetworkMessage updateNetworkMessage, Game.PacketPopping packetPopping)
			{
				_ourTorletroUserId = ourTorletroUserId;
				_lobbySession = new TorletroClientSession(_ourTorletroUserId);
				SubscribeToLobby(updateNetworkMessage, packetPopping);
				IAsyncResult result = _lobbySession.OpenClientSocket(addressAndPort.Address, addressAndPort.Port);
				return result;
			}

			/// <summary>
			/// Send Packet to the Lobby.
			/// </summary>
			/// <param name="packet">Packet to sent.</param>
			public static void SendPacketForLobby(Packet packet)
			{
				SendTextForLobby(packet);
			}

			/// <summary>
			/// Send Packet to the Lobby.
			/// </summary>
			/// <param name="tokens">Packet tokens to send.</param>
			public static void SendPacketForLobby(params string[] tokens)
			{
				Packet packet = new Packet(tokens);
				SendTextForLobby(packet);
			}

			/// <summary>
			/// Immediately acts on the packet locally and sends the packet to the Lobby.
			/// </summary>
			/// <param name="packet">Packet to sent.</param>
			public static void SendAndConsumePacket(Packet packet)
			{
				SendTextForLobby(packet);
				Parse(packet);
			}

			private static void Parse(Packet packet)
			{
				foreach(IPacketParser parser in _LobbyParserList)
				{
					if(parser.Parse(packet))
					{
						return;
					}
				}
			}

			private static void Parse(string packet)
			{
				foreach(IPacketParser parser in _LobbyParserList)
				{
					if(parser.Parse(packet))
					{
						return;
					}
				}
			}

			/// <summary>
			/// Immediately acts on the packet locally and sends the packet to the Lobby.
			/// </summary>
			/// <param name="tokens">Packet tokens to send.</param>
			public static void SendAndConsumePacket(params string[] tokens)
			{
				Packet packet = new Packet(tokens);
				SendTextForLobby(packet);
				Parse(packet);
			}

			internal static void SendTextForLobby(string text)
			{
				if(_lobbySession != null)
				{
					_lobbySession.SendText(text, 0);
				}
			}

			internal static void TorletroSendText(string text, Suid to)
			{
				if(_lobbySession != null)
				{
					_lobbySession.SendText(text, to.Id);
				}
			}

			/// <summary>
			/// Closes the session we are using for the Lobby.
			/// </summary>
			public static void CloseLobby()
			{
				if(_lobbySession != null)
				{
					_lobbySession.Close();
				}
				_lobbySession = null;
			}
		}

		public static class Game
		{
			private static ISession _gameSession;

			private static readonly GamerManager _GamerManager = new GamerManager();

			internal static PacketParser FacadeGamePacketParser = new PacketParser();

			private static readonly List<IPacketParser> _GameParserList = new List<IPacketParser>();

			static Game()
			{
				_GameParserList.Add(FacadeGamePacketParser);
			}

			public delegate void PacketPopping(string text);

			public delegate void UpdateNetworkMessage(string text);

			public delegate void GamerRenaming(string oldName, string newName);

			public delegate void GamerListUpdating(string newGamerName);

			public delegate void ScenarioNameUpdating(string name);

			/// <summary>
			/// Creates a new ISession using the standard end-point information for the Torletro Routing Server
			/// and connects to its Game state socket.
			/// </summary>
			/// <param name="address">IP address.</param>
			/// <param name="port">Port.</param>
			/// <param name="ourTorletroUserId">Our TorletroUserId</param>
			/// <param name="gamerName">Our Gamer Name</param>
			/// <param name="updateNetworkMessage">Registered to event for network status messages.</param>
			/// <param name="packetPopping">Registered to event for incoming network packets.</param>
			public static IAsyncResult ConnectToGameOnTorletroRoutingServer(string address, int port, Suid ourTorletroUserId, string gamerName, UpdateNetworkMessage updateNetworkMessage, PacketPopping packetPopping)
			{
				_ourTorletroUserId = ourTorletroUserId;
				_suidOfOpponent = null;
				_gameSession = new TorletroClientSession(_ourTorletroUserId);
				_gameSession.PacketPoppingHandler += Parse;
				SubscribeToGame(updateNetworkMessage, packetPopping);
				IAsyncResult result = _gameSession.OpenClientSocket(address, port);
				_GamerManager.OurGamerName = gamerName;
				_isActiveGame = true;
				return result;
			}

			public static void SetTarget(Suid suidOfOpponent)
			{
				_suidOfOpponent = suidOfOpponent;
			}

			/// <summary>
			/// Opens a server socket and listens for connections.
			/// </summary>
			/// <param name="port">Port.</param>
			/// <param name="gamerName">Our Gamer Name</param>
			/// <param name="scenarioName">Name of the scenario.</param>
			/// <param name="updateNetworkMessage">Registered to event for network status messages.</param>
			/// <param name="packetPopping">Registered to event for incoming network packets.</param>
			public static IAsyncResult MakeUsTheServer(int port, string gamerName, string scenarioName, UpdateNetworkMessage updateNetworkMessage, PacketPopping packetPopping)
			{
				_gameSession = new ServerSession(scenarioName);
				_gameSession.PacketPoppingHandler += Parse;
				_suidOfOpponent = Suid.Zero; // a direct session has one peer; its target id is not used
				SubscribeToGame(updateNetworkMessage, packetPopping);
				IAsyncResult result = _gameSession.OpenServerSocket(port);
				_GamerManager.OurGamerName = gamerName;
				AddGamer(gamerName);
				_isActiveGame = true;
				return result;
			}

			/// <summary>
			/// Connects to a server listening via  Socket.Connect(IPEndPoint ipep).
			/// </summary>
			/// <param name="address">Address.</param>
			/// <param name="port">Port.</param>
			/// <param name="gamerName">Our Gamer Name</param>
			/// <param name="updateNetworkMessage">Registered to event for network status messages.</param>
			/// <param name="packetPopping">Registered to event for incoming network packets.</param>
			public static IAsyncResult MakeUsAClient(string address, int port, string gamerName, UpdateNetworkMessage updateNetworkMessage, PacketPopping packetPopping)
			{
				_gameSession = new ClientSession();
				_gameSession.PacketPoppingHandler += Parse;
				_suidOfOpponent = Suid.Zero;
				SubscribeToGame(updateNetworkMessage, packetPopping);
				IAsyncResult result = _gameSession.OpenClientSocket(address, port);
				_GamerManager.OurGamerName = gamerName;
				SendAndConsumePacketForGame("AddGamer", gamerName);
				_isActiveGame = true;
				return result;
			}

			/// <summary>
			/// Allows registration of packet parsers for data received in an active game session.
			/// </summary>
			public static void SubscribeToGame(IPacketParser parser)
			{
				_GameParserList.Add(parser);
			}

			/// <summary>
			/// Allows unsubscription from network messages and packet parsing for
			/// data received in an active game session.
			/// </summary>
			public static void UnsubscribeFromGame(UpdateNetworkMessage updateNetworkMessage, PacketPopping packetPopping)
			{
				if(_gameSession != null)
				{
					_gameSession.UpdateNetworkMessageHandler -= updateNetworkMessage;
				}
				GameMessageHandler -= updateNetworkMessage;

				if(_gameSession != null)
				{
					_gameSession.PacketPoppingHandler -= packetPopping;
				}
			}

			private static void SubscribeToGame(UpdateNetworkMessage updateNetworkMessage, PacketPopping packetPopping)
			{
				_gameSession.UpdateNetworkMessageHandler += updateNetworkMessage;
				GameMessageHandler += updateNetworkMessage;
				_gameSession.PacketPoppingHandler += packetPopping;

			}

			/// <summary>
			/// Immediately acts on the packet locally and sends the packet across the network to the game.
			/// </summary>
			/// <param name="packet">Packet to sent.</param>
			public static void SendAndConsumePacketForGame(Packet packet)
			{
				SendTextForGame(packet);
				Parse(packet);
			}

			/// <summary>
			/// Send Packet across the network to the game.
			/// </summary>
			/// <param name="packet">Packet to sent.</param>
			public static void SendPacketForGame(Packet packet)
			{
				SendTextForGame(packet);
			}

			/// <summary>
			/// Send Packet across the network to the game.
			/// </summary>
			/// <param name="tokens">Packet tokens to send.</param>
			public static void SendPacketForGame(params string[] tokens)
			{
				Packet packet = new Packet(tokens);
				SendTextForGame(packet);
			}

			/// <summary>
			/// Immediately acts on the packet locally and sends the packet across the network to the game.
			/// </summary>
			/// <param name="tokens">Packet tokens to send.</param>
			public static void SendAndConsumePacketForGame(params string[] tokens)
			{
				Packet packet = new Packet(tokens);
				SendTextForGame(packet);
				Parse(packet);
			}

			private static void Parse(Packet packet)
			{
				foreach(IPacketParser parser in _GameParserList)
				{
					if(parser.Parse(packet))
					{
						return;
					}
				}
			}

			private static void Parse(string packet)
			{
				foreach(IPacketParser parser in _GameParserList)
				{
					if(parser.Parse(packet))
					{
						return;
					}
				}
			}

			internal static void SendTextForGame(string text)
			{
				if(_suidOfOpponent == null) return;

				if(_gameSession != null)
				{
					if(!_gameSession.VerifyTarget(_suidOfOpponent))
					{
						throw new Exception("Target suid invalid for this game session.");
					}
					_gameSession.SendText(text, _suidOfOpponent.Id);
				}
			}

			internal static event UpdateNetworkMessage GameMessageHandler;

			internal static void InvokeGameMessageHandler(string t)
			{
				if(GameMessageHandler != null)
				{
					GameMessageHandler(t);
				}
			}

			/// <summary>
			/// Closes the session we are using for the game.
			/// </summary>
			public static void CloseGame()
			{
				if(_gameSession != null)
				{
					_gameSession.Close();
				}
				_gameSession = null;
				_suidOfOpponent = null;
				_GamerManager.Clear();
				_isActiveGame = false;
			}

			public static bool IsActiveGame
			{
				get { return _isActiveGame; }
			}

			/// <summary>
			/// Used to determine if packets are queued to be sent.
			/// </summary>
			/// <returns>Returns true if we are currently sending a packet.</returns>
			public static bool AreWeSending()
			{
				bool returnValue = _gameSession != null && _gameSession.Sending;
				return returnValue;
			}

			public static IGamerManager IGamerManager
			{
				get { return _GamerManager; }
			}

			public static string OurGamerName
			{
				get { return _GamerManager.OurGamerName; }
			}

			public static event GamerRenaming GamerRenamingHandler;

			public static event GamerListUpdating GamerListUpdatingHandler;

			public static event ScenarioNameUpdating ScenarioNameUpdatingHandler;

			internal static void SetScenarioName(string name)
			{
				if(ScenarioNameUpdatingHandler != null)
				{
					ScenarioNameUpdatingHandler(name);
				}
			}

			/// <summary>
			/// Clears the gamer manager's gamer list.
			/// </summary>
			public static void ClearGamerList()
			{
				_GamerManager.GamerList.Clear();
			}

			/// <summary>
			/// Gets the gamer list.
			/// </summary>
			public static List<GamerData> GetGamerList()
			{
				return _GamerManager.GamerList.ToList();
			}

			/// <summary>
			/// Invokes the GamerListUpdating handler.
			/// </summary>
			public static void AddGamer(string gamerName)
			{
				if(!_GamerManager.GamerList.Any(x => x.GamerName == gamerName))
				{
					_GamerManager.GamerList.Add(new GamerData { GamerName = gamerName });
				}
				if(GamerListUpdatingHandler != null)
				{
					GamerListUpdatingHandler(gamerName);
				}
			}

			/// <summary>
			///Invokes the GamerListUpdating handler.
			/// </summary>
			public static void MakeGamerPlayNation(string gamerName, string nationName)
			{
				_GamerManager.MakeGamerPlayNation(gamerName, nationName);
				if(GamerListUpdatingHandler != null)
				{
					GamerListUpdatingHandler(gamerName);
				}
			}

			/// <summary>
			///Invokes the GamerListUpdating handler.
			/// </summary>
			public static void ClearGamerPlayNation(string gamerName)
			{
				_GamerManager.MakeGamerPlayNation(gamerName, null);
				if(GamerListUpdatingHandler != null)
				{
					GamerListUpdatingHandler(gamerName);
				}
			}

			/// <summary>
			///Invokes the GamerListUpdating handler.
			/// </summary>
			public static void SetHandicap(string gamerName, int handicap)
			{
				_GamerManager.SetHandicap(gamerName, handicap);
				if(GamerListUpdatingHandler != null)
				{
					GamerListUpdatingHandler(gamerName);
				}
			}

			private static Suid _suidOfOpponent;

			private static bool _isActiveGame;
		}
	}
}
