/*
 * Reads and sets volume as a percent, and turns mute on or off.
 */
namespace MivoLin.MultiMedia
{
  public interface IVolumeControl
  {
    void SetVolume(int percent);
    int GetVolume();
    void SetMute(bool mute);
    bool IsMuted();
  }
}
