using System;
using System.IO;
using System.Data.Common;
using MivoLin.Core;

namespace MivoLin.Tests
{
	/// <summary>
	/// The test run's own install: a temp data directory seeded from the repo's data/ files, and a
	/// registry (MONO_REGISTRY_PATH) pointing at it. Set up once, before anything reads the registry.
	/// </summary>
	public static class TestInstall
	{
		public static readonly string RepoRoot;
		public static readonly string DataDirectory;

		static TestInstall()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "MivoLin.slnx")))
				dir = Path.GetDirectoryName(dir);
			RepoRoot = dir;
			DataDirectory = Path.Combine(Path.GetTempPath(), "mivolin-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			CopyTree(Path.Combine(RepoRoot, "data"), DataDirectory);
			Directory.CreateDirectory(Path.Combine(DataDirectory, "recordings"));
			string master = Path.Combine(DataDirectory, "settings-master-dont-edit.xml");
			File.WriteAllText(master, File.ReadAllText(master).Replace("./data/", DataDirectory));

			string registry = Path.Combine(DataDirectory, "registry", "LocalMachine", "software", "norrinix");
			WriteKey(Path.Combine(registry, "wintv7"), "DataDirectory", DataDirectory, "CountryOverride", "United States", "PRIVITIA.xcodeprofile", "");
			WriteKey(Path.Combine(registry, "radio"), "TVAppPath", AppDomain.CurrentDomain.BaseDirectory);
			WriteKey(Path.Combine(registry, "extend"), "DataDirectory", DataDirectory);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(DataDirectory, "registry"));
		}

		/// <summary>Call first in every test class, so that the install exists before use.</summary>
		public static void Ensure()
		{
		}

		/// <summary>Runs SQL on the product's database, as the TV server does for its boards.</summary>
		public static void Sql(string sql, params object[] values)
		{
			DatabaseHelper helper = DatabaseHelper.GetInstance();
			DbConnection cnn = helper.GetDatabaseConnection();
			DbCommand cmd = helper.CreateCommand(cnn, sql, values);
			cmd.ExecuteNonQuery();
			helper.FreeDatabaseConnection(cnn);
		}

		private static void WriteKey(string folder, params string[] nameValues)
		{
			Directory.CreateDirectory(folder);
			var xml = new System.Text.StringBuilder("<values>");
			for (int i = 0; i < nameValues.Length; i += 2)
				xml.Append("<value name=\"" + nameValues[i] + "\" type=\"string\">" + System.Security.SecurityElement.Escape(nameValues[i + 1]) + "</value>");
			File.WriteAllText(Path.Combine(folder, "values.xml"), xml.Append("</values>").ToString());
		}

		private static void CopyTree(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
			{
				string name = Path.GetFileName(file);
				if (name != "settings.xml" && name != "mivolin.db" && name != "mivolin.log")
					File.Copy(file, Path.Combine(to, name));
			}
			foreach (string sub in Directory.GetDirectories(from))
			{
				if (Path.GetFileName(sub) != "recordings")
					CopyTree(sub, Path.Combine(to, Path.GetFileName(sub)));
			}
		}
	}
}
