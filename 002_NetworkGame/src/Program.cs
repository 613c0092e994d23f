/*
 * Starts the WinForms app: it echoes Debug output to the console, reads the first line of
 * Serial.txt from the working directory and passes it to the main form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace NetworkGame
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));
			Debug.AutoFlush = true;

			StreamReader sr = new StreamReader(@"Serial.txt");
			string serial = sr.ReadLine();

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new NetworkControlsForm(serial));
		}
	}
}
