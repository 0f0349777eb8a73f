/*
 * Looks up EPG lineups by zipcode and also hands back a reason string.
 */
using System.Collections.Generic;

namespace MivoLin.MultiMedia.EPG
{
  public interface IEPGProvider
  {
    List<EPGLineup> GetLineupsForZipcode(string zipcode, out string reason);
  }
}
