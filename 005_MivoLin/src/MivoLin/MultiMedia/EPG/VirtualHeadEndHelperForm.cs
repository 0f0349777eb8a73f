using System;
using System.Collections.Generic;
using System.Windows.Forms;

using MivoLin.Core;

namespace MivoLin.MultiMedia.EPG
{
  /// <summary>
  /// Hidden form that fetches the listings of the virtual head-end's channels through the board.
  /// </summary>
  public class VirtualHeadEndHelperForm : Form
  {
    private Board board;

    public VirtualHeadEndHelperForm(Board board)
    {
      this.board = board;
    }

    public List<EPGEvent> GetListingsForStations(Channel channel, out string errorString)
    {
      throw new NotImplementedException("E6 virtual head-end listings");
    }
  }
}
