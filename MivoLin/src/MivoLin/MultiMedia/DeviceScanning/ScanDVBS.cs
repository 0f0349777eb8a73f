/*
 * Runs a DVB-S channel scan by stepping through the transponders listed in a satellite XML
 * document for each LNB's satellite in turn. Each transponder is tuned through a native helper,
 * and the service descriptions it returns become Channel objects. Start picks the first enabled
 * LNB, loads its transponder nodes, creates a fake service and begins tuning. A caller then polls
 * CheckForChannels, which parses any service XML, filters and deduplicates services, and moves to
 * the next transponder or LNB once channels arrive or the wait runs out. The current transponder's
 * tuning values live in fields read by the Get overrides and by new channels. Stop ends native
 * tuning, removes the fake services and logs a per-transponder summary.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using NativeMMS;

using System.Windows.Forms;
using System.Xml;
using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
    /// <summary>
    /// Uses the scanning flag, status1 text, translated strings and fake-service methods inherited
    /// from ScanBase, and supplies the DVB-S tuning parameters back to it through the Get
    /// overrides.
    /// </summary>
    public class ScanDVBS : ScanBase
    {
        /// <summary>
        /// Index into lnbs of the LNB being scanned; the Get overrides and every new channel read
        /// lnbs[lnbIndex], so it must stay inside the list while tuning.
        /// </summary>
        private int lnbIndex;
        /// <summary>
        /// Parsed satellite list whose /satellites/sat elements, matched by their name attribute,
        /// hold the transponder elements that are scanned.
        /// </summary>
        private XmlDocument satelliteDoc;
        /// <summary>
        /// Transponder elements of the current LNB's satellite, reloaded whenever lnbIndex moves
        /// on.
        /// </summary>
        private XmlNodeList transponderNodes;
        /// <summary>
        /// Position in transponderNodes of the transponder currently tuned.
        /// </summary>
        private int transponderIndex;
        /// <summary>
        /// Native tuning object, assigned only in Start; StartTransponderScan,
        /// BackgroundTuningThread, CheckForChannels and Stop all use that instance.
        /// </summary>
        private NativeMMS.TVServer nativeHelper = null;
        /// <summary>
        /// Tuning values of the current transponder, filled from its XML attributes by Start and
        /// CheckForChannels and copied onto each channel found; symbolRate holds the XML value
        /// divided by 1000.
        /// </summary>
        private int frequency = 0;
        private int symbolRate = 0;
        private int polarization = 0;
        private int fec = 0;
        private int pilot = 0;
        private int modulation = 0;
        private int rolloff = 0;
        /// <summary>
        /// Fake service handed to the native tuner for the current transponder; being volatile,
        /// each read sees the latest write, which matters when BackgroundTuningThread runs on
        /// another thread.
        /// </summary>
        private volatile int fakeServiceID = 0;
        /// <summary>
        /// Replaced in the constructor by the list the first DVB-S source's LNBs property returns;
        /// stays empty if the board has no DVB-S source.
        /// </summary>
        private List<MivoLin.Core.BoardSourceDVBS.LNB> lnbs = new List<MivoLin.Core.BoardSourceDVBS.LNB>();
        /// <summary>
        /// Keys of the form SID:TSID:ONID for channels already returned; only ever added to in this
        /// class, so a second Start on the same instance still drops channels reported earlier.
        /// </summary>
        private List<string> alreadyGot = new List<string>();
        /// <summary>
        /// Time the current transponder was tuned; compared with maxWaitTime to decide when to give
        /// up on it.
        /// </summary>
        private DateTime tunedSince = DateTime.MinValue;
        /// <summary>
        /// Milliseconds to wait on a transponder that yields no new channel; the constructor
        /// replaces this initial value with the ScanWaitDVBS setting (default 3000) after a
        /// device-specific adjustment.
        /// </summary>
        private int maxWaitTime = 10000;
        /// <summary>
        /// True when DVB-S2 transponders are to be passed over; the constructor clears it only for
        /// certain board model number ranges.
        /// </summary>
        private bool skipS2 = true;
        /// <summary>
        /// Serialises CheckForChannels polls with BackgroundTuningThread retunes; each releases it
        /// on the thread that acquired it, as a Mutex requires.
        /// </summary>
        private Mutex backgroundTuningMutex = new Mutex();
        private Dictionary<int, int> physicalChannelServiceIDMap = new Dictionary<int, int>();
        /// <summary>
        /// Tab-separated report, reset in Start with a header line, extended once per parsed
        /// service description and logged by Stop.
        /// </summary>
        private string scanSummary = "";

        /// <summary>
        /// EPG source copied to each channel: "none" when the satellite element has epg="0",
        /// otherwise "default".
        /// </summary>
        private string epgSource = "default";

        /// <summary>
        /// Loads the satellite list, derives skipS2 and the per-transponder wait from the board and
        /// settings, and takes the LNB list from the board's first DVB-S source; no tuning happens
        /// until Start.
        /// </summary>
        public ScanDVBS(Core.Board board, string overrideXML = null)
            : base(board)
        {

            satelliteDoc = new XmlDocument();
            // With no resolver, the loaded XML cannot pull in external DTDs or entities.
            satelliteDoc.XmlResolver = null;

            // Defaults to skipping DVB-S2; each range check below turns it off for a board whose
            // model number falls inside that inclusive range.
            skipS2 = true;

            //TEVII etc, and now SilverCrest
            if (board.ModelNo >= 69000 && board.ModelNo <= 69999)
            {
                skipS2 = false;
            }

            //Satlink
            if (board.ModelNo >= 121000 && board.ModelNo <= 121999)
            {
                skipS2 = false;
            }

            //PCTV DVB-S2 sticks
            if (board.ModelNo >= 139000 && board.ModelNo <= 139999)
            {
                skipS2 = false;
            }

            //MicroSat
            if (board.ModelNo >= 150000 && board.ModelNo <= 150999)
            {
                skipS2 = false;
            }

            if (skipS2)
            {
                Logger.Debug("Skipping DVB-S2 transponders");
            }


            // An override XML string replaces the satellite file entirely; if it fails to parse,
            // the error is shown in a message box and construction carries on with whatever the
            // document holds.
            if (overrideXML != null)
            {
                try
                {
                    satelliteDoc.LoadXml(overrideXML);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            else
            {
                // Prefers satellites.xml in the data directory and otherwise falls back to
                // satellites.dat, whose contents UtilityHelper returns as an XML string; the
                // directory string is concatenated directly, so it must end with a path separator.
                string fileName = MivoLin.Core.SystemSettings.GetInstance().GetDataDirectory() + @"satellites.xml";
                if (System.IO.File.Exists(fileName))
                {
                    satelliteDoc.Load(fileName);
                }
                else
                {
                    string x = UtilityHelper.LoadSatelliteDat(MivoLin.Core.SystemSettings.GetInstance().GetDataDirectory() + @"satellites.dat");
                    satelliteDoc.LoadXml(x);
                }
            }
            // int.Parse throws if the setting holds text that is not a number, which aborts
            // construction.
            maxWaitTime = int.Parse(MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/ScanWaitDVBS", "3000"));
            maxWaitTime = GetDeviceSpecificWaitTime("DVBS", maxWaitTime);

            // Only the first DVB-S source is used; any later DVB-S source on the same board is
            // ignored.
            foreach (Core.BoardSource source in board.Sources)
            {
                if (source is Core.BoardSourceDVBS)
                {
                    lnbs = ((Core.BoardSourceDVBS)source).LNBs;
                    break;
                }
            }


        }

        /// <summary>
        /// Tunes one given transponder on the LNB whose satellite name matches, instead of walking
        /// the satellite list. Only frequency, symbol rate and polarization are set here; FEC,
        /// modulation, pilot and roll-off keep whatever values the fields already hold.
        /// </summary>
        public void StartTransponderScan(string satelliteName, int frequency, int symbolRate, int polarization)
        {
            this.frequency = frequency;
            this.symbolRate = symbolRate;
            this.polarization = polarization;

            // lnbIndex becomes the position of the matched LNB, which the fake service and the
            // channels take their LNB from.
            lnbIndex = 0;


            Core.BoardSourceDVBS.LNB lnb = null;
            foreach (Core.BoardSourceDVBS.LNB candidate in lnbs)
            {
                if (candidate.SatelliteName == satelliteName)
                {
                    lnb = candidate;
                    lnbIndex = lnbs.IndexOf(candidate);
                    break;
                }
            }
            // No match leaves lnbIndex at 0 and returns without tuning, although the frequency
            // fields have already been overwritten above.
            if (lnb == null)
            {
                Logger.Debug("LNB not found matching the specified satellite: " + satelliteName);
                return;
            }
            Logger.Debug("Single transponder scan: " + frequency + "," + symbolRate + "," + polarization);

            // A fresh fake service is made for this tune and its id kept in fakeServiceID, which
            // BackgroundTuningThread also uses.
            fakeServiceID = CreateFakeService();
            Logger.Debug("Scan fake service: " + fakeServiceID);
            nativeHelper.StartScanningTransponder(board, fakeServiceID);
        }


        protected override string GetServiceType()
        {
            return "DVB-S";
        }

        public override int GetFreqActual()
        {
            return frequency;
        }
        public override int GetSymbolRate()
        {
            return symbolRate;
        }
        public override int GetPolarization()
        {
            return polarization;
        }
        /// <summary>
        /// After a completed scan lnbIndex is reset to 0, so this then reports the first LNB's id;
        /// it needs lnbs to be non-empty.
        /// </summary>
        public override int GetSatelliteSourceID()
        {
            return lnbs[lnbIndex].lnbID;
        }
        public override int GetFEC()
        {
            return fec;
        }
        public override int GetRollOff()
        {
            return rolloff;
        }
        public override int GetPilot()
        {
            return pilot;
        }
        public override int GetModulation()
        {
            return modulation;
        }

        /// <summary>
        /// Maps a fec_inner attribute to a FECMethod value. Bare digits and fractions are both
        /// accepted: "1", "2", "3", "5" and "7" mean 1/2, 2/3, 3/4, 5/6 and 7/8, so "3" and "3/4"
        /// give the same result. Any other text, such as "4", yields -1, which is then stored as
        /// the transponder's FEC.
        /// </summary>
        private int LookupFEC(string xmlValue)
        {
            if (xmlValue == "1")
            {
                return (int)FECMethod.BINARY_CODE_RATE_12;
            }
            else if (xmlValue == "2")
            {
                return (int)FECMethod.BINARY_CODE_RATE_23;
            }
            else if (xmlValue == "3")
            {
                return (int)FECMethod.BINARY_CODE_RATE_34;
            }
            else if (xmlValue == "5")
            {
                return (int)FECMethod.BINARY_CODE_RATE_56;
            }
            else if (xmlValue == "7")
            {
                return (int)FECMethod.BINARY_CODE_RATE_78;
            }
            else if (xmlValue == "1/2")
            {
                return (int)FECMethod.BINARY_CODE_RATE_12;
            }
            else if (xmlValue == "2/3")
            {
                return (int)FECMethod.BINARY_CODE_RATE_23;
            }
            else if (xmlValue == "3/4")
            {
                return (int)FECMethod.BINARY_CODE_RATE_34;
            }
            else if (xmlValue == "4/5")
            {
                return (int)FECMethod.BINARY_CODE_RATE_45;
            }
            else if (xmlValue == "5/6")
            {
                return (int)FECMethod.BINARY_CODE_RATE_56;
            }
            else if (xmlValue == "5/11")
            {
                return (int)FECMethod.BINARY_CODE_RATE_511;
            }
            else if (xmlValue == "7/8")
            {
                return (int)FECMethod.BINARY_CODE_RATE_78;
            }
            else if (xmlValue == "1/4")
            {
                return (int)FECMethod.BINARY_CODE_RATE_14;
            }
            else if (xmlValue == "1/3")
            {
                return (int)FECMethod.BINARY_CODE_RATE_13;
            }
            else if (xmlValue == "2/5")
            {
                return (int)FECMethod.BINARY_CODE_RATE_25;
            }
            else if (xmlValue == "6/7")
            {
                return (int)FECMethod.BINARY_CODE_RATE_67;
            }
            else if (xmlValue == "8/9")
            {
                return (int)FECMethod.BINARY_CODE_RATE_89;
            }
            else if (xmlValue == "9/10")
            {
                return (int)FECMethod.BINARY_CODE_RATE_910;
            }
            return -1;
        }

        /// <summary>
        /// Maps a polarization attribute written as a digit 1 to 4 or a letter H, V, L or R. The
        /// comparison is case-sensitive, and anything unrecognised, such as "h", falls back to
        /// horizontal rather than failing.
        /// </summary>
        private int LookupPolarization(string xmlValue)
        {
            if (xmlValue == "1")
            {
                return (int)PolarizationType.POLARIZATION_HORIZONTAL;
            }
            else if (xmlValue == "H")
            {
                return (int)PolarizationType.POLARIZATION_HORIZONTAL;
            }
            else if (xmlValue == "2")
            {
                return (int)PolarizationType.POLARIZATION_VERTICAL;
            }
            else if (xmlValue == "V")
            {
                return (int)PolarizationType.POLARIZATION_VERTICAL;
            }
            else if (xmlValue == "3")
            {
                return (int)PolarizationType.POLARIZATION_CIRCULAR_LEFT;
            }
            else if (xmlValue == "L")
            {
                return (int)PolarizationType.POLARIZATION_CIRCULAR_LEFT;
            }
            else if (xmlValue == "4")
            {
                return (int)PolarizationType.POLARIZATION_CIRCULAR_RIGHT;
            }
            else if (xmlValue == "R")
            {
                return (int)PolarizationType.POLARIZATION_CIRCULAR_RIGHT;
            }
            return (int)PolarizationType.POLARIZATION_HORIZONTAL;
        }

        /// <summary>
        /// Begins a full scan from the first enabled LNB and its first transponder, returning false
        /// without tuning when no enabled LNB exists. Otherwise it tunes the first transponder,
        /// records tunedSince and hands over to base.Start, after which callers poll
        /// CheckForChannels.
        /// </summary>
        public override bool Start()
        {

            lnbIndex = 0;

            // An empty list gives a disabled LNB, so the scan reports nothing to scan.
            Core.BoardSourceDVBS.LNB lnb = lnbs.Count > 0 ? lnbs[lnbIndex] : new Core.BoardSourceDVBS.LNB();
            // Walks forward to the next enabled LNB; if none is enabled the loop ends with
            // lnbIndex equal to lnbs.Count, which the check below treats as nothing to scan.
            // Example: with LNBs [disabled, enabled], lnbIndex ends at 1.
            if (!lnb.Enabled)
            {
                while (lnbIndex < lnbs.Count)
                {
                    lnbIndex++;
                    if (lnbIndex < lnbs.Count)
                    {
                        if (lnbs[lnbIndex].Enabled)
                        {
                            lnb = lnbs[lnbIndex];
                            break;
                        }
                    }
                }
            }

            // The satellite is matched by its exact name; a name with no sat element gives an
            // empty node list.
            transponderNodes = satelliteDoc.SelectNodes("/satellites/sat[@name=\"" + lnb.SatelliteName + "\"]/transponder");
            transponderIndex = 0;

            epgSource = "default";

            XmlNode satNode = satelliteDoc.SelectSingleNode("/satellites/sat[@name=\"" + lnb.SatelliteName + "\"]");
            if (satNode != null && satNode.Attributes.GetNamedItem("epg") != null &&
                satNode.Attributes.GetNamedItem("epg").InnerText == "0")
            {
                epgSource = "none";
            }
            // Set before the check so the failure text is in place if the method returns false; it
            // is overwritten below once a transponder has been read.
            status1 = LanguageServices.GetInstance().GetTranslation("No satellites to scan");
            if (lnbIndex >= lnbs.Count)
            {
                scanning = false;
                return false;
            }

            // frequency, symbol_rate, polarization and fec_inner are read without null checks, so
            // every transponder element must carry them. Example: symbol_rate="27500000" is stored
            // as 27500. With an empty list the fields keep their previous values and the status
            // stays at the failure text.
            if (transponderNodes.Count > 0)
            {
                XmlNode node = transponderNodes[transponderIndex];
                frequency = int.Parse(node.Attributes.GetNamedItem("frequency").InnerText);
                symbolRate = int.Parse(node.Attributes.GetNamedItem("symbol_rate").InnerText) / 1000;
                polarization = LookupPolarization(node.Attributes.GetNamedItem("polarization").InnerText);
                fec = LookupFEC(node.Attributes.GetNamedItem("fec_inner").InnerText);

                string polarityString = "";
                if (polarization == (int)PolarizationType.POLARIZATION_HORIZONTAL)
                {
                    polarityString = "(H)";
                }
                else if (polarization == (int)PolarizationType.POLARIZATION_VERTICAL)
                {
                    polarityString = "(V)";
                }
                else if (polarization == (int)PolarizationType.POLARIZATION_CIRCULAR_LEFT)
                {
                    polarityString = "(L)";
                }
                else if (polarization == (int)PolarizationType.POLARIZATION_CIRCULAR_RIGHT)
                {
                    polarityString = "(R)";
                }


                // DVB-S2 parameters are reset to 0 first so a plain DVB-S transponder never
                // inherits them from the previous one; here broadcast_type is compared
                // case-insensitively.
                pilot = 0;
                rolloff = 0;
                modulation = 0;
                if (node.Attributes.GetNamedItem("broadcast_type") != null &&
                    node.Attributes.GetNamedItem("broadcast_type").InnerText.ToUpper() == "DVB-S2")
                {
                    //ok
                    modulation = LookupModulation(node.Attributes.GetNamedItem("modulation"));
                    pilot = LookupPilot(node.Attributes.GetNamedItem("pilot"));
                    rolloff = LookupRollOff(node.Attributes.GetNamedItem("rolloff"));

                }
                // Frequency is divided by 1000 for display, so a frequency attribute of 11720000
                // at transponder 3 of 40 shows as "(3/40) 'name' 11720MHz (H)" after the
                // translated scanning text.
                status1 = translatedTextScanning + " (" + (transponderIndex + 1) + "/" + transponderNodes.Count + ") '" + lnb.SatelliteName + "' " + (frequency / 1000) + languageServices.GetTranslation("MHz") + " " + polarityString;
                Logger.Debug(status1);
            }

            // Blocks the calling thread for two seconds after creating the fake service and before
            // the native helper is made and tuned.
            int serviceID = CreateFakeService();
            System.Threading.Thread.Sleep(2000);

            // A new native helper is created on every Start, replacing any earlier instance.
            nativeHelper = new NativeMMS.TVServer();
            nativeHelper.StartScanningTransponder(board, serviceID);
            tunedSince = DateTime.Now;

            scanSummary = "Frequency\tSymRate\tPol\tChannels\r\n";

            return base.Start();
        }

        /// <summary>
        /// Stops native tuning only if Start has ever run, then lets the base class stop before the
        /// fake services are removed and the summary is logged.
        /// </summary>
        public override void Stop()
        {
            if (nativeHelper != null)
            {
                nativeHelper.StopScanningTransponder();
            }

            base.Stop();

            RemoveFakeServices();
            Logger.Debug("DVB-S Scan summary: \r\n" + scanSummary);

        }

        /// <summary>
        /// Retunes the current fake service under the mutex, doing nothing if the mutex cannot be
        /// taken within one second, for example while a CheckForChannels poll holds it.
        /// </summary>
        private void BackgroundTuningThread()
        {
            if (backgroundTuningMutex.WaitOne(1000))
            {
                nativeHelper.StartScanningTransponder(board, fakeServiceID);
                backgroundTuningMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Maps a DVB-S2 modulation attribute to a ModulationType value; the text must match
        /// exactly, including case, and a missing attribute or any other text gives 0.
        /// </summary>
        private int LookupModulation(XmlNode node)
        {
            if (node == null)
            {
                return 0;
            }
            if (node.InnerText == "8PSK")
            {
                return (int)ModulationType.BDA_MOD_8PSK;
            }
            else if (node.InnerText == "QPSK")
            {
                return (int)ModulationType.BDA_MOD_NBC_QPSK;
            }
            else if (node.InnerText == "T-QPSK")
            {
                return (int)ModulationType.BDA_MOD_NBC_8PSK;
            }
            else if (node.InnerText == "16APSK")
            {
                return (int)ModulationType.BDA_MOD_16APSK;
            }
            else if (node.InnerText == "32APSK")
            {
                return (int)ModulationType.BDA_MOD_32APSK;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps the pilot attribute: "0" gives 1 and "1" gives 2, leaving 0 for a missing or
        /// unrecognised value.
        /// </summary>
        private int LookupPilot(XmlNode node)
        {
            if (node == null)
            {
                return 0;
            }
            if (node.InnerText == "0")
            {
                return 1;
            }
            if (node.InnerText == "1")
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Maps the rolloff attribute, written with or without a leading dot, to 1, 2 or 3 for 20,
        /// 25 and 35, so ".25" and "25" both give 2; missing or other text gives 0. A non-zero
        /// result is what CheckForChannels uses to pass over a transponder when skipS2 is set.
        /// </summary>
        private int LookupRollOff(XmlNode node)
        {
            if (node == null)
            {
                return 0;
            }
            if (node.InnerText == ".20")
            {
                return 1;
            }
            if (node.InnerText == "20")
            {
                return 1;
            }
            if (node.InnerText == ".25")
            {
                return 2;
            }
            if (node.InnerText == "25")
            {
                return 2;
            }
            if (node.InnerText == ".35")
            {
                return 3;
            }
            if (node.InnerText == "35")
            {
                return 3;
            }
            return 0;
        }

        /// <summary>
        /// Polled repeatedly during a scan. Each call parses whatever service description the
        /// native helper has, turns accepted services into channels not seen before, then decides
        /// whether to move to the next transponder. Returns an empty list when not scanning or when
        /// the mutex stays busy for more than 10 ms.
        /// </summary>
        public override List<Channel> CheckForChannels()
        {
            List<Channel> discoveredChannels = new List<Channel>();

            if (scanning == false)
            {
                return discoveredChannels;
            }


            // If BackgroundTuningThread holds the mutex, this poll returns nothing and skips the
            // timeout check as well, leaving the transponder state untouched.
            if (backgroundTuningMutex.WaitOne(10))
            {
                string xmlString = nativeHelper.GetServiceDescription();


                // A null or empty description means nothing has arrived yet; the timeout check
                // below still runs.
                if (xmlString != null && xmlString.Length > 0)
                {
                    try
                    {
                        // A bare ampersand, for example in a service name, would make LoadXml
                        // throw, so every '&' is escaped before parsing.
                        xmlString = xmlString.Replace("&", "&amp;");
                        Logger.Debug("Received XML from scan: \r\n" + xmlString.Replace("\n", "\r\n"));
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        // An exception from here on, including int.Parse on a malformed number,
                        // skips the rest of this description and its summary line, but channels
                        // already added to discoveredChannels and alreadyGot in this call are
                        // still returned.
                        doc.LoadXml(xmlString);

                        // TSID and ONID come from the table header and are shared by every service
                        // in it; a missing element leaves 0.
                        int TSID = 0;
                        if (doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/TransportStreamID") != null)
                        {
                            TSID = int.Parse(doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/TransportStreamID").InnerText);
                        }
                        int ONID = 0;
                        if (doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/OriginalNetworkID") != null)
                        {
                            ONID = int.Parse(doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/OriginalNetworkID").InnerText);
                        }
                        int channelCount = 0;
                        XmlNodeList serviceNodes = doc.SelectNodes("/ServiceInformation/ServiceDescriptorTable/Service");
                        foreach (XmlNode serviceNode in serviceNodes)
                        {
                            int serviceType = 0;
                            if (serviceNode.SelectSingleNode("StreamType") != null)
                            {
                                serviceType = int.Parse(serviceNode.SelectSingleNode("StreamType").InnerText);
                            }

                            // The stream type read above is passed to CheckStreamType together
                            // with the service's Streams element, and its result replaces it.
                            serviceType = CheckStreamType(serviceType, serviceNode.SelectSingleNode("Streams"));

                            int runningStatus = 0;
                            if (serviceNode.SelectSingleNode("RunningStatus") != null)
                            {
                                runningStatus = int.Parse(serviceNode.SelectSingleNode("RunningStatus").InnerText);
                            }
                            int SID = 0;
                            if (serviceNode.SelectSingleNode("ServiceID") != null)
                            {
                                SID = int.Parse(serviceNode.SelectSingleNode("ServiceID").InnerText);
                            }

                            //check special digital service list
                            XmlNode specialService = SystemSettings.GetInstance().GetSettingNode("/Settings/SpecialCaseService/Service[@SID=\"" + SID + "\"][@TSID=\"" + TSID + "\"][@ONID=\"" + ONID + "\"]");
                            // The settings entry just looked up must match all three of SID, TSID
                            // and ONID; it can override the stream type here and later the name,
                            // preferred number and encryption flag. Example: SID 101, TSID 1080,
                            // ONID 1 queries Service[@SID="101"][@TSID="1080"][@ONID="1"].
                            if (specialService != null)
                            {
                                if (specialService.SelectSingleNode("StreamType") != null)
                                {
                                    serviceType = int.Parse(specialService.SelectSingleNode("StreamType").InnerText);
                                }
                            }

                            // A service with any other running status, or with a type outside the
                            // list below, falls through to the skip log at the end of the loop.
                            if (runningStatus == 4 || //running
                                runningStatus == 1 || //not running
                                runningStatus == 2 || //starts in a few seconds
                                runningStatus == 0)   //unknown
                            {

                                // This is the accepted set of service types. Type 133 is accepted
                                // but gets the default "MPEG2 SD" description.
                                if (serviceType == 1 || //mpeg video
                                    serviceType == 2 || //digital radio
                                    serviceType == 10 || //aac digital radio
                                    serviceType == 17 || //mpeg hd video
                                    serviceType == 22 || //h264 video
                                    serviceType == 25 || //h264 hd video
                                    serviceType == 31 || //HEVC
                                    serviceType == 133 ||
                                    serviceType == 134)  //h264 hd video
                                {
                                    Channel newChannel = new Channel();

                                    string serviceName = "";
                                    if (serviceNode.SelectSingleNode("ServiceName") != null)
                                    {
                                        serviceName = serviceNode.SelectSingleNode("ServiceName").InnerText;
                                    }
                                    // The preferred number starts as the SID; a settings LCN
                                    // replaces it, whereas a broadcast LCN only fills
                                    // newChannel.LCN.
                                    int preferredNumber = SID;
                                    int lcn = 0;
                                    if (serviceNode.SelectSingleNode("LCN") != null)
                                    {
                                        lcn = int.Parse(serviceNode.SelectSingleNode("LCN").InnerText);
                                        newChannel.LCN = lcn;
                                    }

                                    if (specialService != null)
                                    {
                                        if (specialService.SelectSingleNode("ServiceName") != null)
                                        {
                                            serviceName = specialService.SelectSingleNode("ServiceName").InnerText;
                                        }
                                        if (specialService.SelectSingleNode("LCN") != null)
                                        {
                                            preferredNumber = int.Parse(specialService.SelectSingleNode("LCN").InnerText);
                                        }
                                    }

                                    newChannel.SourceType = "DVB-S";
                                    // ChannelNumber is left at 0, while the tuning fields are
                                    // copied from the current transponder and LNB.
                                    newChannel.ChannelNumber = 0;
                                    newChannel.PreferredNumber = preferredNumber;
                                    newChannel.PreferredName = serviceName;
                                    newChannel.SID = SID;
                                    newChannel.TSID = TSID;
                                    newChannel.ONID = ONID;
                                    newChannel.Frequency = GetFreqActual();
                                    newChannel.SymbolRate = GetSymbolRate();
                                    newChannel.Polarization = GetPolarization();
                                    newChannel.FEC = GetFEC();
                                    newChannel.LNBID = lnbs[lnbIndex].lnbID;
                                    newChannel.Modulation = modulation;
                                    newChannel.RollOff = rolloff;
                                    newChannel.Pilot = pilot;
                                    newChannel.Encrypted = false;

                                    // The broadcast flag is applied first, then a settings
                                    // Encrypted element overrides it either way: "0" clears it and
                                    // any other text sets it.
                                    if (serviceNode.SelectSingleNode("Encrypted") != null &&
                                        serviceNode.SelectSingleNode("Encrypted").InnerText == "1")
                                    {
                                        newChannel.Encrypted = true;
                                    }


                                    if (specialService != null)
                                    {
                                        if (specialService.SelectSingleNode("Encrypted") != null)
                                        {
                                            if (specialService.SelectSingleNode("Encrypted").InnerText == "0")
                                            {
                                                newChannel.Encrypted = false;
                                            }
                                            else
                                            {
                                                newChannel.Encrypted = true;
                                            }
                                        }
                                    }


                                    newChannel.EpgSource = epgSource;

                                    newChannel.ServiceType = serviceType;

                                    // The description follows serviceType after any settings
                                    // override; type 133 reaches the final branch.
                                    string desc = "";
                                    if (serviceType == 1)
                                    {
                                        desc = "MPEG2 " + languageServices.GetTranslation("SD");
                                    }
                                    else if (serviceType == 2)
                                    {
                                        desc = languageServices.GetTranslation("Digital Radio");
                                    }
                                    else if (serviceType == 10)
                                    {
                                        desc = languageServices.GetTranslation("Digital Radio") + " (AAC)";
                                    }
                                    else if (serviceType == 17)
                                    {
                                        desc = "MPEG2 " + languageServices.GetTranslation("HD");
                                    }
                                    else if (serviceType == 22)
                                    {
                                        desc = "H.264 " + languageServices.GetTranslation("SD"); ;
                                    }
                                    else if (serviceType == 25)
                                    {
                                        desc = "H.264 " + languageServices.GetTranslation("HD"); ;
                                    }
                                    else if (serviceType == 31)
                                    {
                                        desc = "HEVC";
                                    }
                                    else if (serviceType == 134)
                                    {
                                        desc = "H.264 " + languageServices.GetTranslation("HD"); ;
                                    }
                                    else
                                    {
                                        desc = "MPEG2 " + languageServices.GetTranslation("SD");
                                    }

                                    // This suffix follows only the broadcast flag, so a settings
                                    // override of Encrypted does not change the description text.
                                    if (serviceNode.SelectSingleNode("Encrypted") != null &&
                                        serviceNode.SelectSingleNode("Encrypted").InnerText == "1")
                                    {
                                        desc += " - encrypted";
                                    }
                                    newChannel.Description = desc;
                                    newChannel.ImpliedMapping = board;

                                    // Example: SID 101, TSID 1080, ONID 1 gives key "101:1080:1";
                                    // a later service with that key, on any transponder or poll,
                                    // is logged and dropped.
                                    string key = newChannel.SID + ":" + newChannel.TSID + ":" + newChannel.ONID;
                                    if (!alreadyGot.Contains(key))
                                    {
                                        Logger.Debug("adding channel with key: " + key);
                                        discoveredChannels.Add(newChannel);
                                        channelCount++;
                                        alreadyGot.Add(key);
                                    }
                                    else
                                    {
                                        Logger.Debug("skipping channel with key: " + key + "  (already got channel with this key)");
                                    }
                                    // Accepted services skip the log below, which only services
                                    // rejected by running status or type reach.
                                    continue;
                                }
                            }

                            string name = "";
                            if (serviceNode.SelectSingleNode("ServiceName") != null)
                            {
                                name = "   Name:" + serviceNode.SelectSingleNode("ServiceName").InnerText;
                            }


                            Logger.Debug("Skipping service type: 0x" + serviceType.ToString("X") + "   SID:" + SID + name);
                        }

                        // One summary line per parsed description, so a transponder can appear
                        // more than once if several descriptions arrive while it is tuned.
                        scanSummary = scanSummary + GetFreqActual() + "\t" + GetSymbolRate() + "\t" + GetPolarization() + "\t" + channelCount + "\r\n";
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unexpected error parsing channels: " + ex.ToString());
                    }
                }

                bool tuneNextTransponder = false;
                // Moves on when the wait has expired, when this poll added at least one new
                // channel, or when S2 is skipped and the transponder has a non-zero roll-off. A
                // poll whose services are all duplicates adds nothing, so that transponder is held
                // until maxWaitTime passes. Example: with maxWaitTime 3000, a transponder tuned at
                // time T is left on the first poll later than T plus 3 s.
                if (tunedSince.AddMilliseconds(maxWaitTime) < DateTime.Now
                    || discoveredChannels.Count > 0
                    || (skipS2 && rolloff != 0))
                {
                    //Tune away when this is a s2 transponder and we are skipping them,
                    //has received some channels, or if wait time for a transponder has been exceeded.

                    tuneNextTransponder = true;

                    //tune next transponder
                    transponderIndex++;
                    // This satellite's transponder list is exhausted, so move to the next LNB. Up
                    // to three disabled LNBs in a row are skipped, and so is an LNB whose satellite
                    // has no transponders.
                    while (tuneNextTransponder && transponderIndex >= transponderNodes.Count)
                    {
                        //next lnb
                        lnbIndex++;

                        //skip over disabled LNBs
                        if (lnbIndex < lnbs.Count && !lnbs[lnbIndex].Enabled)
                        {
                            lnbIndex++;
                        }

                        if (lnbIndex < lnbs.Count && !lnbs[lnbIndex].Enabled)
                        {
                            lnbIndex++;
                        }

                        if (lnbIndex < lnbs.Count && !lnbs[lnbIndex].Enabled)
                        {
                            lnbIndex++;
                        }

                        // An LNB whose satellite has no transponders leaves transponderIndex 0
                        // equal to the empty count, so the loop goes round again to the next LNB.
                        if (lnbIndex < lnbs.Count)
                        {
                            Core.BoardSourceDVBS.LNB lnb = lnbs[lnbIndex];
                            transponderNodes = satelliteDoc.SelectNodes("/satellites/sat[@name=\"" + lnb.SatelliteName + "\"]/transponder");
                            transponderIndex = 0;

                            epgSource = "default";

                            XmlNode satNode = satelliteDoc.SelectSingleNode("/satellites/sat[@name=\"" + lnb.SatelliteName + "\"]");
                            if (satNode != null && satNode.Attributes.GetNamedItem("epg") != null &&
                                satNode.Attributes.GetNamedItem("epg").InnerText == "0")
                            {
                                epgSource = "none";
                            }
                        }
                        else
                        {
                            // Past the last LNB the scan ends: the native tuner stops, fake
                            // services are removed and lnbIndex returns to 0, so later reads of
                            // lnbs[lnbIndex] point at the first LNB.
                            nativeHelper.StopScanningTransponder();

                            RemoveFakeServices();

                            status1 = translatedTextScanComplete;
                            tuneNextTransponder = false;
                            lnbIndex = 0;
                            scanning = false;
                        }
                    }

                    // Reads the next transponder as Start does, except broadcast_type must be
                    // exactly "DVB-S2" here, with no case folding.
                    if (tuneNextTransponder)
                    {
                        Core.BoardSourceDVBS.LNB lnb = lnbs[lnbIndex];
                        XmlNode node = transponderNodes[transponderIndex];
                        frequency = int.Parse(node.Attributes.GetNamedItem("frequency").InnerText);
                        symbolRate = int.Parse(node.Attributes.GetNamedItem("symbol_rate").InnerText) / 1000;
                        polarization = LookupPolarization(node.Attributes.GetNamedItem("polarization").InnerText);
                        fec = LookupFEC(node.Attributes.GetNamedItem("fec_inner").InnerText);
                        pilot = 0;
                        rolloff = 0;
                        modulation = 0;
                        if (node.Attributes.GetNamedItem("broadcast_type") != null &&
                            node.Attributes.GetNamedItem("broadcast_type").InnerText == "DVB-S2")
                        {
                            //ok
                            modulation = LookupModulation(node.Attributes.GetNamedItem("modulation"));
                            pilot = LookupPilot(node.Attributes.GetNamedItem("pilot"));
                            rolloff = LookupRollOff(node.Attributes.GetNamedItem("rolloff"));

                        }
                        // Each transponder gets a new fake service; RemoveFakeServices removes
                        // them all when the scan ends or Stop runs.
                        fakeServiceID = CreateFakeService();
                        Logger.Debug("Scan fake service: " + fakeServiceID);

                        nativeHelper.StartScanningTransponder(board, fakeServiceID);
                        tunedSince = DateTime.Now;

                        string polarityString = "";
                        if (polarization == (int)PolarizationType.POLARIZATION_HORIZONTAL)
                        {
                            polarityString = "(H)";
                        }
                        else if (polarization == (int)PolarizationType.POLARIZATION_VERTICAL)
                        {
                            polarityString = "(V)";
                        }
                        else if (polarization == (int)PolarizationType.POLARIZATION_CIRCULAR_LEFT)
                        {
                            polarityString = "(L)";
                        }
                        else if (polarization == (int)PolarizationType.POLARIZATION_CIRCULAR_RIGHT)
                        {
                            polarityString = "(R)";
                        }

                        status1 = translatedTextScanning + " (" + (transponderIndex + 1) + "/" + transponderNodes.Count + ") '" + lnb.SatelliteName + "' " + (frequency / 1000) + languageServices.GetTranslation("MHz") + " " + polarityString;
                        Logger.Debug(status1);
                    }
                }

                // Released only after parsing and any retune are both done, so
                // BackgroundTuningThread cannot retune between them.
                backgroundTuningMutex.ReleaseMutex();
            }

            return discoveredChannels;
        }
    }
}
