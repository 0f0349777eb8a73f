using System.Drawing;

namespace WinTVPublic
{
  /// <summary>
  /// Playback of a file into a window: transport, screenshots, OSD and sound.
  /// </summary>
  public interface ICommonServices
  {
    bool StartPlayback(string filename);
    string GetMetaData();
    void Pause();
    void Play();
    void Stop();
    void CaptureScreenshot(string filename);
    Bitmap CaptureScreenshot();
    bool Tick();
    void SetOSD(Bitmap osd);
    void HideOSD();
    Color GetOSDTransparentColor();
    void WindowResized();
    void SetVolume(int percent);
    void SetBalance(int lBalance);
    void SetMute(bool mute);
    bool IsMuted();
  }
}
