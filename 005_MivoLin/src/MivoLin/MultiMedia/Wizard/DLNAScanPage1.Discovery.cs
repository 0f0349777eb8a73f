using System;

namespace MivoLin.MultiMedia.Wizard
{
  public partial class DLNAScanPage1
  {
    /// <summary>
    /// Follows the media server discovery: reads the channels of each server found and shows the
    /// search's progress.
    /// </summary>
    private void dsServices_StatusNotifyAction(object sender, ManagedUPnP.AutoEventedDiscoveryServices<ManagedUPnP.Service>.StatusNotifyActionEventArgs a)
    {
      throw new NotImplementedException("S11 DLNA scan: discovery status");
    }
  }
}
