using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using ZalteVan.DORVADEX.FTP;
using Xunit;

namespace ZalteVan.Tests
{
	public class UploadTests
	{
		private static string AppPath(string name)
		{
			var type = typeof(FtpController).Assembly.GetType("ZalteVan.Application.AppPath");
			return (string)type.GetProperty(name, BindingFlags.Public | BindingFlags.Static).GetValue(null);
		}

		// Upload Game Results as the main menu calls it, to pyftpdlib on a free local port with the user and
		// password the code sends; without write access every upload fails and the local files stay.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void UploadAllResultsSendsTheResultFilesAndRemovesOnlyTheUploadedOnes(bool write)
		{
			var served = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
			var results = served.CreateSubdirectory("GameResults");
			var local = served.CreateSubdirectory("Log");
			File.WriteAllText(Path.Combine(local.FullName, "A.xml_GameResult.xml"), "a");
			File.WriteAllText(Path.Combine(local.FullName, "B.xml_GameResult.xml"), "b");
			File.WriteAllText(Path.Combine(local.FullName, "OurGuid.txt"), "g");
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var server = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -d \"{1}\" -u \"{2}\" -P \"{3}\"{4}",
				port, served.FullName, AppPath("FtpUser"), AppPath("FtpPassword"), write ? " -w" : "")) { UseShellExecute = false });
			try
			{
				Assert.True(SpinWait.SpinUntil(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, 10000));
				// Program holds a WPF window, so Mono fails to load it; once that has failed, the uploader, which
				// names Program only in its error branches, can be compiled and run.
				try { RuntimeHelpers.RunClassConstructor(typeof(FtpController).Assembly.GetType("ZalteVan.Application.Program").TypeHandle); }
				catch (TypeLoadException) { }
				Environment.SetEnvironmentVariable("GAME_RESULTS_URL", "ftp://127.0.0.1:" + port);
				// a failed upload opens a message box, so the address is checked first
				var address = AppPath("FtpServer");
				Assert.Equal("ftp://127.0.0.1:" + port + "/", address);
				var count = FtpController.UploadAllResults("guid", address, AppPath("GameResultsFolder"), AppPath("FtpUser"), AppPath("FtpPassword"), local.FullName, "_GameResult");

				var arrived = results.GetFiles().Select(f => f.Name + "=" + File.ReadAllText(f.FullName)).OrderBy(n => n);
				var left = local.GetFiles().Select(f => f.Name).OrderBy(n => n);
				Assert.Equal(write ? 2 : 0, count);
				Assert.Equal(write ? new[] { "guid_A.xml_GameResult000.xml=a", "guid_B.xml_GameResult000.xml=b" } : new string[0], arrived);
				Assert.Equal(write ? new[] { "OurGuid.txt" } : new[] { "A.xml_GameResult.xml", "B.xml_GameResult.xml", "OurGuid.txt" }, left);
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_RESULTS_URL", null);
				server.Kill();
				server.WaitForExit(5000);
				served.Delete(true);
			}
		}
	}
}
