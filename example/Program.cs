using System;
using System.Collections.Generic;

using MivoLin.Core;
using MivoLin.MultiMedia;
using MivoLin.MultiMedia.Wizard;

namespace MivoLinExample
{
    /// <summary>
    /// The library's example: the host application's part. It starts the TV service and checks
    /// for new devices, so that the devices plugged in become boards, and opens the setup wizard
    /// of each new board.
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ServiceFactory.InitialiseMivoLin();
            ServiceFactory.GetInstance(IntPtr.Zero).CheckForNewDevices();

            List<Board> newBoards = Board.GetAllBoards().FindAll(x => x.Present && !x.WizardShown);
            for (int i = 0; i < newBoards.Count; i++)
            {
                Console.Out.WriteLine("New device: " + newBoards[i].FriendlyName + " (board " + newBoards[i].BoardID + ")");
            }
            // The setup wizard of each new board, one after the other.
            for (int i = 0; i < newBoards.Count; i++)
            {
                using (WizardForm wizard = new WizardForm(newBoards[i], i == newBoards.Count - 1))
                {
                    wizard.ShowDialog();
                }
            }

            ServiceFactory.ShutdownMivoLin();
        }
    }
}
