// Stand-in web server: a UPnP media server (the network tuner's DLNA server that the DLNA channel scan
// browses), answering under /dlna/: description.xml (the device, with one ContentDirectory:1 service),
// ContentDirectory.xml (the service's actions and state variables) and control (SOAP: Browse,
// GetSystemUpdateID, GetSearchCapabilities, GetSortCapabilities, QueryStateVariable). Browse answers
// DIDL-Lite computed from data/mediaserver.xml: containers, broadcast channel items and videos.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace StandInServer
{
	class MediaServer : Service
	{
		const string ServiceType = "urn:schemas-upnp-org:service:ContentDirectory:1";
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string ControlNs = "urn:schemas-upnp-org:control-1-0";
		const string Upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
		const uint SystemUpdateId = 1;

		/// <summary>Each action: its name, then "in|out argument stateVariable".</summary>
		static readonly string[][] Actions =
		{
			new[] { "Browse", "in ObjectID A_ARG_TYPE_ObjectID", "in BrowseFlag A_ARG_TYPE_BrowseFlag", "in Filter A_ARG_TYPE_Filter",
				"in StartingIndex A_ARG_TYPE_Index", "in RequestedCount A_ARG_TYPE_Count", "in SortCriteria A_ARG_TYPE_SortCriteria",
				"out Result A_ARG_TYPE_Result", "out NumberReturned A_ARG_TYPE_Count", "out TotalMatches A_ARG_TYPE_Count", "out UpdateID A_ARG_TYPE_UpdateID" },
			new[] { "GetSystemUpdateID", "out Id SystemUpdateID" },
			new[] { "GetSearchCapabilities", "out SearchCaps SearchCapabilities" },
			new[] { "GetSortCapabilities", "out SortCaps SortCapabilities" },
		};

		static readonly Dictionary<string, string> Variables = new Dictionary<string, string>
		{
			{ "A_ARG_TYPE_ObjectID", "string" }, { "A_ARG_TYPE_BrowseFlag", "string" }, { "A_ARG_TYPE_Filter", "string" },
			{ "A_ARG_TYPE_Index", "ui4" }, { "A_ARG_TYPE_Count", "ui4" }, { "A_ARG_TYPE_SortCriteria", "string" },
			{ "A_ARG_TYPE_Result", "string" }, { "A_ARG_TYPE_UpdateID", "ui4" }, { "SystemUpdateID", "ui4" },
			{ "SearchCapabilities", "string" }, { "SortCapabilities", "string" },
		};

		static XmlElement content;

		public static void Load(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			content = doc.DocumentElement;
		}

		public override string[] Prefixes { get { return new[] { "/dlna/" }; } }

		public override void Answer(Request r)
		{
			if (r.Path == "/dlna/description.xml")
				r.Reply("text/xml; charset=utf-8", Request.Xml(Description));
			else if (r.Path == "/dlna/ContentDirectory.xml")
				r.Reply("text/xml; charset=utf-8", Request.Xml(ServiceDescription));
			else if (r.Path == "/dlna/control" && r.Context.Request.HttpMethod == "POST")
				Control(r);
			else
				r.Reply("text/plain", "Not found", 404);
		}

		static void Description(XmlWriter w)
		{
			w.WriteStartElement("root", "urn:schemas-upnp-org:device-1-0");
			w.WriteStartElement("specVersion");
			w.WriteElementString("major", "1");
			w.WriteElementString("minor", "0");
			w.WriteEndElement();
			w.WriteStartElement("device");
			w.WriteElementString("deviceType", "urn:schemas-upnp-org:device:MediaServer:1");
			w.WriteElementString("friendlyName", content.GetAttribute("name"));
			w.WriteElementString("manufacturer", "Norrinix");
			w.WriteElementString("modelName", "Stand-in media server");
			w.WriteElementString("UDN", content.GetAttribute("udn"));
			w.WriteStartElement("serviceList");
			w.WriteStartElement("service");
			w.WriteElementString("serviceType", ServiceType);
			w.WriteElementString("serviceId", "urn:upnp-org:serviceId:ContentDirectory");
			w.WriteElementString("SCPDURL", "ContentDirectory.xml");
			w.WriteElementString("controlURL", "control");
			// Nothing in this stub answers at this event URL: Answer sends a 404 for /dlna/event,
			// whereas a UPnP device accepts GENA SUBSCRIBE requests at its eventSubURL. So
			// SystemUpdateID, marked sendEvents yes in the service description, is never evented
			// here.
			w.WriteElementString("eventSubURL", "event");
			w.WriteEndElement();
			w.WriteEndElement();
			w.WriteEndElement();
			w.WriteEndElement();
		}

		static void ServiceDescription(XmlWriter w)
		{
			w.WriteStartElement("scpd", "urn:schemas-upnp-org:service-1-0");
			w.WriteStartElement("actionList");
			foreach (string[] action in Actions)
			{
				w.WriteStartElement("action");
				w.WriteElementString("name", action[0]);
				w.WriteStartElement("argumentList");
				for (int i = 1; i < action.Length; i++)
				{
					string[] argument = action[i].Split(' ');
					w.WriteStartElement("argument");
					w.WriteElementString("name", argument[1]);
					w.WriteElementString("direction", argument[0]);
					w.WriteElementString("relatedStateVariable", argument[2]);
					w.WriteEndElement();
				}
				w.WriteEndElement();
				w.WriteEndElement();
			}
			w.WriteEndElement();
			w.WriteStartElement("serviceStateTable");
			foreach (KeyValuePair<string, string> variable in Variables)
			{
				w.WriteStartElement("stateVariable");
				w.WriteAttributeString("sendEvents", variable.Key == "SystemUpdateID" ? "yes" : "no");
				w.WriteElementString("name", variable.Key);
				w.WriteElementString("dataType", variable.Value);
				w.WriteEndElement();
			}
			w.WriteEndElement();
			w.WriteEndElement();
		}

		/// <summary>Runs the SOAP action of the request and answers its out arguments, or a UPnP error.</summary>
		static void Control(Request r)
		{
			XmlDocument request = new XmlDocument();
			request.LoadXml(r.Body);
			XmlElement call = (XmlElement)request.SelectSingleNode("//*[local-name()='Body']/*");
			string action = call.LocalName;
			List<KeyValuePair<string, string>> outputs = new List<KeyValuePair<string, string>>();
			if (action == "Browse")
			{
				XmlElement found = Find(Argument(call, "ObjectID"));
				if (found == null)
				{
					Fault(r, 701, "No such object");
					return;
				}
				List<XmlElement> objects = new List<XmlElement>();
				uint total = 1;
				// This stub takes any BrowseFlag other than BrowseMetadata as
				// BrowseDirectChildren, whereas a UPnP ContentDirectory rejects an unknown flag
				// with error 402 (Invalid Args). Filter and SortCriteria are never read, so every
				// object carries the same properties in document order whatever the client asks
				// for.
				if (Argument(call, "BrowseFlag") == "BrowseMetadata")
				{
					objects.Add(found);
				}
				else
				{
					XmlNodeList children = found.SelectNodes("*");
					total = (uint)children.Count;
					uint start = uint.Parse(Argument(call, "StartingIndex"));
					uint count = uint.Parse(Argument(call, "RequestedCount"));
					for (uint i = start; i < total && (count == 0 || i < start + count); i++)
						objects.Add((XmlElement)children[(int)i]);
				}
				outputs.Add(new KeyValuePair<string, string>("Result", Didl(objects, r.BaseUrl)));
				outputs.Add(new KeyValuePair<string, string>("NumberReturned", objects.Count.ToString()));
				outputs.Add(new KeyValuePair<string, string>("TotalMatches", total.ToString()));
				outputs.Add(new KeyValuePair<string, string>("UpdateID", SystemUpdateId.ToString()));
			}
			else if (action == "GetSystemUpdateID" || (action == "QueryStateVariable" && Argument(call, "varName") == "SystemUpdateID"))
			{
				outputs.Add(new KeyValuePair<string, string>(action == "GetSystemUpdateID" ? "Id" : "return", SystemUpdateId.ToString()));
			}
			else if (action == "GetSearchCapabilities" || action == "GetSortCapabilities")
			{
				outputs.Add(new KeyValuePair<string, string>(action == "GetSearchCapabilities" ? "SearchCaps" : "SortCaps", ""));
			}
			else
			{
				// In this stub, QueryStateVariable for any variable but SystemUpdateID also ends
				// up here and gets 401, even for a variable listed in Variables. A UPnP device
				// returns the value of a variable it has, and answers one it does not have with
				// 404 (Invalid Var).
				Fault(r, 401, "Invalid Action");
				return;
			}

			r.Reply("text/xml; charset=\"utf-8\"", Request.Xml(w =>
			{
				w.WriteStartElement("s", "Envelope", SoapNs);
				w.WriteAttributeString("s", "encodingStyle", SoapNs, "http://schemas.xmlsoap.org/soap/encoding/");
				w.WriteStartElement("s", "Body", SoapNs);
				w.WriteStartElement("u", action + "Response", call.NamespaceURI);
				foreach (KeyValuePair<string, string> output in outputs)
					w.WriteElementString(output.Key, "", output.Value);
				w.WriteEndElement();
				w.WriteEndElement();
				w.WriteEndElement();
			}));
		}

		static string Argument(XmlElement call, string name)
		{
			XmlNode node = call.SelectSingleNode("*[local-name()='" + name + "']");
			return node == null ? "" : node.InnerText;
		}

		/// <summary>The object of an id: "0" is the root, "2.1" the first child of the root's second child.</summary>
		static XmlElement Find(string id)
		{
			if (id == "0")
				return content;
			XmlElement found = content;
			foreach (string part in id.Split('.'))
			{
				int index;
				if (!int.TryParse(part, out index) || index < 1)
					return null;
				found = (XmlElement)found.SelectSingleNode("*[" + index + "]");
				if (found == null)
					return null;
			}
			return found;
		}

		static string Id(XmlElement element)
		{
			if (element == content)
				return "0";
			int index = element.SelectNodes("preceding-sibling::*").Count + 1;
			string parent = Id((XmlElement)element.ParentNode);
			return parent == "0" ? index.ToString() : parent + "." + index;
		}

		static string Didl(List<XmlElement> objects, string baseUrl)
		{
			StringBuilder text = new StringBuilder();
			using (XmlWriter w = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("DIDL-Lite", "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/");
				w.WriteAttributeString("xmlns", "dc", null, "http://purl.org/dc/elements/1.1/");
				w.WriteAttributeString("xmlns", "upnp", null, Upnp);
				foreach (XmlElement o in objects)
				{
					bool container = o.Name == "Container" || o == content;
					w.WriteStartElement(container ? "container" : "item");
					w.WriteAttributeString("id", Id(o));
					w.WriteAttributeString("parentID", o == content ? "-1" : Id((XmlElement)o.ParentNode));
					w.WriteAttributeString("restricted", "1");
					if (container)
						w.WriteAttributeString("childCount", o.SelectNodes("*").Count.ToString());
					w.WriteElementString("dc", "title", "http://purl.org/dc/elements/1.1/", o == content ? content.GetAttribute("name") : o.GetAttribute("title"));
					w.WriteElementString("upnp", "class", Upnp, container ? "object.container" : o.Name == "Channel" ? "object.item.videoItem.videoBroadcast" : "object.item.videoItem");
					if (o.Name == "Channel")
					{
						w.WriteElementString("upnp", "channelNr", Upnp, o.GetAttribute("number"));
						w.WriteElementString("upnp", "channelName", Upnp, o.GetAttribute("title"));
					}
					if (!container)
					{
						w.WriteStartElement("res");
						w.WriteAttributeString("protocolInfo", o.GetAttribute("protected") == "true" ? "http-get:*:application/x-dtcp1;CONTENTFORMAT=video/mpeg:*" : "http-get:*:video/mpeg:*");
						w.WriteString(baseUrl + "/dlna/" + o.GetAttribute("res"));
						w.WriteEndElement();
					}
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			return text.ToString();
		}

		static void Fault(Request r, int code, string description)
		{
			r.Reply("text/xml; charset=\"utf-8\"", Request.Xml(w =>
			{
				w.WriteStartElement("s", "Envelope", SoapNs);
				w.WriteStartElement("s", "Body", SoapNs);
				w.WriteStartElement("s", "Fault", SoapNs);
				w.WriteElementString("faultcode", "s:Client");
				w.WriteElementString("faultstring", "UPnPError");
				w.WriteStartElement("detail");
				w.WriteStartElement("UPnPError", ControlNs);
				w.WriteElementString("errorCode", code.ToString());
				w.WriteElementString("errorDescription", description);
				w.WriteEndElement();
				w.WriteEndElement();
				w.WriteEndElement();
				w.WriteEndElement();
				w.WriteEndElement();
			}), 500);
		}
	}
}
