using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Xml;

using NativeMMS;
using MivoLin.Core;
using Org.Mentalis.Files;

namespace MivoLin.MultiMedia
{
  /// <summary>
  /// Enables playback and timeshifting of a video file
  /// </summary>
  /// <remarks>
  /// This class contains all the functions for controlling video playback
  /// </remarks>
  public class VideoController : ITeletextData, IDVBSubtitlesData, ICCSubtitleData, IVolumeControl
  {
    /// <summary>
    /// Assigned only by PlayFile. SwitchHWND, ShowRenderProperties, HidePlayback, ShowPlayback,
    /// SetBalance, CaptureFrame() and GetSubtitleStreams check it for null; the other members call
    /// it directly.
    /// </summary>
    PlaybackVideoFile playbackNative;
    /// <summary>
    /// Records only calls made through HidePlayback and ShowPlayback; it is never read back from
    /// the native player.
    /// </summary>
    bool playbackHidden = false;
    /// <summary>
    /// Starts at construction time, so GetDuration fetches RRT data no sooner than 10 seconds after
    /// the controller is created.
    /// </summary>
    DateTime lastRRTCheck = System.DateTime.Now;


    #region playback functions
    /// <summary>
    /// Create the Native graph and assign to VideoWindow, started playing filename
    /// </summary>
    /// <param name="hwnd">handle to the videowindow</param>
    /// <param name="filename">filename of the video file to play</param>
    public void PlayFile(IntPtr hwnd, string filename)
    {
      // A new TVServer is created on every call, and the returned player replaces any previous
      // one.
      TVServer server = new TVServer();
      playbackNative = server.PlayFile(hwnd, filename) ;
    }


    /// <summary>
    /// Pause the playback
    /// </summary>
    public void Pause()
    {
      playbackNative.Pause();
    }

    /// <summary>
    /// Resume playback after pause
    /// </summary>
    public void Play()
    {
      playbackNative.Play();
    }

    /// <summary>
    /// Stop the playback
    /// </summary>
    public void Stop()
    {
      playbackNative.Stop();
    }

    /// <summary>
    /// Switch the arleady playing playback to another window
    /// </summary>
    /// <param name="winformVideo">The new videowindow</param>
    public void SwitchHWND(IntPtr winformVideo)
    {
      if (playbackNative != null)
        playbackNative.SwitchHWND(winformVideo);
    }


    /// <summary>
    /// Return the duration of the video
    /// </summary>
    /// <returns>duration of the video in seconds</returns>
    public double GetDuration()
    {
      // GetDuration doubles as a poll for RRT data, at most once every 10 seconds. With the last
      // check at 0 s, calls at 4 s and 9 s skip the fetch and a call at 11 s makes it.
      if (lastRRTCheck.AddSeconds(10) < System.DateTime.Now)
      {
        // The timestamp moves before the fetch, so a null result or an exception still waits
        // another 10 seconds before the next try.
        lastRRTCheck = System.DateTime.Now;
        String rrtXml = playbackNative.GetRRTXml();
        // Null means there is nothing to hand on, and the EPG manager is not called.
        if (rrtXml != null)
        {
          EPGManager.GetInstance().SetRRTXml(rrtXml);
        }
      }

      return playbackNative.GetDuration();
    }

    /// <summary>
    /// Return the current playing position
    /// </summary>
    /// <returns>current position of the timeshift buffer in seconds</returns>
    public double GetPosition()
    {
      return playbackNative.GetPosition();
    }

    /// <summary>
    /// Set the current playback position to position (in seconds)
    /// </summary>
    /// <param name="position">new position in seconds</param>
    public void SetPosition(double position)
    {
      playbackNative.SetPosition(position);
    }


    /// <summary>
    /// Show mediaplayer video renderer compatibility dialog
    /// Only works when CoInitializeEx was called with COINIT_APARTMENTTHREADED
    /// </summary>
    public void ShowRenderProperties()
    {
      if (playbackNative != null)
        playbackNative.ShowRenderProperties();
    }
    #endregion

    #region playback render functions


    /// <summary>
    /// Update the videoposition when the VideoWindow size or position has been changed
    /// </summary>
    public void UpdateVideoWindowPosition()
    {
      playbackNative.UpdateVideoWindowPosition();
    }


    /// <summary>
    /// Set the playrate of the playing video
    /// </summary>
    /// <param name="rate">playrate (1.0 - normal 25 fps PAL or 29.7 fps NTSC)</param>
    public void SetPlayRate(double rate)
    {
      playbackNative.SetPlayRate(rate);
    }


    /// <summary>
    /// Determine if the playback has ended.
    /// </summary>
    /// <param name="eventParam1">unused</param>
    /// <param name="eventParam2">unused</param>
    /// <returns>EC_COMPLETE if the playback is completed (end of stream reached)</returns>
    public int GetEventCode(out int eventParam1, out int eventParam2)
    {
      return playbackNative.GetEventCode(out eventParam1, out eventParam2);
    }


    /// <summary>
    /// Determines if a file is audio only.
    /// </summary>
    /// <returns>true if the file is audio only (i.e. MP3)</returns>
    public bool IsAudioOnly()
    {
      // Audio only means exactly that the graph has no video pin.
      bool hasVideo = playbackNative.HasVideoPin();

      if (hasVideo) return false;
      return true;
    }


    /// <summary>
    /// Toggle the aspect ratio to the next preset (Normal - TWO_BY_ONE - TWO_BY_THREE - ONE_BY_ONE)
    /// </summary>
    public void ToggleAspectRatio()
    {
      playbackNative.ToggleAspectRatio();
    }


    /// <summary>
    /// Set aspect ratio: valid arguments: ORIGINAL, ONE_BY_ONE, TWO_BY_ONE, TWO_BY_THREE
    /// </summary>
    /// <param name="aspectRatioName">The aspect ratio name</param>
    public void SetAspectRatio(string aspectRatioName)
    {
      playbackNative.SetAspectRatio(aspectRatioName);
    }


    /// <summary>
    /// Get current aspect ratio name: ORIGINAL, ONE_BY_ONE, TWO_BY_ONE, TWO_BY_THREE
    /// </summary>
    /// <returns>The aspect ratio name</returns>
    public string GetAspectRatioName()
    {
      return playbackNative.GetAspectRatioName();
    }


    /// <summary>
    /// Hide the OSD bitmap in the video window
    /// </summary>
    public void HideOSD()
    {
      playbackNative.HideOSD();
    }


    /// <summary>
    /// Shows an Image (usually an OSD bitmap) on top of the video window
    /// </summary>
    /// <param name="osdImage">Image to show</param>
    public void SetOSD(System.Drawing.Bitmap osdImage)
    {
      playbackNative.SetOSD(osdImage);
    }


    /// <summary>
    /// Hide video image (playback continues, audio playing)
    /// </summary>
    public void HidePlayback()
    {
      if (playbackNative != null)
      {
        playbackNative.HidePlayback();
        playbackHidden = true;
      }
    }

    /// <summary>
    /// Ensures that the playback is visible
    /// </summary>
    public void ShowPlayback()
    {
      if (playbackNative != null)
      {
        playbackNative.ShowPlayback();
        playbackHidden = false;
      }
    }


    /// <summary>
    /// Should playback be hidden ?
    /// </summary>
    /// <returns>true if the playback is hidden</returns>
    public bool IsPlaybackHidden()
    {
      return playbackHidden;
    }



    /// <summary>
    /// Gets the clear color behind the video window. This is used to determine if the display display is in fullscreen mode
    /// </summary>
    /// <returns>clear color</returns>
    public Color GetClearColor()
    {
      // The native value is taken as packed ARGB, so its top byte becomes the alpha of the
      // returned color.
      return (Color.FromArgb((int)playbackNative.GetClearColor()));
    }

    /// <summary>
    /// Export the stored metadata of the open graph
    /// </summary>
    /// <returns>Metadata table</returns>
    public Hashtable GetMetadata()
    {
      return playbackNative.GetMetadata();
    }

    /// <summary>
    /// Generates a list of subtitle streams available
    /// </summary>
    /// <returns>subtitles list</returns>
    public List<string> GetSubtitleStreams()
    {
      List<string> subtitleStreams = new List<string>();
      if (playbackNative != null)
      {
        string countryName = MivoLin.Core.SystemSettings.GetInstance().GetCountryName();
        // Exact English country names. For these countries one closed-caption entry is returned
        // without reading the service description, and no teletext or DVB entries are listed.
        if (countryName == "United States" ||
           countryName == "Canada" ||
           countryName == "Korea")
        {
          //fake the descriptor
          string data;
          // This entry has no PID, Lang or Page element, unlike the teletext and DVB entries
          // below.
          data  = "<Subtitle>\n";
          data += "  <Description>ClosedCaption</Description>\n";
          data += "  <Type>ClosedCaption</Type>\n";
          data += "</Subtitle>\n";

          subtitleStreams.Add(data);
        }
        else
        {
          string serviceDescription = playbackNative.GetServiceDescription();

          if (serviceDescription != null)
          {
            XmlDocument doc = new XmlDocument();
            // External entities and DTDs referenced by the native XML are not fetched.
            doc.XmlResolver = null;

            // Malformed XML throws XmlException, which is not caught here.
            doc.LoadXml(serviceDescription);

            // Every child of Streams counts as a stream, whatever its element name.
            XmlNodeList streamlist = doc.SelectNodes("/ServiceInformation/Service/Streams/*");
            foreach (XmlNode stream in streamlist)
            {
              // Else-if: a stream with a teletext descriptor is never also checked for a
              // subtitling descriptor.
              if (stream.SelectSingleNode("teletext_descriptor") != null)
              {
                //add teletext subtitles
                int pid = Int32.Parse(stream.SelectSingleNode("PID").InnerText);
                XmlNode desc = stream.SelectSingleNode("teletext_descriptor");

                foreach (XmlNode n in desc.ChildNodes)
                {
                  if (n.Name == "page")
                  {
                    // Only pages of teletext_type 2 or 5 are listed. A page missing the
                    // teletext_type, lang or teletext_page_number attribute throws
                    // NullReferenceException.
                    if (n.Attributes["teletext_type"].InnerText == "2" ||
                        n.Attributes["teletext_type"].InnerText == "5")
                    {
                      //its a subtitle
                      string data;
                      data = "<Subtitle>\n";
                      // The page number is copied as text here, while GetTeletextSubtitlePage
                      // parses the same attribute as hexadecimal.
                      data += "  <Description>Teletext Subtitle (PID=" + pid + " page=" + n.Attributes["teletext_page_number"].InnerText + " " + n.Attributes["lang"].InnerText + ")</Description>\n";
                      data += "  <Type>TeletextSubtitle</Type>\n";
                      data += "  <PID>" + pid + "</PID>\n";
                      data += "  <Lang>" + n.Attributes["lang"].InnerText + "</Lang>\n";
                      data += "  <Page>" + n.Attributes["teletext_page_number"].InnerText + "</Page>\n";
                      data += "</Subtitle>\n";

                      subtitleStreams.Add(data);
                    }
                  }
                }
              }
              else if (stream.SelectSingleNode("subtitling_descriptor") != null)
              {
                //add dvb subtitles
                int pid = Int32.Parse(stream.SelectSingleNode("PID").InnerText);
                XmlNode desc = stream.SelectSingleNode("subtitling_descriptor");

                foreach (XmlNode n in desc.ChildNodes)
                {
                  if (n.Name == "page")
                  {
                    //its a subtitle
                    string data;
                    data = "<Subtitle>\n";
                    data += "  <Description>DVB Subtitle (PID=" + pid + " " + n.Attributes["lang"].InnerText + ")</Description>\n";
                    data += "  <Type>DVBSubtitle</Type>\n";
                    data += "  <PID>" + pid + "</PID>\n";
                    data += "  <Lang>" + n.Attributes["lang"].InnerText + "</Lang>\n";
                    data += "</Subtitle>\n";

                    subtitleStreams.Add(data);
                  }
                }
              }
            }
          }
        }
      }
     
      // Empty when there is no playback, no service description, or no matching subtitle page.
      return subtitleStreams;
    }

    /// <summary>
    /// Probe for DVB subtitle demuxer
    /// </summary>
    /// <returns>true if there are DVB subtitles, else false</returns>
    public bool HasDVBSubtitlesAvailable()
    {
      return playbackNative.DVBSubtitlesAreAvailable();
    }


    /// <summary>
    /// Change the selected DVB subtitle PID
    /// </summary>
    /// <param name="pid">PID of the subtitle to select</param>
    /// <returns>success</returns>
    public bool EnableDVBSubtitles(int pid)
    {
      //determine preferred language
      string preferredLanguage = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Subtitles/PreferredSubtitleLanguage", "eng");

      //if no PID supplied, try to find the first PID with the correct language
      if (pid == 0)
      {
        // A pid of 0 means "choose automatically". The first subtitle page found sets the PID, and
        // any later page in the preferred language overrides it. With pages deu/101, eng/102,
        // eng/103 the result is 103; with deu/101, fra/102 it is 101.
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        string serviceDescription = playbackNative.GetServiceDescription();

        // With no description, pid stays 0 and the method returns false.
        if (serviceDescription != null)
        {
          doc.LoadXml(serviceDescription);

          XmlNodeList streamlist = doc.SelectNodes("/ServiceInformation/Service/Streams/*");
          foreach (XmlNode stream in streamlist)
          {
            if (stream.SelectSingleNode("subtitling_descriptor") != null)
            {
              //add dvb subtitles
              int foundPID = Int32.Parse(stream.SelectSingleNode("PID").InnerText);
              XmlNode desc = stream.SelectSingleNode("subtitling_descriptor");

              foreach (XmlNode n in desc.ChildNodes)
              {
                if (n.Name == "page")
                {
                  //it's a subtitle

                  if (pid == 0 || n.Attributes["lang"].InnerText == preferredLanguage) //preferred language found
                    pid = foundPID;
                }
              }
            }
          }
        }

        //still not found -> no subtitle for this program
        if (pid == 0)
          return false;
      }

      // Reached with either the chosen PID or a nonzero caller PID; a caller PID is not checked
      // against the description.
      Logger.Debug("EnableDVBSubtitles(" + pid + ")");
      return playbackNative.EnableDVBSubtitles(pid);
    }

    /// <summary>
    /// Grab the DVB Subtitle PESPacket, if available
    /// </summary>
    /// <returns>PES packet data. If no packet is available, length of the array is 0</returns>
    public byte[] GetDVBSubtitlePES()
    {
      return playbackNative.GetDVBSubtitlePES();
    }

    /// <summary>
    /// Probe for teletext demuxer
    /// </summary>
    /// <returns>true if teletext is available, false otherwise</returns>
    public bool HasTeletextAvailable()
    {
      return playbackNative.TeletextIsAvailable();
    }

    /// <summary>
    /// Capture and save a single frame to a bitmap file
    /// </summary>
    /// <param name="filename">filename of bitmap file</param>
    public void CaptureFrame(string filename)
    {
      playbackNative.CaptureFrame(filename);
    }

    /// <summary>
    /// Returns null when nothing is playing.
    /// </summary>
    public Bitmap CaptureFrame()
    {
      if (playbackNative == null)
        return null;
      else
        return playbackNative.CaptureFrame();
    }


    /// <summary>
    /// Get the teletext subtitle page number for the preferred subtitle language
    /// </summary>
    /// <returns>subtitle page number or 0 if no subtitle page available for the selected program</returns>
    public int GetTeletextSubtitlePage()
    {
      // 0 means both "none found" and "nothing chosen yet", so a page that parses to 0 is replaced
      // by the next subtitle page found.
      int foundSubtitlePage = 0;

      //determine preferred language
      string preferredLanguage = MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/Subtitles/PreferredSubtitleLanguage", "eng");

      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      string serviceDescription = playbackNative.GetServiceDescription();

      if (serviceDescription != null)
      {
        doc.LoadXml(serviceDescription);

        XmlNodeList streamlist = doc.SelectNodes("/ServiceInformation/Service/Streams/*");
        foreach (XmlNode stream in streamlist)
        {
          if (stream.SelectSingleNode("teletext_descriptor") != null)
          {
            //add teletext subtitles
            XmlNode desc = stream.SelectSingleNode("teletext_descriptor");

            foreach (XmlNode n in desc.ChildNodes)
            {
              if (n.Name == "page")
              {
                if (n.Attributes["teletext_type"].InnerText == "2" ||
                    n.Attributes["teletext_type"].InnerText == "5")
                {
                  //its a subtitle

                  if (foundSubtitlePage == 0 || n.Attributes["lang"].InnerText == preferredLanguage) //preferred language found
                    foundSubtitlePage = Int32.Parse(n.Attributes["teletext_page_number"].InnerText, NumberStyles.HexNumber);
                }
              }
            }
          }
        }
      }

      return foundSubtitlePage;
    }

    /// <summary>
    /// Gets the teletext page and subpage data
    /// </summary>
    /// <param name="page">page number. The "lower" part of the page property specifies the page number. Page number values range from 0x00 to 0xFF.</param>
    /// <param name="subPage">subpage number. The "lower" part of the subPage property specifies the subpage number of a multipage page. Subpage number values range from 0x0000 to 0x3F7F.</param>
    /// <param name="language">language code</param>
    /// <param name="lastMagPage">last page in this magazine range</param>
    /// <param name="maxSubPage">maximum subpage number for this page</param>
    /// <returns>packet data</returns>
    public byte[] GetTeletextPageData(int page, int subPage, out int language, out int lastMagPage, out int maxSubPage)
    {
      language = 0;
      lastMagPage = 0;
      maxSubPage = 0;

      return playbackNative.GetTeletextPageData(page, subPage, out language, out lastMagPage, out maxSubPage);
    }

    /// <summary>
    /// Get the selected audio stream index
    /// </summary>
    /// <returns>index of the audio stream (zero-based) or -1 if not supported</returns>
    public int GetAudioStream()
    {
      return playbackNative.GetAudioStream();
    }

    /// <summary>
    /// Get descriptions of the active audio streams
    /// </summary>
    /// <returns>An array containing the available audio streams</returns>
    public string[] GetAudioStreamDescriptions()
    {
      return playbackNative.GetAudioStreamDescriptions();
    }

    /// <summary>
    /// Switch audio streams
    /// </summary>
    /// <param name="index">index of the audio stream (zero-based)</param>
    public void SetAudioStream(int index)
    {
      playbackNative.SetAudioStream(index);
    }

    /// <summary>
    /// Get now epg info for current playback under RRT when Live TV
    /// </summary>
    /// <returns>EPGEvent only contains:programGuideProgramTitle and startTime</returns>
    public EPGEvent GetNow()
    {
      return playbackNative.GetNow();
    }

    /// <summary>
    /// Get next epg info for current playback under RRT when Live TV
    /// </summary>
    /// <returns>EPGEvent only contains:programGuideProgramTitle and startTime</returns>
    public EPGEvent GetNext()
    {
      return playbackNative.GetNext();
    }

    #endregion

    #region CC functions
    /// <summary>
    /// Has current board CC item
    /// </summary>
    /// <returns>true if current board supports closed caption</returns>
    public bool HasCCAvailable()
    {
      // Goes two directory levels above the executing module and looks in tvserver there. For
      // C:\A\B\x.dll this gives C:\A\tvserver.
      string path = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
      path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
      path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));

      path += "\\" + "tvserver";
      string usbFile = path + "\\" + "GenUSB.ini";
      IniReader usbReader = new IniReader(usbFile);

      string pciFile = path + "\\" + "GenPCI.ini";
      IniReader pciReader = new IniReader(pciFile);
      // Any board that supports ATSC returns true at once. Otherwise a board counts when its
      // FriendlyName is a section in either INI file and one of SOURCE_1 to SOURCE_4_TUNER_FORMAT
      // equals 1; a missing key reads as 0.
      foreach (Board brd in Board.GetAllBoards())
      {
        if (brd.SupportsATSC)
          return true;

        if (usbReader.GetSectionNames().Contains(brd.FriendlyName))
        {
          if (usbReader.ReadInteger(brd.FriendlyName, "SOURCE_1_TUNER_FORMAT", 0) == 1)
            return true;
          if (usbReader.ReadInteger(brd.FriendlyName, "SOURCE_2_TUNER_FORMAT", 0) == 1)
            return true;
          if (usbReader.ReadInteger(brd.FriendlyName, "SOURCE_3_TUNER_FORMAT", 0) == 1)
            return true;
          if (usbReader.ReadInteger(brd.FriendlyName, "SOURCE_4_TUNER_FORMAT", 0) == 1)
            return true;
        }
        if (pciReader.GetSectionNames().Contains(brd.FriendlyName))
        {
          if (pciReader.ReadInteger(brd.FriendlyName, "SOURCE_1_TUNER_FORMAT", 0) == 1)
            return true;
          if (pciReader.ReadInteger(brd.FriendlyName, "SOURCE_2_TUNER_FORMAT", 0) == 1)
            return true;
          if (pciReader.ReadInteger(brd.FriendlyName, "SOURCE_3_TUNER_FORMAT", 0) == 1)
            return true;
          if (pciReader.ReadInteger(brd.FriendlyName, "SOURCE_4_TUNER_FORMAT", 0) == 1)
            return true;
        }
      }
      // Also the result when there are no boards at all.
      return false;
    }

    /// <summary>
    /// Update CC bitmap
    /// </summary>
    /// <param name="bitmap">bitmap that receives the CC frame</param>
    /// <returns>true if got new CC frame and update success</returns>
    public bool UpdateBitmap(Bitmap bitmap)
    {
      // The caller's bitmap is filled in place; this class neither keeps it nor disposes it.
      return playbackNative.GetCCBitmap(bitmap);
    }
    #endregion

    #region VolumeControls

    /// <summary>
    /// Sets the volume of the audio playback
    /// </summary>
    /// <param name="percent">Volume level in percent (1-100)</param>
    public void SetVolume(int percent)
    {
      playbackNative.SetVolume(percent);
    }

    /// <summary>
    /// Gets the current volume of the audio playback
    /// </summary>
    /// <returns>volume level in percent (1-100)</returns>
    public int GetVolume()
    {
      return playbackNative.GetVolume();
    }

    /// <summary>
    /// Sets the volume balance of the audio playback
    /// </summary>
    /// <param name="lBalance">Balance level (-96 to 96)</param>
    public void SetBalance(int lBalance)
    {
      if (playbackNative != null)
        playbackNative.SetBalance(lBalance);
    }

    /// <summary>
    /// Mutes/unmutes the audio
    /// </summary>
    /// <param name="mute">true to mute</param>
    public void SetMute(bool mute)
    {
      playbackNative.SetMute(mute);
    }

    /// <summary>
    /// Is the volume muted?
    /// </summary>
    /// <returns>true if the volume is muted</returns>
    public bool IsMuted()
    {
      return playbackNative.IsMuted();
    }

    #endregion
  }
}
