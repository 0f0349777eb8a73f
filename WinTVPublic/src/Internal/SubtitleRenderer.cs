/*
 * Base for subtitle renderers whose defaults draw nothing: an empty hash, a 1x1 area, a null
 * image, and Clear and Dispose that do nothing.
 */
using System.Drawing;
namespace WinTVPublic.Internal
{
  /// <summary>
  /// Summary description for SubtitleRenderer.
  /// </summary>
  public class SubtitleRenderer
  {
    public virtual string SetStreamPosition(double position)
    {
      return "";
    }
    public virtual void Dispose()
    {
    }
    public virtual void Clear()
    {

    }
    public virtual Rectangle GetRect()
    {
      return new Rectangle(0, 0, 1, 1);
    }
    public virtual Image GetImage()
    {
      return null;
    }
  }
}
