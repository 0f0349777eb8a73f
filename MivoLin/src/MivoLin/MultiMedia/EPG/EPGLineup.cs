/*
 * Holds one guide-data provider's identifier, name, place and type, all set by the constructor;
 * ToString returns only the name, so list displays show that.
 */
namespace MivoLin.MultiMedia.EPG
{
  public class EPGLineup
  {
    public string providerID;
    public string providerName;
    public string providerPlace;
    public string providerType;

    public EPGLineup(string providerID, string providerName, string providerPlace, string providerType)
    {
      this.providerID = providerID;
      this.providerName = providerName;
      this.providerPlace = providerPlace;
      this.providerType = providerType;
    }

    public override string ToString()
    {
      return this.providerName;
    }
  }
}
