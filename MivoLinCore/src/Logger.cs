using System;
using System.IO;

namespace MivoLin.Core
{
	/// <summary>
	/// Plain file log, mivolin.log in the data directory. It never writes to the console, where the
	/// programs print their results. SystemSettings logs while it is being built, so the data
	/// directory is read from the registry here rather than from SystemSettings.
	/// </summary>
	public static class Logger
	{
		private static readonly object sync = new object();
		private static string logFile;

		public static void Debug(string message)
		{
			Write("DEBUG", message);
		}

		public static void Error(string message)
		{
			Write("ERROR", message);
		}

		private static void Write(string level, string message)
		{
			try
			{
				lock (sync)
				{
					if (logFile == null)
						logFile = FindLogFile();
					File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + System.Diagnostics.Process.GetCurrentProcess().Id + "] " + level + " " + message + Environment.NewLine);
				}
			}
			catch (Exception)
			{
				// Logging never stops the caller; a busy or missing log file loses the line.
			}
		}

		private static string FindLogFile()
		{
			string dataDirectory = null;
			Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Norrinix\\WinTV7", false);
			if (rkey != null)
			{
				dataDirectory = (string)rkey.GetValue("DataDirectory", null);
				rkey.Close();
			}
			if (dataDirectory == null || !Directory.Exists(dataDirectory))
				dataDirectory = Path.GetTempPath();
			return Path.Combine(dataDirectory, "mivolin.log");
		}
	}
}
