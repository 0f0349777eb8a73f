/*
 * Lets a source draw CC subtitles into a caller's Bitmap, returning a bool.
 */
using System.Drawing;

namespace MivoLin.MultiMedia
{
  public interface ICCSubtitleData
  {
    bool UpdateBitmap(Bitmap bitmap);
  }
}
