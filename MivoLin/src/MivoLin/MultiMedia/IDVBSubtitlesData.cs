/*
 * Selects a DVB subtitle PID and returns subtitle PES data as bytes.
 */
namespace MivoLin.MultiMedia
{
  public interface IDVBSubtitlesData
  {
    bool EnableDVBSubtitles(int pid);
    byte[] GetDVBSubtitlePES();
  }
}
