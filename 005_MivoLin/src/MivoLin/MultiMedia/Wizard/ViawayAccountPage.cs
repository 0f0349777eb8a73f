using System;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// Viaway account page, shown before the given next page.
  /// </summary>
  public partial class ViawayAccountPage : WizardPage
  {
    public ViawayAccountPage(Board board, WizardPage nextPage) : base(board)
    {
      throw new NotImplementedException("E6 Viaway account page");
    }
  }
}
