using System.Collections.Generic;
using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
  /// <summary>
  /// Gives new channels free preferred numbers: a channel gets its LCN, else the number the scanner
  /// gave it, while no other channel has it, else the lowest free number from the recommended
  /// start. A service numbered once (the same source, SID, TSID, ONID and physical channel, even
  /// when found again on another mux) keeps its number on later calls.
  /// </summary>
  public class ChannelNumberHelper
  {
    private static ChannelNumberHelper instance;
    private int recommendedStartingNumber = 1;
    private Dictionary<string, int> numbered = new Dictionary<string, int>();

    public static ChannelNumberHelper GetInstance()
    {
      if (instance == null)
        instance = new ChannelNumberHelper();
      return instance;
    }

    public void SetRecommendedStartingNumber(int number)
    {
      recommendedStartingNumber = number;
    }

    public void CheckChannelNumber(Channel channel)
    {
      int number;
      string key = channel.SourceType + ":" + channel.SID + ":" + channel.TSID + ":" + channel.ONID + ":" + channel.ChannelNumber + (channel.SID == 0 ? ":" + channel.Frequency : "");
      if (numbered.TryGetValue(key, out number))
      {
        channel.PreferredNumber = number;
        return;
      }

      HashSet<int> used = new HashSet<int>();
      foreach (Channel existing in Channel.GetAllChannels())
      {
        if (existing.PreferredMinor == 0 && (channel.ID == 0 || existing.ID != channel.ID))
          used.Add(existing.PreferredNumber);
      }
      used.UnionWith(numbered.Values);

      number = channel.LCN != 0 ? channel.LCN : channel.PreferredNumber;
      if (number <= 0 || used.Contains(number))
      {
        number = recommendedStartingNumber;
        while (used.Contains(number))
          number++;
      }
      channel.PreferredNumber = number;
      numbered[key] = number;
    }
  }
}
