/*
 * Plays one file in a window through a VideoController from the service factory, and draws
 * subtitles over the video as an OSD image from a background thread. StartPlayback must succeed
 * before the other calls act; until then, and after Stop, they do nothing or return fallback
 * values. SetOSD, HideOSD, Stop and the subtitle thread all lock on the controller, and the
 * showingOSD flag lets a caller's OSD take the screen from subtitles. SelectSubtitle or
 * ShowClosedCaptions picks a renderer and starts the thread; HideClosedCaptions and Stop end it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using MivoLin.Core;
using MivoLin.MultiMedia;
using NativeMMS;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Security;

namespace WinTVPublic
{
  public class PlaybackServices : ICommonServices, IPlaybackServices
  {
    IntPtr windowHandle;
    /// <summary>
    /// Null before StartPlayback succeeds and after Stop; every method checks it before use, and it
    /// is also the lock object shared with the subtitle thread.
    /// </summary>
    VideoController controller = null;
    /// <summary>
    /// Read by the subtitle thread on every pass, so replacing it changes what a running thread
    /// draws; it is not cleared when the thread stops.
    /// </summary>
    Internal.SubtitleRenderer subtitleRenderer = null;
    /// <summary>
    /// True while a caller's OSD is shown; while it is set the subtitle thread draws nothing.
    /// </summary>
    bool showingOSD = false;
    /// <summary>
    /// Null when no subtitle thread runs; HideClosedCaptions uses it to abort and join the thread.
    /// </summary>
    Thread subtitleThread;

    public PlaybackServices(IntPtr windowHandle)
    {
      this.windowHandle = windowHandle;
    }


		#region ICommonServices Members

    public bool StartPlayback(string filename)
    {
      // The factory gives no controller for a missing file.
      controller = ServiceFactory.GetInstance(this.windowHandle).PlayFile(this.windowHandle, filename);
      return controller != null;
    }

    /// <summary>
    /// Builds the XML by string concatenation in two groups, the controller's metadata table and
    /// the audio stream descriptions; without a controller it returns null rather than an empty
    /// document.
    /// </summary>
    public string GetMetaData()
    {
      if (controller != null)
      {
        string data = "<MetaData>\n";
        data += "  <Playback>\n";
        Hashtable metadata = controller.GetMetadata();
        foreach (string key in metadata.Keys)
        {
          // Metadata keys become element names, encoded where they are not legal names (a space
          // becomes _x0020_); values are escaped.
          string name = XmlConvert.EncodeLocalName(key);
          // Example: a value a&b is written as a&amp;b.
          data += "    <" + name + ">" + SecurityElement.Escape(Convert.ToString(metadata[key])) + "</" + name + ">\n";
        }
        data += "  </Playback>\n";
        data += "  <AudioStreams>\n";
        // Each audio stream is written under its index, encoded as a name (0 becomes _x0030_).
        int i = 0;
        foreach (string name in controller.GetAudioStreamDescriptions())
        {
          string index = XmlConvert.EncodeLocalName(i++.ToString());
          data += "    <" + index + ">" + SecurityElement.Escape(name) + "</" + index + ">\n";
        }
        data += "  </AudioStreams>\n";
        data += "</MetaData>\n";
        return data;
      }
      return null;
    }

    public void Pause()
    {
      if (controller != null)
        controller.Pause();
    }


    public void Play()
    {
      if (controller != null)
        controller.Play();
    }

    public void Stop()
    {
      if (controller != null)
      {
        // The subtitle thread ends with the playback it draws into.
        this.HideClosedCaptions();
        // Locks on the controller so no caller's OSD is drawn into it while it stops; the
        // field is then nulled so later calls become no-ops.
        lock (controller)
        {
          this.controller.Stop();
          this.controller = null;
        }
      }
    }

    public void CaptureScreenshot(string filename)
    {
      if (controller != null)
        controller.CaptureFrame(filename);
    }

    public Bitmap CaptureScreenshot()
    {
      if (controller != null)
        return controller.CaptureFrame();
      return null;
    }

    /// <summary>
    /// Always reports true; no periodic work is done here.
    /// </summary>
    public bool Tick()
    {
      return true;
    }

    /// <summary>
    /// The lock keeps this from interleaving with the subtitle thread's own SetOSD, and the flag
    /// then stops that thread from overwriting the caller's image.
    /// </summary>
    public void SetOSD(Bitmap osd)
    {
      if (controller != null)
      {
        lock (controller)
        {
          this.controller.SetOSD(osd);
          showingOSD = true;
        }
      }
    }

    /// <summary>
    /// Clearing the flag lets the subtitle thread resume drawing on its next pass;
    /// HideClosedCaptions also calls this to remove the last subtitle.
    /// </summary>
    public void HideOSD()
    {
      if (controller != null)
      {
        lock (controller)
        {
          this.controller.HideOSD();
          showingOSD = false;
        }
      }
    }

    /// <summary>
    /// With no controller this gives Color.Transparent; subtitle renderers take their clear color
    /// from the controller itself.
    /// </summary>
    public Color GetOSDTransparentColor()
    {
      if (controller != null)
        return controller.GetClearColor();
      return Color.Transparent;
    }

    public void WindowResized()
    {
      if (controller != null)
        controller.UpdateVideoWindowPosition();
    }

    public void SetVolume(int percent)
    {
      if (controller != null)
        controller.SetVolume(percent);
    }

    public void SetBalance(int lBalance)
    {
      if (controller != null)
        controller.SetBalance(lBalance);
    }

    public void SetMute(bool mute)
    {
      if (controller != null)
        controller.SetMute(mute);
    }

    public bool IsMuted()
    {
      if (controller != null)
        return controller.IsMuted();
      return false;
    }

		#endregion

    /// <summary>
    /// Runs until aborted: every 300 ms, unless a caller's OSD is up, it pushes the renderer's
    /// current image to the controller as the OSD.
    /// </summary>
    void WorkerThread()
    {
      while (true)
      {
        Thread.Sleep(300);
        if (showingOSD == false)
        {
          // The field is read once, so the null check, the lock and the call all use the same
          // controller even if Stop nulls the field meanwhile.
          VideoController current = controller;
          if (current == null)
            continue;
          lock (current)
          {
            // The image is pushed on every pass whether or not it changed; for closed captions it
            // is the bitmap that goes blank 2.9 s after the last change.
            current.SetOSD((Bitmap)subtitleRenderer.GetImage());
          }
        }
      }
    }

		#region IPlaybackServices Members

    /// <summary>
    /// Entry 0 is always a None descriptor, so the list has at least one item even without a
    /// controller; each controller stream follows, named by its /Subtitle/Description text.
    /// </summary>
    public List<SubtitleDescriptor> GetSubtitleStreams()
    {
      List<SubtitleDescriptor> list = new List<SubtitleDescriptor>();
      string xml = "";
      xml += "<Subtitle>\n";
      xml += "  <Description>None</Description>\n";
      xml += "  <Type>None</Type>\n";
      xml += "</Subtitle>\n";
      list.Add(new SubtitleDescriptor("None", xml));
      if (controller != null)
      {
        string[] listSubtitles = controller.GetSubtitleStreams().ToArray();
        foreach (string subtitle in listSubtitles)
        {
          XmlDocument doc = new XmlDocument();
          doc.LoadXml(subtitle);
          string description = doc.SelectSingleNode("/Subtitle/Description").InnerText; ;
          list.Add(new SubtitleDescriptor(description, subtitle));
        }
      }
      return list;
    }

    public int GetSubtitleStreamCount()
    {
      // Rebuilds the whole list on each call, so the count is one more than the controller's
      // streams.
      return GetSubtitleStreams().Count;
    }

    public SubtitleDescriptor GetSubtitleStream(int index)
    {
      List<SubtitleDescriptor> list = GetSubtitleStreams();
      // Only an index past the end gives null.
      if (index < list.Count)
        return list[index];
      return null;
    }

    /// <summary>
    /// A running subtitle thread is stopped before the renderer is replaced; the descriptor's Type
    /// element then picks the renderer, and a new thread starts only when one was made. Selecting
    /// the None entry from GetSubtitleStreams therefore just turns subtitles off.
    /// </summary>
    public void SelectSubtitle(SubtitleDescriptor subtitleDescriptor)
    {
      if (controller != null)
      {
        if (subtitleRenderer != null)
          this.HideClosedCaptions();
        subtitleRenderer = null;
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(subtitleDescriptor.Xml);
        string type = doc.SelectSingleNode("/Subtitle/Type").InnerText;
        if (type == "DVBSubtitle")
        {
          // DVB subtitles need a PID element holding an integer; Int32.Parse throws on anything
          // else.
          int pid = Int32.Parse(doc.SelectSingleNode("/Subtitle/PID").InnerText);
          subtitleRenderer = new Internal.DVBSubtitleRenderer(this.controller, pid, controller.GetClearColor());
        }
        else if (type == "ClosedCaptions" || type == "ClosedCaption")
        {
          // Both spellings of the closed-caption type select the same renderer.
          subtitleRenderer = new Internal.CCSubtitleRenderer(this.controller, controller.GetClearColor());
        }
        // For "None" or an unknown type no renderer and no thread is started.
        if (subtitleRenderer != null)
        {
          subtitleThread = new Thread(new ThreadStart(this.WorkerThread));
          subtitleThread.Name = "Subtitle Thread";
          subtitleThread.IsBackground = true;
          subtitleThread.Priority = ThreadPriority.Normal;
          subtitleThread.Start();
        }
      }
    }

    /// <summary>
    /// Always installs a fresh closed-caption renderer; a thread already running keeps going and
    /// draws from the new renderer on its next pass, so at most one thread is started here.
    /// </summary>
    public void ShowClosedCaptions()
    {
      if (controller != null)
      {
        subtitleRenderer = new Internal.CCSubtitleRenderer(this.controller, controller.GetClearColor());
        if (subtitleThread == null)
        {
          subtitleThread = new Thread(new ThreadStart(this.WorkerThread));
          subtitleThread.Name = "Subtitle Thread";
          subtitleThread.IsBackground = true;
          subtitleThread.Priority = ThreadPriority.Normal;
          subtitleThread.Start();
        }
      }
    }


    /// <summary>
    /// Acts only while a thread exists; Join after Abort waits until the loop has ended before the
    /// field is cleared. The renderer itself is kept.
    /// </summary>
    public void HideClosedCaptions()
    {
      if (controller != null && subtitleThread != null)
      {
        subtitleThread.Abort();
        subtitleThread.Join();
        subtitleThread = null;
        // The last subtitle drawn leaves the screen, unless a caller's OSD is up.
        if (!showingOSD)
          this.HideOSD();
      }
    }

    public double GetDuration()
    {
      if (controller != null)
      {
        return controller.GetDuration();
      }
      // With no playback the duration is 1.0 and the position 0, so position divided by duration
      // gives 0 rather than a division by zero.
      return 1.0;
    }

    public double GetPosition()
    {
      if (controller != null)
      {
        return controller.GetPosition();
      }
      return 0;
    }

    public void SetPosition(double position)
    {
      if (controller != null)
        controller.SetPosition(position);
    }

    /// <summary>
    /// Each stream's XML records only its zero-based index; for the second stream it holds
    /// &lt;Stream&gt;1&lt;/Stream&gt;, which SelectAudio parses back into the index passed to
    /// SetAudioStream.
    /// </summary>
    public List<AudioDescriptor> GetAudioStreams()
    {
      List<AudioDescriptor> list = new List<AudioDescriptor>();
      if (controller != null)
      {
        int index = 0;
        foreach (string name in controller.GetAudioStreamDescriptions())
        {
          string xml = "";
          xml += "<Audio>\n";
          xml += "  <Stream>" + index + "</Stream>";
          xml += "</Audio>\n";
          list.Add(new AudioDescriptor(name, xml));
          index++;
        }
      }
      return list;
    }

    public int GetAudioStreamCount()
    {
      return GetAudioStreams().Count;
    }

    public AudioDescriptor GetAudioStream(int index)
    {
      List<AudioDescriptor> list = GetAudioStreams();
      if (index < list.Count)
        return list[index];
      return null;
    }

    public void SelectAudio(AudioDescriptor audioDescriptor)
    {
      if (controller != null)
      {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(audioDescriptor.Xml);
        // The descriptor's XML must have the /Audio/Stream layout that GetAudioStreams writes.
        controller.SetAudioStream(Int32.Parse(doc.SelectSingleNode("/Audio/Stream").InnerText));
      }
    }

    public void SetAspectRatioMode(AspectRatioMode aspectRatioMode)
    {
      if (controller != null)
      {
        // Only Auto and Fill are mapped; any other value sends nothing to the controller.
        switch (aspectRatioMode)
        {
          case AspectRatioMode.Auto:
            controller.SetAspectRatio("Auto");
            break;
          case AspectRatioMode.Fill:
            controller.SetAspectRatio("Fill");
            break;
        }
      }
    }

    public AspectRatioMode GetAspectRatioMode()
    {
      // Auto is the result with no controller and for any name other than Fill.
      AspectRatioMode mode = AspectRatioMode.Auto;
      if (controller != null)
      {
        string s = controller.GetAspectRatioName();
        switch (s)
        {
          case "Auto":
            mode = AspectRatioMode.Auto;
            break;
          case "Fill":
            mode = AspectRatioMode.Fill;
            break;
        }
      }
      return mode;
    }
    #endregion
  }
}
