using System.Collections.Generic;
using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
  /// <summary>
  /// Gives new channels free preferred numbers: a channel keeps the number the scanner gave it
  /// (its LCN or major number) while no other channel has it, else it gets the lowest free number
  /// from the recommended start. A channel numbered once keeps its number on later calls.
  /// </summary>
  public class ChannelNumberHelper
  {
    private static ChannelNumberHelper instance;
    private int recommendedStartingNumber = 1;
    private Dictionary<Channel, int> numbered = new Dictionary<Channel, int>();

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
      if (numbered.TryGetValue(channel, out number))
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
      foreach (KeyValuePair<Channel, int> other in numbered)
        used.Add(other.Value);

      number = channel.PreferredNumber;
      if (number <= 0 || used.Contains(number))
      {
        number = recommendedStartingNumber;
        while (used.Contains(number))
          number++;
      }
      channel.PreferredNumber = number;
      numbered[channel] = number;
    }
  }
}
