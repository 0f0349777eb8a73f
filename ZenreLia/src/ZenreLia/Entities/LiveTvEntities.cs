/*
 * Holds the state of one running live stream and the XML shape of the tuner status report.
 * LiveStream creates its LiveTVController on the first start and reuses it on later starts,
 * records the stream's file name, and runs a one-second timer that renews the controller's lease.
 * StopLiveTV stops the controller and discards it. Tuners and Tuner map a "Status" root with
 * "Device" children, and each Device has its own "Source" children.
 */
using System;
using System.Timers;
using MivoLin.Core;
using MivoLin.MultiMedia;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZenreLia.Entities
{
    public class LiveStream
    {

        /// <summary>
        /// Fires every 1000 ms; HandleTimer renews the lease while the stream is started.
        /// </summary>
        private readonly Timer _timer = new Timer(1000);

        /// <summary>
        /// A null or empty id is replaced with a new GUID string, so StreamId is never empty.
        /// </summary>
        public LiveStream(string streamId = "")
        {
            StreamId = string.IsNullOrEmpty(streamId) ? Guid.NewGuid().ToString() : streamId;
            _timer.Elapsed += HandleTimer;
        }

        public Channel Channel { get; private set; }
        public bool IsActive { get; private set; }
        public string StreamId { get; private set; }
        public string StreamFile { get; private set; }
        public LiveTVController LiveTVControler { get; private set; }

        /// <summary>
        /// A null channel clears StreamFile, sets Channel to null and returns without touching
        /// IsActive or a controller that is already running. Calling this again on an active stream
        /// restarts the existing controller on the new channel.
        /// </summary>
        public LiveStream StartLiveTV(Channel channel)
        {
            Channel = channel;
            StreamFile = "";
            if (channel == null) return this;
            if (LiveTVControler != null)
            {
                LiveTVControler.StartLiveTV(channel, true);
                StreamFile = LiveTVControler.GetFilename();
                _timer.Start();
            }
            else
            {
                LiveTVControler = new LiveTVController();
                LiveTVControler.StartLiveTV(channel, true);
                StreamFile = LiveTVControler.GetFilename();
                _timer.Start();
            }
            IsActive = true;
            return this;
        }

        /// <summary>
        /// The stream must not be removed from the timer's work before the controller stops. With
        /// no controller there is nothing to stop, and the call returns !IsActive unchanged.
        /// </summary>
        public bool StopLiveTV()
        {
            if (LiveTVControler != null)
            {
                LiveTVControler.Stop();
                Channel = null;
                IsActive = false;
                StreamFile = string.Empty;
                _timer.Stop();
            }
            LiveTVControler = null;
            return !IsActive;
        }

        /// <summary>
        /// Precondition: the controller is set only between StartLiveTV and StopLiveTV.
        /// </summary>
        public string GetLiveTVStatus()
        {
            return LiveTVControler.RenewLease();
        }

        private void HandleTimer(object sender, ElapsedEventArgs e)
        {
            // A tick that runs while StopLiveTV clears the controller renews nothing.
            var controller = LiveTVControler;
            if (controller != null)
                controller.RenewLease();
        }
    }

    /// <summary>
    /// LiveTvManager.GetTunerInfos replaces Id with a 1-based position and fills BoardId from the
    /// matching board.
    /// </summary>
    [XmlRoot("Device")]
    public class Tuner
    {
        
        [XmlElement("Id")]
        public int? Id { get; set; }
        [XmlElement("BoardId")]
        public int? BoardId { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Model")]
        public uint? Model { get; set; }

        [XmlElement("Serial")]
        public uint? Serial { get; set; }

        [XmlElement("Source")]
        public List<Source> Sources { get; set; }
    }

    /// <summary>
    /// Each "Device" child of the "Status" root becomes one Tuner in TunerList.
    /// </summary>
    [XmlRoot("Status")]
    public class Tuners
    {

        [XmlElement("Device")]
        public List<Tuner> TunerList { get; set; }

    }


}
