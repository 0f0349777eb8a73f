/*
 * A command-line front end. The first argument names the command, matched case-insensitively, and
 * the remaining arguments are positional. Each command builds its own ServerManager and writes its
 * result to stdout as XML or plain text. A missing or unknown command does nothing. A board
 * argument of -1 means no board filter, except in GetTunerInfos. Exceptions, including those from
 * missing arguments, are caught and printed instead of ending the process with an error.
 */
using System;
using Emby.LiveTV.TunerHosts.Norrinix;
using System.Threading;
using System.Globalization;
using ZenreLia.Entities;

namespace ZenreLia
{
    class Program
    {
        static void Main(string[] args)
        {

            // Null or empty args leave method null, and null matches no command.
            var method = args != null && args.Length > 0 ? args[0] : null;
            if (string.Equals(method, "GetBoards", StringComparison.OrdinalIgnoreCase))
            {
                GetBoards();
            }
            else if (string.Equals(method, "GetTunerInfos", StringComparison.OrdinalIgnoreCase))
            {
                GetTunerInfos(args);
            }
            else if (string.Equals(method, "GetChannels", StringComparison.OrdinalIgnoreCase))
            {
                GetChannels(args);
            }
            else if (string.Equals(method, "StopChannelStream", StringComparison.OrdinalIgnoreCase))
            {
                StopChannelStream(args);
            }
            else if (string.Equals(method, "GetChannelStream", StringComparison.OrdinalIgnoreCase))
            {
                GetChannelStream(args);
            }
        }

        /// <summary>
        /// args[1] is the board id, with -1 meaning none, and args[2] is the stream id.
        /// </summary>
        private static void StopChannelStream(string[] args)
        {

            try
            {
                int? boardId = int.Parse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                // "3" gives board 3, and "-1" gives null, which means no board filter.
                boardId = boardId == -1 ? null : boardId;
                var streamId = args[2];
                var manager = new ServerManager();
                manager.StopChannelStream(boardId, streamId);

            }
            catch (Exception e)
            {
                Console.Out.Write(e.Message + Environment.NewLine + e.StackTrace);
            }

        }

        /// <summary>
        /// args[1] is the board id, with -1 meaning none, args[2] the channel id and args[3] the
        /// stream id. On success the first output line is the stream's file path.
        /// </summary>
        private static void GetChannelStream(string[] args)
        {

            try
            {
                int? boardId = int.Parse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                boardId = boardId == -1 ? null : boardId;
                var channelId = int.Parse(args[2], NumberStyles.Integer, CultureInfo.InvariantCulture);
                var streamId = args[3];
                var manager = new ServerManager();
                var streamFile = manager.GetChannelStream(channelId, streamId, boardId);
                // An empty or whitespace path counts as a failure to open.
                if (string.IsNullOrWhiteSpace(streamFile))
                {
                    Console.Out.WriteLine("error opening live stream");
                }
                else
                {
                    // This process has to keep running after the path is printed, because the
                    // lease-renewing timer lives inside it.
                    Console.Out.WriteLine(streamFile);
                    // Blocks until 'q' arrives on stdin, keeping the process and its
                    // lease-renewing timer alive; the end of stdin (-1) stops the stream too.
                    int key;
                    while ((key = Console.Read()) != 'q' && key != -1)
                    {
                        Thread.Sleep(500);
                    }
                    // Reached on 'q' or at the end of input, so closing stdin also ends the
                    // stream.
                    manager.StopChannelStream(boardId, streamId);
                }
            }
            catch (Exception e)
            {
                // Unlike the other commands, an error is printed as one prefixed line without the
                // stack trace.
                Console.Out.WriteLine("error opening live stream:" + e.Message);
            }

        }

        private static void GetChannels(string[] args)
        {
            try
            {
                int? boardId = int.Parse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                boardId = boardId == -1 ? null : boardId;
                var manager = new ServerManager();
                var channels = manager.GetChannels(boardId);
                // The list's runtime type is passed as an extra type. If serialization fails,
                // SerializeXml returns "", so nothing is printed.
                Console.Out.Write(IpcSerializers.SerializeXml(channels, channels.GetType()));
            }
            catch (Exception e)
            {
                Console.Out.Write(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private static void GetTunerInfos(string[] args)
        {
            try
            {
                // Here -1 is not mapped to null, so the parsed id always filters tuners by
                // BoardId.
                var boardId = int.Parse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture);
                var manager = new ServerManager();
                var tunerInfos = manager.GetTunerInfos(boardId);
                Console.Out.Write(IpcSerializers.SerializeXml(tunerInfos, tunerInfos.GetType()));
            }
            catch (Exception e)
            {
                Console.Out.Write(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Takes no arguments after the command name.
        /// </summary>
        private static void GetBoards()
        {
            try
            {
                var manager = new ServerManager();
                var boards = manager.GetBoards();
                Console.Out.Write(IpcSerializers.SerializeXml(boards, boards.GetType()));
            }
            catch (Exception e)
            {
                Console.Out.Write(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

    }
}
