using System;
using System.Collections.Generic;

using MivoLin.Core;

namespace MivoLin.MultiMedia.EPG
{
  /// <summary>
  /// Client of the Viaway guide service: lineups by zip code, the channels of a lineup and the
  /// listings of its stations.
  /// </summary>
  public class ViawayHelper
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

    public List<Channel> GetChannelsForLineup(string providerID, out string xml)
    {
      throw new NotImplementedException("E6 Viaway lineup channels");
    }

    public List<EPGLineup> GetLineupsForZipcode(string zipCode, out string headEndId)
    {
      throw new NotImplementedException("E6 Viaway lineups");
    }

    public Dictionary<string, List<EPGEvent>> GetListingsForStations(string channelID, out string errorString)
    {
      throw new NotImplementedException("E6 Viaway listings");
    }
  }
}
