/*
 * Fixed command names, one string constant for each operation, covering server control and the
 * board, tuner, channel, stream and settings queries. Each value is the same text as its
 * constant's name.
 */
namespace Emby.LiveTV.TunerHosts.Norrinix
{
    public static class NorrinixMessageList
    {
        public const string StartServer = "StartServer";
        public const string StopServer = "StopServer";
        public const string IsRunning = "IsRunning";
        public const string IsAvailable = "IsAvailable";
        public const string GetTunerInfos = "GetTunerInfos";
        public const string GetChannels = "GetChannels";
        public const string GetChannelStream = "GetChannelStream";
        public const string GetChannelStreamMediaSources = "GetChannelStreamMediaSources";
        public const string GetSettings = "GetSettings";
        public const string SetSettings = "SetSettings";
        public const string StopChannelStream = "StopChannelStream";
        public const string GetBoards = "GetBoards";
    }
}
