/*
 * Fetches teletext page bytes by page and subpage, also returning language and limits.
 */
namespace MivoLin.MultiMedia
{
  public interface ITeletextData
  {
    byte[] GetTeletextPageData(int page, int subPage, out int language, out int lastMagPage, out int maxSubPage);
  }
}
