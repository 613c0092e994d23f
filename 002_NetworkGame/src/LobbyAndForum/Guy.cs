/*
 * Serializable lobby record of one participant: identity, address, and either a hosted game or a
 * joined host, plus a one-minute freshness check. SetStateHost clears the joining fields,
 * SetStateJoined clears the hosting fields, and Cancel clears both, so at most one role is filled.
 */
using System;

namespace NetworkGame.LobbyAndForum
{
	[Serializable]
	public class Guy
	{
		/// <summary>
		/// TimeSpan takes days, hours, minutes and seconds, so this is one minute.
		/// </summary>
		private static readonly TimeSpan _UpdateTimeOut = new TimeSpan(0, 0, 1, 0);

		public string Name;
		public AddressAndPort AddressAndPort;
		public Suid Suid;

		public string HostingGameName;
		public string HostingGameDir;
		public AddressAndPort HostingAddressAndPort;
		public AddressAndPort JoiningAddressAndPort;
		public Suid JoiningSuid;
		public string Version;
		private bool m_JoinConfirmed;

		public bool JoinConfirmed
		{
			get
			{
				return
				m_JoinConfirmed;
			}
			set
			{
				m_JoinConfirmed = value;
			}
		}

		/// <summary>
		/// Starts at DateTime.MinValue, so UpdateTimedOut returns true until UpdateTime is first
		/// called.
		/// </summary>
		private DateTime LastUpdateTime { get; set; }

		public void UpdateTime()
		{
			LastUpdateTime = DateTime.Now;
		}

		public bool UpdateTimedOut()
		{
			return (DateTime.Now - LastUpdateTime) > _UpdateTimeOut;
		}

		public void SetStateHost(string hostingGameName, string hostingGameDir, AddressAndPort hostingAddressAndPort)
		{
			HostingGameName = hostingGameName;
			HostingGameDir = hostingGameDir;
			HostingAddressAndPort = hostingAddressAndPort;
			JoiningAddressAndPort = null;
			JoiningSuid = null;
			// A host counts as confirmed at once, while SetStateJoined starts unconfirmed until
			// SetJoinConfirmed is called.
			JoinConfirmed = true;
		}

		public void SetStateJoined(string joinedHostAddress, int joinedPortName, Suid joiningSuid)
		{
			HostingGameName = null;
			HostingGameDir = null;
			HostingAddressAndPort = null;

			JoiningAddressAndPort = new AddressAndPort(joinedHostAddress, joinedPortName);
			JoiningSuid = joiningSuid;
			JoinConfirmed = false;
		}

		public void Cancel()
		{
			HostingGameName = null;
			HostingGameDir = null;
			HostingAddressAndPort = null;
			JoiningAddressAndPort = null;
			JoiningSuid = null;
			JoinConfirmed = false;
		}

		public void SetJoinConfirmed(bool value)
		{
			JoinConfirmed = value;
		}
	}
}
