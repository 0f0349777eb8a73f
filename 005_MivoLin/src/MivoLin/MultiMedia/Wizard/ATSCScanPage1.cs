using System;
using MivoLin.Core;

namespace MivoLin.MultiMedia.Wizard
{
  /// <summary>
  /// First ATSC scan page: the channel range or RF list to scan, then ATSCScanPage2.
  /// </summary>
  public partial class ATSCScanPage1 : WizardPage
  {
    public ATSCScanPage1(Board board) : base(board)
    {
      throw new NotImplementedException("S5 ATSC scan page");
    }
  }
}
