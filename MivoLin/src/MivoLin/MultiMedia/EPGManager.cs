/*
 * Keeps programme guide events in the privitiaServiceEvents table and answers guide queries from
 * it, through one shared instance reached by GetInstance. The constructor prunes old events,
 * clears rows of xmltv channels, builds a channel key lookup and loads an in-memory cache of
 * stored events nested by tsid and sid. AddNewEpgEvents checks each incoming event against that
 * cache through HasEvent, maps events without a channel through the key lookup, and inserts the
 * rest in one transaction. The query methods each put a connection from DatabaseHelper into the
 * shared connection field, read rows by column position and hand the connection back.
 * TitanDownloader runs on a background thread, streams one day of XML listings at a time and
 * passes each schedules section to AddNewEpgEvents; SetRRTXml loads rating region tables from XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using MivoLin.Core;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Globalization;
using System.Threading;
using System.Net;
using System.Xml.Serialization;

namespace MivoLin.MultiMedia
{
    /// <summary>
    /// Every member works on the fields of the single instance, and no member takes a lock, so the
    /// background downloader thread and callers on other threads share the caches, the channel
    /// lookup and the connection field as they are.
    /// </summary>
    public class EPGManager
    {
        /// <summary>
        /// The static initializer creates the instance, so the constructor's pruning, cache load
        /// and lookup build have finished by the time GetInstance first returns.
        /// </summary>
        private static EPGManager singleton = new EPGManager();

        /// <summary>
        /// Gives the column order that every reader in this class indexes by position: 0 tsid, 1
        /// onid, 2 sid, 3 id, 4 start_time, 5 end_time, 6 title, 7 description, 8 rank, 9 gnid, 10
        /// group_id, 11 genre1, 12 genre2, 13 subtitle, 14 channel_id. Queries that also read
        /// artwork_url add it at position 15.
        /// </summary>
        private const string COLUMNS_FOR_GetListings = "tsid, onid, sid, id, start_time, end_time, title, description, rank, gnid, group_id, genre1, genre2, subtitle, channel_id";

        /// <summary>
        /// Maps tsid to a Hashtable of sid, which maps to a Hashtable of stored-event keys. The
        /// keys are the int event ids from the constructor's first pass and
        /// "eventID:dayOfYear:hour" strings, which are the only ones HasEvent tests.
        /// </summary>
        Hashtable tsidLists = new Hashtable();

        /// <summary>
        /// Almost every method overwrites this field with a fresh connection from DatabaseHelper,
        /// so AddNewEpgEvents and SetRRTXml, which use it without fetching one, run on whichever
        /// connection was assigned last.
        /// </summary>
        private DbConnection connection = null;

        /// <summary>
        /// Prepared once in the constructor with fifteen placeholders in the same order as its
        /// column list; parameters are positional, so the Add calls must keep that order.
        /// </summary>
        private DbCommand insertCommand = null;

        /// <summary>
        /// Counts distinct event ids loaded at startup plus every row inserted since; deletes do
        /// not lower it, so it appears only in debug logging.
        /// </summary>
        private int totalEvents = 0;

        private Dictionary<string, DateTime> listingsCleared = new Dictionary<string, DateTime>();

        /// <summary>
        /// Remains null until StartTitanDownloader first runs and is never reset, so at most one
        /// downloader thread is ever started.
        /// </summary>
        private Thread titanDownloadThread = null;

        private Thread gracenoteDownloadThread = null;

        /// <summary>
        /// Written by the downloader thread once per day it fetches and read by
        /// GetTitanDownloadStatus without synchronisation.
        /// </summary>
        private string titanDownloadStatus = "";

        /// <summary>
        /// Maps a "tsid:onid:sid" style key to a channel ID so that events arriving with channelID
        /// 0 can be assigned to a channel; entries are added or overwritten but never removed.
        /// </summary>
        private Dictionary<string, int> channelLookup = new Dictionary<string, int>();

        /// <summary>
        /// Set by StartTitanDownloader and read anew on every day of the download loop, so a later
        /// call changes the value used for the days that remain.
        /// </summary>
        private string providerID = null;

        private EPGManager()
        {
            // This connection stays in the field and is not freed here; later inserts through
            // AddNewEpgEvents use the field as they find it.
            DatabaseHelper helper = DatabaseHelper.GetInstance();
            connection = helper.GetDatabaseConnection();

            try
            {
                //Delete old listings for all channels
                DbCommand deleteOldCommand = connection.CreateCommand();
                // The cutoff goes in as a bound parameter rather than being formatted into the
                // SQL, which keeps the comparison independent of date formatting.
                deleteOldCommand.CommandText = "delete from privitiaServiceEvents where end_time < ?";
                deleteOldCommand.Parameters.Add(helper.GetDatabaseParameter("@end_time", DbType.DateTime));

                // Takes local midnight of today, converts it to UTC, then goes back two days. At
                // UTC+2 local midnight becomes 22:00 UTC of the previous day, so rows that ended
                // before 22:00 UTC three calendar days back are removed.
                DateTime oldDate = DateTime.Now.Date.ToUniversalTime().AddDays(-2);
                // Rebuilding the value keeps only whole seconds and gives it an Unspecified kind,
                // the same form the query methods use for their "now" values.
                DateTime cleanOldDate = new DateTime(oldDate.Year, oldDate.Month, oldDate.Day, oldDate.Hour, oldDate.Minute, oldDate.Second);

                deleteOldCommand.Parameters[0].Value = cleanOldDate;
                deleteOldCommand.Parameters[0].DbType = DbType.DateTime;
                deleteOldCommand.ExecuteNonQuery();

                deleteOldCommand.Dispose();
            }
            catch (Exception ex)
            {
                // A failed prune is only logged; construction carries on to build the lookup and
                // cache.
                Logger.Error("Unexpected error removing old listings: " + ex.ToString());
            }

            // Any exception in this block stops the rest of it, leaving the channel lookup, the
            // cache and insertCommand filled only as far as they had got.
            try
            {
                List<Channel> channels = Channel.GetAllChannels();
                foreach (Channel channel in channels)
                {
                    // Rows of xmltv channels are deleted by channel_id at startup, and a failure
                    // there is silently ignored. The continue gives these channels no lookup key,
                    // so events that arrive with channelID 0 are never mapped to them.
                    if (channel.EpgSource.ToLower().StartsWith("xmltv"))
                    {
                        try
                        {
                            DbCommand deleteCommand = connection.CreateCommand();
                            deleteCommand.CommandText = "delete from privitiaServiceEvents where channel_id = " + channel.ID;
                            deleteCommand.ExecuteNonQuery();
                            deleteCommand.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                        continue;
                    }

                    if (channel.EpgSource.ToLower().StartsWith("vw:"))
                    {
                        // Virtual channels with a "vw:" source use the text after the prefix as
                        // the tsid part. For source "vw:123" and ONID 5 the key is "123:5:0",
                        // which matches events that carry tsid 123, onid 5 and sid 0.
                        string key = channel.EpgSource.Substring(3) + ":" + channel.ONID + ":0";
                        channelLookup[key] = channel.ID;
                    }
                    else if (channel.EpgSource.ToLower().StartsWith("vh:"))
                    {
                        // With a "vh:" source the channel ID takes the tsid slot, so channel 7
                        // gets "7:0:0", the same shape DeleteEventsForChannel uses for these rows.
                        string key = channel.ID + ":0:0";
                        channelLookup[key] = channel.ID;
                    }
                    else if (!channel.EpgSource.ToLower().StartsWith("gn:"))
                    {
                        string key = channel.TSID + ":" + channel.ONID + ":" + channel.SID;
                        channelLookup[key] = channel.ID;
                    }
                }

                //Load previously stored listings into the "already stored" hashtable
                DbCommand command = connection.CreateCommand();
                // The ordering matters because the loop below creates a new tsid or sid table each
                // time the value changes; unsorted rows would replace a tsid table already built
                // and lose its earlier entries.
                command.CommandText = "select tsid, sid, event_id from privitiaServiceEvents order by tsid, sid";
                DbDataReader reader = command.ExecuteReader();

                // The -1 starting values make the first row open new tables, on the assumption
                // that stored ids are not negative.
                int lastTSID = -1;
                Hashtable lastTSIDList = new Hashtable();
                int lastSID = -1;
                Hashtable lastSIDList = new Hashtable();
                this.totalEvents = 0;
                while (reader.Read())
                {
                    int tsid = reader.GetInt32(reader.GetOrdinal("tsid"));
                    int sid = reader.GetInt32(reader.GetOrdinal("sid"));
                    int eventID = reader.GetInt32(reader.GetOrdinal("event_id"));

                    if (tsid != lastTSID)
                    {
                        lastTSID = tsid;
                        lastTSIDList = new Hashtable();
                        tsidLists[tsid] = lastTSIDList;
                        // Resetting lastSID forces a fresh sid table under each new tsid, even
                        // when the sid number equals the one just seen under the previous tsid.
                        lastSID = -1;
                    }

                    if (sid != lastSID)
                    {
                        lastSID = sid;
                        lastSIDList = new Hashtable();
                        lastTSIDList[sid] = lastSIDList;
                    }

                    // Rows that share an event_id under the same tsid and sid, for example repeats
                    // at different times, add to totalEvents only once.
                    if (!lastSIDList.ContainsKey(eventID))
                    {
                        lastSIDList[eventID] = true;
                        totalEvents++;
                    }
                }
                reader.Close();

                // HasEvent looks stored events up by id, day and hour, so those keys are loaded too.
                DbCommand keysCommand = connection.CreateCommand();
                // This second pass finds its tables through the lookups the first pass built.
                // Every tsid and sid it reads was seen there, so the casts find existing tables as
                // long as no rows are added in between.
                keysCommand.CommandText = "select tsid, sid, event_id, start_time from privitiaServiceEvents";
                DbDataReader keysReader = keysCommand.ExecuteReader();
                while (keysReader.Read())
                {
                    Hashtable sidTable = (Hashtable)((Hashtable)tsidLists[keysReader.GetInt32(0)])[keysReader.GetInt32(1)];
                    DateTime start = keysReader.GetDateTime(3);
                    // Key example: event_id 42 starting at 18:30 on day-of-year 32 gives
                    // "42:32:18". Minutes and year are left out, so another start with the same id
                    // in that same hour and day-of-year counts as already stored.
                    sidTable[keysReader.GetInt32(2) + ":" + start.DayOfYear + ":" + start.Hour] = true;
                }
                keysReader.Close();
                // This figure counts distinct ids from the first pass, not the time-keyed entries
                // added just above.
                Logger.Debug("total EPG events loaded from DB: " + this.totalEvents);

                //Create a command for inserting new EPG objects
                insertCommand = connection.CreateCommand();
                // Binds the command to the connection the constructor fetched, which stays in the
                // field.
                insertCommand.Connection = connection;
                insertCommand.CommandText = "insert into privitiaServiceEvents (channel_id,tsid,onid,sid,event_id,start_time,end_time,title,description,rank,gnid,group_id,genre1,genre2,subtitle) values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@channel_id", DbType.Int32));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@tsid", DbType.Int32));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@onid", DbType.Int32));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@sid", DbType.Int32));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@event_id", DbType.Int32));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@start_time", DbType.DateTime));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@end_time", DbType.DateTime));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@title", DbType.String));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@description", DbType.String));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@rank", DbType.Int32));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@gnid", DbType.String));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@group_id", DbType.String));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@genre1", DbType.String));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@genre2", DbType.String));
                insertCommand.Parameters.Add(helper.GetDatabaseParameter("@subtitle", DbType.String));
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error preparing EPG insert statement: " + ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the channel key lookup the same way the constructor does. Its xmltv delete names
        /// a column that does not exist, so it removes nothing before each batch of any source.
        /// </summary>
        private void LoadKeys()
        {
            // Channels are re-read on every call, so channels saved since the previous batch get
            // keys before their events are mapped.
            List<Channel> channels = Channel.GetAllChannels();
            foreach (Channel channel in channels)
            {
                if (channel.EpgSource.ToLower().StartsWith("xmltv"))
                {
                    try
                    {
                        DbCommand deleteCommand = connection.CreateCommand();
                        deleteCommand.CommandText = "delete from privitiaServiceEvents where channel.ID = " + channel.ID;
                        deleteCommand.ExecuteNonQuery();
                        deleteCommand.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    continue;
                }

                // These key shapes must stay identical to the constructor's, because
                // AddNewEpgEvents looks keys up only in the form tsid:onid:sid taken from each
                // event.
                if (channel.EpgSource.ToLower().StartsWith("vw:"))
                {
                    string key = channel.EpgSource.Substring(3) + ":" + channel.ONID + ":0";
                    channelLookup[key] = channel.ID;
                }
                else if (channel.EpgSource.ToLower().StartsWith("vh:"))
                {
                    string key = channel.ID + ":0:0";
                    channelLookup[key] = channel.ID;
                }
                else if (!channel.EpgSource.ToLower().StartsWith("gn:"))
                {
                    string key = channel.TSID + ":" + channel.ONID + ":" + channel.SID;
                    channelLookup[key] = channel.ID;
                }
            }
        }

        /// <summary>
        /// used to refresh channel EPG when we're in a guide
        /// </summary>
        /// <param name="channel"></param>
        public void DeleteEventsForChannel(Channel channel)
        {
            DatabaseHelper helper = DatabaseHelper.GetInstance();
            // The connection is handed back at the end in every case, since the catch below logs
            // and does not rethrow.
            connection = helper.GetDatabaseConnection();
            try
            {
                // The lowercased copy makes the xmltv, "vh:", "titan:" and "vw:" tests
                // case-insensitive; the "GN:" test further down uses the original text instead.
                string source = channel.EpgSource.ToLower();
                if (source.StartsWith("xmltv") || source.StartsWith("vh:") || source.StartsWith("titan:"))
                {
                    DbCommand deleteCommand = connection.CreateCommand();
                    // Rows for xmltv, virtual head-end and Titan channels are identified by tsid =
                    // channel ID with sid and onid both 0.
                    deleteCommand.CommandText = "delete from privitiaServiceEvents where sid=0 and onid=0 and tsid = " + channel.ID; 
                    deleteCommand.ExecuteNonQuery();
                    deleteCommand.Dispose();    
                    // Removing the cache table for sid 0 under this tsid lets HasEvent report
                    // these events as new, so a later feed reinserts them.
                    ForgetStoredEvents(channel.ID, 0);
                }
                else if (source.StartsWith("vw:"))
                {
                    // Viaway rows carry the station as tsid, with sid and onid 0.
                    int station = int.Parse(channel.EpgSource.Substring(3));
                    DbCommand deleteCommand = connection.CreateCommand();
                    deleteCommand.CommandText = "delete from privitiaServiceEvents where sid=0 and onid=0 and tsid = ?";
                    deleteCommand.Parameters.Add(helper.GetDatabaseParameter("@tsid", DbType.Int32));
                    deleteCommand.Parameters[0].Value = station;
                    deleteCommand.ExecuteNonQuery();
                    deleteCommand.Dispose();
                    ForgetStoredEvents(station, 0);
                }
                else if (channel.EpgSource.StartsWith("GN:"))
                {
                    DbCommand deleteCommand = connection.CreateCommand();
                    deleteCommand.CommandText = "delete from privitiaServiceEvents where channel_id = " + channel.ID;
                    deleteCommand.ExecuteNonQuery();
                    deleteCommand.Dispose();
                }
                else
                {
                    DbCommand deleteCommand = connection.CreateCommand();
                    // Deletes by the full triple but then forgets the whole sid table under the
                    // TSID, so cached ids for that sid are dropped whatever their onid.
                    deleteCommand.CommandText = "delete from privitiaServiceEvents where sid=" + channel.SID + " and onid=" + channel.ONID + " and tsid = " + channel.TSID;
                    deleteCommand.ExecuteNonQuery();
                    deleteCommand.Dispose();
                    ForgetStoredEvents(channel.TSID, channel.SID);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error in DeleteEventsForChannel(): " + ex.ToString());
            }
            helper.FreeDatabaseConnection(connection);
        }

        /// <summary>
        /// Drops the "already stored" cache entries of deleted events, so that they are stored again.
        /// </summary>
        internal void ForgetStoredEvents(int tsid, int sid)
        {
            // An unknown tsid does nothing; otherwise every cached key for that sid is removed
            // while other sids under the same tsid are kept.
            if (tsidLists.ContainsKey(tsid))
            {
                ((Hashtable)tsidLists[tsid]).Remove(sid);
            }
        }

        /// <summary>
        /// Checks for the "titan" prefix without its colon, reading the full channel list on each
        /// call; no result is cached.
        /// </summary>
        public bool HasTitanChannels()
        {
            List<Channel> channels = Channel.GetAllChannels();
            foreach (Channel channel in channels)
            {
                if (channel.EpgSource.ToLower().StartsWith("titan"))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasGraceNoteChannels()
        {
            // Only the exact string "false", which is also the default when the setting is
            // missing, turns the check off; any other value, "False" included, goes on to scan the
            // channels.
            if (String.Equals(SystemSettings.GetInstance().GetSetting("/Settings/IEIT", "false"), "false"))
            {
                return false;
            }

            List<Channel> channels = Channel.GetAllChannels();
            foreach (Channel channel in channels)
            {
                // The "gn" prefix is tested without its colon and after lowercasing, so it covers
                // both "GN:" and "gn:" sources.
                if (channel.EpgSource.ToLower().StartsWith("gn"))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasViawayChannels()
        {
            List<Channel> channels = Channel.GetAllChannels();
            foreach (Channel channel in channels)
            {
                // Uses the prefix without its colon, like the other Has... methods.
                if (channel.EpgSource.ToLower().StartsWith("vw"))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasVirtualHeadEndChannels()
        {
            List<Channel> channels = Channel.GetAllChannels();
            foreach (Channel channel in channels)
            {
                if (channel.EpgSource.ToLower().StartsWith("vh"))
                {
                    return true;
                }
            }
            return false;
        }

        public List<EPGEvent> GetNowNext(Channel channel, DateTime now)
        {
            List<EPGEvent> events = new List<EPGEvent>();
            // The window is now to now plus eight hours, and GetListingsForChannel keeps every
            // event overlapping it in start order. At 20:10 an event from 19:30 to 20:30 comes
            // first and the next one second.
            List<EPGEvent> listings = GetListingsForChannel(channel, now, now.AddHours(8));
            // With fewer than two listings, including a single one, the result is an empty list
            // rather than a partial one.
            if (listings.Count > 1)
            {
                events.Add(listings[0]);
                events.Add(listings[1]);
            }
            return events;
        }

        /// <summary>
        /// gets current events for channels (keyed on PreferredNumber)
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, EPGEvent> GetWhatsOnNow()
        {
            // Passing null removes the channel_id filter, so the result covers every channel.
            return GetWhatsOnNow(null);
        }

        /// <summary>
        /// gets current event for just the specified channel (keyed on PreferredNumber)
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, EPGEvent> GetWhatsOnNow(Channel justThisChannel)
        {
            Dictionary<int, EPGEvent> events = new Dictionary<int, EPGEvent>();
            DatabaseHelper helper = DatabaseHelper.GetInstance();
            connection = helper.GetDatabaseConnection();
            DbDataReader reader = null;
            try
            {
                List<Channel> channels = Channel.GetAllChannels();
                // This local dictionary of channels by ID hides the channelLookup field of the
                // same name for the rest of the method.
                Dictionary<int, Channel> channelLookup = new Dictionary<int,Channel>();
                foreach (Channel channel in channels)
                {
                    channelLookup[channel.ID] = channel;
                }

                string sql = "select tsid, onid, sid, id, start_time, end_time, title, description, rank, gnid, group_id, genre1, genre2, subtitle, channel_id from privitiaServiceEvents where start_time<=? and end_time>=?";
                if (justThisChannel != null)
                {
                    // The channel ID is an int, so appending it to the SQL yields a plain numeric
                    // comparison.
                    sql += " and channel_id=" + justThisChannel.ID;
                }
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                command.Parameters.Add(helper.GetDatabaseParameter("@start_time", DbType.DateTime));
                command.Parameters.Add(helper.GetDatabaseParameter("@end_time", DbType.DateTime));
                DateTime nowUTC = DateTime.Now.ToUniversalTime();
                // Keeps whole seconds only, giving a value in the same form as the stored UTC
                // times.
                nowUTC = new DateTime(nowUTC.Year, nowUTC.Month, nowUTC.Day, nowUTC.Hour, nowUTC.Minute, nowUTC.Second);

                // Both placeholders get the same instant, so a row qualifies when start_time <=
                // now <= end_time. An event ending at exactly now and its successor starting then
                // both match.
                command.Parameters[0].Value = nowUTC;

                command.Parameters[0].DbType = DbType.DateTime;
                command.Parameters[1].Value = nowUTC;
                command.Parameters[1].DbType = DbType.DateTime;

                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    EPGEvent epgEvent = new EPGEvent();

                    epgEvent.tsid = reader.GetInt32(0);
                    epgEvent.onid = reader.GetInt32(1);
                    epgEvent.sid = reader.GetInt32(2);
                    epgEvent.eventID = reader.GetInt32(3);
                    epgEvent.startTime = reader.GetDateTime(4);
                    epgEvent.endTime = reader.GetDateTime(5);
                    epgEvent.name = reader.GetString(6);
                    epgEvent.description = reader.GetString(7);
                    epgEvent.rank = reader.GetInt32(8);
                    epgEvent.gnID = reader.GetString(9);
                    epgEvent.groupID = reader.GetString(10);
                    epgEvent.genre1 = reader.GetString(11);
                    epgEvent.genre2 = reader.GetString(12);
                    epgEvent.subtitle = reader.IsDBNull(13) ? "" : reader.GetString(13);
                    epgEvent.channelID = reader.GetInt32(14);

                    int channelID = epgEvent.channelID;
                    if (channelLookup.ContainsKey(channelID))
                    {
                        Channel channel = channelLookup[channelID];
                        // Results are keyed by PreferredNumber, so when two rows land on the same
                        // number, from overlapping events or channels sharing a number, the row
                        // read later wins. Rows whose channel_id is not in the channel list are
                        // dropped.
                        events[channel.PreferredNumber] = epgEvent;
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error loading current listings: " + ex.ToString());
                if (reader != null)
                    reader.Close();
            }
            // Reached after both success and failure, so the connection is handed back either way
            // and the result may be partial or empty.
            helper.FreeDatabaseConnection(connection);
            return events;
        }

        /// <summary>
        /// gets upcoming events that have a RANK other than 0, one per title, ordered by title.
        /// </summary>
        /// <param name="rank">not used</param>
        /// <returns></returns>
        private List<EPGEvent> GetShowsAboveRank(int rank)
        {
            List<EPGEvent> events = new List<EPGEvent>();
            DatabaseHelper helper = DatabaseHelper.GetInstance();
            connection = helper.GetDatabaseConnection();
            SortedDictionary<string, EPGEvent> rankOrderedEvents = new SortedDictionary<string, EPGEvent>();
            DbDataReader reader = null;
            try
            {
                List<Channel> channels = Channel.GetAllChannels();

                DbCommand command = connection.CreateCommand();
                // Only events starting at or after now are read, highest rank first. Since the
                // loop keeps the first row per title, the airing kept for a title is one of its
                // highest ranked ones.
                command.CommandText = "select tsid, onid, sid, id, start_time, end_time, title, description, rank, gnid, group_id, genre1, genre2, subtitle, channel_id, artwork_url from privitiaServiceEvents where start_time >= ? order by rank desc, title";
                command.Parameters.Add(helper.GetDatabaseParameter("@start_time", DbType.DateTime));
                DateTime nowUTC = DateTime.Now.ToUniversalTime();
                nowUTC = new DateTime(nowUTC.Year, nowUTC.Month, nowUTC.Day, nowUTC.Hour, nowUTC.Minute, nowUTC.Second);
                command.Parameters[0].Value = nowUTC;
                command.Parameters[0].DbType = DbType.DateTime;

                List<string> eventNames = new List<string>();

                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    EPGEvent epgEvent = new EPGEvent();

                    // The subtitle is set here for every row and again below for ranked rows, with
                    // the same null-to-empty rule.
                    epgEvent.subtitle = reader.IsDBNull(13) ? "" : reader.GetString(13);
                    epgEvent.tsid = reader.GetInt32(0);
                    epgEvent.onid = reader.GetInt32(1);
                    epgEvent.sid = reader.GetInt32(2);
                    epgEvent.eventID = reader.GetInt32(3);
                    epgEvent.startTime = reader.GetDateTime(4);
                    epgEvent.endTime = reader.GetDateTime(5);
                    epgEvent.name = reader.GetString(6);
                    
                    epgEvent.description = reader.GetString(7);
                    epgEvent.rank = reader.GetInt32(8);
                    epgEvent.gnID = reader.GetString(9);
                    epgEvent.groupID = reader.GetString(10);
                    epgEvent.genre1 = reader.GetString(11);
                    epgEvent.genre2 = reader.GetString(12);
                    epgEvent.channelID = reader.GetInt32(14);

                    // Rank 0 rows are read and then ignored. Given the rank desc ordering they all
                    // come after the ranked rows, but the loop still reads through them.
                    if (epgEvent.rank != 0)
                    {
                        if (!reader.IsDBNull(15))
                            epgEvent.artworkURL = reader.GetString(15);

                        if (reader.IsDBNull(13))
                        {
                            epgEvent.subtitle = "";
                        }
                        else
                        {
                            epgEvent.subtitle = reader.GetString(13);
                        }

                        // eventNames holds the same titles as the dictionary's keys and serves as
                        // the first-seen check, so later airings of a title never replace the kept
                        // one.
                        if (!eventNames.Contains(epgEvent.name))
                        {
                            rankOrderedEvents[epgEvent.name] = epgEvent;
                            eventNames.Add(epgEvent.name);
                        }

                        // The count is checked after an insert, so collection stops at 221 titles.
                        // These are the titles met first in rank order, which are then re-sorted
                        // by title below.
                        if (rankOrderedEvents.Count > 220)
                        {
                            break;
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error loading current listings: " + ex.ToString());
                if (reader != null)
                    reader.Close();
            }
            helper.FreeDatabaseConnection(connection);

            // SortedDictionary enumerates keys in default string comparer order, which gives the
            // title order the summary describes.
            foreach (string key in rankOrderedEvents.Keys)
            {
                events.Add(rankOrderedEvents[key]);
            }

            return events;
        }

        /// <summary>
        /// gets the ranked shows returned by GetShowsAboveRank(), ordered by title
        /// </summary>
        /// <returns></returns>
        public List<EPGEvent> GetTopRankedShows()
        {
            // The argument is ignored by GetShowsAboveRank, so any value gives the same list.
            return GetShowsAboveRank(0);
        }

        public List<EPGEvent> GetListingsForChannel(Channel channel)
        {
            // With MinValue and MaxValue as the window the overlap test passes for practically
            // every row, so the whole stored listing for the channel is returned in start order.
            return GetListingsForChannel(channel, DateTime.MinValue, DateTime.MaxValue);
        }

        public List<EPGEvent> GetOtherAirings(EPGEvent epgEvent, bool allForGroup)
        {
            string param = null;
            string query = "";
            if (allForGroup)
            {
                // An empty group id falls back to matching the exact title. A null group id does
                // not equal "" and takes the group branch, where it is sent as "".
                if (epgEvent.groupID == "")
                {
                    query = "select tsid, onid, sid, id, start_time, end_time, title, description, rank, gnid, group_id, genre1, genre2, subtitle, channel_id from privitiaServiceEvents where title=? order by start_time";
                    param = epgEvent.name;
                }
                else
                {
                    query = "select tsid, onid, sid, id, start_time, end_time, title, description, rank, gnid, group_id, genre1, genre2, subtitle, channel_id from privitiaServiceEvents where group_id=? order by start_time";
                    param = epgEvent.groupID ?? "";
                }
            }
            else
            {
                // With allForGroup false only rows sharing the event's gnid match; a null gnid is
                // sent as "", which matches rows stored with an empty gnid.
                query = "select tsid, onid, sid, id, start_time, end_time, title, description, rank, gnid, group_id, genre1, genre2, subtitle, channel_id from privitiaServiceEvents where gnid=? order by start_time";
                param = epgEvent.gnID ?? "";
            }
            // The single placeholder in each of these queries receives param, and rows come back
            // in start order from GetListings.
            return GetListings(query,param);
        }


        public EPGEvent GetEpgEventByOID(int oid)
        {
            EPGEvent result = null;
            // The id column is matched, not event_id. Every reader in this class fills eventID
            // from id, so passing an event's eventID here finds that same row. Returns null when
            // nothing matches.
            List<EPGEvent> listings = GetListings("select tsid, onid, sid, id, start_time, end_time, title, description, rank, gnid, group_id, genre1, genre2, subtitle, channel_id from privitiaServiceEvents where id=" + oid);
            if (listings.Count > 0)
            {
                result = listings[0];
            }
            return result;
        }

        private List<EPGEvent> GetListings(string sql)
        {
            return GetListings(sql, null);
        }

        /// <summary>
        /// Rows are read by position in the column order of COLUMNS_FOR_GetListings, so any SQL
        /// passed in must select those fifteen columns in that order. artworkURL is not read here.
        /// </summary>
        private List<EPGEvent> GetListings(string sql, string param)
        {
            List<EPGEvent> events = new List<EPGEvent>();
            DbDataReader reader = null;
            try
            {
                DatabaseHelper helper = DatabaseHelper.GetInstance();
                connection = helper.GetDatabaseConnection();
                DbCommand query = connection.CreateCommand();
                query.CommandText = sql;
                // Only one string parameter can be bound, and it fills the first placeholder in
                // the SQL.
                if (param != null)
                {
                    query.Parameters.Add(helper.GetDatabaseParameter("@param", DbType.String));
                    query.Parameters[0].Value = param;
                    query.Parameters[0].DbType = DbType.String;
                }
                reader = query.ExecuteReader();
                while (reader.Read())
                {
                    string title = reader.GetString(6);
                    // Every title read is written to the debug log, one entry per row.
                    Logger.Debug(title);
                    EPGEvent epgEvent = new EPGEvent();
                    epgEvent.channelID = reader.GetInt32(14);
                    epgEvent.tsid = reader.GetInt32(0);
                    epgEvent.onid = reader.GetInt32(1);
                    epgEvent.sid = reader.GetInt32(2);
                    // Column 3 is the id column, so returned events carry the row id in eventID
                    // instead of the event_id value used when they were inserted.
                    epgEvent.eventID = reader.GetInt32(3);

                    //Times are stored as UTC but loaded as kind = Unspecified which results in ToUniversalTime assuming that it is local time
                    epgEvent.startTime = DateTime.SpecifyKind(reader.GetDateTime(4), DateTimeKind.Utc);
                    epgEvent.endTime = DateTime.SpecifyKind(reader.GetDateTime(5), DateTimeKind.Utc);

                    epgEvent.name = reader.GetString(6);
                    epgEvent.description = reader.GetString(7);
                    epgEvent.rank = reader.GetInt32(8);
                    epgEvent.gnID = reader.GetString(9);
                    epgEvent.groupID = reader.GetString(10);
                    epgEvent.genre1 = reader.GetString(11);
                    epgEvent.genre2 = reader.GetString(12);
                    epgEvent.subtitle = reader.IsDBNull(13) ? "" : reader.GetString(13);                    
                    events.Add(epgEvent);
                }
                reader.Close();
                helper.FreeDatabaseConnection(connection);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error in GetListing(): " + ex.ToString());
                if (reader != null)
                {
                    reader.Close();
                    DatabaseHelper.GetInstance().FreeDatabaseConnection(connection);
                }
            }
            return events;
        }

        public List<EPGEvent> GetListingsForChannel(Channel channel, DateTime startTime, DateTime endTime)
        {
            return GetListingsForChannel(channel, startTime, endTime, null);
        }

        /// <summary>
        /// Returns the gnid of the first row the reader yields for the group; no ordering is given,
        /// so with several rows any one of them may come back. Returns null when there is no row or
        /// on an error.
        /// </summary>
        public string GetGNIDForGroup(string groupID)
        {
            string result = null;
            DbDataReader reader = null;
            try
            {
                DatabaseHelper helper = DatabaseHelper.GetInstance();
                connection = helper.GetDatabaseConnection();
                DbCommand query = connection.CreateCommand();
                query.CommandText = "select gnid from privitiaServiceEvents where group_id=?";
                query.Parameters.Add(helper.GetDatabaseParameter("@group_id", DbType.String));
                // A null group id is sent as "", so it matches rows stored with an empty group_id.
                query.Parameters[0].Value = groupID ?? "";
                query.Parameters[0].DbType = DbType.String;
                reader = query.ExecuteReader();
                if (reader.Read())
                {
                    result = reader.GetString(0);
                }
                reader.Close();
                helper.FreeDatabaseConnection(connection);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error in GetGNIDForGroup(): " + ex.ToString());
                if (reader != null)
                {
                    reader.Close();
                    DatabaseHelper.GetInstance().FreeDatabaseConnection(connection);
                }
            }
            return result;
        }

        /// <summary>
        /// gets listings for specified channel that start between specified time window
        /// </summary>
        /// <param name="channel">the channel for which we're loading listings</param>
        /// <param name="startTime">the start time window, expect date time UTC</param>
        /// <param name="endTime">the end time window, expect date time UTC</param>
        /// <param name="nameCriteria">the program name must be a match to nameCriteria if it is non-null and non-empty</param>
        /// <returns>list of EPGEvent by start time</returns>
        public List<EPGEvent> GetListingsForChannel(Channel channel, DateTime startTime, DateTime endTime, string nameCriteria)
        {
            List<EPGEvent> events = new List<EPGEvent>();
            DbDataReader reader = null;
            try
            {
                DatabaseHelper helper = DatabaseHelper.GetInstance();
                connection = helper.GetDatabaseConnection();
                DbCommand query = connection.CreateCommand();
                string extraWhereClause = "";

                if (nameCriteria != null)
                {
                    // A "GN:" prefix switches to an exact group_id match on the rest of the text:
                    // "GN:abc" filters on group_id = "abc".
                    if (nameCriteria.StartsWith("GN:"))
                    {
                        extraWhereClause = " and GROUP_ID=? ";
                        nameCriteria = nameCriteria.Substring(3);                        
                    }
                    else
                    {
                        extraWhereClause = " and TITLE like ? ";
                        // This check is case-sensitive. For channels not starting with "GN:" the
                        // name is wrapped so it must appear between a colon and a tilde: "News"
                        // becomes "%:News~%". For "GN:" channels the text is used unchanged as the
                        // LIKE pattern.
                        if (!channel.EpgSource.StartsWith("GN:"))
                        {
                            nameCriteria = "%:" + nameCriteria + "~%";
                        }
                    }
                }

                // Ordering by start_time is what lets the loop below stop at the first row
                // starting after the window.
                query.CommandText = "select tsid, onid, sid, id, start_time, end_time, title, description, rank, gnid, group_id, genre1, genre2, subtitle, channel_id, artwork_url from privitiaServiceEvents where channel_id = " + channel.ID + extraWhereClause + " order by start_time";
                if (nameCriteria != null)
                {
                    query.Parameters.Add(helper.GetDatabaseParameter("@filter", DbType.String));
                    query.Parameters[0].Value = nameCriteria;
                    query.Parameters[0].DbType = DbType.String;
                }
                reader = query.ExecuteReader();

                while (reader.Read())
                {
                    string title = reader.GetString(6);
                    // DateTime comparisons look only at ticks and ignore Kind, so the caller's
                    // startTime and endTime must already be UTC for the window test to line up
                    // with stored times.
                    DateTime programStart = DateTime.SpecifyKind(reader.GetDateTime(4), DateTimeKind.Utc);
                    DateTime programEnd = DateTime.SpecifyKind(reader.GetDateTime(5), DateTimeKind.Utc);

                    // Since rows arrive in start order, once one starts after the window no later
                    // row can overlap it.
                    if (programStart > endTime)
                    {
                        break;
                    }

                    // Keeps events overlapping the window. For 20:00 to 22:00, an event from 19:30
                    // to 20:30 is kept, one from 22:00 to 23:00 is skipped without stopping the
                    // loop, and one starting at 22:05 ends the loop.
                    if (programEnd > startTime && programStart < endTime)
                    {

                        EPGEvent epgEvent = new EPGEvent();
                        epgEvent.channelID = reader.GetInt32(14);
                        epgEvent.tsid = reader.GetInt32(0);
                        epgEvent.onid = reader.GetInt32(1);
                        epgEvent.sid = reader.GetInt32(2);
                        epgEvent.eventID = reader.GetInt32(3);

                        //Times are stored as UTC but loaded as kind = Unspecified which results in ToUniversalTime assuming that it is local time
                        epgEvent.startTime = DateTime.SpecifyKind(reader.GetDateTime(4), DateTimeKind.Utc);
                        epgEvent.endTime = DateTime.SpecifyKind(reader.GetDateTime(5), DateTimeKind.Utc);

                        epgEvent.name = reader.GetString(6);
                        epgEvent.description = reader.GetString(7);
                        epgEvent.rank = reader.GetInt32(8);
                        epgEvent.gnID = reader.GetString(9);
                        epgEvent.groupID = reader.GetString(10);
                        epgEvent.genre1 = reader.GetString(11);
                        epgEvent.genre2 = reader.GetString(12);
                        epgEvent.subtitle = reader.IsDBNull(13) ? "" : reader.GetString(13);
                        // artwork_url may be null, in which case artworkURL keeps whatever value a
                        // new EPGEvent starts with.
                        if (!reader.IsDBNull(15))
                            epgEvent.artworkURL = reader.GetString(15);
                        events.Add(epgEvent);
                    }
                }
                reader.Close();
                helper.FreeDatabaseConnection(connection);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error loading listings for channel (" + channel.PreferredNumber + "): " + ex.ToString());
                if (reader != null)
                {
                    reader.Close();
                    DatabaseHelper.GetInstance().FreeDatabaseConnection(connection);
                }
            }
            return events;
        }

        private bool HasEvent(EPGEvent epgEvent)
        {
            //Force GraceNote events to be replaced rather than loaded from the database.
            //That way if/when we come back from offline operation, or otherwise update the data,
            //the changes will be reconciled.
            if (epgEvent.gnID != null && epgEvent.gnID != "")
            {
                return false;
            }

            // A missing tsid or sid table means nothing is stored for that service, so the event
            // counts as new.
            if (tsidLists.ContainsKey(epgEvent.tsid))
            {
                Hashtable lastSIDList = (Hashtable)tsidLists[epgEvent.tsid];
                if (lastSIDList.ContainsKey(epgEvent.sid))
                {
                    Hashtable events = (Hashtable)lastSIDList[epgEvent.sid];
                    // Uses the same "eventID:dayOfYear:hour" key that the constructor and
                    // AddNewEpgEvents store. An event whose start moves within the same hour still
                    // matches; one moved to another hour does not.
                    if (events.ContainsKey(epgEvent.eventID + ":" + epgEvent.startTime.DayOfYear + ":" + epgEvent.startTime.Hour))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// for txd smartcards imports the rating region table data
        /// </summary>
        /// <param name="rrtXml"></param>
        public void SetRRTXml(string rrtXml)
        {
            // Any failure, from malformed XML, a missing node that makes SelectSingleNode return
            // null, or a non-numeric field, is swallowed by the empty catch at the end. Nothing
            // runs inside a transaction, so rows deleted or inserted before the failure stay that
            // way.
            try
            {
                XmlDocument doc = new XmlDocument();
                // The expected shape is an RRT root holding rating_region, version and
                // rating_region_name, then dimension elements each with dimension_name,
                // graduated_scale and value elements carrying abbrev_rating_value and
                // rating_value.
                doc.LoadXml(rrtXml);

                int ratingRegionId = int.Parse(doc.SelectSingleNode("/RRT/rating_region").InnerText);
                int version = int.Parse(doc.SelectSingleNode("/RRT/version").InnerText);
                string regionName = doc.SelectSingleNode("/RRT/rating_region_name").InnerText;

                // Uses the connection field as it stands; deleting the region's rows in all three
                // tables first means a repeated import replaces the region instead of adding to
                // it.
                DbCommand deleteCommand = connection.CreateCommand();
                deleteCommand.CommandText = "DELETE FROM privitiaRatingRegion where rating_region = " + ratingRegionId;
                deleteCommand.ExecuteNonQuery();

                deleteCommand.CommandText = "DELETE FROM privitiaRatingDimension where rating_region = " + ratingRegionId;
                deleteCommand.ExecuteNonQuery();

                deleteCommand.CommandText = "DELETE FROM privitiaRatingDimensionValues where rating_region = " + ratingRegionId;
                deleteCommand.ExecuteNonQuery();

                deleteCommand.Dispose();

                DatabaseHelper helper = DatabaseHelper.GetInstance();

                DbCommand command = connection.CreateCommand();
                command.CommandText = "insert into privitiaRatingRegion (rating_region,rating_region_name,version) values (?,?,?)";
                command.Parameters.Add(helper.GetDatabaseParameter("@rating_region", DbType.Int32));
                command.Parameters.Add(helper.GetDatabaseParameter("@rating_region_name", DbType.String));
                command.Parameters.Add(helper.GetDatabaseParameter("@version", DbType.Int32));
                command.Parameters[0].Value = ratingRegionId;
                command.Parameters[0].DbType = DbType.Int32;
                command.Parameters[1].Value = regionName;
                command.Parameters[1].DbType = DbType.String;
                // The parameter size is set to the text's own length for each string value, so
                // every string is sent whole.
                command.Parameters[1].Size = regionName.Length;
                command.Parameters[2].Value = version;
                command.Parameters[2].DbType = DbType.Int32;
                command.ExecuteNonQuery();
                command.Dispose();

                DbCommand dimensionCommand = connection.CreateCommand();
                dimensionCommand.CommandText = "insert into privitiaRatingDimension (rating_region,rating_dimension,dimension_name,graduated_scale) values (?,?,?,?)";
                dimensionCommand.Parameters.Add(helper.GetDatabaseParameter("@rating_region", DbType.Int32));
                dimensionCommand.Parameters.Add(helper.GetDatabaseParameter("@rating_dimension", DbType.Int32));
                dimensionCommand.Parameters.Add(helper.GetDatabaseParameter("@dimension_name", DbType.String));
                dimensionCommand.Parameters.Add(helper.GetDatabaseParameter("@graduated_scale", DbType.Int32));

                DbCommand valueCommand = connection.CreateCommand();
                valueCommand.CommandText = "insert into privitiaRatingDimensionValues (rating_region,rating_dimension,rating_dimension_value,abbrev_rating_value,rating_value) values (?,?,?,?,?)";
                valueCommand.Parameters.Add(helper.GetDatabaseParameter("@rating_region", DbType.Int32));
                valueCommand.Parameters.Add(helper.GetDatabaseParameter("@rating_dimension", DbType.Int32));
                valueCommand.Parameters.Add(helper.GetDatabaseParameter("@rating_dimension_value", DbType.Int32));
                valueCommand.Parameters.Add(helper.GetDatabaseParameter("@abbrev_rating_value", DbType.String));
                valueCommand.Parameters.Add(helper.GetDatabaseParameter("@rating_value", DbType.String));


                // Dimensions are numbered from 1 in document order, not from any value in the XML.
                // Two dimension elements become dimensions 1 and 2.
                int dimensionCounter = 1;
                XmlNodeList dimensionNodes = doc.SelectNodes("/RRT/dimension");
                foreach (XmlNode dimension in dimensionNodes)
                {
                    string dimensionName = dimension.SelectSingleNode("dimension_name").InnerText;
                    int graduatedScale = int.Parse(dimension.SelectSingleNode("graduated_scale").InnerText);

                    // The same prepared command is reused for each dimension; only the parameter
                    // values change between executions.
                    dimensionCommand.Parameters[0].Value = ratingRegionId;
                    dimensionCommand.Parameters[0].DbType = DbType.Int32;

                    dimensionCommand.Parameters[1].Value = dimensionCounter;
                    dimensionCommand.Parameters[1].DbType = DbType.Int32;

                    dimensionCommand.Parameters[2].Value = dimensionName;
                    dimensionCommand.Parameters[2].DbType = DbType.String;
                    dimensionCommand.Parameters[2].Size = dimensionName.Length;

                    dimensionCommand.Parameters[3].Value = graduatedScale;
                    dimensionCommand.Parameters[3].DbType = DbType.Int32;

                    dimensionCommand.ExecuteNonQuery();

                    // Value numbers restart at 1 for each dimension. If the first dimension holds
                    // three values and the second two, the stored pairs are 1/1, 1/2, 1/3, 2/1 and
                    // 2/2.
                    int valueCounter = 1;
                    XmlNodeList valueNodes = dimension.SelectNodes("value");
                    foreach (XmlNode value in valueNodes)
                    {
                        string valueName = value.SelectSingleNode("abbrev_rating_value").InnerText;
                        string ratingValue = value.SelectSingleNode("rating_value").InnerText;

                        valueCommand.Parameters[0].Value = ratingRegionId;
                        valueCommand.Parameters[0].DbType = DbType.Int32;

                        valueCommand.Parameters[1].Value = dimensionCounter;
                        valueCommand.Parameters[1].DbType = DbType.Int32;

                        valueCommand.Parameters[2].Value = valueCounter;
                        valueCommand.Parameters[2].DbType = DbType.Int32;

                        valueCommand.Parameters[3].Value = valueName;
                        valueCommand.Parameters[3].DbType = DbType.String;
                        valueCommand.Parameters[3].Size = valueName.Length;

                        valueCommand.Parameters[4].Value = ratingValue;
                        valueCommand.Parameters[4].DbType = DbType.String;
                        valueCommand.Parameters[4].Size = ratingValue.Length;

                        valueCommand.ExecuteNonQuery();

                        valueCounter++;
                    }

                    dimensionCounter++;
                }

                dimensionCommand.Dispose();
                valueCommand.Dispose();
            }
            catch (Exception)
            {
                // Ignore this for now
            }
        }

        public string GetTitanDownloadStatus()
        {
            // Holds the text of the last day the downloader started, for example "Downloading
            // TitanTV day 3". It stays at the last day once the loop ends, and stays empty if the
            // thread never started.
            return titanDownloadStatus;
        }

        public void GraceNoteDownloader()
        {
        }


        public void TitanDownloader()
        {
            try
            {                
                // The registration call and the zip setting (default "00000") run once, before the
                // seven-day loop.
                DataService dataService = new DataService();
                dataService.RegisterUserZip("YOUR_TITANTV_UUID", SystemSettings.GetInstance().GetSetting("/Settings/TitanTVZipCode", "00000"));
                // We'll load 7 days from today
                DateTime startingTime = DateTime.Now.Date.ToUniversalTime();
                int count = 1;

                for (int i = 0; i < 7; i++)
                {
                    titanDownloadStatus = "Downloading TitanTV day " + i;

                    string sTime = startingTime.ToString("yyyy-MM-dd HH:mm:ss");
                    string providerTime = startingTime.ToString("yyyy-MM-dd HH:mm:ss");

                    startingTime = startingTime.AddDays(1);

                    // The station map is rebuilt for every day, so channel changes show up on the
                    // next day. A "titan:" source whose rest is not a number makes int.Parse throw
                    // to the outer catch, which ends all remaining days.
                    List<Channel> channels = Channel.GetAllChannels();
                    Dictionary<int, List<Channel>> stationChannels = new Dictionary<int, List<Channel>>();
                    foreach (Channel channel in channels)
                    {
                        if (channel.EpgSource.ToLower().StartsWith("titan:"))
                        {
                            // The text after "titan:" is the station number, and several channels
                            // may share one station, so each station maps to a list.
                            int station = int.Parse(channel.EpgSource.Substring(6));
                            if (!stationChannels.ContainsKey(station))
                            {
                                stationChannels[station] = new List<Channel>();
                            }
                            stationChannels[station].Add(channel);
                        }
                    }

                    String UUID = "YOUR_TITANTV_UUID";
                    String ProviderId = this.providerID;

                    // Requests a single day from the configured service address, using the
                    // provider id and the UTC start for that day as query values.
                    string url = SystemSettings.GetInstance().GetSetting("/Settings/TitanTVServiceUrl", "http://data.titantv.com/dataservice.asmx") + "/RequestProgramData2?UUID=" + UUID + "&ProviderId=" + ProviderId + "&DaysRequested=1&UTCStartTime=" + providerTime;
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    // A 5000 ms timeout; a WebException is caught per day, so a failed request
                    // skips only that day.
                    req.Timeout = 5000;
                    Dictionary<string, EPGEvent> progs = new Dictionary<string, EPGEvent>();
                    List<EPGEvent> newEvents = new List<EPGEvent>();

                    #region changed
                    try
                    {
                        string programid = "";
                        EPGEvent program = null;
                        EPGEvent schedule = null;
                        // Until a BaseTime element is read, minute offsets count from the local
                        // time when the day's parse began.
                        DateTime baseTime = DateTime.Now;
                        int currentStation = 0;
                        bool programsPresent = false;
                        bool schedulesPresent = false;

                        using (WebResponse response = (HttpWebResponse)req.GetResponse())
                        {
                            using (MemoryStream mem = new MemoryStream())
                            {
                                try
                                {
                                    XmlReader reader = XmlReader.Create(response.GetResponseStream());
                                    while (reader.Read())
                                    {
                                        // End tags drive the output: a closing Schedule emits
                                        // copies of the current schedule and a closing Schedules
                                        // flushes the batch. The continue keeps end tags out of
                                        // the start-tag switch below.
                                        if (reader.NodeType == XmlNodeType.EndElement)
                                        {
                                            switch (reader.Name)
                                            {
                                                case "Program":
                                                    break;
                                                case "Schedule":
                                                    // we're only creating events for channels we have
                                                    if (schedule != null)
                                                    {
                                                        // Fails with a key error if currentStation has no
                                                        // channel list, which the inner catch below absorbs,
                                                        // ending that day's parse.
                                                        foreach (Channel channel in stationChannels[currentStation])
                                                        {
                                                            EPGEvent newEpgEvent = new EPGEvent();
                                                            // Each channel copy gets its own id and names its
                                                            // channel. tsid is set to the channel ID with sid
                                                            // and onid 0.
                                                            newEpgEvent.channelID = channel.ID;
                                                            // count is shared by schedules and copies across the
                                                            // whole run: a schedule taking id 10 with two
                                                            // channels produces copies numbered 11 and 12.
                                                            // Copies take start and end times only from the
                                                            // schedule.
                                                            newEpgEvent.eventID = count++;
                                                            newEpgEvent.sid = 0;
                                                            newEpgEvent.onid = 0;
                                                            newEpgEvent.name = schedule.name;
                                                            newEpgEvent.description = schedule.description;
                                                            newEpgEvent.tsid = channel.ID;
                                                            newEpgEvent.startTime = schedule.startTime;
                                                            newEpgEvent.endTime = schedule.endTime;
                                                            newEvents.Add(newEpgEvent);
                                                        }
                                                    }
                                                    break;
                                                case "Schedules":
                                                    if (newEvents.Count > 0)
                                                    {
                                                        // The copies already carry channel IDs, so
                                                        // AddNewEpgEvents skips the key lookup; HasEvent
                                                        // checks them under tsid = channel ID and sid 0.
                                                        GetInstance().AddNewEpgEvents(newEvents.ToArray());
                                                        // Replacing the list after each flush keeps
                                                        // already-stored events from being sent again when a
                                                        // later Schedules section ends.
                                                        newEvents = new List<EPGEvent>(); // empty out list to save memory
                                                    }
                                                    break;
                                            }
                                            continue;
                                        }

                                        switch (reader.Name)
                                        {
                                            // These flags tell program_id and station_id which
                                            // section they sit in; only Programs and Schedules
                                            // turn one on.
                                            case "Stations":
                                                programsPresent = false;
                                                schedulesPresent = false;
                                                break;
                                            case "Programs":
                                                programsPresent = true;
                                                schedulesPresent = false;
                                                break;
                                            case "Schedules":
                                                programsPresent = false;
                                                schedulesPresent = true;
                                                break;
                                            case "BaseTime":
                                                // The base time must match the exact pattern with
                                                // the invariant culture; any other form throws
                                                // FormatException, which the inner catch absorbs,
                                                // ending that day's parse. The result has an
                                                // Unspecified kind.
                                                baseTime = DateTime.ParseExact(reader.ReadString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                                break;
                                            case "Program":
                                                program = new EPGEvent();
                                                break;
                                            case "station_id":
                                                // Station ids are handled only inside Schedules; an
                                                // id with no matching channels clears the current
                                                // schedule.
                                                if (schedulesPresent)
                                                {
                                                    String stationId = reader.ReadString();
                                                    int stationIdInteger = int.Parse(stationId);
                                                    if (stationChannels.ContainsKey(stationIdInteger))
                                                    {
                                                        currentStation = stationIdInteger;
                                                    }
                                                    else
                                                    {
                                                        schedule = null;
                                                    }
                                                }
                                                break;

                                            // In the Programs section program_id registers the
                                            // program being built under its id; in the Schedules
                                            // section it looks that program up and starts a new
                                            // schedule from it.
                                            case "program_id":
                                                if (programsPresent) // if we're in the program section
                                                {
                                                    programid = reader.ReadString();
                                                    progs[programid] = program; // On the way in store the references to the program
                                                }
                                                else
                                                {
                                                    if (schedulesPresent)
                                                    {
                                                        programid = reader.ReadString();
                                                        // An id never seen in the Programs section throws
                                                        // KeyNotFoundException, which ends the day's parse
                                                        // through the inner catch.
                                                        program = progs[programid]; // on the way out retrieve the reference to the program and store them in the schedule
                                                        schedule = new EPGEvent();
                                                        schedule.eventID = count++;
                                                        schedule.sid = 0;
                                                        schedule.onid = 0;

                                                        schedule.name = program.name;
                                                        // Null names and descriptions are replaced by "", so
                                                        // the inserted title and description are never null.
                                                        if (schedule.name == null)
                                                            schedule.name = "";

                                                        schedule.description = program.description;
                                                        if (schedule.description == null)
                                                            schedule.description = "";
                                                    }
                                                }
                                                break;

                                            case "title":
                                                // Title and description go into the current program
                                                // in whichever section they appear.
                                                program.name = reader.ReadString();
                                                break;

                                            case "description":
                                                program.description = reader.ReadString(); // reader's sub-node value into the program
                                                break;
                                            case "start_time":
                                                if (schedule != null)
                                                {
                                                    // Times are minute offsets from BaseTime: with a
                                                    // base of 06:00, a start_time of 90 gives 07:30.
                                                    schedule.startTime = baseTime.AddMinutes(int.Parse(reader.ReadString()));
                                                }
                                                break;

                                            case "end_time":
                                                if (schedule != null)
                                                {
                                                    schedule.endTime = baseTime.AddMinutes(int.Parse(reader.ReadString()));
                                                    // A schedule whose end comes before its start is
                                                    // dropped and emits no copies when its Schedule
                                                    // element closes.
                                                    if (schedule.endTime < schedule.startTime)
                                                    {
                                                        schedule = null;
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An error anywhere in the stream ends the parse for this day;
                                    // events collected since the last Schedules flush are not
                                    // stored, and the day loop moves on.
                                    System.Console.WriteLine("Error");
                                }
                            }
                        }
                    }
                    catch (WebException wex)
                    {
                        System.Console.WriteLine("Error Occured");
                    }
                    #endregion
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.ToString());
            }
        }

        public void StartTitanDownloader(string providerID)
        {
            // The provider id is updated even when the thread is already running, and the running
            // loop picks it up on its next day.
            this.providerID = providerID;
            if (this.titanDownloadThread == null)
            {
                this.titanDownloadThread = new Thread(new ThreadStart(this.TitanDownloader));
                this.titanDownloadThread.Name = "TitanTV Listings Thread";
                this.titanDownloadThread.IsBackground = true;
                // Background threads do not keep the process alive, so an unfinished download
                // stops with the application.
                this.titanDownloadThread.Start();
            }
        }

        public void StartGraceNoteDownloader()
        {
            if (this.gracenoteDownloadThread == null)
            {
                // Same start-once pattern as the downloader thread: a second call does nothing,
                // even after the first thread has ended.
                this.gracenoteDownloadThread = new Thread(new ThreadStart(this.GraceNoteDownloader));
                this.gracenoteDownloadThread.Name = "GraceNote Listings Thread";
                this.gracenoteDownloadThread.IsBackground = true;
                this.gracenoteDownloadThread.Start();
            }
        }

        public void AddNewEpgEvents(EPGEvent[] events)
        {
            List<EPGEvent> eventList = new List<EPGEvent>();
            // Copies the array into a list and hands it to the list overload, so both inputs
            // follow the same insert and duplicate rules.
            eventList.AddRange(events);
            AddNewEpgEvents(eventList);
        }

        public void UpdateArtwork(EPGEvent epgEvent, String artwork)
        {
            try
            {
                DatabaseHelper helper = DatabaseHelper.GetInstance();
                connection = helper.GetDatabaseConnection();
                DbCommand query = connection.CreateCommand();
                // Every row that shares the event's group id gets the artwork, not only this
                // event's row; a null group id is sent as "", which updates all rows with an empty
                // group_id.
                query.CommandText = "update privitiaServiceEvents set artwork_url=? where group_id=?";
                query.Parameters.Add(helper.GetDatabaseParameter("@artwork_url", DbType.Int32));
                query.Parameters[0].Value = artwork;
                // The DbType set here, String, replaces the Int32 given when the parameter was
                // created, and that is the type the command executes with.
                query.Parameters[0].DbType = DbType.String;
                query.Parameters.Add(helper.GetDatabaseParameter("@group_id", DbType.String));
                query.Parameters[1].Value = epgEvent.groupID ?? "";
                query.Parameters[1].DbType = DbType.String;
                query.ExecuteNonQuery();
                helper.FreeDatabaseConnection(connection);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error in UpdateArtwork(): " + ex.ToString());
            }
        }

        /// <summary>
        /// checks whether events already exist and adds new ones to database and to in-memory dictionary.
        /// will not replace events.
        /// </summary>
        /// <param name="events"></param>
        public void AddNewEpgEvents(List<EPGEvent> events)
        {
            DateTime startTime = DateTime.Now;
            int added = 0;
            int skipped = 0;

            //Initialize lookup table from scratch, with the channels saved since the last batch
            LoadKeys();

            //Create the database transaction and command that we'll be using for inserts
            DbTransaction transaction = null;
            // The transaction is opened on the connection field as it stands, and all inserts in
            // the batch commit together at the end.
            transaction = connection.BeginTransaction();

            DbCommand command = null;
            if (command == null)
            {
                DatabaseHelper helper = DatabaseHelper.GetInstance();
                command = connection.CreateCommand();
                command.Connection = connection;
                // Eighteen positional placeholders; the parameter Adds below must follow this
                // column order, because values are later set by index 0 to 17.
                command.CommandText = "insert into privitiaServiceEvents (channel_id,tsid,onid,sid,event_id,start_time,end_time,title,description,rank,gnid,group_id,genre1,genre2,subtitle,artwork_url,season,episode) values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)";
                command.Parameters.Add(helper.GetDatabaseParameter("@channel_id", DbType.Int32));
                command.Parameters.Add(helper.GetDatabaseParameter("@tsid", DbType.Int32));
                command.Parameters.Add(helper.GetDatabaseParameter("@onid", DbType.Int32));
                command.Parameters.Add(helper.GetDatabaseParameter("@sid", DbType.Int32));
                command.Parameters.Add(helper.GetDatabaseParameter("@event_id", DbType.Int32));
                command.Parameters.Add(helper.GetDatabaseParameter("@start_time", DbType.DateTime));
                command.Parameters.Add(helper.GetDatabaseParameter("@end_time", DbType.DateTime));
                command.Parameters.Add(helper.GetDatabaseParameter("@title", DbType.String));
                command.Parameters.Add(helper.GetDatabaseParameter("@description", DbType.String));
                command.Parameters.Add(helper.GetDatabaseParameter("@rank", DbType.Int32));
                command.Parameters.Add(helper.GetDatabaseParameter("@gnid", DbType.String));
                command.Parameters.Add(helper.GetDatabaseParameter("@group_id", DbType.String));
                command.Parameters.Add(helper.GetDatabaseParameter("@genre1", DbType.String));
                command.Parameters.Add(helper.GetDatabaseParameter("@genre2", DbType.String));
                command.Parameters.Add(helper.GetDatabaseParameter("@subtitle", DbType.String));
                command.Parameters.Add(helper.GetDatabaseParameter("@artwork_url", DbType.String));

                command.Parameters.Add(helper.GetDatabaseParameter("@season", DbType.Int32));
                command.Parameters.Add(helper.GetDatabaseParameter("@episode", DbType.Int32));

                // The command must be enlisted in the transaction, since providers generally
                // reject commands on a connection with an open transaction they are not part of.
                command.Transaction = transaction;
            }

            Logger.Debug("Adding " + events.Count + " events");
            try
            {
                int j = 0;
                foreach (EPGEvent epgEvent in events)
                {
                    //Debug to identify section of EPG that isn't inserting
                    if (epgEvent.name.Contains("Sell This"))
                    {
                        Logger.Debug("breaK");
                    }

                    bool isGracenote = false;
                    // Events with a non-empty gnID are inserted on every call without a cache
                    // check, so sending the same event again stores it again.
                    if (epgEvent.gnID != null && epgEvent.gnID != "")
                    {
                        isGracenote = true;
                    }

                    if (epgEvent != null && (isGracenote || !HasEvent(epgEvent)))
                    {
                        if (epgEvent.channelID == 0)
                        {
                            // Key example: an event with tsid 1, onid 2 and sid 3 is looked up as
                            // "1:2:3". A "vh:" channel 7 matches events with tsid 7, onid 0 and
                            // sid 0.
                            string key = epgEvent.tsid + ":" + epgEvent.onid + ":" + epgEvent.sid;
                            //This channel key is not yet present in the channel lookup table
                            if (!channelLookup.ContainsKey(key))
                            {
                                // Unmapped events are left out with continue, so they count as
                                // neither added nor skipped and j does not advance.
                                continue;
                            }

                            //Assign channel ID from the lookup table
                            epgEvent.channelID = channelLookup[key];
                        }
                        
                        //Add this tsid's events into the cache
                        if (!tsidLists.ContainsKey(epgEvent.tsid))
                        {
                            tsidLists[epgEvent.tsid] = new Hashtable();
                        }
                        // The cache records the event before the insert runs, so if the insert
                        // throws, the cache still treats the event as stored until
                        // ForgetStoredEvents drops it.
                        Hashtable tsidLevel = (Hashtable)tsidLists[epgEvent.tsid];

                        //Add this sid's events into the tsid's events cache
                        if (!tsidLevel.ContainsKey(epgEvent.sid))
                        {
                            tsidLevel[epgEvent.sid] = new Hashtable();
                        }
                        Hashtable sidLevel = (Hashtable)tsidLevel[epgEvent.sid];

                        //Add this event into the sid's events cache
                        sidLevel[epgEvent.eventID + ":" + epgEvent.startTime.DayOfYear + ":" + epgEvent.startTime.Hour] = epgEvent;

                        Logger.Debug("adding " + j);
                        //Setup database insert statement
                        command.Parameters[0].Value = epgEvent.channelID;
                        command.Parameters[0].DbType = DbType.Int32;
                        command.Parameters[1].Value = epgEvent.tsid;
                        command.Parameters[1].DbType = DbType.Int32;
                        command.Parameters[2].Value = epgEvent.onid;
                        command.Parameters[2].DbType = DbType.Int32;
                        command.Parameters[3].Value = epgEvent.sid;
                        command.Parameters[3].DbType = DbType.Int32;
                        command.Parameters[4].Value = epgEvent.eventID;
                        command.Parameters[4].DbType = DbType.Int32;
                        command.Parameters[5].Value = epgEvent.startTime;
                        command.Parameters[5].DbType = DbType.DateTime;
                        command.Parameters[6].Value = epgEvent.endTime;
                        command.Parameters[6].DbType = DbType.DateTime;
                        command.Parameters[7].Value = epgEvent.name;
                        command.Parameters[7].DbType = DbType.String;
                        command.Parameters[8].Value = epgEvent.description;
                        command.Parameters[8].DbType = DbType.String;
                        command.Parameters[9].Value = epgEvent.rank;
                        command.Parameters[9].DbType = DbType.Int32;
                        command.Parameters[10].Value = epgEvent.gnID;
                        command.Parameters[10].DbType = DbType.String;
                        command.Parameters[11].Value = epgEvent.groupID;
                        command.Parameters[11].DbType = DbType.String;
                        command.Parameters[12].Value = epgEvent.genre1;
                        command.Parameters[12].DbType = DbType.String;
                        command.Parameters[13].Value = epgEvent.genre2;
                        command.Parameters[13].DbType = DbType.String;
                        command.Parameters[14].Value = epgEvent.subtitle;
                        command.Parameters[14].DbType = DbType.String;
                        command.Parameters[15].Value = epgEvent.artworkURL;
                        command.Parameters[15].DbType = DbType.String;
                        command.Parameters[16].Value = epgEvent.season;
                        command.Parameters[16].DbType = DbType.Int32;
                        command.Parameters[17].Value = epgEvent.episode;
                        command.Parameters[17].DbType = DbType.Int32;

                        // totalEvents and added rise only after the insert succeeds.
                        command.ExecuteNonQuery();
                        totalEvents++;
                        added++;
                    }
                    else
                    {
                        skipped++;
                    }
                    j++;
                }
            }
            catch (Exception ex)
            {
                // The first failing insert ends the whole batch: later events are not tried, and
                // the thread pauses four seconds before committing.
                Logger.Error("Unexpected error inserting EPG items: " + ex.ToString());
                Thread.Sleep(4000);
            }
            // The commit runs after an error as well, so rows inserted before the failure are
            // kept.
            transaction.Commit();
            // Detaching the transaction keeps the local command from pointing at a finished
            // transaction.
            command.Transaction = null;

            // Timing is logged only when something was inserted, so a batch of nothing but
            // duplicates leaves no summary entry.
            if (added > 0)
            {
                DateTime stopTime = DateTime.Now;
                TimeSpan ts = new TimeSpan(stopTime.Ticks - startTime.Ticks);
                Logger.Debug("Added " + added + " new EPG events. Total EPG events: " + totalEvents + ". took " + ts.TotalMilliseconds + " ms. Skipped " + skipped);
            }
        }

        public static EPGManager GetInstance()
        {
            return singleton;
        }

        public int GetListingCount()
        {
            int count = 0;

            try
            {
                DatabaseHelper helper = DatabaseHelper.GetInstance();
                // The local variable hides the connection field, so this count leaves the shared
                // field unchanged.
                DbConnection connection = helper.GetDatabaseConnection();

                DbCommand query = connection.CreateCommand();

                query.CommandText = "select count(*) from privitiaServiceEvents";
                count = Convert.ToInt32(query.ExecuteScalar());

                query.Dispose();
                helper.FreeDatabaseConnection(connection);
            }
            catch (Exception ex)
            {
                Logger.Debug("Unexpected error in GetListingCount(): " + ex.ToString());
            }

            // Errors are logged at debug level only, and 0 is returned in their place.
            return count;
        }
    }
}
