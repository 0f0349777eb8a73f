// Stand-in for Org.Mentalis.Files.IniReader, which reads INI files through the Win32 profile API: a
// small managed reader of "[section]" and "key=value" lines, with the API's case-insensitive names.
// A missing file reads as empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Org.Mentalis.Files
{
	public class IniReader
	{
		private readonly List<string> sections = new List<string>();
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public IniReader(string file)
		{
			file = file.Replace('\\', Path.DirectorySeparatorChar);
			if (!File.Exists(file))
				return;
			string section = null;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2).Trim();
					if (!sections.Exists(s => string.Equals(s, section, StringComparison.OrdinalIgnoreCase)))
						sections.Add(section);
				}
				else if (section != null && line.IndexOf('=') > 0 && !line.StartsWith(";"))
				{
					string key = section + "\n" + line.Substring(0, line.IndexOf('=')).Trim();
					if (!values.ContainsKey(key))
						values[key] = line.Substring(line.IndexOf('=') + 1).Trim();
				}
			}
		}

		public ArrayList GetSectionNames()
		{
			return new ArrayList(sections);
		}

		public string ReadString(string section, string key)
		{
			string value;
			return values.TryGetValue(section + "\n" + key, out value) ? value : "";
		}

		public int ReadInteger(string section, string key, int defVal)
		{
			int value;
			return int.TryParse(ReadString(section, key), out value) ? value : defVal;
		}
	}
}
