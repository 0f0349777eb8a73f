using System;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// Analog tuner page for entering the channels by hand instead of scanning.
  /// </summary>
  public partial class AnalogTunerManualSetup : WizardPage
  {
    public AnalogTunerManualSetup(Board board, int countryCode, int broadcastSource, int tunerFormat, bool p5) : base(board)
    {
      throw new NotImplementedException("S8 analog manual setup page");
    }
  }
}
