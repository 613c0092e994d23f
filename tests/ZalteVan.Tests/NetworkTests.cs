/*
 * Runs the network layer over loopback sockets: Guy's JSON round trip, packet exchange between
 * direct sessions and the NetworkFacade, packet framing in PacketBuilder and across split socket
 * reads, the report when a relay closes, and a local PortalServer used for relays and the forum.
 * Delivery is asynchronous, so the facts poll through WaitFor. NetworkFacade.Game and
 * NetworkFacade.Lobby are static, so every fact that uses them closes them in finally. The lobby
 * connector's private Fetch is reached by reflection, and its URLs go to the portal through
 * GAME_PORTAL_URL.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using NetworkGame;
using NetworkGame.DataObjects;
using NetworkGame.LobbyAndForum;
using NetworkGame.Packets;
using NetworkGame.Sessions;
using Portal;
using Xunit;

namespace ZalteVan.Tests
{
	public class NetworkTests
	{
		private static bool WaitFor(Func<bool> done)
		{
			// Polls up to 100 times with 100 ms sleeps, about 10 seconds, stopping as soon as
			// done() is true.
			for (var i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
			// One last check after the loop decides the result, so a condition met during the
			// final sleep still counts.
			return done();
		}

		[Fact]
		public void GuyRoundTripsThroughJsonAndComparesByValue()
		{
			var guy = new Guy { Name = "bob", Suid = new Suid(7), AddressAndPort = new AddressAndPort("127.0.0.1", 1500) };
			bool ok;
			var maker = new JsonMaker<Guy>();
			// ok reports whether deserializing succeeded.
			var back = maker.Deserialize(maker.Serialize(guy), out ok);
			Assert.True(ok);
			Assert.True(back.Suid == guy.Suid);
			Assert.True(back.AddressAndPort == guy.AddressAndPort);
			// Suid and AddressAndPort compare by value, and the copied Suid 7 is not Suid.Zero.
			Assert.False(back.Suid == Suid.Zero);
		}

		[Fact]
		public void DirectServerAndClientSessionsExchangePacketsThatThePacketParserHandsOn()
		{
			var messages = new ConcurrentQueue<string>();
			// The delegate is held in one variable so that the same instance can be unsubscribed
			// in finally.
			NetworkFacade.Game.UpdateNetworkMessage onMessage = messages.Enqueue;
			var peerGot = new ConcurrentQueue<string>();
			var client = new ClientSession();
			var server = new ServerSession("Scn");
			// Both sessions feed one queue; each phase uses only one of them, so queued packets
			// come from that phase's peer.
			client.PacketPoppingHandler += peerGot.Enqueue;
			server.PacketPoppingHandler += peerGot.Enqueue;
			try
			{
				// Our server: it greets the client, and what the client sends ends in the gamer list.
				var port = FreePort();
				NetworkFacade.Game.MakeUsTheServer(port, "host", "Scn", onMessage, p => { });
				client.OpenClientSocket("127.0.0.1", port);
				// Popped packets read as name and arguments joined by '|'.
				Assert.True(WaitFor(() => peerGot.Contains("AddGamer|host") && peerGot.Contains("SetScenarioName|Scn")));
				// Four packets are concatenated into one send, so the receiving parser must split
				// them apart.
				client.SendText(string.Concat(new string[] { new Packet("AddGamer", "guest"), new Packet("WillPlay", "guest", "Russians"), new Packet("SetHandicap", "guest", "3"), new Packet("Chat", "hello") }));
				// The chat text reaches the message handler with a line break appended.
				Assert.True(WaitFor(() => messages.Contains("hello" + Environment.NewLine)));
				var guest = NetworkFacade.Game.GetGamerList().Single(g => g.GamerName == "guest");
				Assert.Equal("Russians", guest.PlayingNationName);
				Assert.Equal(3, guest.Handicap);
				// The facade is closed before it becomes a client in the second phase.
				NetworkFacade.Game.CloseGame();

				// Our client: it announces us, and the server's WillPlay ends in the gamer list.
				port = FreePort();
				server.OpenServerSocket(port);
				NetworkFacade.Game.MakeUsAClient("127.0.0.1", port, "guest", onMessage, p => { });
				Assert.True(WaitFor(() => peerGot.Contains("AddGamer|guest")));
				// The server-side session sends WillPlay, which the facade, now a client, applies
				// to its gamer list.
				server.SendText(new Packet("WillPlay", "guest", "Germans"));
				Assert.True(WaitFor(() => NetworkFacade.Game.GetGamerList().Any(g => g.GamerName == "guest" && g.PlayingNationName == "Germans")));
			}
			finally
			{
				NetworkFacade.Game.UnsubscribeFromGame(onMessage, null);
				NetworkFacade.Game.CloseGame();
				client.Close();
				server.Close();
			}
		}

		private static int FreePort()
		{
			// Binding to port 0 lets the system choose a free port, which is read back before the
			// listener is stopped.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void APacketAfterAnEmptyOneStillComesOut()
		{
			var builder = new PacketBuilder();
			// EndOfPacket on its own first forms an empty packet, and the chat packet after it
			// must still be popped.
			builder.AddText(Packet.EndOfPacket + new Packet("Chat", "hi"));
			Assert.Equal("Chat|hi", builder.PopPacket());
		}

		[Fact]
		public void ACharacterSplitBetweenTwoReadsReachesThePacketWhole()
		{
			var got = new ConcurrentQueue<string>();
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var session = new ClientSession();
			session.PacketPoppingHandler += got.Enqueue;
			try
			{
				session.OpenClientSocket("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
				using (var peer = listener.AcceptSocket())
				{
					// NoDelay makes the first 7 bytes go out as their own segment.
					peer.NoDelay = true;
					// UTF-16 uses two bytes per character, so splitting after 7 bytes cuts a
					// character in half.
					var data = System.Text.Encoding.Unicode.GetBytes(new Packet("Chat", "hello"));
					peer.Send(data, 0, 7, SocketFlags.None);
					// The pause makes the session read the two halves separately.
					Thread.Sleep(300);
					peer.Send(data, 7, data.Length - 7, SocketFlags.None);
					Assert.True(WaitFor(() => got.Contains("Chat|hello")));
				}
			}
			finally
			{
				session.Close();
				listener.Stop();
			}
		}

		[Fact]
		public void ARelayThatClosesIsReportedAsAClosedConnection()
		{
			var messages = new ConcurrentQueue<string>();
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var session = new TorletroClientSession(new Suid(3));
			session.UpdateNetworkMessageHandler += messages.Enqueue;
			try
			{
				session.OpenClientSocket("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
				using (var relay = listener.AcceptSocket())
				{
					// The session's 80-byte hello is read first, so that the close is not a reset.
					var hello = new byte[80];
					// Receive can return fewer bytes than asked for, so it loops until all 80 are
					// in.
					for (var n = 0; n < hello.Length; )
						n += relay.Receive(hello, n, hello.Length - n, SocketFlags.None);
				}
				// Leaving the using block closes the relay's socket, which the session must report
				// as a closed connection.
				Assert.True(WaitFor(() => messages.Any(m => m.Contains("CONNECTION CLOSED"))));
			}
			finally
			{
				session.Close();
				listener.Stop();
			}
		}

		// The connector's own Fetch and URLs: its public callers name WPF types, which fail under Mono.
		private static string[] Fetch(string urlBase, string page, string json = null)
		{
			var type = typeof(LobbyOfficialConnector);
			// The private constant's value is the URL base, and page is appended to it.
			var url = (string)type.GetField(urlBase, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue() + page;
			var fetch = type.GetMethod("Fetch", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string), typeof(string) }, null);
			// json is passed as Fetch's second argument and is null when the caller gives none;
			// the reply comes back as lines.
			return (string[])fetch.Invoke(null, new object[] { url, json });
		}

		private static PortalServer StartPortal()
		{
			// HttpPort is read only after Start and written to GAME_PORTAL_URL, where the
			// connector's URLs look for the portal.
			var portal = new PortalServer(0, 0, 0);
			portal.Start();
			Environment.SetEnvironmentVariable("GAME_PORTAL_URL", "http://127.0.0.1:" + portal.HttpPort);
			return portal;
		}

		[Fact]
		public void TheLobbyAndTheGameRunOnTheirOwnRelaysAndNothingCrossesBetweenThem()
		{
			var portal = StartPortal();
			var lobbyGot = new ConcurrentQueue<string>();
			var gameGot = new ConcurrentQueue<string>();
			var otherLobbyGot = new ConcurrentQueue<string>();
			var otherGameGot = new ConcurrentQueue<string>();
			// The other player: one Suid on both relays, as the game gives each player.
			var otherLobby = new TorletroClientSession(new Suid(2));
			var otherGame = new TorletroClientSession(new Suid(2));
			otherLobby.PacketPoppingHandler += otherLobbyGot.Enqueue;
			otherGame.PacketPoppingHandler += otherGameGot.Enqueue;
			try
			{
				// As LobbyOfficialConnector.FindServers reads it: the lobby's relay, then the game relays.
				var servers = Fetch("LobbyUrlBase", "servers.php?password=EXCHANGE_PASSWORD");
				// The reply's first line must be "0"; its third and fourth lines each hold
				// address;port, split at the semicolon.
				Assert.Equal("0", servers[0]);
				var lobbyRelay = servers[2].Split(';');
				var gameRelay = servers[3].Split(';');

				NetworkFacade.Lobby.ConnectToLobbyOfTorletroRoutingServer(new AddressAndPort(lobbyRelay[0], int.Parse(lobbyRelay[1])), new Suid(1), m => { }, lobbyGot.Enqueue);
				otherLobby.OpenClientSocket(lobbyRelay[0], int.Parse(lobbyRelay[1]));
				NetworkFacade.Game.ConnectToGameOnTorletroRoutingServer(gameRelay[0], int.Parse(gameRelay[1]), new Suid(1), "host", m => { }, gameGot.Enqueue);
				otherGame.OpenClientSocket(gameRelay[0], int.Parse(gameRelay[1]));
				// Game packets from us are addressed to Suid 2, the other player.
				NetworkFacade.Game.SetTarget(new Suid(2));
				// Sent again until the relays have tagged the connections.
				Assert.True(WaitFor(() =>
				{
					NetworkFacade.Game.SendPacketForGame("Chat", "to one");
					return otherGameGot.Any(p => p.StartsWith("Chat|to one"));
				}));
				Assert.True(WaitFor(() =>
				{
					NetworkFacade.Lobby.SendPacketForLobby("CHAT:host> to all");
					return otherLobbyGot.Any(p => p.StartsWith("CHAT:host> to all"));
				}));
				// A short wait gives any stray packet time to arrive before the checks.
				Thread.Sleep(300);
				// Game packets start with "Chat|" and lobby packets with "CHAT:", so the prefix
				// shows which relay carried each one.
				Assert.DoesNotContain(lobbyGot.Concat(otherLobbyGot), p => p.StartsWith("Chat|"));
				Assert.DoesNotContain(gameGot.Concat(otherGameGot), p => p.StartsWith("CHAT:"));
			}
			finally
			{
				NetworkFacade.Lobby.CloseLobby();
				NetworkFacade.Game.CloseGame();
				otherLobby.Close();
				otherGame.Close();
				portal.Stop();
			}
		}

		[Fact]
		public void ATopicPostedToTheForumIsReadBackAndAReplyIsPosted()
		{
			var portal = StartPortal();
			try
			{
				bool ok;
				var forums = new JsonMaker<Dictionary<string, ViewForumJson>>();
				// The reply's second line is JSON, and the entry whose This is set describes the
				// forum.
				var forum = forums.Deserialize(Fetch("ForumUrlBase", "view_forum.php")[1], out ok).Values.Single(f => f.This != null).This;
				var newTopic = new JsonMaker<NewTopicForumJson>().Serialize(new NewTopicForumJson(forum.ID, "who plays tonight?", "Tonight"));
				// A status of "0" marks a successful post.
				Assert.Equal("0", Fetch("ForumUrlBase", "post_message.php", newTopic)[0]);
				// Reading the forum by ID gives the entry that holds the new topic.
				var topic = forums.Deserialize(Fetch("ForumUrlBase", "view_forum.php?forumID=" + forum.ID)[1], out ok).Values.Single(f => f.Topic != null).Topic;
				Assert.Equal("Tonight", topic.Name);
				var reply = new JsonMaker<PostMessageForumJson>().Serialize(new PostMessageForumJson(topic.ID, "see you on the map, José"));
				Assert.Equal("0", Fetch("ForumUrlBase", "post_message.php", reply)[0]);
				var posts = Fetch("ForumUrlBase", "view_topic.php?topicID=" + topic.ID);
				var book = new JsonMaker<Dictionary<string, ViewTopicJson>>().Deserialize(posts[1], out ok).Values;
				// The topic's posts come back in order: the opening text, then the reply.
				Assert.Equal(new[] { "who plays tonight?", "see you on the map, José" }, book.Where(t => t.Post != null).Select(t => t.Post.Text));
			}
			finally
			{
				portal.Stop();
			}
		}
	}
}
