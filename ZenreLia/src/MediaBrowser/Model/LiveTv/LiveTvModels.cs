/*
 * Enumerations for a channel's kind and a tuner's current use.
 */
namespace MediaBrowser.Model.LiveTv
{
    public enum ChannelType
    {
        TV,
        Radio
    }

    public enum LiveTvTunerStatus
    {
        Available,
        Disabled,
        RecordingTv,
        LiveTv
    }

}
