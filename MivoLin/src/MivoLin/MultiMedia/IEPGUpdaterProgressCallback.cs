/*
 * Receives EPG update progress from the updater as two status strings.
 */
using System;

namespace MivoLin.MultiMedia
{
  public interface IEPGUpdaterProgressCallback
  {
    void EPGUpdateState(String status1, String status2);
  }
}
