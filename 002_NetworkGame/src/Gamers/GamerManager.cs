/*
 * Holds the local gamer's name and a list of GamerData records, looked up by exact gamer or nation
 * name. Each setter finds the first matching record and does nothing when none matches.
 */
using System;
using System.Collections.Generic;

namespace NetworkGame.Gamers
{
	internal class GamerManager : IGamerManager
	{
		public string OurGamerName;
		public List<GamerData> GamerList = new List<GamerData>();

        public GamerData Find(string gamerName)
		{
			// Returns the first match, so a duplicate name resolves to the earliest added entry;
			// it returns null when the name is absent.
			return GamerList.Find(x => x.GamerName == gamerName);
		}

		public GamerData FindNation(string nationName)
		{
			return GamerList.Find(x => x.PlayingNationName == nationName);
		}

		public void SetPing(string gamerName, DateTime time)
		{
			GamerData gd = Find(gamerName);
			if(gd != null)
			{
				gd.LastPing = time;
			}
		}

		public DateTime? GetPing(string gamerName)
		{
			GamerData gd = Find(gamerName);
			if(gd != null)
			{
				return gd.LastPing;
			}
			return null;
		}

		public TimeSpan? GetPingInterval(string gamerName)
		{
			GamerData gd = Find(gamerName);
			if(gd != null)
			{
				return DateTime.Now - gd.LastPing;
			}
			return null;
		}

		public void MakeGamerPlayNation(string gamerName, string nationName)
		{
			GamerData gd = GamerList.Find(x => x.GamerName == gamerName);
			if(gd != null)
			{
				gd.PlayingNationName = nationName;
			}
		}

		public void SetHandicap(string gamerName, int handicap)
		{
			GamerData gd = GamerList.Find(x => x.GamerName == gamerName);
			if(gd != null)
			{
				gd.Handicap = handicap;
			}
		}

		public void Clear()
		{
			GamerList.Clear();
			// Resets the local name to an empty string, not null.
			OurGamerName = "";
		}
	}
}
