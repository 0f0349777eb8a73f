// Stand-in web server: stands in for the outside web services that the product's clients call and that
// can't be reached here (the listings data service, the guide's JSON listings and XML API, the movie and
// TV artwork databases and their images, a UPnP media server). It listens on 127.0.0.1 and computes every
// answer from the request and its data files (stubs/server/data/, copied to build/bin/standin-data/).
// Start: mono build/bin/StandInServer.exe [port (default 8090)] [data folder]; see README.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;

namespace StandInServer
{
	/// <summary>
	/// One outside service: answers the requests whose path starts with one of its prefixes. A new
	/// service is one such class, added to Program.services.
	/// </summary>
	abstract class Service
	{
		public abstract string[] Prefixes { get; }
		public abstract void Answer(Request request);
	}

	/// <summary>A request as the services see it, and the ways to answer it.</summary>
	class Request
	{
		public readonly HttpListenerContext Context;
		/// <summary>The path, unescaped, with repeated slashes made one.</summary>
		public readonly string Path;
		public readonly NameValueCollection Query;
		public readonly string Body;
		/// <summary>http://host:port as the client named this server, for the URLs an answer hands out.</summary>
		public readonly string BaseUrl;

		public Request(HttpListenerContext context)
		{
			Context = context;
			string raw = context.Request.RawUrl;
			int q = raw.IndexOf('?');
			Path = Regex.Replace(Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)), "/+", "/");
			Query = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1));
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				Body = reader.ReadToEnd();
			}
			BaseUrl = "http://" + context.Request.Url.Authority;
		}

		/// <summary>A query parameter, or "" when it is missing.</summary>
		public string this[string name]
		{
			get { return Query[name] ?? ""; }
		}

		public void Reply(string contentType, byte[] data, int status = 200)
		{
			HttpListenerResponse response = Context.Response;
			response.StatusCode = status;
			// Chunked, and one request a connection: the clients often leave a response unclosed, and Mono's
			// client then frees the connection (two a host) only when such a body ends.
			response.KeepAlive = false;
			response.ContentType = contentType;
			string accepted = Context.Request.Headers["Accept-Encoding"] ?? "";
			if (accepted.Contains("gzip") || accepted.Contains("deflate"))
			{
				MemoryStream packed = new MemoryStream();
				bool gzip = accepted.Contains("gzip");
				using (Stream zip = gzip ? (Stream)new GZipStream(packed, CompressionMode.Compress) : new DeflateStream(packed, CompressionMode.Compress))
				{
					zip.Write(data, 0, data.Length);
				}
				data = packed.ToArray();
				response.AddHeader("Content-Encoding", gzip ? "gzip" : "deflate");
			}
			response.OutputStream.Write(data, 0, data.Length);
			response.OutputStream.Close();
		}

		public void Reply(string contentType, string text, int status = 200)
		{
			Reply(contentType, Encoding.UTF8.GetBytes(text), status);
		}

		/// <summary>An XML document written by <paramref name="write"/>, in UTF-8 with its declaration.</summary>
		public static byte[] Xml(Action<XmlWriter> write)
		{
			MemoryStream stream = new MemoryStream();
			using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
			{
				write(writer);
			}
			return stream.ToArray();
		}
	}

	static class Program
	{
		static readonly List<Service> services = new List<Service>
		{
			new DataService(),
			new GuideListings(),
			new GuideApi(),
			new MovieDatabase(),
			new TvDatabase(),
			new Images(),
			new Lineup(),
			new Viaway(),
			new VirtualHeadEnd(),
			new MediaServer(),
		};

		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
			string folder = args.Length > 1 ? args[1] : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-data");
			Guide.Load(System.IO.Path.Combine(folder, "guide.xml"));
			MediaServer.Load(System.IO.Path.Combine(folder, "mediaserver.xml"));

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Stand-in web server on http://127.0.0.1:" + port + "/ (data: " + folder + ")");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Dispatch(context));
			}
		}

		static void Dispatch(HttpListenerContext context)
		{
			try
			{
				Request request = new Request(context);
				Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl);
				foreach (Service service in services)
				{
					foreach (string prefix in service.Prefixes)
					{
						if (request.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
						{
							service.Answer(request);
							return;
						}
					}
				}
				request.Reply("text/plain", "Not found", 404);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				try
				{
					context.Response.StatusCode = 500;
					context.Response.Close();
				}
				catch (Exception) { }
			}
		}
	}
}
