// Stand-in web server: the lineup page of a network cable tuner (DCR), which ScanDCR asks for at the
// device's address: lineup.xml?show=subscribed (every program) or ?show=unprotected (those not encrypted).
// The device is the one of the product's devices.xml whose address is the host:port asked; its programs are
// the services of the DCR muxes of the product's air.xml (data directory from the registry, as the product
// reads it), each with its guide number (lcn, else sid) and name.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace StandInServer
{
	class Lineup : Service
	{
		public override string[] Prefixes { get { return new[] { "/lineup.xml" }; } }

		public override void Answer(Request r)
		{
			string data = DataDirectory();
			XmlDocument devices = Load(data, "devices.xml"), air = Load(data, "air.xml");
			string host = r.Context.Request.Url.Authority;
			bool found = false;
			foreach (XmlElement device in Nodes(devices, "/Devices/Device[Source/@type='DCR']"))
				found |= (device.HasAttribute("address") ? device.GetAttribute("address") : "127.0.0.1") == host;
			r.Reply("text/xml; charset=utf-8", Request.Xml(w =>
			{
				w.WriteStartElement("Lineup");
				foreach (XmlElement service in Nodes(found ? air : null, "/Air/Mux[@source='DCR']/Service"))
				{
					if (r["show"] == "unprotected" && service.GetAttribute("encrypted") == "1")
						continue;
					w.WriteStartElement("Program");
					w.WriteElementString("GuideNumber", service.GetAttribute(service.HasAttribute("lcn") ? "lcn" : "sid"));
					w.WriteElementString("GuideName", service.GetAttribute("name"));
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}));
		}

		static XmlNode[] Nodes(XmlDocument doc, string xpath)
		{
			List<XmlNode> nodes = new List<XmlNode>();
			if (doc != null)
				foreach (XmlNode node in doc.SelectNodes(xpath))
					nodes.Add(node);
			return nodes.ToArray();
		}

		static string DataDirectory()
		{
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Norrinix\\WinTV7", false))
			{
				string directory = key == null ? null : (string)key.GetValue("DataDirectory", null);
				return directory == null ? null : Path.GetFullPath(directory.Replace('\\', Path.DirectorySeparatorChar));
			}
		}

		static XmlDocument Load(string directory, string name)
		{
			if (directory == null || !File.Exists(Path.Combine(directory, name)))
				return null;
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(directory, name));
			return doc;
		}
	}
}
