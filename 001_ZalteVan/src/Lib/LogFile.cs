/*
 * The game's own logger. Instance is the general log and Network the log of network traffic and
 * turn changes; each appends timestamped lines to its own file in the log folder AppPath.LogPath.
 */
using System;
using System.IO;
using ZalteVan.Application;

namespace Lib
{
	public class LogFile
	{
		public static readonly LogFile Instance = new LogFile("GameLog.txt");
		public static readonly LogFile Network = new LogFile("NetworkLog.txt");

		private readonly string m_FileName;
		private readonly object m_Lock = new object();

		private LogFile(string fileName)
		{
			m_FileName = fileName;
		}

		public void Log(string text)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + text + Environment.NewLine;
			lock (m_Lock)
			{
				try
				{
					File.AppendAllText(Path.Combine(AppPath.LogPath, m_FileName), line);
				}
				catch (IOException)
				{
					// A missing log folder or a file held by another copy of the game must not stop the game.
				}
			}
		}

		public void Log(Exception e)
		{
			Log(e.ToString());
		}
	}
}
