/*
 * Plain data for one live-TV channel: its id, name, type and number, and the ids that tie it to a
 * tuner host.
 */
using MediaBrowser.Model.LiveTv;

namespace MediaBrowser.Controller.LiveTv
{
    public class ChannelInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public ChannelType ChannelType { get; set; }
        public string Number { get; set; }
        public string TunerChannelId { get; set; }
        public string TunerHostId { get; set; }
    }
}
