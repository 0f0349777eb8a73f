/*
 * Tests DLNA channel discovery against a small UPnP media server that runs inside the test
 * process. The constructor starts an HttpListener on a free loopback port and points the
 * MediaServerUrls setting at its device description. A background thread answers the description,
 * the service description and every Browse call from fixed data. One test calls Browse directly
 * and checks the typed outputs. The others run the DLNA wizard on boards inserted straight into
 * the database, then inspect the channels and mappings it saves; Dispose closes the listener,
 * which also ends the serving thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MivoLin.Core;
using MivoLin.MultiMedia.Wizard;
using Xunit;

namespace MivoLin.Tests
{
	[Collection("install")]
	public class DLNATests : IDisposable
	{
		/// <summary>
		/// Namespace declarations for the dc and upnp prefixes, spliced into each DIDL-Lite root so
		/// the prefixed elements of the items parse.
		/// </summary>
		const string Upnp = "xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\"";
		readonly HttpListener listener = new HttpListener();
		/// <summary>
		/// Base address of the listener, always ending in a slash, so that "desc.xml" and the
		/// service paths resolve against it.
		/// </summary>
		readonly string url;

		/// <summary>
		/// A media server as a third-party one answers: an embedded MediaServer device with a
		/// ContentDirectory beside another service; the root holds a movie and a container whose
		/// three channels come two at a time.
		/// </summary>
		public DLNATests()
		{
			TestInstall.Ensure();
			// Binding to port 0 makes the system choose a free port; the probe is stopped at once
			// so the HttpListener can take that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(url);
			listener.Start();
			// A background thread does not keep the test process alive if the listener is never
			// closed.
			new Thread(Serve) { IsBackground = true }.Start();
			// Discovery reads the description address from this setting, so it must be set before
			// any wizard or ContentDirectory1 call.
			SystemSettings.GetInstance().SetSetting("/Settings/MediaServerUrls", url + "desc.xml");
			// Without the channel cache the wizard opens on the activation page; the second part
			// of the saving test writes the file to reach the search page first.
			File.Delete(TestInstall.DataDirectory + "channels.cache");
		}

		public void Dispose()
		{
			// Closing the listener makes the blocked GetContext in Serve throw, which ends the
			// serving loop.
			listener.Close();
		}

		/// <summary>
		/// Answers one request at a time until the listener is closed: two fixed XML documents by
		/// path, and anything else is treated as a SOAP Browse body.
		/// </summary>
		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				// Any failure to get a request, including the listener being closed, ends the
				// thread rather than retrying.
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				string path = context.Request.Url.AbsolutePath, answer;
				// The ContentDirectory SCPDURL is relative ("scpd.xml"), so it resolves against
				// /desc.xml to /scpd.xml; the ConnectionManager service sits beside it and must be
				// passed over by discovery.
				if (path == "/desc.xml")
					answer = "<root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device><deviceType>urn:schemas-upnp-org:device:Basic:1</deviceType><deviceList><device>" +
						"<deviceType>urn:schemas-upnp-org:device:MediaServer:1</deviceType><serviceList>" +
						"<service><serviceType>urn:schemas-upnp-org:service:ConnectionManager:1</serviceType><SCPDURL>/cm.xml</SCPDURL><controlURL>/cm</controlURL></service>" +
						"<service><serviceType>urn:schemas-upnp-org:service:ContentDirectory:1</serviceType><SCPDURL>scpd.xml</SCPDURL><controlURL>/cd/control</controlURL></service>" +
						"</serviceList></device></deviceList></device></root>";
				else if (path == "/scpd.xml")
					answer = "<scpd xmlns=\"urn:schemas-upnp-org:service-1-0\"><actionList><action><name>Browse</name><argumentList>" +
						string.Concat(new[] { "ObjectID:in:string", "BrowseFlag:in:string", "Filter:in:string", "StartingIndex:in:Index", "RequestedCount:in:Count", "SortCriteria:in:string",
							"Result:out:string", "NumberReturned:out:Count", "TotalMatches:out:Count", "UpdateID:out:Count" }.Select(a => a.Split(':')).Select(a =>
							"<argument><name>" + a[0] + "</name><direction>" + a[1] + "</direction><relatedStateVariable>A_ARG_TYPE_" + a[2] + "</relatedStateVariable></argument>")) +
						"</argumentList></action></actionList><serviceStateTable><stateVariable><name>A_ARG_TYPE_Index</name><dataType>ui4</dataType></stateVariable>" +
						"<stateVariable><name>A_ARG_TYPE_Count</name><dataType>ui4</dataType></stateVariable><stateVariable><name>A_ARG_TYPE_string</name><dataType>string</dataType></stateVariable></serviceStateTable></scpd>";
				else
					answer = Browse(new StreamReader(context.Request.InputStream).ReadToEnd());
				// The answer is sent as UTF-8 text/xml and the response is closed so the client
				// sees the end of the body.
				byte[] data = Encoding.UTF8.GetBytes(answer);
				context.Response.ContentType = "text/xml";
				context.Response.OutputStream.Write(data, 0, data.Length);
				context.Response.Close();
			}
		}

		/// <summary>
		/// Builds a BrowseResponse by pulling ObjectID and StartingIndex out of the body with
		/// regexes. Object "0" lists the movie and the TV container; every other id lists the three
		/// channels. At most two objects are returned per call. Example: id "tv", start 2 gives
		/// only Nine, NumberReturned min(2, 3-2) = 1, TotalMatches 3, UpdateID 7.
		/// </summary>
		static string Browse(string request)
		{
			string id = Regex.Match(request, "<ObjectID>(.*?)</ObjectID>").Groups[1].Value;
			// int.Parse throws if the request has no StartingIndex element, since the empty group
			// value is not a number.
			int start = int.Parse(Regex.Match(request, "<StartingIndex>(.*?)</StartingIndex>").Groups[1].Value);
			string[] objects = id == "0"
				? new[] { "<item id=\"m1\"><dc:title>A Movie</dc:title><upnp:class>object.item.videoItem.movie</upnp:class><res>http://media/m1.ts</res></item>",
					"<container id=\"tv\" parentID=\"0\"><dc:title>TV</dc:title><upnp:class>object.container</upnp:class></container>" }
				: new[] { Item(2, "Two", "video/mpeg"), Item(5, "Five", "application/x-dtcp1;CONTENTFORMAT=video/mpeg"), Item(9, "Nine", "video/mpeg") };
			// Skip and Take page the objects two at a time, so reading the container takes calls
			// at index 0 and 2.
			string didl = "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" " + Upnp + ">" + string.Concat(objects.Skip(start).Take(2)) + "</DIDL-Lite>";
			// The DIDL-Lite document travels as an HTML-encoded string inside Result, as a
			// ContentDirectory answer carries it.
			return "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><m:BrowseResponse xmlns:m=\"urn:schemas-upnp-org:service:ContentDirectory:1\">" +
				"<Result>" + WebUtility.HtmlEncode(didl) + "</Result><NumberReturned>" + Math.Min(2, objects.Length - start) + "</NumberReturned><TotalMatches>" + objects.Length +
				"</TotalMatches><UpdateID>7</UpdateID></m:BrowseResponse></s:Body></s:Envelope>";
		}

		static string Item(int number, string name, string format)
		{
			return "<item id=\"tv/" + number + "\" parentID=\"tv\"><dc:title>" + name + "</dc:title><upnp:class>object.item.videoItem.videoBroadcast</upnp:class>" +
				"<upnp:channelNr>" + number + "</upnp:channelNr><res protocolInfo=\"http-get:*:" + format + ":*\">http://media/ch" + number + ".ts</res></item>";
		}

		/// <summary>
		/// Inserts a board with a random serial and one DLNA source, then reads it back through
		/// Board.
		/// </summary>
		static Board NewBoard(string name)
		{
			TestInstall.Sql("insert into privitiaBoards (friendly_name, description, model_no, serial_no) values (?, ?, 1004, ?)", name, name, new Random().Next(1, 1 << 30));
			// The new board is taken to be the one with the highest BoardID.
			int id = Board.GetAllBoards().Max(b => b.BoardID);
			TestInstall.Sql("insert into privitiaBoardSources (board_id, device_source_id, source_type) values (?, 1, 'DLNA')", id);
			return Board.GetAllBoards().Single(b => b.BoardID == id);
		}

		/// <summary>
		/// Searches child controls at every depth; Single throws unless exactly one control has the
		/// name.
		/// </summary>
		static Control Find(Form form, string name)
		{
			return form.Controls.Find(name, true).Single();
		}

		/// <summary>Clicks Next through the wizard of a DLNA board, unticking the given channels, and returns the search's page status.</summary>
		static string RunWizard(Board board, string firstPage, params string[] untick)
		{
			// Shows the form and pumps messages once so it is laid out before Next is clicked.
			using (WizardForm form = new WizardForm(board, true))
			{
				form.Show();
				Application.DoEvents();
				form.ClickNext();
				Assert.Equal(firstPage, Find(form, "labelPageName").Text);
				// From the activation page one more Next is needed to reach the scan page.
				if (firstPage != "Digital Cable Scan (DLNA)")
					form.ClickNext();
				Control next = Find(form, "buttonNext");
				// Waits up to 200 × 50 ms = 10 s for the scan to enable Next, pumping messages so
				// the form keeps working.
				for (int i = 0; i < 200 && !next.Enabled; i++)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
				ListView list = (ListView)Find(form, "listViewChannels");
				foreach (ListViewItem item in list.Items)
					item.Checked = !untick.Contains(((Channel)item.Tag).PreferredName);
				// The status is read before leaving the page, e.g. "Scan Complete: 3" for the
				// three channels of the container.
				string status = Find(form, "labelStatus").Text + ": " + list.Items.Count;
				form.ClickNext();
				form.ClickNext();
				return status;
			}
		}

		[Fact]
		public void BrowseAnswersComeBackTyped()
		{
			ContentDirectory1 directory = ContentDirectory1.DiscoverAndCreate().Single();
			string result;
			uint returned, total, updateID;
			// Starting index 2 with a requested count of 0 leaves only Nine, so returned, total
			// and update id come back as 1, 3 and 7.
			directory.Browse("tv", ContentDirectory1.AARGTYPEBrowseFlagEnum.BrowseDirectChildren, "*", 2, 0, "", out result, out returned, out total, out updateID);
			Assert.Equal(new uint[] { 1, 3, 7 }, new[] { returned, total, updateID });
			Assert.Contains("<dc:title>Nine</dc:title>", result);
		}

		[Fact]
		public void WizardSavesTheTickedChannelsOfTheMediaServerAndMapsKnownOnes()
		{
			Board board = NewBoard("Prime DLNA");
			// Unticking Nine leaves Two and Five to be saved out of the three found.
			Assert.Equal("Scan Complete: 3", RunWizard(board, "Digital Cable Activation", "Nine"));

			Channel[] saved = Channel.GetAllChannels().Where(c => c.SourceType == "DLNA").OrderBy(c => c.SID).ToArray();
			// SID and PreferredNumber come from channelNr and Description from the res URL, as the
			// expected values show; Five is kept although its protocolInfo names a different
			// content format.
			Assert.Equal(new[] { "2 Two http://media/ch2.ts", "5 Five http://media/ch5.ts" }, saved.Select(c => c.SID + " " + c.PreferredName + " " + c.Description));
			Assert.Equal(new[] { 2, 5 }, saved.Select(c => c.PreferredNumber));
			Assert.All(saved, c => Assert.True(c.HasMapping(board)));

			// With the channel cache the search comes first; channels already saved are only mapped.
			File.WriteAllText(TestInstall.DataDirectory + "channels.cache", "");
			Board second = NewBoard("Second DLNA");
			RunWizard(second, "Digital Cable Scan (DLNA)");
			Channel[] now = Channel.GetAllChannels().Where(c => c.SourceType == "DLNA").OrderBy(c => c.SID).ToArray();
			// Channels saved by the first run keep their IDs; only Nine is new.
			Assert.Equal(new[] { saved[0].ID, saved[1].ID }, now.Take(2).Select(c => c.ID));
			Assert.Equal(new[] { 2, 5, 9 }, now.Select(c => c.SID));
			Assert.All(now, c => Assert.True(c.HasMapping(second)));
			// Nine was added by the second run alone, so it is mapped to the second board and not
			// the first.
			Assert.False(now[2].HasMapping(board));
			Channel.DeleteList(now.ToList());
		}

		[Fact]
		public void WithNoMediaServerListedTheSearchEndsWithNoChannels()
		{
			SystemSettings.GetInstance().SetSetting("/Settings/MediaServerUrls", "");
			// With an empty server list the scan ends at once with a status naming the cause and
			// no channels.
			Assert.Equal("No media server found: 0", RunWizard(NewBoard("Lonely DLNA"), "Digital Cable Activation"));
			Assert.DoesNotContain(Channel.GetAllChannels(), c => c.SourceType == "DLNA");
		}
	}
}
