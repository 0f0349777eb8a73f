/*
 * Runs a DVB-T channel scan: it steps a board through a list of terrestrial transponders and turns
 * the service information reported at each one into Channel objects. The constructor reads the
 * transponder list and registers one hidden service for each tuning point. Start tunes the first
 * point. The caller then polls CheckForChannels, which parses the native XML, waits for stream and
 * LCN data, and retunes to the next point when channels appear or the wait time runs out. With
 * offset scanning, each frequency is tried at its centre, then above and below it by a carrier
 * offset. Passing the last frequency, or calling Stop, ends tuning and removes the hidden
 * services.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;

using NativeMMS;

using MivoLin.Core;

namespace MivoLin.MultiMedia.DeviceScanning
{
    public class ScanDVBT : ScanBase
    {
       
        XmlDocument terrestrialDoc;
        /// <summary>
        /// Parallel arrays indexed by scanFrequencyIndex, holding the frequency in kHz and the
        /// bandwidth in MHz of each transponder to tune.
        /// </summary>
        int[] scanFrequencies;
        int[] scanBandwidth;
        int MinPhysicalChannel;
        /// <summary>
        /// Length of the two scan arrays.
        /// </summary>
        int frequencyCount;
        /// <summary>
        /// Index of the transponder being scanned. CheckForChannels advances it, and Start does not
        /// reset it.
        /// </summary>
        int scanFrequencyIndex = 0;
        /// <summary>
        /// The tuning point in use: frequency in kHz, bandwidth in MHz, and the offset in kHz added
        /// for offset scanning (0, plus or minus the carrier offset).
        /// </summary>
        int frequency;
        int bandwidth;
        int storedOffsetSize = 0;
        /// <summary>
        /// Which of the three positions of the current frequency is tuned. It only matters when
        /// needsOffsetScanning is set.
        /// </summary>
        enum OffsetStage { CENTER, ABOVE, BELOW }
        OffsetStage offsetStage = OffsetStage.CENTER;
        /// <summary>
        /// All three waits are in milliseconds. maxWaitTime is how long a point may go without
        /// channels before retuning. minWaitTime is how long after tuning results are ignored, with
        /// 0 turning the check off. extraWaitLCN is how long to wait for LCN data.
        /// </summary>
        int maxWaitTime;
        int extraWaitLCN;
        int minWaitTime;
        bool firstMux = false;
        /// <summary>
        /// Deadline for LCN data on the current point. DateTime.MinValue means no wait has started
        /// yet, and every retune sets it back to that.
        /// </summary>
        DateTime lcnWaitUntil = DateTime.MinValue;
        /// <summary>
        /// Keys of the form "SID:TSID:ONID" for channels already returned, so repeated polls of the
        /// same mux do not report them twice. The list lasts as long as this scanner.
        /// </summary>
        List<string> alreadyGot;
        XmlNodeList scanNodes;
		/// <summary>
		/// Time from which the current point's waits are measured. Start sets it 3000 ms in the
		/// future, which gives the first point that much extra time.
		/// </summary>
		DateTime tunedSince;
        TVServer nativeHelper;
        bool needsOffsetScanning = false;
        /// <summary>
        /// Maps "TSID:ServiceID" to an LCN, filled from network information tables. It stays null
        /// until an LCN entry is seen.
        /// </summary>
        Dictionary<string, int> lcnMap;
        /// <summary>
        /// Hidden service ID for each tuning point, keyed by frequency plus offset in kHz.
        /// </summary>
        Dictionary<int, int> frequencyServiceIDMap;
		/// <summary>
		/// The frequency given to the constructor, or 0 for a list scan.
		/// </summary>
		int singleFrequency;
		/// <summary>
		/// The ":TSID" key seen when the previous point ended. It is used to skip data that still
		/// belongs to that point.
		/// </summary>
		string lastTransportStreamKey;
		
        /// <summary>
        /// Scans the transponder list of the default country and region, which is what frequency 0
        /// selects.
        /// </summary>
        public ScanDVBT(Board board) : this(board,0)
        {
        }

        /// <summary>
        /// frequency 0 scans the transponders of the default DVB-T country and region of
        /// terrestrial.xml (/terrestrial/country[@name]/region[@name, offset="1" for offset
        /// scanning]/transponder[@frequency kHz, @bandwidth MHz]); else that one frequency (kHz).
        /// </summary>
        public ScanDVBT(Board board, int frequency) : base(board)
        {
            SystemSettings settings = SystemSettings.GetInstance();
            singleFrequency = frequency;
            terrestrialDoc = new XmlDocument();
            // A null XmlResolver means no external resources are fetched while the document loads.
            terrestrialDoc.XmlResolver = null;
            string fileName = settings.GetDataDirectory() + "terrestrial.xml";
            // terrestrial.xml in the data directory is used when present. Otherwise the document
            // text comes from terrestrial.dat through UtilityHelper.LoadSatelliteDat.
            if (System.IO.File.Exists(fileName))
                terrestrialDoc.Load(fileName);
            else
                terrestrialDoc.LoadXml(UtilityHelper.LoadSatelliteDat(settings.GetDataDirectory() + "terrestrial.dat"));

            if (frequency == 0)
            {
                // Builds an XPath for the configured country and region. When the settings are
                // absent, the names default to "All Countries" and "All Regions".
                string region = "/terrestrial/country[@name=\"" + settings.GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTCountry", "All Countries")
                    + "\"]/region[@name=\"" + settings.GetSetting("/Settings/Region[@name=\"Default\"]/DefaultDVBTRegion", "All Regions") + "\"]";
                // If no region matches, the first region in the document is used. If the document
                // has no region at all, regionNode is null and the next line throws out of the
                // constructor.
                XmlNode regionNode = terrestrialDoc.SelectSingleNode(region) ?? terrestrialDoc.SelectSingleNode("/terrestrial/country/region");
                scanNodes = regionNode.SelectNodes("transponder");
                // Offset scanning applies only when the region element has offset="1".
                needsOffsetScanning = ((XmlElement)regionNode).GetAttribute("offset") == "1";
                scanFrequencies = new int[scanNodes.Count];
                scanBandwidth = new int[scanNodes.Count];
                for (int i = 0; i < scanNodes.Count; i++)
                {
                    // A transponder without a numeric frequency or bandwidth attribute makes the
                    // constructor throw.
                    scanFrequencies[i] = int.Parse(scanNodes[i].Attributes["frequency"].InnerText);
                    scanBandwidth[i] = int.Parse(scanNodes[i].Attributes["bandwidth"].InnerText);
                }
            }
            else
            {
                // For a single frequency, the bandwidth is taken from any transponder whose
                // frequency attribute has exactly that text, such as "506000". With no match it
                // defaults to 8 MHz.
                XmlNode known = terrestrialDoc.SelectSingleNode("//transponder[@frequency=\"" + frequency + "\"]/@bandwidth");
                scanFrequencies = new int[] { frequency };
                scanBandwidth = new int[] { known == null ? 8 : int.Parse(known.Value) };
            }
            frequencyCount = scanFrequencies.Length;

            // Waits come from settings, defaulting to 5000 ms and 3000 ms, and
            // GetDeviceSpecificWaitTime may replace them per device. The minimum wait defaults to
            // 0, which disables it.
            maxWaitTime = GetDeviceSpecificWaitTime("DVBT", int.Parse(settings.GetSetting("/Settings/ScanWaitDVBT", "5000")));
            minWaitTime = GetDeviceSpecificWaitTime("DVBTMin", 0);
            extraWaitLCN = int.Parse(settings.GetSetting("/Settings/ScanWaitLCN", "3000"));
            alreadyGot = new List<string>();
            frequencyServiceIDMap = new Dictionary<int, int>();

            // One hidden service per tuning step: each frequency, and with offset scanning each
            // frequency plus and minus the carrier offset too.
            for (int i = 0; i < frequencyCount; i++)
            {
                // The tuning fields are set before each CreateFakeService call, so GetFreqActual,
                // GetOffset and GetSymbolRate report that point while the call runs.
                this.frequency = scanFrequencies[i];
                bandwidth = scanBandwidth[i];
                // Carrier offset in kHz is 125 for 7 MHz channels and 166 for any other bandwidth.
                int offset = bandwidth == 7 ? 125 : 166;
                foreach (int step in needsOffsetScanning ? new int[] { 0, offset, -offset } : new int[] { 0 })
                {
                    storedOffsetSize = step;
                    // For example, 506000 kHz at 8 MHz gives the keys 506000, 506166 and 505834. A
                    // later point that produces the same key replaces the earlier entry.
                    frequencyServiceIDMap[this.frequency + step] = CreateFakeService();
                }
            }
            // Only the offset is cleared here. frequency and bandwidth keep the last transponder's
            // values until Start sets them.
            storedOffsetSize = 0;
        }

        /// <summary>
        /// Returns the map built so far, or null if no LCN entry from a network information table
        /// has been parsed.
        /// </summary>
        public Dictionary<string,int> GetLCNMap() {
          return lcnMap;
        }

        protected override string GetServiceType()
        {
            return "DVB-T";
        }

       
        /// <summary>
        /// Frequency in kHz of the current point, without the offset.
        /// </summary>
        override public int GetFreqActual()
        {
            return frequency;
        }

        /// <summary>
        /// Offset in kHz of the current point: 0, or plus or minus 125 or 166.
        /// </summary>
        override public int GetOffset()
        {
            return storedOffsetSize;
        }

        /// <summary>
        /// Returns the bandwidth in MHz, which DVB-T channels carry in the symbol rate slot.
        /// </summary>
        override public int GetSymbolRate()
        {
            return bandwidth;
        }

        public override bool SupportUpFrontSaving()
        {
            return true;
        }

		
		
        /// <summary>
        /// Tunes the current index at its centre position and then defers to base.Start. Any
        /// exception while tuning is logged, and the method returns false without calling
        /// base.Start.
        /// </summary>
        public override bool Start()
        {
            Logger.Debug("Start@1");

			MinPhysicalChannel = 0;
			
            try
            {
				// With an empty transponder list, this index throws, so Start returns false.
				frequency = scanFrequencies[scanFrequencyIndex];
                bandwidth = scanBandwidth[scanFrequencyIndex];
                offsetStage = OffsetStage.CENTER;
                storedOffsetSize = 0;

                int fakeService = frequencyServiceIDMap[frequency + storedOffsetSize];

              
                Logger.Debug("Start@1.2 Will do StartScanningTransponder");
                // A new TVServer is created on each Start, and Stop and CheckForChannels use that
                // instance.
                nativeHelper = new TVServer();
                nativeHelper.StartScanningTransponder(board, fakeService);

                Logger.Debug("Start@1.3");
                tunedSince = DateTime.Now;
                // The first point's clock starts 3000 ms from now, which adds that time to every
                // wait measured from tunedSince.
                tunedSince = tunedSince.AddMilliseconds(3000);
 				
                // For example, the third of ten transponders at 522000 kHz shows "(3/10) 522.000"
                // followed by the translated MHz.
                status1 = translatedTextScanning + " (" + (scanFrequencyIndex + 1) + "/" + frequencyCount + ") " + ((double)frequency/1000).ToString("#0.000") + " " + languageServices.GetTranslation("MHz");
 				
                Logger.Debug(status1);
 				
                Logger.Debug("Start@1.4");
                firstMux = true;
             }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error starting DVB-T scan: " + ex.ToString());
                return false;
            }
            Logger.Debug("Start@2");
            return base.Start();
        }

        /// <summary>
        /// Stops tuning, then runs base.Stop, and removes the hidden services last. nativeHelper
        /// must already have been set by Start.
        /// </summary>
        public override void Stop()
        {
            nativeHelper.StopScanningTransponder();
            base.Stop();
			RemoveFakeServices();
        }
		
		
        /// <summary>
        /// Runs the same poll and discards the signal quality.
        /// </summary>
        public override List<Channel> CheckForChannels()
        {
            int quality = 0;
            return CheckForChannels(out quality);
        }

        /// <summary>
        /// Each call polls once. It returns the channels parsed from the current point's service
        /// information, which may be an empty list, and retunes when the point is done. The returns
        /// inside the try that wait for more data skip the retune step at the end, so a point
        /// cannot time out while one of those waits holds. quality stays 0 unless quality checking
        /// is on and a mux is parsed.
        /// </summary>
        public List<Channel> CheckForChannels(out int quality)
        {
            List<Channel> foundChannels = new List<Channel>();
            string transportStreamKey = "";
            int internalWaitTime = maxWaitTime;
            quality = 0;
            string xml = null;

            // Null or empty text means nothing has arrived yet. Parsing is skipped, but the
            // timeout check below still runs.
            xml = nativeHelper.GetServiceDescription();
			
            if (xml != null && xml.Length > 0)
            {
                try
                {
                    // Adds an XML declaration and converts line endings before parsing. Every
                    // ampersand is then escaped so that raw ones in names parse.
                    xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" + xml.Replace("\n", "\r\n");
                    xml = xml.Replace("&", "&amp;");
                     
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);
                    // Results within minWaitTime of tuning are discarded. For example, with
                    // minWaitTime 1500 and 900 ms elapsed, this returns an empty list.
                    if (this.minWaitTime != 0 && this.tunedSince.AddMilliseconds(this.minWaitTime) > DateTime.Now)
                    {
                        TimeSpan elapsedSinceTuned = new TimeSpan(DateTime.Now.Ticks - this.tunedSince.Ticks);
                        MivoLin.Core.Logger.Debug("Less than DVB-T minimum wait time. Ignoring scan results. (" + (int)elapsedSinceTuned.TotalMilliseconds + "ms since tuning)");
                        return foundChannels;
                    }
                    // During the first second after tuning, data without a <Streams> element
                    // counts as incomplete.
                    if (this.tunedSince.AddMilliseconds(1000.0) > DateTime.Now && !xml.Contains("<Streams>"))
                    {
                        MivoLin.Core.Logger.Debug("Got service info, but waiting a bit longer for stream data...");
                        return foundChannels;
                    }
                    string tsName = "";
                    if (doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/ServiceName") != null)
                    {
                        tsName = doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/ServiceName").InnerText.ToString();
                    }
                    MivoLin.Core.Logger.Debug(tsName);
                    
                    // The TSID comes from the service description table, else from the virtual
                    // channel table, else it stays 0.
                    int tsid = 0;
                    if (doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/TransportStreamID") != null)
                    {
                        tsid = int.Parse(doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/TransportStreamID").InnerText);
                    }
                    else if (doc.SelectSingleNode("/ServiceInformation/TerrestrialVirtualChannelTable/TransportStreamID") != null)
                    {
                        tsid = int.Parse(doc.SelectSingleNode("/ServiceInformation/TerrestrialVirtualChannelTable/TransportStreamID").InnerText);
                    }
                    transportStreamKey = ":" + tsid;
                    // A TSID equal to the one seen when the previous point ended means the device
                    // is still reporting the old mux. For example, both give ":1025". Parsing is
                    // skipped, so only the timeout can move the scan on.
                    if (transportStreamKey == this.lastTransportStreamKey)
                    {
                        MivoLin.Core.Logger.Debug("Skipping transport stream because it looks like data from the last one");
                    }
                    else
                    {
                        MivoLin.Core.Logger.Debug("This TSID is " + tsid);
                        // LCN gate: when no service carries an LCN, the code waits for a network
                        // information table covering this TSID.
                        bool gotLCN = false;
                        foreach (XmlNode node in doc.SelectNodes("/ServiceInformation/ServiceDescriptorTable/Service"))
                        {
                            if (node.SelectSingleNode("LCN") != null)
                            {
                                MivoLin.Core.Logger.Debug("One or more channels in this mux have LCN info: \r\n" + node.InnerXml);
                                gotLCN = true;
                                break;
                            }
                        }
                        if (!gotLCN)
                        {
                            // The first time a point has no LCN, the extraWaitLCN deadline starts
                            // unless a matching table is already present, in which case parsing
                            // goes on at once.
                            if (this.lcnWaitUntil == DateTime.MinValue)
                            {
                                if (doc.SelectSingleNode("/ServiceInformation/NetworkInformationTable") == null)
                                {
                                    MivoLin.Core.Logger.Debug("Got service info, but waiting a bit longer for LCN data... (1)");
                                    this.lcnWaitUntil = DateTime.Now.AddMilliseconds(this.extraWaitLCN);
                                    return foundChannels;
                                }
                                if (doc.SelectSingleNode("/ServiceInformation/NetworkInformationTable[@TSID=" + tsid + "]") == null)
                                {
                                    MivoLin.Core.Logger.Debug("Got service info, but waiting a bit longer for LCN data for this tsid...");
                                    this.lcnWaitUntil = DateTime.Now.AddMilliseconds(this.extraWaitLCN);
                                    return foundChannels;
                                }
                            }
                            // While the deadline runs, polls keep waiting for the matching table.
                            // Once it passes, services are parsed without it. For example, with
                            // extraWaitLCN at 3000 and no table ever arriving, the channels are
                            // returned on the first poll after those 3000 ms.
                            if (this.lcnWaitUntil > DateTime.Now)
                            {
                                if (doc.SelectSingleNode("/ServiceInformation/NetworkInformationTable") == null)
                                {
                                    MivoLin.Core.Logger.Debug("Got service info, but waiting a bit longer for LCN data... (2)");
                                    return foundChannels;
                                }
                                if (doc.SelectSingleNode("/ServiceInformation/NetworkInformationTable[@TSID=" + tsid + "]") == null)
                                {
                                    MivoLin.Core.Logger.Debug("Got service info, but waiting a bit longer for LCN data for this tsid...");
                                    return foundChannels;
                                }
                            }
                        }
                        bool checkQuality = false;
                        // With quality checking on, signal quality is read, and checkQuality makes
                        // channels already in alreadyGot be returned again.
                        if (MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/CheckQualityDuringScan", "true") == "true")
                        {
                            MivoLin.Core.Logger.Debug("Received XML");
                            quality = this.nativeHelper.GetSignalQuality();
                            MivoLin.Core.Logger.Debug("Received XML from scan, with reported quality: " + quality);
                            checkQuality = true;
                        }
                        MivoLin.Core.Logger.Debug("Received XML from scan: \r\n" + xml.Replace("\n", "\r\n"));

                        int onid = 0;
                        if (doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/OriginalNetworkID") != null)
                        {
                            onid = int.Parse(doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/OriginalNetworkID").InnerText);
                        }
                        bool fromVirtualChannelTable = false;
                        // Uses DVB service entries and falls back to ATSC virtual channel entries
                        // when there are none.
                        XmlNodeList nodes = doc.SelectNodes("/ServiceInformation/ServiceDescriptorTable/Service");
                        if (nodes.Count == 0)
                        {
                            nodes = doc.SelectNodes("/ServiceInformation/TerrestrialVirtualChannelTable/Channel");
                            fromVirtualChannelTable = true;
                        }
                        foreach (XmlNode node in nodes)
                        {
                            int serviceType = 0;
                            if (node.SelectSingleNode("StreamType") != null)
                            {
                                serviceType = int.Parse(node.SelectSingleNode("StreamType").InnerText);
                            }
                            XmlNode streamsNode = node.SelectSingleNode("Streams");
                            // CheckStreamType may replace the type based on the stream list.
                            serviceType = this.CheckStreamType(serviceType, streamsNode);
                            // Virtual channel entries ignore the stream-based type. ServiceType 3
                            // maps to 2, 7 maps to 31, and anything else maps to 1.
                            if (fromVirtualChannelTable)
                            {
                                serviceType = 1;
                                switch (int.Parse(node.SelectSingleNode("ServiceType").InnerText))
                                {
                                    case 3:
                                        serviceType = 2;
                                        break;
                                    case 7:
                                        serviceType = 31;
                                        break;
                                }
                            }
                            int sid = 0;
                            if (fromVirtualChannelTable)
                            {
                                sid = int.Parse(node.SelectSingleNode("ProgramNumber").InnerText);
                            }
                            else
                            {
                                sid = int.Parse(node.SelectSingleNode("ServiceID").InnerText);
                            }
                            // This TSID, ONID and SID combination is forced to type 25.
                            if (tsid == 1 && onid == 32766 && (sid == 82 || sid == 83 || sid == 85))
                            {
                                MivoLin.Core.Logger.Debug("Forcing DMB-T H.264");
                                serviceType = 25;
                            }

                            // Looks up per-service overrides in settings, matched on SID, TSID and
                            // ONID. For example, SID 5, TSID 1 and ONID 2 select
                            // Service[@SID="5"][@TSID="1"][@ONID="2"].
                            XmlNode specialCaseNode = SystemSettings.GetInstance().GetSettingNode(string.Concat(new object[]
			                {
			                    "/Settings/SpecialCaseService/Service[@SID=\"",
			                    sid,
			                    "\"][@TSID=\"",
			                    tsid,
			                    "\"][@ONID=\"",
			                    onid,
			                    "\"]"
			                }));
                            if (specialCaseNode != null && specialCaseNode.SelectSingleNode("StreamType") != null)
                            {
                                serviceType = int.Parse(specialCaseNode.SelectSingleNode("StreamType").InnerText);
                            }

                            int runningStatus = 0;
                            if (node.SelectSingleNode("RunningStatus") != null)
                            {
                                runningStatus = int.Parse(node.SelectSingleNode("RunningStatus").InnerText);
                            }
                            var dvbChannel = new Channel();
                            string preferredName = "";
                            if (fromVirtualChannelTable)
                            {
                                preferredName = node.SelectSingleNode("ShortName").InnerText;
                            }
                            else
                            {
                                preferredName = node.SelectSingleNode("ServiceName").InnerText;
                            }
                            dvbChannel.PreferredName = preferredName;
                        	
                            // Names containing "(Internet)" get type 3, which the filter below
                            // rejects.
                            if (dvbChannel.PreferredName.Contains("(Internet)"))
                            {
                                serviceType = 3;
                            }
                            // Only running status 0, 1, 2 or 4 combined with one of the listed
                            // types becomes a channel. Everything else is logged as skipped.
                            if ((runningStatus == 4 || runningStatus == 1 || runningStatus == 2 || runningStatus == 0) && (serviceType == 1 || serviceType == 2 || serviceType == 10 || serviceType == 17 || serviceType == 22 || serviceType == 25 || serviceType == 133 || serviceType == 134 || serviceType == 31 || serviceType == 4132))
                            {
                                int preferredNumber = sid;
                                int lcn = 0;
                                if (node.SelectSingleNode("LCN") != null)
                                {
                                    lcn = int.Parse(node.SelectSingleNode("LCN").InnerText);
                                    dvbChannel.LCN = lcn;
                                }
                                // A special-case ServiceName replaces the name, and a special-case
                                // LCN sets the local preferredNumber.
                                if (specialCaseNode != null)
                                {
                                    if (specialCaseNode.SelectSingleNode("ServiceName") != null)
                                    {
                                        preferredName = specialCaseNode.SelectSingleNode("ServiceName").InnerText;
                                    }
                                    if (specialCaseNode.SelectSingleNode("LCN") != null)
                                    {
                                        preferredNumber = int.Parse(specialCaseNode.SelectSingleNode("LCN").InnerText);
                                    }
                                }
                                // Frequency, offset and bandwidth are those of the current tuning
                                // point.
                                dvbChannel.SourceType = this.GetServiceType();
                                dvbChannel.ChannelNumber = 0;
                                dvbChannel.Frequency = this.GetFreqActual();
                                dvbChannel.Offset = this.GetOffset();
                                dvbChannel.SymbolRate = this.GetSymbolRate();
                                dvbChannel.PreferredNumber = preferredNumber;
                                dvbChannel.PreferredName = preferredName;
                                dvbChannel.SID = sid;
                                dvbChannel.TSID = tsid;
                                dvbChannel.ONID = onid;
                                dvbChannel.Encrypted = false;
                                if (node.SelectSingleNode("Encrypted") != null && node.SelectSingleNode("Encrypted").InnerText == "1")
                                {
                                    dvbChannel.Encrypted = true;
                                }
                                // PreferredNumber is set to 0 here. Only the Singapore and
                                // virtual-channel branches below set it again.
                                dvbChannel.PreferredNumber = 0;
                                if (node.SelectSingleNode("LCN") != null)
                                {
                                    lcn = int.Parse(node.SelectSingleNode("LCN").InnerText);
                                    dvbChannel.LCN = lcn;
                                }
                                // In Singapore, a service without an LCN is numbered 800 plus its
                                // ServiceID. For example, ServiceID 12 gives 812, which is also
                                // stored as its LCN.
                                if (MivoLin.Core.SystemSettings.GetInstance().GetCountryName() == "Singapore")
                                {
                                    MivoLin.Core.Logger.Debug("Singapore...");
                                    if (node.SelectSingleNode("LCN") == null)
                                    {
                                        MivoLin.Core.Logger.Debug("...no LCN");
                                        dvbChannel.PreferredNumber = 800 + int.Parse(node.SelectSingleNode("ServiceID").InnerText);
                                        dvbChannel.LCN = dvbChannel.PreferredNumber;
                                        MivoLin.Core.Logger.Debug("...channel.preferredNumber=" + dvbChannel.PreferredNumber);
                                    }
                                }
                                // Virtual channels are numbered by Major and Minor, replacing any
                                // number set above.
                                if (fromVirtualChannelTable)
                                {
                                    dvbChannel.PreferredNumber = int.Parse(node.SelectSingleNode("Major").InnerText);
                                    dvbChannel.PreferredMinor = int.Parse(node.SelectSingleNode("Minor").InnerText);
                                }
                                dvbChannel.ServiceType = serviceType;
                                string typeText = "";
                                // Maps the accepted types to a description. Any type not listed
                                // gets the MPEG2 SD text.
                                if (serviceType == 1)
                                {
                                    typeText = "MPEG2 " + languageServices.GetTranslation("SD");
                                }
                                else if (serviceType == 2)
                                {
                                    typeText = languageServices.GetTranslation("Digital Radio");
                                }
                                else if (serviceType == 10)
                                {
                                    typeText = languageServices.GetTranslation("Digital Radio") + " (AAC)";
                                }
                                else if (serviceType == 17)
                                {
                                    typeText = "MPEG2 " + languageServices.GetTranslation("HD");
                                }
                                else if (serviceType == 22)
                                {
                                    typeText = "H.264 " + languageServices.GetTranslation("SD");
                                }
                                else if (serviceType == 25)
                                {
                                    typeText = "H.264 " + languageServices.GetTranslation("HD");
                                }
                                else if (serviceType == 31 || serviceType == 4132)
                                {
                                    typeText = "HEVC";
                                }
                                else
                                {
                                    typeText = "MPEG2 " + languageServices.GetTranslation("SD");
                                }
                                // The suffix follows the broadcast Encrypted flag. A special-case
                                // Encrypted value changes only the channel's Encrypted property.
                                if (dvbChannel.Encrypted)
                                {
                                    typeText += " - encrypted";
                                }
                                if (specialCaseNode != null && specialCaseNode.SelectSingleNode("Encrypted") != null)
                                {
                                    if (specialCaseNode.SelectSingleNode("Encrypted").InnerText == "0")
                                    {
                                        dvbChannel.Encrypted = false;
                                    }
                                    else
                                    {
                                        dvbChannel.Encrypted = true;
                                    }
                                }
                                dvbChannel.Description = typeText;
                                dvbChannel.ImpliedMapping = this.board;

                                MivoLin.Core.Logger.Debug("Channel:" + dvbChannel.PreferredName + ",  Freq:" + dvbChannel.Frequency + ", Offset:" + dvbChannel.Offset);

                                // For example, SID 5, TSID 1 and ONID 2 give the key "5:1:2". When
                                // checkQuality returns a repeat, the key is added to alreadyGot
                                // again.
                                string existingChannelKeyString = string.Concat(new object[]
			                    {
			                        dvbChannel.SID,
			                        ":",
			                        dvbChannel.TSID,
			                        ":",
			                        dvbChannel.ONID
			                    });
                                if (!this.alreadyGot.Contains(existingChannelKeyString) || checkQuality)
                                {
                                    foundChannels.Add(dvbChannel);
                                    alreadyGot.Add(existingChannelKeyString);
                                }


                            }
                            else
                            {
                                // For virtual-channel entries the SID is their ProgramNumber.
                                int skippedSid = sid;
                                string name = "";
                                if (node.SelectSingleNode("ServiceName") != null)
                                {
                                    name = "   Name:" + node.SelectSingleNode("ServiceName").InnerText;
                                }
                                MivoLin.Core.Logger.Debug("Skipping service type: 0x" + serviceType.ToString("X") + "   SID:" + skippedSid + name);
                            }
                        }
                        // Each LCN entry of the network information tables is stored under
                        // "TSID:ServiceID", with later entries replacing earlier ones. A missing
                        // attribute or a non-numeric value throws into the catch below, after this
                        // poll's channels were built.
                        XmlNodeList lcnNodes = doc.SelectNodes("/ServiceInformation/NetworkInformationTable/LCN");
                        foreach (XmlNode node in lcnNodes)
                        {
                            if (this.lcnMap == null)
                            {
                                this.lcnMap = new Dictionary<string, int>();
                            }
                            string LCN = node.InnerText;
                            string key = node.Attributes["TSID"].InnerText + ":" + node.Attributes["ServiceID"].InnerText;
                            this.lcnMap[key] = Convert.ToInt32(LCN);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors are logged. Channels built before the error are still returned,
                    // and the timeout check still runs.
                    Logger.Error("Unexpected error parsing channels: " + ex.ToString());
                }
            }
            // The point ends when maxWaitTime has passed since tunedSince or when this poll found
            // channels.
            if (tunedSince.AddMilliseconds(internalWaitTime) < DateTime.Now || foundChannels.Count > 0)
            {
                // Stores this poll's TSID key, which is empty if nothing was parsed, so stale data
                // can be recognised after retuning.
                lastTransportStreamKey = transportStreamKey;

                // With offset scanning and no channels, the index moves only after the below
                // position; otherwise the stage cycle tries the next position of the same
                // frequency. Finding channels, or scanning without offsets, moves on at once, and
                // setting BELOW makes the next frequency start at its centre.
                if (needsOffsetScanning == true && foundChannels.Count == 0)
                {
                    if (offsetStage == OffsetStage.BELOW)
                    {
                        scanFrequencyIndex++;
                    }
                }
                else
                {
                    scanFrequencyIndex++;
                    if (needsOffsetScanning == true)
                        offsetStage = OffsetStage.BELOW;
                }
		
                // Reaching the count of frequencies ends the scan.
                if (scanFrequencyIndex >= frequencyCount)
                {
                    // Stops tuning, removes the hidden services and marks the scan complete. The
                    // final poll's channels are still returned.
                    nativeHelper.StopScanningTransponder();
					RemoveFakeServices();
                    status1 = translatedTextScanComplete;
                    scanning = false;
                    return foundChannels;
                }

				if (needsOffsetScanning == true)
                {
					// The carrier offset depends on the bandwidth of the transponder now selected.
					int carrierOffset = 0;
					if (scanBandwidth[scanFrequencyIndex] == 7)	
					  carrierOffset = 125;
					else
					  carrierOffset = 166;	
					
					// The stage cycle runs CENTER (0), then ABOVE (+offset), then BELOW (-offset),
					// then CENTER of the next index. For example, 506000 kHz at 8 MHz with nothing
					// found tunes 506000, 506166 and 505834, then the next frequency's centre.
					if (offsetStage == OffsetStage.CENTER)
					{
						frequency = scanFrequencies[scanFrequencyIndex];
                        bandwidth = scanBandwidth[scanFrequencyIndex];
                        storedOffsetSize = carrierOffset;
                        offsetStage = OffsetStage.ABOVE;
					} else if (offsetStage == OffsetStage.ABOVE)
                    {
                        frequency = scanFrequencies[scanFrequencyIndex];
                        bandwidth = scanBandwidth[scanFrequencyIndex];
                        storedOffsetSize = -carrierOffset;
                        offsetStage = OffsetStage.BELOW;
					} else if (offsetStage == OffsetStage.BELOW)
                    {
                        frequency = scanFrequencies[scanFrequencyIndex];
                        bandwidth = scanBandwidth[scanFrequencyIndex];
                        storedOffsetSize = 0;
                        offsetStage = OffsetStage.CENTER;
					}
					
				}
				else
                { 
                    frequency = scanFrequencies[scanFrequencyIndex];
                    bandwidth = scanBandwidth[scanFrequencyIndex];		   
				}
				
                // Retunes by scanning the hidden service that the constructor created for this
                // tuning point.
                int fakeService = frequencyServiceIDMap[frequency + storedOffsetSize];
                nativeHelper.StartScanningTransponder(board, fakeService);
			
                firstMux = false;
                
                // A new point restarts the LCN wait. tunedSince becomes now, without the 3000 ms
                // added by Start.
                lcnWaitUntil = DateTime.MinValue;

                tunedSince = DateTime.Now;
                status1 = translatedTextScanning + " (" + (scanFrequencyIndex + 1) + "/" + frequencyCount + ") " + ((double)frequency/1000).ToString("#0.000") + " " + languageServices.GetTranslation("MHz"); 
                // The status shows the offset as a suffix. For example, +166 gives " +166KHz" and
                // -125 gives " -125KHz".
                if (needsOffsetScanning == true)
                {
                    if (storedOffsetSize > 0)
                    {
                        status1 += " +" + storedOffsetSize + "KHz";
                    }
                    else if (storedOffsetSize < 0)
                    {
                        status1 += " " + storedOffsetSize + "KHz";
                    }
                }
                Logger.Debug(status1);
            }
			

			
            return foundChannels;
        }
    }
}
