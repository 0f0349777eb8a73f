/*
 * Keeps a 640×480 ARGB bitmap that an ICCSubtitleData source draws into, and remembers when it
 * last changed. Each GetImage call asks the source to update the bitmap and stamps the time when
 * it reports new content. If nothing new arrives within 2.9 seconds of the last change, the bitmap
 * is wiped back to the transparent colour. CalcHash exposes that timestamp so callers can tell
 * whether the image changed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;


namespace MivoLin.MultiMedia.OSDServices
{
    public class CCSubtitleRenderer
    {
        private Bitmap image;
        ICCSubtitleData subtitleDataSource = null;
        byte[] imageData;
        Color transparentColor;
        DateTime updated = DateTime.MinValue;

        public CCSubtitleRenderer(ICCSubtitleData subtitleData, Color transparentColor)
        {
            this.transparentColor = transparentColor;
            subtitleDataSource = subtitleData;
            this.image = new Bitmap(640, 480, PixelFormat.Format32bppArgb);
            Clear();
            
        }


        public void Clear()
        {
            Graphics gfx = Graphics.FromImage(image);
            gfx.Clear(transparentColor);
            gfx.Dispose();
            
        }


        /// <summary>
        /// The tick count changes only when the source draws new content or the stale image is
        /// cleared, which resets it to DateTime.MinValue ticks.
        /// </summary>
        public string CalcHash()
        {
            return Convert.ToString(updated.Ticks);
        }
        public Image GetImage()
        {
            if (subtitleDataSource.UpdateBitmap(image) == true)
            {
                updated = DateTime.Now;
            }
            else
            {
                // Example: the last update was at 10:00:00.000 and a call at 10:00:03.000 gets no
                // new data. 10:00:02.900 is earlier than now, so the bitmap is cleared. Resetting
                // updated to MinValue stops further clears until the next update.
                if ((updated != DateTime.MinValue) && (updated.AddMilliseconds(2900)<DateTime.Now))
                {
                    Clear();
                    updated = DateTime.MinValue;
                }
            }
            return image;
        }


    }
}
