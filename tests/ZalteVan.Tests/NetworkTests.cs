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
			for (var i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
			return done();
		}

		[Fact]
		public void GuyRoundTripsThroughJsonAndComparesByValue()
		{
			var guy = new Guy { Name = "bob", Suid = new Suid(7), AddressAndPort = new AddressAndPort("127.0.0.1", 1500) };
			bool ok;
			var maker = new JsonMaker<Guy>();
			var back = maker.Deserialize(maker.Serialize(guy), out ok);
			Assert.True(ok);
			Assert.True(back.Suid == guy.Suid);
			Assert.True(back.AddressAndPort == guy.AddressAndPort);
			Assert.False(back.Suid == Suid.Zero);
		}

		[Fact]
		public void DirectServerAndClientSessionsExchangePacketsThatThePacketParserHandsOn()
		{
			var messages = new ConcurrentQueue<string>();
			NetworkFacade.Game.UpdateNetworkMessage onMessage = messages.Enqueue;
			var peerGot = new ConcurrentQueue<string>();
			var client = new ClientSession();
			var server = new ServerSession("Scn");
			client.PacketPoppingHandler += peerGot.Enqueue;
			server.PacketPoppingHandler += peerGot.Enqueue;
			try
			{
				// Our server: it greets the client, and what the client sends ends in the gamer list.
				var port = FreePort();
				NetworkFacade.Game.MakeUsTheServer(port, "host", "Scn", onMessage, p => { });
				client.OpenClientSocket("127.0.0.1", port);
				Assert.True(WaitFor(() => peerGot.Contains("AddGamer|host") && peerGot.Contains("SetScenarioName|Scn")));
				client.SendText(string.Concat(new string[] { new Packet("AddGamer", "guest"), new Packet("WillPlay", "guest", "Russians"), new Packet("SetHandicap", "guest", "3"), new Packet("Chat", "hello") }));
				Assert.True(WaitFor(() => messages.Contains("hello" + Environment.NewLine)));
				var guest = NetworkFacade.Game.GetGamerList().Single(g => g.GamerName == "guest");
				Assert.Equal("Russians", guest.PlayingNationName);
				Assert.Equal(3, guest.Handicap);
				NetworkFacade.Game.CloseGame();

				// Our client: it announces us, and the server's WillPlay ends in the gamer list.
				port = FreePort();
				server.OpenServerSocket(port);
				NetworkFacade.Game.MakeUsAClient("127.0.0.1", port, "guest", onMessage, p => { });
				Assert.True(WaitFor(() => peerGot.Contains("AddGamer|guest")));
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
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		// The connector's own Fetch and URLs: its public callers name WPF types, which fail under Mono.
		private static string[] Fetch(string urlBase, string page, string json = null)
		{
			var type = typeof(LobbyOfficialConnector);
			var url = (string)type.GetField(urlBase, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue() + page;
			var fetch = type.GetMethod("Fetch", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string), typeof(string) }, null);
			return (string[])fetch.Invoke(null, new object[] { url, json });
		}

		private static PortalServer StartPortal()
		{
			var portal = new PortalServer(0, 0, 0);
			portal.Start();
			Environment.SetEnvironmentVariable("GAME_PORTAL_URL", "http://127.0.0.1:" + portal.HttpPort);
			return portal;
		}

		[Fact]
		public void PortalListsTheRelayThroughWhichTwoSessionsExchangeTargetedAndBroadcastPackets()
		{
			var portal = StartPortal();
			var lobbyGot = new ConcurrentQueue<string>();
			var gameGot = new ConcurrentQueue<string>();
			try
			{
				var servers = Fetch("LobbyUrlBase", "servers.php?password=EXCHANGE_PASSWORD");
				Assert.Equal("0", servers[0]);
				var relay = servers[3].Split(';');
				Assert.Equal(portal.GameRelayPort.ToString(), relay[1]);

				NetworkFacade.Lobby.ConnectToLobbyOfTorletroRoutingServer(new AddressAndPort(relay[0], int.Parse(relay[1])), new Suid(1), m => { }, lobbyGot.Enqueue);
				NetworkFacade.Game.ConnectToGameOnTorletroRoutingServer(relay[0], int.Parse(relay[1]), new Suid(2), "guest", m => { }, gameGot.Enqueue);
				NetworkFacade.Game.SetTarget(new Suid(1));
				// Sent again until the relay has tagged both connections.
				Assert.True(WaitFor(() =>
				{
					NetworkFacade.Game.SendPacketForGame("Chat", "to one");
					return lobbyGot.Any(p => p.StartsWith("Chat|to one"));
				}));
				NetworkFacade.Lobby.SendPacketForLobby("CHAT:host> to all");
				Assert.True(WaitFor(() => gameGot.Any(p => p.StartsWith("CHAT:host> to all"))));
			}
			finally
			{
				NetworkFacade.Lobby.CloseLobby();
				NetworkFacade.Game.CloseGame();
				portal.Stop();
			}
		}

		[Fact]
		public void ForumAndTopicAreReadFromThePortalAndAReplyIsPosted()
		{
			var portal = StartPortal();
			try
			{
				bool ok;
				var forum = Fetch("ForumUrlBase", "view_forum.php");
				Assert.Equal("0", forum[0]);
				var topic = new JsonMaker<Dictionary<string, ViewForumJson>>().Deserialize(forum[1], out ok).Values.First(f => f.Topic != null).Topic;
				var reply = new JsonMaker<PostMessageForumJson>().Serialize(new PostMessageForumJson(topic.ID, "see you on the map"));
				Assert.Equal("0", Fetch("ForumUrlBase", "post_message.php", reply)[0]);
				var posts = Fetch("ForumUrlBase", "view_topic.php?topicID=" + topic.ID);
				var book = new JsonMaker<Dictionary<string, ViewTopicJson>>().Deserialize(posts[1], out ok).Values;
				Assert.Equal(topic.Name, book.Single(t => t.This != null).This.Name);
				Assert.Equal("see you on the map", book.Last(t => t.Post != null).Post.Text);
			}
			finally
			{
				portal.Stop();
			}
		}
	}
}
