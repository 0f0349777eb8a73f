/*
 * Converts LiveTvManager results into MediaBrowser live TV types, with numeric ids written as
 * invariant-culture strings. One LiveTvManager is created on first use and shared by all calls on
 * the instance, so a stream started here can be found by StopChannelStream on the same instance. A
 * null board id means no filter for tuners, channels and streams.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MediaBrowser.Controller.LiveTv;
using MediaBrowser.Model.LiveTv;

namespace ZenreLia
{
    public class ServerManager {

        private LiveTvManager _tvManager;

        public event EventHandler<bool> ServerStarted;
        public event EventHandler<bool> ServerStopped;

        /// <summary>
        /// Created on first access and then reused, so the stream list it holds lasts between calls
        /// on one ServerManager.
        /// </summary>
        public LiveTvManager TvManager => _tvManager ?? (_tvManager = new LiveTvManager());

        public List<TunerHostInfo> GetBoards()
        {
            var result = new List<TunerHostInfo>();
            foreach (var board in TvManager.GetBoards())
            {
                result.Add(new TunerHostInfo()
                {
                   Id = board.BoardID.ToString(CultureInfo.InvariantCulture),
                   FriendlyName = board.FriendlyName,
                   DeviceId = board.BoardID.ToString(CultureInfo.InvariantCulture),
                   TunerCount = GetTunerInfos(board.BoardID).Count
                });
            }
            return result;
        }

        public List<LiveTvTunerInfo> GetTunerInfos(int? boardId)
        {
            var result = new List<LiveTvTunerInfo>();
            var tunerInfos = TvManager.GetTunerInfos();
            // Tuners that matched no board have a null BoardId and appear only when there is no
            // filter.
            var tuners = tunerInfos.TunerList.Where(x => !boardId.HasValue || x.BoardId == boardId);
            foreach (var tuner in tuners)
            {
                // A source whose Status contains "Live TV", ignoring case, takes precedence over
                // "Recording"; otherwise the tuner is Available. Disabled is never set here.
                var tunerStatus = LiveTvTunerStatus.Available;
                var liveTvSource = tuner.Sources.Find(x => x.Status.IndexOf("Live TV", StringComparison.OrdinalIgnoreCase) >= 0);
                if (liveTvSource != null)
                {
                    tunerStatus = LiveTvTunerStatus.LiveTv;
                }
                else
                {
                    var recordingSource = tuner.Sources.Find(x => x.Status.IndexOf("Recording", StringComparison.OrdinalIgnoreCase) >= 0);
                    if (recordingSource != null)
                    {
                        tunerStatus = LiveTvTunerStatus.RecordingTv;
                    }
                }
                var res = new LiveTvTunerInfo
                {
                    Id = tuner.Id?.ToString(CultureInfo.InvariantCulture),
                    Name = tuner.Name,
                    Status = tunerStatus
                };
                result.Add(res);
            }
            return result;
        }

        public List<ChannelInfo> GetChannels(int? boardId)
        {
            var result = new List<ChannelInfo>();
            // With a null boardId no board matches, so every channel is returned with a null
            // TunerHostId. With an unknown boardId no channel is returned.
            var tunerHost = TvManager.GetBoards().FirstOrDefault(x => x.BoardID == boardId);
            foreach (var channel in TvManager.GetChannels().Where(x => !boardId.HasValue || tunerHost != null && x.HasMapping(tunerHost)))
            {
                result.Add(new ChannelInfo()
                {
                    Id = channel.ID.ToString(CultureInfo.InvariantCulture),
                    Name = channel.PreferredName,
                    ChannelType = channel.ServiceType == 2 || channel.ServiceType == 10 ? ChannelType.Radio : ChannelType.TV,
                    Number = channel.FormattedPreferredNumber,
                    TunerChannelId = channel.SID.ToString(CultureInfo.InvariantCulture),
                    TunerHostId = tunerHost?.BoardID.ToString(CultureInfo.InvariantCulture)
                });
            }
            return result;
        }


        public string GetChannelStream(int? channelId, string streamId, int? boardId)
        {
            // A null board lets StartLiveTV accept the channel without checking its mapping.
            var board = !boardId.HasValue ? null : TvManager.GetBoards().FirstOrDefault(x => x.BoardID == boardId);
            var stream = TvManager.StartLiveTV(channelId, streamId, board);
            // Exceptions from an invalid channel id pass through to the caller.
            return stream.StreamFile;
        }

        public void StopChannelStream(int? boardId, string streamId)
        {
            // boardId is not used; the stream is found by streamId alone.
            TvManager.StopLiveTV(streamId);
        }

        public string GetSettings(string name)
        {
            return TvManager.GetSettings(name);
        }

        public string SetSettings(string name, string value)
        {
            return TvManager.SetSettings(name, value);
        }

        protected virtual void OnServerStarted(bool e)
        {
            // Does nothing when no handler is subscribed.
            ServerStarted?.Invoke(this, e);
        }

        protected virtual void OnServerStopped(bool e)
        {
            ServerStopped?.Invoke(this, e);
        }
    }
}
