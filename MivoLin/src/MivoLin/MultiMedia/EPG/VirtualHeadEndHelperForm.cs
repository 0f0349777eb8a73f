using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

using MivoLin.Core;
using Newtonsoft.Json.Linq;

namespace MivoLin.MultiMedia.EPG
{
  /// <summary>
  /// Hidden form that fetches the listings of the virtual head-end's channels through the board:
  /// the head-end's guide (base URL: /Settings/VirtualHeadEndUrl) answers, for the board's serial
  /// number and a "VH:" channel's station, the programmes of a time window as JSON.
  /// </summary>
  public class VirtualHeadEndHelperForm : Form
  {
    private Board board;

    public VirtualHeadEndHelperForm(Board board)
    {
      this.board = board;
    }

    /// <summary>
    /// The listings of the next 7 days of the channel, in the shape of its rows in EPGManager: tsid
    /// and channelID are the channel's ID, onid and sid 0, and an event's id is its start minute.
    /// </summary>
    public List<EPGEvent> GetListingsForStations(Channel channel, out string errorString)
    {
      List<EPGEvent> listings = new List<EPGEvent>();
      errorString = "";
      try
      {
        DateTime now = DateTime.UtcNow;
        string url = SystemSettings.GetInstance().GetSetting("/Settings/VirtualHeadEndUrl", "http://headend.vendor.example") + "/guide?device=" + board.SerialNo
          + "&channel=" + Uri.EscapeDataString(channel.EpgSource.Substring(3)) + "&start=" + now.ToString("s") + "Z&end=" + now.AddDays(7).ToString("s") + "Z";
        string json;
        using (WebClient client = new WebClient())
        {
          client.Encoding = System.Text.Encoding.UTF8;
          json = client.DownloadString(url);
        }
        foreach (JObject program in (JArray)JObject.Parse(json)["programs"])
        {
          EPGEvent epgEvent = new EPGEvent();
          epgEvent.tsid = channel.ID;
          epgEvent.channelID = channel.ID;
          epgEvent.startTime = ((DateTime)program["start"]).ToUniversalTime();
          epgEvent.endTime = ((DateTime)program["stop"]).ToUniversalTime();
          epgEvent.eventID = ViawayHelper.DateTimeToUnixTimestamp(epgEvent.startTime) / 60;
          epgEvent.name = (string)program["title"];
          epgEvent.subtitle = (string)program["subtitle"];
          epgEvent.description = (string)program["description"];
          epgEvent.genre1 = (string)program["genre"];
          listings.Add(epgEvent);
        }
      }
      catch (Exception ex)
      {
        errorString = ex.Message;
        Logger.Error("Unexpected error getting the virtual head-end listings of " + channel.EpgSource + ": " + ex.Message);
      }
      return listings;
    }
  }
}
