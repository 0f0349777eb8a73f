/*
 * Scans analog broadcasts on one board and builds channels that scanning does not find: external
 * inputs and fixed RF channels. The constructor maps the tuning type to a broadcast source, 0 for
 * antenna and 1 otherwise, and keeps the country code, so each channel built here carries these
 * settings. Channels are returned unsaved and tied to the board through ImpliedMapping.
 */
using System;
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;

namespace WinTVPublic.Scanner
{
  public class ChannelScanAnalog : ChannelScan
  {
    /// <summary>
    /// A second connector of a kind (Composite2, SVideo2) is told apart from the first by
    /// BroadcastSource 1 on the created channel.
    /// </summary>
    public enum ExternalInput
    {
      Composite1,
      Composite2,
      SVideo1,
      SVideo2,
      Component,
      HDMI
    }
    /// <summary>
    /// DEFAULT leaves the channel's audio input unset; the other values map to numbers in
    /// CreateExternalInputChannel.
    /// </summary>
    public enum ExternalAudioInput
    {
      DEFAULT,
      RCA1,
      RCA2,
      HDMI,
      SPDIF
    }

    private int broadcastSource;
    /// <summary>
    /// Copied into every channel created here.
    /// </summary>
    int countryCode;
    public ChannelScanAnalog(Board board, int countryCode, AnalogTuningType analogTuningType)
      : base(board)
    {
      broadcastSource = 1; // Cable   
      if (analogTuningType == AnalogTuningType.Antenna)
        broadcastSource = 0;

      this.countryCode = countryCode;
      scanner = new ScanAnalog(board, "unknown", countryCode, broadcastSource, 0);
    }

    public Channel CreateExternalInputChannel(int preferredNumber, string preferredName, ExternalInput externalInput)
    {
      return CreateExternalInputChannel(preferredNumber, preferredName, externalInput, ExternalAudioInput.DEFAULT);
    }

    /// <summary>
    /// Example: Composite2 with RCA2 gives SourceType Composite, BroadcastSource 1 and AudioInput
    /// 3, and with DEFAULT no AudioInput is written. Component and HDMI have only one variant and
    /// keep BroadcastSource 0.
    /// </summary>
    public Channel CreateExternalInputChannel(int preferredNumber, string preferredName, ExternalInput externalInput, ExternalAudioInput externalAudioInput)
    {
      Channel channel = new Channel();
      channel.PreferredNumber = preferredNumber;
      channel.PreferredName = preferredName;
      channel.ChannelNumber = 0;
      channel.Description = preferredName + " channel";
      channel.Country = countryCode;
      channel.BroadcastSource = 0;
      channel.VideoFormat = 0;
      if (externalInput == ExternalInput.Composite1)
      {
        channel.SourceType = "Composite";
      }
      else if (externalInput == ExternalInput.Composite2)
      {
        channel.SourceType = "Composite";
        channel.BroadcastSource = 1;
      }
      else if (externalInput == ExternalInput.SVideo1)
      {
        channel.SourceType = "S-Video";
      }
      else if (externalInput == ExternalInput.SVideo2)
      {
        channel.SourceType = "S-Video";
        channel.BroadcastSource = 1;
      }
      else if (externalInput == ExternalInput.Component)
      {
        channel.SourceType = "Component";
      }
      else if (externalInput == ExternalInput.HDMI)
      {
        channel.SourceType = "HDMI";
      }
      if (externalAudioInput != ExternalAudioInput.DEFAULT)
      {
        // SPDIF maps to 1, RCA1 to 2, RCA2 to 3 and HDMI to 4.
        int audioInput = 2;
        if (externalAudioInput == ExternalAudioInput.SPDIF)
        {
          audioInput = 1;
        }
        else if (externalAudioInput == ExternalAudioInput.HDMI)
        {
          audioInput = 4;
        }
        else if (externalAudioInput == ExternalAudioInput.RCA2)
        {
          audioInput = 3;
        }
        else
        {
          audioInput = 2;
        }
        channel.AudioInput = audioInput;
      }
      // The service type depends on the board: one model number or certain friendly names get
      // MULTIMEDIA, another model gets 25, and other boards keep the Channel default.
      if (board.ModelNo == 131201 || board.FriendlyName.Contains("HD PVR 2") || board.FriendlyName.Contains("StreamEez") )
        channel.ServiceType = (int)ServiceType.MULTIMEDIA;
      else if (board.ModelNo == 49001)
        channel.ServiceType = 25;

      channel.ImpliedMapping = board;
      return channel;
    }

    /// <summary>
    /// Builds a tuned analog channel on the given RF channel with the scan's broadcast source; here
    /// only the model number, not the friendly name, picks the service type.
    /// </summary>
    public Channel CreateFixedFrequencyChannel(int preferredNumber, string preferredName, int rfChannel)
    {
      Channel channel = new Channel();
      channel.SourceType = "Analog";
      channel.PreferredNumber = preferredNumber;
      channel.PreferredName = preferredName;
      channel.ChannelNumber = rfChannel;
      channel.Description = preferredName + " channel";
      channel.Country = countryCode;
      channel.BroadcastSource = broadcastSource;
      channel.VideoFormat = 0;
      if (board.ModelNo == 131201)
        channel.ServiceType = (int)ServiceType.MULTIMEDIA;
      else if (board.ModelNo == 49001)
        channel.ServiceType = 25;

      channel.ImpliedMapping = board;
      return channel;
    }
  }
}
