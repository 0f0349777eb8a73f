// Stand-in web server: the images that the other services hand out (images/<kind>/.., banners/..): a plain
// picture in a colour of its own for each show or station that the data holds, named by the file's leading
// id; the size comes from ?width=&height=, a wNNN path part or the kind, at most 400 pixels a side.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;

namespace StandInServer
{
	class Images : Service
	{
		public override string[] Prefixes { get { return new[] { "/images/", "/banners/" }; } }

		public override void Answer(Request r)
		{
			string id = Regex.Match(Path.GetFileName(r.Path), "^[0-9]+").Value;
			Show show = Guide.FindShow(id);
			if (show == null && Guide.FindStation(id) == null)
			{
				r.Reply("text/plain", "Not found", 404);
				return;
			}
			Match sized = Regex.Match(r.Path, "/w([0-9]+)/");
			int width = Math.Max(1, Math.Min(400, r["width"] != "" ? int.Parse(r["width"]) : sized.Success ? int.Parse(sized.Groups[1].Value) : r.Path.Contains("/icon/") ? 64 : 120));
			int height = r["height"] != "" ? int.Parse(r["height"]) : r.Path.Contains("/icon/") ? width : r.Path.Contains("fanart") || r.Path.Contains("backdrop") ? width * 9 / 16 : width * 3 / 2;
			height = Math.Max(1, Math.Min(height, 400));

			int hash = 0;
			foreach (char c in show != null ? show.Title : id)
			{
				hash = hash * 31 + c;
			}
			bool jpeg = r.Path.EndsWith(".jpg");
			using (Bitmap bitmap = new Bitmap(width, height))
			using (Graphics g = Graphics.FromImage(bitmap))
			using (MemoryStream stream = new MemoryStream())
			{
				g.Clear(Color.FromArgb(hash & 0x7f7f7f | 0x404040 | unchecked((int)0xff000000)));
				g.FillRectangle(Brushes.White, 0, height * 2 / 3, width, Math.Max(1, height / 8));
				bitmap.Save(stream, jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
				r.Reply(jpeg ? "image/jpeg" : "image/png", stream.ToArray());
			}
		}
	}
}
