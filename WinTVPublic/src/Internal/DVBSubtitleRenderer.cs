/*
 * Adapts the library's DVB subtitle renderer for one PID to the SubtitleRenderer base, forwarding
 * Clear, the hash and the image, and reporting a fixed 720x576 area.
 */
using System.Drawing;

namespace WinTVPublic.Internal
{
  /// <summary>
  /// Wraps the MivoLin DVB subtitle renderer for one subtitle PID and exposes it through the
  /// SubtitleRenderer base.
  /// </summary>
  public class DVBSubtitleRenderer : SubtitleRenderer
  {
    MivoLin.MultiMedia.OSDServices.DVBSubtitleRenderer dvbSubtitleRenderer;

    public DVBSubtitleRenderer(MivoLin.MultiMedia.IDVBSubtitlesData subtitleDataSource, int pid, Color transparentColor)
    {
      dvbSubtitleRenderer = new MivoLin.MultiMedia.OSDServices.DVBSubtitleRenderer(subtitleDataSource, pid, transparentColor);
    }
    public override void Dispose()
    {
    }

    public override void Clear()
    {
      dvbSubtitleRenderer.Clear();
    }

    /// <summary>
    /// The position argument is ignored; the result is the wrapped renderer's hash.
    /// </summary>
    public override string SetStreamPosition(double position)
    {
      return dvbSubtitleRenderer.CalcHash();
    }

    public override Image GetImage()
    {
      // The hash is computed before every image fetch, and its result is discarded.
      SetStreamPosition(0.0);
      return dvbSubtitleRenderer.GetImage();
    }

    public override Rectangle GetRect()
    {
      return new Rectangle(0, 0, 720, 576);
    }
  }
}
