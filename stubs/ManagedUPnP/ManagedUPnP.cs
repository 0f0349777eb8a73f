// Stand-in for the ManagedUPnP library (UPnP discovery of devices and services, actions and state
// variables), which wraps the Windows UPnP COM library. There is no multicast search here: discovery
// reads the device descriptions whose URLs the setting /Settings/MediaServerUrls lists (separated by
// spaces), and offers their services. Actions and state variable queries are SOAP calls over HTTP to
// the service's control URL, with the arguments named and typed by the service's description (SCPD).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace ManagedUPnP
{
	public class Device
	{
		internal const string DeviceNamespace = "urn:schemas-upnp-org:device-1-0";
		internal readonly List<Service> OwnServices = new List<Service>();
		internal readonly List<Device> ChildDevices = new List<Device>();

		/// <summary>A device of a description (the root device or an embedded one); relative URLs are resolved against baseUrl.</summary>
		internal Device(XmlElement element, Uri baseUrl)
		{
			foreach (XmlElement service in element.SelectNodes("*[local-name()='serviceList']/*[local-name()='service']"))
			{
				OwnServices.Add(new Service(Text(service, "serviceType"), new Uri(baseUrl, Text(service, "controlURL")), new Uri(baseUrl, Text(service, "SCPDURL"))));
			}
			foreach (XmlElement child in element.SelectNodes("*[local-name()='deviceList']/*[local-name()='device']"))
			{
				ChildDevices.Add(new Device(child, baseUrl));
			}
		}

		internal static Device Load(string descriptionUrl)
		{
			XmlDocument description = Http.GetXml(descriptionUrl);
			XmlElement root = description.DocumentElement;
			string urlBase = Text(root, "URLBase");
			return new Device((XmlElement)root.SelectSingleNode("*[local-name()='device']"), new Uri(urlBase != "" ? urlBase : descriptionUrl));
		}

		internal static string Text(XmlNode parent, string name)
		{
			XmlNode node = parent.SelectSingleNode("*[local-name()='" + name + "']");
			return node == null ? "" : node.InnerText.Trim();
		}
	}

	public class Service
	{
		private const string ControlNamespace = "urn:schemas-upnp-org:control-1-0";
		private readonly Uri controlUrl;
		private readonly Uri descriptionUrl;
		private XmlDocument description;

		internal Service(string serviceType, Uri controlUrl, Uri descriptionUrl)
		{
			ServiceTypeIdentifier = serviceType;
			this.controlUrl = controlUrl;
			this.descriptionUrl = descriptionUrl;
		}

		protected Service(Service service)
		{
			ServiceTypeIdentifier = service.ServiceTypeIdentifier;
			controlUrl = service.controlUrl;
			descriptionUrl = service.descriptionUrl;
		}

		public string ServiceTypeIdentifier { get; private set; }

		/// <summary>A service can be used when its device description gave it a control URL.</summary>
		public virtual bool CanAccess(Service service)
		{
			return service != null && service.controlUrl != null;
		}

		/// <summary>
		/// Calls the action with the in arguments in the order the service's description declares
		/// them, and returns its out arguments in that order, typed by their state variables.
		/// </summary>
		public object[] InvokeAction(string actionName, params object[] inArgs)
		{
			if (description == null)
				description = Http.GetXml(descriptionUrl.ToString());
			XmlNode action = description.SelectSingleNode("//*[local-name()='action'][*[local-name()='name']='" + actionName + "']");
			if (action == null)
				throw new ArgumentException("The service has no action " + actionName);

			StringBuilder body = new StringBuilder("<u:" + actionName + " xmlns:u=\"" + ServiceTypeIdentifier + "\">");
			List<XmlNode> outArguments = new List<XmlNode>();
			int index = 0;
			foreach (XmlNode argument in action.SelectNodes("*[local-name()='argumentList']/*[local-name()='argument']"))
			{
				string name = Device.Text(argument, "name");
				if (Device.Text(argument, "direction") == "out")
				{
					outArguments.Add(argument);
					continue;
				}
				object value = inArgs[index++];
				string text = value is bool ? ((bool)value ? "1" : "0") : Convert.ToString(value, CultureInfo.InvariantCulture);
				body.Append("<" + name + ">" + SecurityElement.Escape(text) + "</" + name + ">");
			}
			body.Append("</u:" + actionName + ">");

			XmlNode answer = Soap(ServiceTypeIdentifier + "#" + actionName, body.ToString());
			object[] result = new object[outArguments.Count];
			for (int i = 0; i < result.Length; i++)
			{
				string variable = Device.Text(outArguments[i], "relatedStateVariable");
				XmlNode stateVariable = description.SelectSingleNode("//*[local-name()='stateVariable'][*[local-name()='name']='" + variable + "']");
				result[i] = ToType(Device.Text(answer, Device.Text(outArguments[i], "name")), stateVariable == null ? "string" : Device.Text(stateVariable, "dataType"));
			}
			return result;
		}

		public T QueryStateVariable<T>(string stateVarName)
		{
			XmlNode answer = Soap(ControlNamespace + "#QueryStateVariable", "<u:QueryStateVariable xmlns:u=\"" + ControlNamespace + "\"><u:varName>" + SecurityElement.Escape(stateVarName) + "</u:varName></u:QueryStateVariable>");
			return (T)Convert.ChangeType(Device.Text(answer, "return"), typeof(T), CultureInfo.InvariantCulture);
		}

		/// <summary>Posts the SOAP envelope and returns the answer element of its body.</summary>
		private XmlNode Soap(string soapAction, string body)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(controlUrl);
			request.Method = "POST";
			request.ContentType = "text/xml; charset=\"utf-8\"";
			request.Headers.Add("SOAPACTION", "\"" + soapAction + "\"");
			byte[] envelope = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body>" + body + "</s:Body></s:Envelope>");
			using (Stream stream = request.GetRequestStream())
			{
				stream.Write(envelope, 0, envelope.Length);
			}
			XmlDocument answer = Http.Read(request);
			return answer.SelectSingleNode("//*[local-name()='Body']/*");
		}

		private static object ToType(string text, string dataType)
		{
			switch (dataType)
			{
				case "ui1": return byte.Parse(text, CultureInfo.InvariantCulture);
				case "ui2": return ushort.Parse(text, CultureInfo.InvariantCulture);
				case "ui4": return uint.Parse(text, CultureInfo.InvariantCulture);
				case "i1": return sbyte.Parse(text, CultureInfo.InvariantCulture);
				case "i2": return short.Parse(text, CultureInfo.InvariantCulture);
				case "i4":
				case "int": return int.Parse(text, CultureInfo.InvariantCulture);
				case "boolean": return text == "1" || text == "true" || text == "yes";
				default: return text;
			}
		}
	}

	public class Services : IEnumerable
	{
		private readonly List<Service> services = new List<Service>();

		internal Services()
		{
		}

		public Services(Device device, string serviceType, bool includingChildDevices)
		{
			Add(device, serviceType, includingChildDevices);
		}

		/// <summary>Adds the device's services of the type (all of them for a null type).</summary>
		internal void Add(Device device, string serviceType, bool includingChildDevices)
		{
			foreach (Service service in device.OwnServices)
			{
				if (serviceType == null || service.ServiceTypeIdentifier == serviceType)
					services.Add(service);
			}
			if (includingChildDevices)
			{
				foreach (Device child in device.ChildDevices)
					Add(child, serviceType, true);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return services.GetEnumerator();
		}
	}

	public static class Discovery
	{
		public static Services FindServices(string serviceType)
		{
			Services services = new Services();
			foreach (Device device in FindDevices())
				services.Add(device, serviceType, true);
			return services;
		}

		/// <summary>The root devices of the listed descriptions; a server that does not answer is not found.</summary>
		internal static List<Device> FindDevices()
		{
			List<Device> devices = new List<Device>();
			foreach (string url in DescriptionUrls())
			{
				try
				{
					devices.Add(Device.Load(url));
				}
				catch (Exception)
				{
				}
			}
			return devices;
		}

		/// <summary>
		/// The setting's URLs.
		/// </summary>
		private static string[] DescriptionUrls()
		{
			string urls = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/MediaServerUrls", "");
			return urls.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}

	internal static class Http
	{
		internal static XmlDocument GetXml(string url)
		{
			return Read((HttpWebRequest)WebRequest.Create(url));
		}

		internal static XmlDocument Read(HttpWebRequest request)
		{
			request.Timeout = 10000;
			using (WebResponse response = request.GetResponse())
			using (Stream stream = response.GetResponseStream())
			{
				XmlDocument document = new XmlDocument();
				document.Load(stream);
				return document;
			}
		}
	}

	public class StateVariableChangedEventArgs<T> : EventArgs
	{
	}

	public delegate void StateVariableChangedEventHandler<T>(Service sender, StateVariableChangedEventArgs<T> a);

	/// <summary>
	/// Searches once per ReStartAsync, on a thread of its own: each listed device is reported, each
	/// of its services of the search type (all for null) is offered through CanCreateServiceFor and
	/// CreateServiceFor, each created one is reported as added, and the end of the search last.
	/// </summary>
	public class AutoEventedDiscoveryServices<T> where T : class
	{
		public enum NotifyAction
		{
			DeviceFound,
			ServiceAdded,
			SearchComplete,
		}

		public class CanCreateServiceForEventArgs : EventArgs
		{
			public bool CanCreate { get; set; }
		}

		public class CreateServiceForEventArgs : EventArgs
		{
			public Service Service { get; internal set; }
			public T CreatedAutoService { get; set; }
		}

		public class StatusNotifyActionEventArgs : EventArgs
		{
			public NotifyAction NotifyAction { get; internal set; }
			/// <summary>The Device found, or the T added.</summary>
			public object Data { get; internal set; }
		}

		public delegate void CanCreateServiceForEventHandler(object sender, CanCreateServiceForEventArgs a);
		public delegate void CreateServiceForEventHandler(object sender, CreateServiceForEventArgs a);
		public delegate void StatusNotifyActionEventHandler(object sender, StatusNotifyActionEventArgs a);

		public event CanCreateServiceForEventHandler CanCreateServiceFor;
		public event CreateServiceForEventHandler CreateServiceFor;
		public event StatusNotifyActionEventHandler StatusNotifyAction;

		private readonly string searchURI;

		public AutoEventedDiscoveryServices(string searchURI)
		{
			this.searchURI = searchURI;
		}

		public bool ResolveNetworkInterfaces { get; set; }

		public void ReStartAsync()
		{
			ThreadPool.QueueUserWorkItem(delegate { Search(); });
		}

		private void Search()
		{
			foreach (Device device in Discovery.FindDevices())
			{
				Notify(NotifyAction.DeviceFound, device);
				foreach (Service service in new Services(device, searchURI, true))
				{
					CanCreateServiceForEventArgs can = new CanCreateServiceForEventArgs();
					if (CanCreateServiceFor != null)
						CanCreateServiceFor(this, can);
					if (!can.CanCreate)
						continue;
					CreateServiceForEventArgs create = new CreateServiceForEventArgs { Service = service };
					if (CreateServiceFor != null)
						CreateServiceFor(this, create);
					if (create.CreatedAutoService != null)
						Notify(NotifyAction.ServiceAdded, create.CreatedAutoService);
				}
			}
			Notify(NotifyAction.SearchComplete, null);
		}

		private void Notify(NotifyAction action, object data)
		{
			if (StatusNotifyAction != null)
				StatusNotifyAction(this, new StatusNotifyActionEventArgs { NotifyAction = action, Data = data });
		}
	}
}
