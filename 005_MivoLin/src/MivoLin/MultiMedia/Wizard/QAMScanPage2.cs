using System;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// QAM scan page: scans the chosen channel range with the chosen frequency plan and saves the ticked channels.
  /// </summary>
  public partial class QAMScanPage2 : WizardPage
  {
    public QAMScanPage2(Board board, int startChannel, int stopChannel, int frequencyTable) : base(board)
    {
      throw new NotImplementedException("S7 QAM scan page");
    }
  }
}
