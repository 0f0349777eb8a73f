using System;
using System.Collections.Generic;
using MivoLin.Core;
using MivoLin.MultiMedia.DeviceScanning;
using System.Xml;
using System.Runtime.InteropServices;
using System.IO;
using NativeMMS;

using System.Windows.Forms;

namespace WinTVPublic.Scanner
{
	/// <summary>
	/// This class is the implementation of IChannelScanDVBS For the Public WinTV Interface.
	/// </summary>
	public class ChannelScanDVBS : ChannelScan, IChannelScanDVBS
	{

    #region Private Member Variables
		private XmlDocument satelliteDoc;
    private List<IntPtr> satelliteNames_C;

    private List<string> satelliteNames = new List<string>();
    /// <summary>
    /// Always four LNB slots, indexes 0 to 3, each created in the constructor so Configure_LNB
    /// never meets a null slot.
    /// </summary>
    private BoardSourceDVBS.LNB[] lnbs = new BoardSourceDVBS.LNB[4];

    #endregion

    #region Constructor
    /// <summary>
		/// Initializes a new instance of the <see cref="ChannelScanDVBS"/> class.
		/// </summary>
		/// <param name="board">The board.</param>
		public ChannelScanDVBS(Board board): base(board)
    {
      scanner = new ScanDVBS(board, null);
      lnbs[0] = new BoardSourceDVBS.LNB();
      lnbs[1] = new BoardSourceDVBS.LNB();
      lnbs[2] = new BoardSourceDVBS.LNB();
      lnbs[3] = new BoardSourceDVBS.LNB();

      CreateSatelliteNamesList();
    }
    #endregion

		#region Private Methods
		/// <summary>
		/// Creates the satellite names list.
		/// </summary>
		void CreateSatelliteNamesList()
		{
      satelliteDoc = new XmlDocument();

      // satellites.xml in the data directory wins; otherwise satellites.dat is converted to XML.
      string path = SystemSettings.GetInstance().GetDataDirectory() + "satellites.xml";
			if (File.Exists(path))
			{
				satelliteDoc.Load(path);
			}
			else
			{
        string xml = UtilityHelper.LoadSatelliteDat(SystemSettings.GetInstance().GetDataDirectory() + "satellites.dat");
        satelliteDoc.LoadXml(xml);
			}
      XmlNodeList nodes = satelliteDoc.SelectNodes("/satellites/sat");
      foreach (XmlNode node in nodes)
      {
        // Entries without a name attribute are skipped.
        if (node.Attributes.GetNamedItem("name") != null)
        {
          string satelliteName = node.Attributes.GetNamedItem("name").InnerText;
          satelliteNames.Add(satelliteName);
        }
      }
    }
		#endregion

		#region IChannelScanDVBS Members

    /// <summary>
    /// Gets the satellite names.
    /// </summary>
    /// <returns>List of SatelliteNames</returns>
    public List<string> GetSatelliteNames()
    {
      // Returns the live list, so caller changes alter this scanner's names.
      return satelliteNames;
    }

    /// <summary>
    /// Configure the LNB for the Board.
    /// </summary>
    /// <param name="iIndex">lnb index (0-3) to use.</param>
    /// <param name="satelliteName">satellite name</param>
    /// <param name="iLowOsc">Low OSC Value.</param>
    /// <param name="iSwitch">The switch.</param>
    /// <param name="iHighOsc">High OSC Value.</param>
    /// <param name="iEnabled">if set to 1 [enables the LNB] Other values disables.</param>
    /// <returns>0 - success; 1 - invalid index</returns>
    public int Configure_LNB(int iIndex, string satelliteName, int iLowOsc, int iSwitch, int iHighOsc, int iEnabled)
    {
      if (iIndex < 0 || iIndex >= lnbs.Length)
        return 1;

      lnbs[iIndex].SatelliteName = satelliteName;
      lnbs[iIndex].LowOsc = iLowOsc;
      lnbs[iIndex].LnbSwitch = iSwitch;
      lnbs[iIndex].HighOsc = iHighOsc;
      // Any non-zero value enables the LNB, not just 1.
      lnbs[iIndex].Enabled = (iEnabled == 0) ? false : true;
      // The friendly name is one-based: index 0 becomes LNB_1.
      lnbs[iIndex].FriendlyName = "LNB_" + (iIndex + 1).ToString();
      return 0;
    }

    /// <summary>
    /// Configure the LNBs for a specific Diseqc type.
    /// </summary>
    /// <param name="dt">The Diseqc Type.</param>
    /// <returns></returns>
    public int Configure_LNBs(BoardSourceDVBS.DiseqcType dt)
    {
      switch (dt)
      {
        // None keeps only LNB 1 and SimpleA keeps the first two; other types keep all four enabled
        // flags as configured.
        case BoardSourceDVBS.DiseqcType.None:
          lnbs[1].Enabled = false;
          lnbs[2].Enabled = false;
          lnbs[3].Enabled = false;
          break;
        case BoardSourceDVBS.DiseqcType.SimpleA:
          lnbs[2].Enabled = false;
          lnbs[3].Enabled = false;
          break;
      }

      // Only the first DVB-S source on the board is updated, and it is saved immediately.
      foreach (BoardSource source in board.Sources)
      {
        if (source is BoardSourceDVBS)
        {

          List<BoardSourceDVBS.LNB> sourceLNBs = ((BoardSourceDVBS)source).LNBs;
          for (int iIndex = 0; iIndex < lnbs.Length; iIndex++)
          {
            // Adds slots the source lacks and overwrites existing ones, leaving the source with at
            // least four LNBs in the same order.
            if (sourceLNBs.Count < (iIndex + 1))
            {
              sourceLNBs.Add(lnbs[iIndex]);
            }
            else
              sourceLNBs[iIndex] = lnbs[iIndex];
          }
          ((BoardSourceDVBS) source).SaveLNBs();
          break;
        }
      }
      return 0;
    }

    /// <summary>
    /// Gets the IChannelScan generic interface.
    /// </summary>
    /// <returns></returns>
    public IChannelScan GetGenericInterface()
    {
      return this;
    }
    #region IChannelScanDVBS exported
    /// <summary>
    /// Gets the satellite names.
    /// </summary>
    /// <returns>an array of IntPtr used in Unmanaged Code</returns>
    public IntPtr[] GetSatelliteNames_C()
    {
      // Each call allocates fresh BSTRs the caller must free; the list only holds the pointers
      // from the last call.
      satelliteNames_C = new List<IntPtr>();
      foreach (string name in satelliteNames)
        satelliteNames_C.Add(Marshal.StringToBSTR(name));
      return satelliteNames_C.ToArray();
    }

    /// <summary>
    /// Configure the LNB Unmanaged version.
    /// </summary>
    /// <param name="iIndex">lnb index (0-3) to use.</param>
    /// <param name="bstrSatelliteName">the satellite name as IntPtr pointer to unicode buffer.</param>
    /// <param name="iLowOsc">Low OSC Value.</param>
    /// <param name="iSwitch">The switch.</param>
    /// <param name="iHighOsc">High OSC Value.</param>
    /// <param name="iEnabled">if set to 1 [enables the LNB] Other values disables.</param>
    /// <returns>0 - success; 1 - invalid index; 2 - no satellite name</returns>
    public int Configure_LNB_C(int iIndex, IntPtr bstrSatelliteName, int iLowOsc, int iSwitch, int iHighOsc, int iEnabled)
    {
      // Same 0 to 3 range as the lnbs array, checked before the pointer is read.
      if (iIndex < 0 || iIndex > 3)
        return 1;
      if (bstrSatelliteName == IntPtr.Zero)
        return 2;
      string name = Marshal.PtrToStringBSTR(bstrSatelliteName);
      return Configure_LNB(iIndex, name, iLowOsc, iSwitch, iHighOsc, iEnabled);
    }

    /// <summary>
    /// Configure the LNBs for a specific Diseqc type - unmanaged version.
    /// </summary>
    /// <param name="idt">The idt.</param>
    /// <returns></returns>
    public int Configure_LNBs_C(int idt)
    {
      BoardSourceDVBS.DiseqcType dt = BoardSourceDVBS.DiseqcType.None;
      // Any unrecognised value falls back to None.
      if (idt == (int)BoardSourceDVBS.DiseqcType.SimpleA)
        dt = BoardSourceDVBS.DiseqcType.SimpleA;
      else if (idt == (int)BoardSourceDVBS.DiseqcType.SimpleB)
        dt = BoardSourceDVBS.DiseqcType.SimpleB;
      return Configure_LNBs(dt);
    }
    #endregion
    #endregion
	}
}
