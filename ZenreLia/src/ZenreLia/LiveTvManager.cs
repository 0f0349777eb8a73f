/*
 * Links the tuner hardware library to ZenreLia's entities. Live streams are kept by id in a shared
 * list. GetLiveTVStream finds a stream or creates it, and both starting and stopping go through
 * it. GetTunerInfos parses the TV server's status XML and adds board and source ids by matching
 * each device's model and serial and its mapped source type names. Settings are read and written
 * under a "/Settings/" path.
 */
using System;
using System.Collections.Generic;
using Emby.LiveTV.TunerHosts.Norrinix;
using ZenreLia.Entities;

using NativeMMS;

using MivoLin.Core;
using MivoLin.MultiMedia;
using WinTVPublic;

namespace ZenreLia
{
    public class LiveTvManager
    {
        private ServiceFactory _serviceFactory;
        /// <summary>
        /// Guarded by a lock on the list itself in GetLiveTVStream and StopLiveTV.
        /// </summary>
        public List<LiveStream> LiveTVStreams { get; } = new List<LiveStream>();

        public List<Board> GetBoards()
        {
            return Board.GetAllBoards();
        }

        public Tuners GetTunerInfos()
        {
            // Raw ampersands in the status text would make the XML invalid, and DeserializeXml
            // would then return null.
            var tuners = IpcSerializers.DeserializeXml<Tuners>(new TVServer().GetServerStatus().Replace("&", "&amp;"));
            // Ids follow document order, so the third Device gets Id 3 whatever Id the XML
            // carried.
            var counter = 1;
            foreach (var tuner in tuners.TunerList)
            {
                tuner.Id = counter++;
                // A board matches only when both Model and Serial are equal. The board list is
                // read again for each tuner.
                var board = GetBoards().Find(x => x.ModelNo == tuner.Model && x.SerialNo == tuner.Serial);
                if (board != null)
                {
                    tuner.BoardId = board.BoardID;
                    foreach (var source in tuner.Sources)
                    {
                        // The XML Type is translated first, for example "DVBT" to "DVB-T", and
                        // then compared exactly and case-sensitively. When nothing matches, Id and
                        // DeviceSourceType stay null.
                        var deviceSource = board.Sources.Find(x => String.Compare(x.SourceType, SourceMapping(source.Type), StringComparison.InvariantCulture) == 0);
                        source.Id = deviceSource?.DeviceSourceID;
                        source.DeviceSourceType = deviceSource?.SourceType;
                    }
                }
            }
            return tuners;
        }

        public List<Channel> GetChannels()
        {
            return Channel.GetAllChannels();
        }
        /// <summary>
        /// The channel must have the given ID and, when a board is given, a mapping to that board;
        /// otherwise an IndexOutOfRangeException is thrown.
        /// </summary>
        public LiveStream StartLiveTV(int? channelId, string streamId, Board board)
        {
            var channel = GetChannels().Find(x => x.ID == channelId && (board == null || x.HasMapping(board)));
            if (channel == null) throw new IndexOutOfRangeException("Invalid channel Id");
            return StartLiveTV(channel, streamId);
        }

        /// <summary>
        /// The stream is looked up or created by id before starting, so an unknown, null or empty
        /// id registers a new stream, and a null or empty id gets a GUID.
        /// </summary>
        public LiveStream StartLiveTV(Channel channel, string streamId)
        {
            if (channel == null) throw new IndexOutOfRangeException("Invalid channel");
            var stream = GetLiveTVStream(streamId);
            return stream.StartLiveTV(channel);
        }

        /// <summary>
        /// The stream leaves the list before it is stopped. Because the lookup creates a stream on
        /// a miss, an unknown id registers a new stream, removes it and stops it with nothing
        /// running.
        /// </summary>
        public bool StopLiveTV(string streamId)
        {
            if (streamId == null) throw new IndexOutOfRangeException("Invalid streamId");
            var stream = GetLiveTVStream(streamId);
            if (stream == null) throw new IndexOutOfRangeException("No live stream to stop");
            if (stream != null)
            {
                lock (LiveTVStreams)
                {
                    LiveTVStreams.Remove(stream);
                }
            }
            return stream.StopLiveTV();
        }

        public string GetSettings(string name)
        {
            var settings = SystemSettings.GetInstance();
            // For example, name "Foo" reads "/Settings/Foo", and the result is "" when the setting
            // is absent.
            return settings.GetSetting("/Settings/" + name, "");
        }

        public string SetSettings(string name, string newValue)
        {
            // A null or empty value writes and saves nothing, but it is still returned.
            if (!String.IsNullOrEmpty(newValue))
            {
                var settings = SystemSettings.GetInstance();
                settings.SetSetting("/Settings/" + name, newValue);
                settings.Save();
            }
            return newValue;
        }

        /// <summary>
        /// Find and create happen under one lock, so callers passing the same id get the same
        /// instance.
        /// </summary>
        public LiveStream GetLiveTVStream(string streamId)
        {
            lock (LiveTVStreams)
            {
                var stream = LiveTVStreams.Find(x => x.StreamId == streamId);
                if (stream == null)
                {
                    stream = new LiveStream(streamId);
                    LiveTVStreams.Add(stream);
                }
                return stream;
            }
        }

        /// <summary>
        /// Unknown codes map to "".
        /// </summary>
        private string SourceMapping(string source)
        {
            switch (source)
            {
                case "DVBT": return "DVB-T";
                case "DVBC": return "DVB-C";
                case "ANALOG": return "Analog Tuner";
                case "FM": return "FM";
                case "ATSC": return "ATSC";
                case "QAM": return "QAM";
            }
            return "";
        }


    }
}
