/*
 * Looks up metadata for an entity and downloads artwork from a URL to a file, each returning bool.
 */
namespace MivoLin.MultiMedia.MetaData
{
  public interface IMetadataPlugin
  {
    bool LookupMetadata(MetadataEntity entity);
    bool DownloadArtwork(string sourceURL, string filename);
  }
}
