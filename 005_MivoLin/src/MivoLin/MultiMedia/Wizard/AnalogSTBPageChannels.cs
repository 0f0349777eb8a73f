using System;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// Set-top box page listing the provider's lineup channels to save.
  /// </summary>
  public partial class AnalogSTBPageChannels : WizardPage
  {
    public AnalogSTBPageChannels(Board board, string providerID, int countryCode, int source, int fixedChannel, bool useBlaster, bool hdpvrMode, int audioSource, int inputInstance) : base(board)
    {
      throw new NotImplementedException("S13 set-top box lineup page");
    }
  }
}
