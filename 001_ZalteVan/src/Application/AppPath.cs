/*
 * Builds every folder and file path the game uses from two roots: the process's current directory
 * for shipped data and a folder under the user's Documents for settings, saves, logs and custom
 * content. Each property is recomputed on every read, so a change to Name or to the current
 * directory changes every path that depends on it. CreateDirectoriesIfNecessary must run before
 * writing into the user folders.
 */
using System.ComponentModel;
using System.IO;

namespace ZalteVan.Application
{
	[Localizable(false)]
	static class AppPath
	{
		/// <summary>
		/// Starts and ends with a backslash because MyDocuments joins it to the Documents path by
		/// plain concatenation, not Path.Combine.
		/// </summary>
		public static string Name = @"\Example Software\Conflict of Heroes - Awakening the Bear\";

		public static string MyDocuments { get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Name; } }
		/// <summary>
		/// This is the working directory, not the executable's folder, so shipped-data paths depend
		/// on where the process was started from.
		/// </summary>
		public static string BasePath { get { return System.Environment.CurrentDirectory.Clone() as string; } }

		public static string StandardMapsPath { get { return Path.Combine(BasePath, "Data\\Maps\\"); } }
		/// <summary>
		/// The ".\\" segment stays in the resulting string and resolves to BasePath itself.
		/// </summary>
		public static string StandardMugshotPath { get { return Path.Combine(BasePath, ".\\Data\\Mugshots\\"); } }
		public static string StandardPieceDecalPath { get { return Path.Combine(BasePath, "Data\\UnitDecals\\"); } }
		public static string CustomPieceDecalPath { get { return Path.Combine(MyDocuments, "Data\\UnitDecals\\"); } }
		public static string AIScriptListPath { get { return Path.Combine(BasePath, "Data\\Scenarios\\Scripts\\AI_ScriptLists\\"); } }
		public static string AICustomScriptListPath { get { return Path.Combine(MyDocuments, "Data\\Scenarios\\Scripts\\AI_ScriptLists\\"); } }
		public static string ScenarioPath { get { return Path.Combine(BasePath, "Data\\Scenarios\\"); } }

		public static string SettingsFile { get { return Path.Combine(MyDocuments, "Settings\\AIScriptFilenamesAssignedToFunctionKeys.xml"); } }
		public static string DebugFile { get { return Path.Combine(DebugPath, "DebugFile.txt"); } }
		public static string VictoryFile { get { return Path.Combine(MyDocuments, "Settings\\HighScores.vic"); } }
		public static string OptionsFile { get { return Path.Combine(SettingsPath, "Options.CohOptions"); } }
		public static string PreferencesFile { get { return Path.Combine(SettingsPath, "Preferences.CohPrefs"); } }

		public static string SettingsPath { get { return Path.Combine(MyDocuments, "Settings\\"); } }
		public static string ScreenshotsPath { get { return Path.Combine(MyDocuments, "Screenshots\\"); } }
		public static string SaveGamePath { get { return Path.Combine(MyDocuments, "Save\\"); } }
		public static string SaveMultiPlayerGamePath { get { return Path.Combine(MyDocuments, "Save\\MultiPlayer\\"); } }
		public static string SaveExtension { get { return ".CohSave"; }}
		public static string LogPath { get { return Path.Combine(MyDocuments, "Log\\"); } }
		public static string DebugPath { get { return Path.Combine(MyDocuments, "Debug\\"); } }
		public static string CustomDataPath { get { return Path.Combine(MyDocuments, "Data\\"); } }
		public static string CustomMapsPath { get { return Path.Combine(MyDocuments, "Data\\Maps\\"); } }
		public static string CustomScenarioPath { get { return Path.Combine(MyDocuments, "Data\\Scenarios\\"); } }
		public static string CustomMugshotPath { get { return Path.Combine(MyDocuments, "Data\\Mugshots\\"); } }
		public static string OurGuidFile { get { return Path.Combine(LogPath, "OurGuid.txt"); } }

		public static void CreateDirectoriesIfNecessary()
		{
			// Directory.CreateDirectory also creates any missing parent folders, so the order of
			// this list does not matter.
			string[] paths =
			{
				MyDocuments,
				CustomDataPath,
				DebugPath,
				LogPath,
				SaveGamePath,
				SaveMultiPlayerGamePath,
				ScreenshotsPath,
				SettingsPath,
				CustomMapsPath,
				CustomScenarioPath,
				AICustomScriptListPath,
				CustomPieceDecalPath,
			};

			foreach (string path in paths)
			{
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
			}
		}

		public static string ResultsPath
		{
			get { return LogPath; }
		}

		public static string GameResultName(string scenarioName)
		{
			// Path.GetFileName drops any folders, e.g. "Scenarios\\Kursk.xml" gives LogPath +
			// "Kursk.xml_GameResult.xml"; the extension is kept.
			return ResultsPath + Path.GetFileName(scenarioName) + "_GameResult.xml";
		}

		/// <summary>
		/// Swaps the host at the start of address for the setting's value when the setting is given,
		/// e.g. GAME_NEWS_URL=http://127.0.0.1:8000 or GAME_RESULTS_URL=ftp://127.0.0.1:2121, as
		/// GAME_PORTAL_URL does for the portal.
		/// </summary>
		static string FromSetting(string setting, string host, string address)
		{
			var value = System.Environment.GetEnvironmentVariable(setting);
			return string.IsNullOrEmpty(value) ? address : address.Replace(host, value.TrimEnd('/'));
		}

		public static string FtpServer { get { return FromSetting("GAME_RESULTS_URL", "ftp://results.example", "ftp://results.example/"); } }
		public static string GameResultsFolder { get { return "GameResults/"; } }
		public static string FtpUser { get { return "<ftp-user>"; } }
		public static string FtpPassword { get { return "<ftp-password>"; } }

		public static string NewsFile { get { return "<ftp-password>"; } }

		public static string LongNewsFile { get { return FromSetting("GAME_NEWS_URL", "http://news.example", "http://news.example/News/COH_LongNews.txt"); } }

		public static string ShortNewsFile { get { return FromSetting("GAME_NEWS_URL", "http://news.example", "http://news.example/News/COH_News.txt"); } }

		public static string HelpFile { get { return Path.Combine(BasePath, "Data\\Help\\MenuFramesetl.html"); } }

		/// <summary>
		/// Relative, unlike the other data paths, so it resolves against the current directory when
		/// used.
		/// </summary>
		public static string CustomLobbyFirefights { get { return "Data\\Scenarios\\CustomLobbyFirefights\\"; } }
	}
}
