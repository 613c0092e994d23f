using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetworkGame;
using NetworkGame.DataObjects;
using NetworkGame.LobbyAndForum;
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
		public void DirectServerAndClientSessionsHandReceivedPacketsToTheParser()
		{
			// Both ends share the static facade here: the server session keeps parsing after the client session replaces it.
			var messages = new ConcurrentQueue<string>();
			NetworkFacade.Game.UpdateNetworkMessage onMessage = messages.Enqueue;
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			try
			{
				NetworkFacade.Game.MakeUsTheServer(port, "host", "Scn", onMessage, p => { });
				NetworkFacade.Game.ClearGamerList();
				NetworkFacade.Game.MakeUsAClient("127.0.0.1", port, "guest", onMessage, p => { });
				// "host" is listed again only once the client has parsed the server's AddGamer.
				Assert.True(WaitFor(() => NetworkFacade.Game.GetGamerList().Any(g => g.GamerName == "host")));
				NetworkFacade.Game.SendPacketForGame("WillPlay", "guest", "Russians");
				NetworkFacade.Game.SendPacketForGame("SetHandicap", "guest", "3");
				NetworkFacade.Game.SendPacketForGame("Chat", "hello");
				Assert.True(WaitFor(() => messages.Contains("hello" + Environment.NewLine)));
				var guest = NetworkFacade.Game.GetGamerList().Single(g => g.GamerName == "guest");
				Assert.Equal("Russians", guest.PlayingNationName);
				Assert.Equal(3, guest.Handicap);
			}
			finally
			{
				NetworkFacade.Game.UnsubscribeFromGame(onMessage, null);
				NetworkFacade.Game.CloseGame();
			}
		}

		[Fact]
		public void PortalListsTheRelaysThroughWhichTwoSessionsExchangeTargetedAndBroadcastPackets()
		{
			var portal = new PortalServer(0, 0, 0);
			portal.Start();
			Environment.SetEnvironmentVariable("GAME_PORTAL_URL", "http://127.0.0.1:" + portal.HttpPort);
			var lobbyGot = new ConcurrentQueue<string>();
			var gameGot = new ConcurrentQueue<string>();
			try
			{
				var connector = new LobbyOfficialConnector();
				Assert.True(connector.FindServers());
				Assert.Equal(new AddressAndPort("127.0.0.1", portal.LobbyRelayPort), connector.GetRoutingServer());
				var relay = connector.GetGameServers().Single();
				Assert.Equal(portal.GameRelayPort, relay.Port);

				NetworkFacade.Lobby.ConnectToLobbyOfTorletroRoutingServer(relay, new Suid(1), m => { }, lobbyGot.Enqueue);
				NetworkFacade.Game.ConnectToGameOnTorletroRoutingServer(relay.Address, relay.Port, new Suid(2), "guest", m => { }, gameGot.Enqueue);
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
				Environment.SetEnvironmentVariable("GAME_PORTAL_URL", null);
			}
		}

		[Fact]
		public void ForumIsReadFromThePortalAndAReplyIsPosted()
		{
			var portal = new PortalServer(0, 0, 0);
			portal.Start();
			Environment.SetEnvironmentVariable("GAME_PORTAL_URL", "http://127.0.0.1:" + portal.HttpPort);
			List<ViewForumJson> forum = null;
			List<ViewTopicJson> topic = null;
			Action<List<ViewForumJson>> onForum = f => forum = f;
			Action<List<ViewTopicJson>> onTopic = t => topic = t;
			LobbyOfficialConnector.ForumViewing += onForum;
			LobbyOfficialConnector.TopicInfoGetting += onTopic;
			try
			{
				var connector = new LobbyOfficialConnector();
				Assert.True(connector.ViewForum());
				Assert.Equal("3", forum.Single(f => f.This != null).This.ID);
				var first = forum.First(f => f.Topic != null).Topic;
				Assert.True(connector.ReplyForum(first.ID, "see you on the map"));
				Assert.True(connector.ViewTopicForum(first.ID));
				Assert.Equal(first.Name, topic.Single(t => t.This != null).This.Name);
				Assert.Equal("see you on the map", topic.Last(t => t.Post != null).Post.Text);
			}
			finally
			{
				LobbyOfficialConnector.ForumViewing -= onForum;
				LobbyOfficialConnector.TopicInfoGetting -= onTopic;
				portal.Stop();
				Environment.SetEnvironmentVariable("GAME_PORTAL_URL", null);
			}
		}
	}
}
