using System;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// DLNA activation page, shown while the channel cache does not exist yet.
  /// </summary>
  public partial class DLNAActivatePage : WizardPage
  {
    public DLNAActivatePage(Board board, bool enableEncrypted, string providerID) : base(board)
    {
      throw new NotImplementedException("S11 DLNA activation page");
    }
  }
}
