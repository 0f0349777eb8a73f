/*
 * Scans a range of physical Clear QAM or 8VSB channels on a board and turns the service
 * information found on each into Channel objects. Start registers one hidden service per physical
 * channel, from the first to the last number given, then tunes the first. The caller polls
 * CheckForChannels, which parses the native XML and moves to the next physical channel when
 * channels appear or maxWaitTime runs out. After the last channel, it stops tuning, removes the
 * hidden services and clears scanning. Stop does the same cleanup early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;

using NativeMMS;

using MivoLin.Core;


namespace MivoLin.MultiMedia.DeviceScanning
{
    public class ScanQAM : ScanBase
    {
        /// <summary>
        /// Inclusive range of physical channels to scan. The constructor replaces these defaults.
        /// </summary>
        int MinPhysicalChannel = 82;
        int MaxPhysicalChannel = 86;
        /// <summary>
        /// The physical channel being scanned. During Start it also walks the range while the
        /// hidden services are created.
        /// </summary>
        int currentPhysicalChannel;
        /// <summary>
        /// The constructor replaces this with ScanWaitQAM, which defaults to 2000 ms, and then with
        /// any device-specific value.
        /// </summary>
        int maxWaitTime = 2000; // 2 seconds
        /// <summary>
        /// Passed through as the symbol rate of the scanner and of each channel.
        /// </summary>
        int frequencyTable;
        bool vsb;

        DateTime tunedSince = DateTime.MinValue;
        TVServer nativeHelper;
        Dictionary<int, int> physicalChannelServiceIDMap = new Dictionary<int, int>();

        public ScanQAM(Board board, int start, int stop,int frequencyTable,bool vsb=false) : base(board) {
          this.vsb = vsb;

          MinPhysicalChannel=start;
          MaxPhysicalChannel=stop;
          
          this.frequencyTable = frequencyTable;
         
          maxWaitTime = int.Parse(SystemSettings.GetInstance().GetSetting("/Settings/ScanWaitQAM", "2000"));

          maxWaitTime = GetDeviceSpecificWaitTime("QAM", maxWaitTime);
        }

        protected override string GetServiceType() {
            return "Clear QAM";
        }

        /// <summary>
        /// Reports the physical channel rather than a frequency.
        /// </summary>
        public override int GetChannelNumber()
        {
            return currentPhysicalChannel;
        }
        
        public override int GetSymbolRate() {
          return this.frequencyTable;
        }

        public override bool SupportUpFrontSaving()
        {
            return true;
        }

        /// <summary>
        /// Returns 23 when vsb is set and 11 otherwise. The value is stored as each channel's
        /// Modulation.
        /// </summary>
        public override int GetModulation() {
          if (vsb)
            return 23;

          return 11;
        }

        /// <summary>
        /// Clears leftover hidden services, then creates one for each channel from
        /// MinPhysicalChannel to MaxPhysicalChannel inclusive. currentPhysicalChannel is set before
        /// each CreateFakeService call, so GetChannelNumber reports that channel during the call.
        /// If start is above stop, no service is created, and the lookup for the first channel
        /// throws KeyNotFoundException.
        /// </summary>
        public override bool Start() {
           
          RemoveFakeServices();

          currentPhysicalChannel = MinPhysicalChannel;
            while (currentPhysicalChannel <= MaxPhysicalChannel)
            {
                physicalChannelServiceIDMap[currentPhysicalChannel] = CreateFakeService();
                currentPhysicalChannel++;
            }
            
            currentPhysicalChannel = MinPhysicalChannel;

            nativeHelper = new TVServer();
            nativeHelper.StartScanningTransponder(board, physicalChannelServiceIDMap[currentPhysicalChannel]);

            tunedSince = DateTime.Now;
            status1 = "Scanning physical channel " + currentPhysicalChannel;
            return base.Start();
        }

        public override void Stop()
        {
            nativeHelper.StopScanningTransponder();
            base.Stop();
            
			RemoveFakeServices();

        }

        public override List<Channel> CheckForChannels()
        {
            List<Channel> foundChannels = new List<Channel>();

            string xml = null;

            // Service information is not read during the first 1000 ms after tuning.
            if (tunedSince.AddMilliseconds(1000) < DateTime.Now)
            {
                xml = nativeHelper.GetServiceDescription();
            }

            if (xml != null && xml.Length > 0)
            {
                try
                {
                    // Escapes every ampersand so raw ones in names parse.
                    xml = xml.Replace("&", "&amp;");
                    Logger.Debug("Received XML from scan (QAM channel " + currentPhysicalChannel + "): \r\n" + xml.Replace("\n", "\r\n"));
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);

					int tsid = 0;
					if (doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/TransportStreamID") != null)
					{
						tsid = int.Parse(doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/TransportStreamID").InnerText);
					}
     
                    int onid = 0;
                    if (doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/OriginalNetworkID") != null)
                    {
                        onid = int.Parse(doc.SelectSingleNode("/ServiceInformation/ServiceDescriptorTable/OriginalNetworkID").InnerText);
                    }
                    XmlNodeList nodes = doc.SelectNodes("/ServiceInformation/ServiceDescriptorTable/Service");
                    foreach (XmlNode node in nodes)
                    {
                        int serviceType = 0;
                        if (node.SelectSingleNode("StreamType") != null)
                            serviceType = int.Parse(node.SelectSingleNode("StreamType").InnerText); 
						
						// Stream type 27 sets service type 25, and type 36 sets 31, overriding
						// StreamType. When both are present, 36 wins.
						if (node.SelectSingleNode("Streams/Stream[Type=27]") != null)
							serviceType = 25;
						if (node.SelectSingleNode("Streams/Stream[Type=36]") != null)
							serviceType = 31;
						
                        int runningStatus = 0;
                        if (node.SelectSingleNode("RunningStatus") != null)
                            runningStatus = int.Parse(node.SelectSingleNode("RunningStatus").InnerText);

                        // Accepts running status 1, 2 or 4 only, so a missing status, which stays
                        // 0, is rejected. The type must also be one of the listed values.
                        if ((runningStatus == 4 || runningStatus == 1 || runningStatus == 2) && (serviceType == 1 || serviceType == 2 || serviceType == 17 || serviceType == 22 || serviceType == 25 || serviceType == 31))
                        {
                            Channel dvbChannel = new Channel();

                            dvbChannel.SourceType = GetServiceType();
                            dvbChannel.ChannelNumber = currentPhysicalChannel;
                            dvbChannel.Frequency = 0;

                            // The number is 2000 plus the ServiceID and is also used as the LCN.
                            // Results from 10000 to 11999 have 3333 subtracted from
                            // PreferredNumber only. For example, ServiceID 8500 gives 10500, then
                            // 7167, while the LCN stays 10500.
                            dvbChannel.PreferredNumber = 2000 + int.Parse(node.SelectSingleNode("ServiceID").InnerText);
							dvbChannel.LCN = dvbChannel.PreferredNumber;
                            dvbChannel.PreferredName = node.SelectSingleNode("ServiceName").InnerText;
                            dvbChannel.SID = int.Parse(node.SelectSingleNode("ServiceID").InnerText);
                            dvbChannel.TSID = tsid;
                            dvbChannel.ONID = onid;
                            dvbChannel.Encrypted = false;
                            dvbChannel.SymbolRate = this.frequencyTable;
                            dvbChannel.Modulation = this.GetModulation();
							if (dvbChannel.PreferredNumber > 9999 && dvbChannel.PreferredNumber < 12000)
							{
							  dvbChannel.PreferredNumber -= 3333;
							}

                            if (node.SelectSingleNode("Encrypted") != null && node.SelectSingleNode("Encrypted").InnerText == "1")
                                dvbChannel.Encrypted = true;

                            // A service named "Unknown" is renamed with its channel and SID, for
                            // example "Unknown 84.3".
                            if (dvbChannel.PreferredName == "Unknown")
                            {
                                dvbChannel.PreferredName = "Unknown " + currentPhysicalChannel + "." + dvbChannel.SID;
                            }

                            string desc = "";

                            if (serviceType == 1) desc = "MPEG2 SD";
                            if (serviceType == 2) desc = "Audio Only";
                            if (serviceType == 17) desc = "MPEG2 HD";
                            if (serviceType == 22) desc = "H.264 SD";
                            if (serviceType == 25) desc = "H.264 HD";							
                            if (serviceType == 31) desc = "HEVC";

                            // The stored ServiceType is 1 unless the streams include type 27 or
                            // 36. So audio-only and MPEG2 HD services are stored as 1, while the
                            // description keeps their own type.
                            dvbChannel.ServiceType = 1;
							
							if (node.SelectSingleNode("Streams/Stream[Type=27]") != null)
								dvbChannel.ServiceType = 25;
							if (node.SelectSingleNode("Streams/Stream[Type=36]") != null)
								dvbChannel.ServiceType = 31;

                            // With Major and Minor present, the number becomes 2000 plus Major
                            // times 10 plus Minor; for example, 7.1 gives 2071. When
                            // EnableMajorMinorNumbers is "true", it becomes Major instead, with
                            // Minor kept separately and the LCN set to 0.
                            if (node.SelectSingleNode("Major") != null)
                            {
                              desc += " " + node.SelectSingleNode("Major").InnerText + "." + node.SelectSingleNode("Minor").InnerText;
                              dvbChannel.PreferredNumber = 2000 + (int.Parse(node.SelectSingleNode("Major").InnerText) * 10) + (int.Parse(node.SelectSingleNode("Minor").InnerText));
                              dvbChannel.LCN = dvbChannel.PreferredNumber;
			      if ( MivoLin.Core.SystemSettings.GetInstance().GetSetting("/Settings/EnableMajorMinorNumbers", "false") == "true" )
			      {
			      dvbChannel.PreferredNumber = int.Parse(node.SelectSingleNode("Major").InnerText);
			      dvbChannel.PreferredMinor = int.Parse(node.SelectSingleNode("Minor").InnerText);
			      dvbChannel.LCN = 0;
			      }
                            }
                            else
                            {
                              if (dvbChannel.PreferredName != "Unknown")
                              {
                                desc += " " + currentPhysicalChannel + "." + dvbChannel.SID;
                              }
                            }

                            if (node.SelectSingleNode("Encrypted") != null && node.SelectSingleNode("Encrypted").InnerText == "1")
                                desc += " - encrypted";

                            dvbChannel.Description = desc;

                            dvbChannel.ImpliedMapping = this.board;

                            foundChannels.Add(dvbChannel);
                        }
                        else
                        {
                            // A skipped service without a ServiceID node throws into the catch
                            // below.
                            int sid = int.Parse(node.SelectSingleNode("ServiceID").InnerText);
                            string name = "";
                            if (node.SelectSingleNode("ServiceName") != null) name = "   Name:" + node.SelectSingleNode("ServiceName").InnerText;
                            Logger.Debug("Skipping service type: 0x" + serviceType.ToString("X") + "   SID:" + sid + name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors are logged, and any channels built before the error are still
                    // returned.
                    Logger.Error("Unexpected error parsing channels: " + ex.ToString());
                }

                

            }

            
            // Moves on after maxWaitTime, or as soon as one poll yields channels.
            if (tunedSince.AddMilliseconds(maxWaitTime) < DateTime.Now || foundChannels.Count > 0)
            {
                Logger.Debug("Times up for that frequency");
                currentPhysicalChannel++;
                // After MaxPhysicalChannel the scan ends, and this poll's channels are still
                // returned.
                if (currentPhysicalChannel > MaxPhysicalChannel)
                {
                    nativeHelper.StopScanningTransponder();
                    RemoveFakeServices();
                    status1 = translatedTextScanComplete;
                    scanning = false;
                    return foundChannels; //done
                }

                Logger.Debug("About to tune channel: " + currentPhysicalChannel);
                // Retunes by scanning the hidden service that Start created for this physical
                // channel.
                int fakeService = physicalChannelServiceIDMap[currentPhysicalChannel];
                nativeHelper.StartScanningTransponder(board, fakeService);

                Logger.Debug("Tuned");

                tunedSince = DateTime.Now;

                status1 = "Scanning physical channel " + currentPhysicalChannel;
                if (vsb)
                  status1 += " (8VSB)";
            }


            return foundChannels;
        }
    }

}
