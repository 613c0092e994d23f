// Stand-in for the game's web portal (HTTP, answered as LobbyOfficialConnector reads it) and its routing
// relay (TCP, the SR71/SPEK frames of TorletroClientSession). It holds no serial or key: its serial
// information, register and auth answers always refuse. Everything listens on loopback only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Portal
{
	public class PortalServer
	{
		private const string Refused = "3"; // "Serial number is nonexistent."
		private const string ForumId = "3";

		private class Peer
		{
			public Socket Socket;
			public TcpListener Listener;
			public int Suid;
		}

		private class Topic
		{
			public string ID, Name;
			public readonly List<Dictionary<string, string>> Posts = new List<Dictionary<string, string>>();
		}

		private readonly TcpListener Http, LobbyRelay, GameRelay;
		private readonly List<Peer> Peers = new List<Peer>();
		private readonly List<Topic> Topics = new List<Topic>();
		private readonly JavaScriptSerializer Json = new JavaScriptSerializer();

		public PortalServer(int httpPort, int lobbyRelayPort, int gameRelayPort)
		{
			Http = new TcpListener(IPAddress.Loopback, httpPort);
			LobbyRelay = new TcpListener(IPAddress.Loopback, lobbyRelayPort);
			GameRelay = new TcpListener(IPAddress.Loopback, gameRelayPort);
		}

		public int HttpPort { get { return ((IPEndPoint)Http.LocalEndpoint).Port; } }
		public int LobbyRelayPort { get { return ((IPEndPoint)LobbyRelay.LocalEndpoint).Port; } }
		public int GameRelayPort { get { return ((IPEndPoint)GameRelay.LocalEndpoint).Port; } }

		public void Start()
		{
			Listen(Http, ServeHttp);
			Listen(LobbyRelay, socket => Relay(new Peer { Socket = socket, Listener = LobbyRelay }));
			Listen(GameRelay, socket => Relay(new Peer { Socket = socket, Listener = GameRelay }));
		}

		public void Stop()
		{
			Http.Stop();
			LobbyRelay.Stop();
			GameRelay.Stop();
			lock (Peers) Peers.ForEach(p => p.Socket.Close());
		}

		private static void Listen(TcpListener listener, Action<Socket> serve)
		{
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						var socket = listener.AcceptSocket();
						new Thread(() => serve(socket)) { IsBackground = true }.Start();
					}
				}
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
			}) { IsBackground = true }.Start();
		}

		#region Portal (HTTP)

		private void ServeHttp(Socket socket)
		{
			using (var stream = new NetworkStream(socket, true))
			{
				var head = new StringBuilder();
				int b;
				while (!head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0) head.Append((char)b);
				var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
				var length = 0;
				foreach (var line in lines.Skip(1).Select(l => l.ToLowerInvariant()))
				{
					if (line.StartsWith("content-length:")) length = int.Parse(line.Substring(15).Trim());
					if (line.StartsWith("expect:") && line.Contains("100-continue")) Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
				}
				var body = new byte[length];
				for (int n = 0, r = 1; n < length && r > 0; n += r) r = stream.Read(body, n, length - n);
				var target = lines[0].Split(' ').ElementAtOrDefault(1) ?? "";
				string reply;
				lock (Topics) reply = Answer(target, Encoding.UTF8.GetString(body));
				Write(stream, reply == null
					? "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
					: "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + Encoding.UTF8.GetByteCount(reply) + "\r\nConnection: close\r\n\r\n" + reply);
			}
		}

		private static void Write(NetworkStream stream, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		private string Answer(string target, string body)
		{
			var query = target.Contains('?') ? target.Substring(target.IndexOf('?') + 1) : "";
			var path = target.Split('?')[0];
			var args = new Dictionary<string, string>();
			foreach (var pair in query.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)) args[pair[0]] = pair[1];
			string id;
			switch (path.Substring(path.LastIndexOf('/') + 1))
			{
				case "serial_information.php":
				case "register.php":
				case "auth.php":
					return Refused;
				case "servers.php":
					return "0\n" + LobbyRelayPort + "\n127.0.0.1;" + LobbyRelayPort + "\n127.0.0.1;" + GameRelayPort;
				case "lobby.php": // nobody passes auth, so nobody is online
				case "ping.php":
				case "logout.php":
					return "0";
				case "view_forum.php":
					return args.TryGetValue("forumID", out id) && id != ForumId ? "15" : ViewForum();
				case "view_topic.php":
					args.TryGetValue("topicID", out id);
					return ViewTopic(Topics.FirstOrDefault(t => t.ID == id));
				case "post_message.php":
					return Post(Json.Deserialize<Dictionary<string, object>>(body));
				default:
					return null;
			}
		}

		private string ViewForum()
		{
			var book = new Dictionary<string, object> { { "forum", new { This = new { ID = ForumId, Type = "Forum", Name = "General", Topics = Topics.Count.ToString() } } } };
			foreach (var t in Topics)
				book["topic" + t.ID] = new { Topic = new { t.ID, Type = "Topic", t.Name, Poster = t.Posts[0]["Poster"], Replies = (t.Posts.Count - 1).ToString() } };
			return "0\n" + Json.Serialize(book);
		}

		private string ViewTopic(Topic topic)
		{
			if (topic == null) return "15";
			var book = new Dictionary<string, object> { { "topic", new { This = new { topic.ID, Type = "Topic", topic.Name } } } };
			for (var i = 0; i < topic.Posts.Count; i++) book["post" + i] = new { Post = topic.Posts[i] };
			return "0\n" + Json.Serialize(book);
		}

		private string Post(Dictionary<string, object> post)
		{
			Func<string, string> get = key => post != null && post.ContainsKey(key) ? post[key] as string : null;
			var topic = Topics.FirstOrDefault(t => t.ID == get("TopicID"));
			if (get("Action") == "TopicReply" && topic != null) topic.Posts.Add(MakePost(topic.ID, "guest", get("Text")));
			else if (get("Action") == "TopicNew" && get("ForumID") == ForumId && !string.IsNullOrEmpty(get("Name"))) AddTopic(get("Name"), "guest", get("Text"));
			else return "15";
			return "0";
		}

		private void AddTopic(string name, string poster, string text)
		{
			var topic = new Topic { ID = (12 + Topics.Count).ToString(), Name = name };
			topic.Posts.Add(MakePost(topic.ID, poster, text));
			Topics.Add(topic);
		}

		private static Dictionary<string, string> MakePost(string topicId, string poster, string text)
		{
			return new Dictionary<string, string> { { "ID", topicId }, { "Type", "Post" }, { "Poster", poster }, { "PostDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm") }, { "Text", text } };
		}

		#endregion

		#region Relay (TCP)

		private void Relay(Peer peer)
		{
			lock (Peers) Peers.Add(peer);
			try
			{
				var header = new byte[16];
				while (Read(peer.Socket, header) && Encoding.ASCII.GetString(header, 0, 4) == "SR71")
				{
					int command = header[6], size = BitConverter.ToInt32(header, 8), target = BitConverter.ToInt32(header, 12);
					var payload = new byte[Math.Max(size, 0)];
					if (size < 0 || !Read(peer.Socket, payload)) break;
					if (command == 16 && size >= 4) peer.Suid = BitConverter.ToInt32(payload, 0);
					else if (command == 1) Forward(peer, target, payload);
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
			lock (Peers) Peers.Remove(peer);
			peer.Socket.Close();
		}

		// Target N goes to the connections tagged N, target 0 to every other connection; both on the sender's listener.
		private void Forward(Peer from, int target, byte[] payload)
		{
			var frame = new byte[16 + payload.Length];
			Encoding.ASCII.GetBytes("SPEK").CopyTo(frame, 0);
			BitConverter.GetBytes(payload.Length).CopyTo(frame, 8);
			BitConverter.GetBytes(from.Suid).CopyTo(frame, 12);
			payload.CopyTo(frame, 16);
			List<Peer> to;
			lock (Peers) to = Peers.Where(p => p != from && p.Listener == from.Listener && (target == 0 || p.Suid == target)).ToList();
			foreach (var p in to)
			{
				lock (p)
				{
					try { p.Socket.Send(frame); }
					catch (SocketException) { }
					catch (ObjectDisposedException) { }
				}
			}
		}

		private static bool Read(Socket socket, byte[] buffer)
		{
			for (int n = 0, r; n < buffer.Length; n += r)
			{
				if ((r = socket.Receive(buffer, n, buffer.Length - n, SocketFlags.None)) == 0) return false;
			}
			return true;
		}

		#endregion

		public static void Main(string[] args)
		{
			Func<int, int, int> port = (i, byDefault) => args.Length > i ? int.Parse(args[i]) : byDefault;
			var portal = new PortalServer(port(0, 8088), port(1, 1600), port(2, 1601));
			portal.Start();
			Console.WriteLine("Portal stand-in: GAME_PORTAL_URL=http://127.0.0.1:{0}; relays 127.0.0.1:{1} (lobby) and 127.0.0.1:{2} (game).",
				portal.HttpPort, portal.LobbyRelayPort, portal.GameRelayPort);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
