/*
 * Renders closed captions into a fixed 640x480 ARGB bitmap that its data source redraws, and
 * blanks it once the captions stop changing. GetImage is the polling point: each call refreshes
 * the bitmap and tracks when it last changed, which CalcHash returns as a tick count ("0" when
 * nothing is shown).
 */
using System;
using System.Drawing;

namespace WinTVPublic.Internal
{
  public class CCSubtitleRenderer : SubtitleRenderer
  {
    MivoLin.MultiMedia.ICCSubtitleData subtitleDataSource;

    Bitmap image;
    Color transparentColor;
    DateTime updated = DateTime.MinValue;

    public CCSubtitleRenderer(MivoLin.MultiMedia.ICCSubtitleData subtitleData, Color transparentColor)
    {
      this.transparentColor = transparentColor;
      this.subtitleDataSource = subtitleData; ;
      image = new Bitmap(640, 480, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      this.Clear();
    }

    public void Clear()
    {
      Graphics graph = Graphics.FromImage(image);
      graph.Clear(transparentColor);
      graph.Dispose();
    }

    public string CalcHash()
    {
      return System.Convert.ToString(updated.Ticks);
    }

    public override Image GetImage()
    {
      bool changed = subtitleDataSource.UpdateBitmap(image);
      if (changed)
      {
        updated = DateTime.Now;
      }
      else
      {
        // Example: a change at 10.0 s stays up through a call at 12.0 s; a call at 13.0 s finds
        // 2.9 s passed, clears the bitmap and resets the stamp, so later unchanged calls skip this
        // check until the next change.
        if (updated != DateTime.MinValue && updated.AddMilliseconds(2900) < DateTime.Now)
        {
          this.Clear();
          updated = DateTime.MinValue;
        }
      }
      return image;
    }
  }
}
