/*
 * Two plain data holders: a tuner host with its device id and tuner count, and a single tuner with
 * its status.
 */
namespace MediaBrowser.Model.LiveTv
{
    public class TunerHostInfo
    {
        public string Id { get; set; }
        public string FriendlyName { get; set; }
        public string DeviceId { get; set; }
        public int TunerCount { get; set; }
    }

    public class LiveTvTunerInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public LiveTvTunerStatus Status { get; set; }
    }
}
