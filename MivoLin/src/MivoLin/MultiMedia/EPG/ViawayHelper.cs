using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

using MivoLin.Core;

namespace MivoLin.MultiMedia.EPG
{
  /// <summary>
  /// Client of the Viaway guide service: lineups by zip code, the channels of a lineup and the
  /// listings of its stations. The service (base URL: /Settings/ViawayServiceUrl) answers XML, with
  /// times in Unix seconds; each request names the account /Settings/ViawayUser.
  /// </summary>
  public class ViawayHelper : IEPGProvider
  {
    private static ViawayHelper instance;

    public static ViawayHelper GetInstance()
    {
      if (instance == null)
        instance = new ViawayHelper();
      return instance;
    }

    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public static int DateTimeToUnixTimestamp(DateTime dt)
    {
      return (int)(dt.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    private static XmlDocument Query(string request, out string xml)
    {
      SystemSettings settings = SystemSettings.GetInstance();
      string url = settings.GetSetting("/Settings/ViawayServiceUrl", "http://viaway.vendor.example") + "/" + request
        + "&user=" + Uri.EscapeDataString(settings.GetSetting("/Settings/ViawayUser", "none"));
      using (WebClient client = new WebClient())
      {
        client.Encoding = System.Text.Encoding.UTF8;
        xml = client.DownloadString(url);
      }
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.LoadXml(xml);
      return doc;
    }

    /// <summary>
    /// The channels of a lineup, numbered as the lineup numbers them ("7.1" is major 7, minor 1),
    /// with the guide source "VW:" and the station; xml is the service's answer.
    /// </summary>
    public List<Channel> GetChannelsForLineup(string providerID, out string xml)
    {
      List<Channel> channels = new List<Channel>();
      xml = "";
      try
      {
        foreach (XmlElement node in Query("channels?lineup=" + Uri.EscapeDataString(providerID), out xml).SelectNodes("/channels/channel"))
        {
          string[] number = node.GetAttribute("number").Split('.');
          Channel channel = new Channel();
          channel.PreferredNumber = int.Parse(number[0]);
          if (number.Length > 1)
            channel.PreferredMinor = int.Parse(number[1]);
          channel.PreferredName = node.GetAttribute("name");
          channel.EpgSource = "VW:" + node.GetAttribute("station");
          channels.Add(channel);
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Unexpected error getting the Viaway channels of lineup " + providerID + ": " + ex.Message);
      }
      return channels;
    }

    /// <summary>
    /// The lineups of a zip code; reason is "" or why there are none.
    /// </summary>
    public List<EPGLineup> GetLineupsForZipcode(string zipcode, out string reason)
    {
      List<EPGLineup> lineups = new List<EPGLineup>();
      reason = "";
      try
      {
        string xml;
        foreach (XmlElement node in Query("lineups?zip=" + Uri.EscapeDataString(zipcode), out xml).SelectNodes("/lineups/lineup"))
        {
          lineups.Add(new EPGLineup(node.GetAttribute("id"), node.GetAttribute("name"), node.GetAttribute("place"), node.GetAttribute("type")));
        }
        if (lineups.Count == 0)
          reason = "No lineups for zip code " + zipcode;
      }
      catch (Exception ex)
      {
        reason = ex.Message;
        Logger.Error("Unexpected error getting the Viaway lineups of " + zipcode + ": " + ex.Message);
      }
      return lineups;
    }

    /// <summary>
    /// The listings of the next 7 days of a station, under its id. The events carry the station
    /// as tsid with onid and sid 0, the key of the "VW:" channels in EPGManager; an event's id is
    /// its start minute, so that a later download of the same listings finds them stored.
    /// </summary>
    public Dictionary<string, List<EPGEvent>> GetListingsForStations(string channelID, out string errorString)
    {
      Dictionary<string, List<EPGEvent>> listings = new Dictionary<string, List<EPGEvent>>();
      listings[channelID] = new List<EPGEvent>();
      errorString = "";
      try
      {
        DateTime now = DateTime.UtcNow;
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        string xml;
        XmlDocument doc = Query("listings?station=" + Uri.EscapeDataString(channelID) + "&start=" + DateTimeToUnixTimestamp(now) + "&end=" + DateTimeToUnixTimestamp(now.AddDays(7)), out xml);
        foreach (XmlElement node in doc.SelectNodes("/listings/program"))
        {
          EPGEvent epgEvent = new EPGEvent();
          int start = int.Parse(node.GetAttribute("start"));
          epgEvent.tsid = int.Parse(channelID);
          epgEvent.eventID = start / 60;
          epgEvent.startTime = epoch.AddSeconds(start);
          epgEvent.endTime = epoch.AddSeconds(int.Parse(node.GetAttribute("end")));
          epgEvent.name = node.GetAttribute("title");
          epgEvent.subtitle = node.GetAttribute("episode");
          epgEvent.description = node.InnerText;
          epgEvent.genre1 = node.GetAttribute("genre");
          listings[channelID].Add(epgEvent);
        }
      }
      catch (Exception ex)
      {
        errorString = ex.Message;
        Logger.Error("Unexpected error getting the Viaway listings of station " + channelID + ": " + ex.Message);
      }
      return listings;
    }
  }
}
