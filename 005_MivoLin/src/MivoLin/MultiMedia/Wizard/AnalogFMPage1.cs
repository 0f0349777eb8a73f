using System;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// FM radio setup page: scans the FM band and saves the ticked stations.
  /// </summary>
  public partial class AnalogFMPage1 : WizardPage
  {
    public AnalogFMPage1(Board board) : base(board)
    {
      throw new NotImplementedException("S9 FM scan page");
    }
  }
}
