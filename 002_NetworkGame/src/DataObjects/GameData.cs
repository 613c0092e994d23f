/*
 * Holds one listed game's names, host address, port, host Suid and join count, all set once by the
 * constructor; only GameInfo can change afterwards.
 */
using System;
using NetworkGame.DataObjects;

namespace NetworkGame.DataObjects
{
	public class GameData
	{
		public string GameDirName { get; private set;}
		public string GameName { get; private set; }
		public string HostName { get; private set; }
		public string GameInfo { get; set;}
		public string HostAddress { get; private set; }
		public int HostPort { get; private set; }
		public Suid HostSuid { get; private set; }
		public int NumberJoined { get; private set; }
		public string Progress
		{
			// Two or more joined gives "In Progress"; zero or one gives "Waiting".
			get { return NumberJoined >= 2 ? "In Progress" : "Waiting"; }
		}

		public string OpponentName { get; private set; }

		public GameData( string gameName, string gameDirName, string opponentName, int numberJoined, string hostName, string hostAddress, int hostPort, Suid hostSuid, string gameInfo )
		{
			GameDirName = gameDirName;
			GameName = gameName;
			OpponentName = opponentName;
			NumberJoined = numberJoined;
			HostName = hostName;
			HostAddress = hostAddress;
			HostPort = hostPort;
			HostSuid = hostSuid;
			GameInfo = gameInfo;
		}
	}
}
