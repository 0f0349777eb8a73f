/*
 * Passes TV server operations through one shared instance, and works out whether a new recording
 * can still get a tuner. Most methods create a fresh TVServer for each call and forward to it.
 * RecordingPossible first builds tuner slots for every present board from its status string and
 * from a scheduling type read from ini files. It then removes the slots that overlapping one-off
 * and recurring recordings would occupy. Finally it checks whether any remaining slot lists the
 * selected channel's source and maps that channel.
 */
using System;
using System.Collections.Generic;
using NativeMMS;
using MivoLin.Core;
using System.IO;
using System.Timers;


using System.Diagnostics;
using System.Reflection;
using Org.Mentalis.Files;
using System.Linq;

namespace MivoLin.MultiMedia
{
    public class ServiceFactory
    {
      

       /// <summary>
       /// Built once when the class initialises. The private constructor blocks other instances, so
       /// every caller shares this object and its hwnd field.
       /// </summary>
       static ServiceFactory singleton = new ServiceFactory();
        IntPtr hwnd;
        private ServiceFactory()
        {
        }

        /// <summary>
        /// Each call overwrites the stored window handle, so the last caller's handle is the one
        /// kept. RecordingPossible passes IntPtr.Zero here.
        /// </summary>
        public static ServiceFactory  GetInstance(IntPtr hwnd)
        {
            singleton.hwnd = hwnd;
            return singleton;
        }

        public static  void InitialiseMivoLin()
        {
            // A new TVServer is created for the call and nothing is kept afterwards, as in the
            // other pass-through methods.
            TVServer server = new TVServer();
            server.InitMivoLin();
        }

        public static void ShutdownMivoLin()
        {
            TVServer server = new TVServer();
            server.ShutdownMivoLin();
        }

        public bool CheckForNewDevices()
        {
            Logger.Debug("About to initialise TV Server connection");
            TVServer server = new TVServer();

            Logger.Debug("About to ask TV Server to update board list");
            // The result is whatever the server's board check reports, unchanged.
            return server.CheckAvailableBoards();
        }

        public string GetBoardStatus(Board board)
        {
            TVServer server = new TVServer();

            return server.GetBoardStatus(board);
        }

        public string GetServerStatus()
        {
            TVServer server = new TVServer();
            return server.GetServerStatus();
        }

        public void CancelRecording(uint model, uint serial, uint source)
        {
            TVServer server = new TVServer();
            server.CancelRecording(model, serial, source);
        }
     
        public VideoController  PlayFile(IntPtr hwnd, string filename)
        {
            VideoController controller = null;
            // A missing file leaves controller null, so callers must check the result before using
            // it.
            if (File.Exists(filename) == true)
            {
                 controller = new VideoController();
                controller.PlayFile(hwnd, filename);
            }
            return controller;
        }

        public LiveTVController  GetLiveTVController(IntPtr hwnd, Channel channel)
        {
            return new LiveTVController();
        }

    

        //0=accept all recordings
        //1=reject recordings where all tuners are currently being used
        //2=always timeshift
        int GetDeviceScheduling(Board board)
        {
            
            // Takes the full path of the running module and strips two trailing components, then
            // appends the tvserver folder. Example: C:\App\bin\MivoLin.dll becomes C:\App\bin,
            // then C:\App, then C:\App\tvserver.
            string path=Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            path = path.Substring(0,path.LastIndexOf(Path.DirectorySeparatorChar));
            path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
            path += "\\tvserver";

            // Only GenUSB.ini is checked for existence. GenPCI.ini is read only when the board's
            // FriendlyName is not a section in GenUSB.ini.
            if (File.Exists(path+"\\GenUSB.ini"))
            {
                IniReader reader = new IniReader(path + "\\GenUSB.ini");
                if (reader.GetSectionNames().Contains(board.FriendlyName))
                {
                    // The section name is the board's FriendlyName, and DEVICE_SCHEDULING defaults
                    // to 0 when the key is absent.
                    return reader.ReadInteger(board.FriendlyName, "DEVICE_SCHEDULING", 0);
                }
                reader = new IniReader(path + "\\GenPCI.ini");
                if (reader.GetSectionNames().Contains(board.FriendlyName))
                {
                    return reader.ReadInteger(board.FriendlyName, "DEVICE_SCHEDULING", 0);
                }
            }
            else
            {
                Logger.Error("Unable to find ini files in: " + path);
            }
            // A missing ini file and a board found in neither file both give 0, the accept-all
            // mode.
            return 0;
        }

        /// <summary>
        /// One candidate tuner slot: a comma-separated list of the source types it can record, plus
        /// the board it belongs to. RecordingPossible adds a slot per usable tuner and removes one
        /// whenever an existing recording claims it.
        /// </summary>
        private class DeviceSourceSummary
        {
            public string sourceSummary;
            public Board board;
            public DeviceSourceSummary(string sourceSummary, Board board)
            {
                this.sourceSummary = sourceSummary;
                this.board = board;
            }
        }

        /// <summary>
        /// Both recordings are compared in local time. Recording 2 overlaps when it starts inside
        /// recording 1, ends strictly inside it, or covers it completely. Example: 1 is 20:00–21:00
        /// and 2 is 21:00–22:00. 2 starts at 1's end (not before it), its end is not before 21:00,
        /// and it does not cover 1, so the result is false. Back-to-back recordings therefore do
        /// not conflict.
        /// </summary>
        private bool RecordingsOverlap(ScheduledRecording recording1, ScheduledRecording recording2)
        {
            DateTime recording1Start = recording1.StartTime.ToLocalTime();
            DateTime recording1End = recording1.EndTime.ToLocalTime();
            DateTime recording2Start = recording2.StartTime.ToLocalTime();
            DateTime recording2End = recording2.EndTime.ToLocalTime();
            bool overlap1 = ((recording2Start >= recording1Start) && (recording2Start < recording1End));
            bool overlap2 = ((recording2End > recording1Start) && (recording2End < recording1End));
            bool overlap3 = ((recording2Start <= recording1Start) && (recording2End >= recording1End));
            if (overlap1 || overlap2 || overlap3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when at least one slot is still free for selectedChannel over
        /// startTime–endTime. Any existing recording that overlaps this window is appended to
        /// overlaps when it is non-null, whether or not it claims a slot. Existing recordings are
        /// converted to local time before comparison, so startTime and endTime are compared as
        /// local times.
        /// </summary>
        public bool RecordingPossible(Channel selectedChannel, DateTime startTime, DateTime endTime, List<ScheduledRecording> overlaps)
        {
            Logger.Debug("Checking for available " + selectedChannel.SourceType + " tuners (" + startTime.ToShortDateString() + " " + startTime.ToShortTimeString() + " -> " + endTime.ToShortDateString() + " " + endTime.ToShortTimeString() + ")");
            List<DeviceSourceSummary> deviceSources = new List<DeviceSourceSummary>();
            Dictionary<int, Channel> channelsByNumber = new Dictionary<int, Channel>();
            foreach (Channel channel in Channel.GetAllChannels())
            {
                // Keyed by PreferredNumber. If two channels share a number, the later one in
                // GetAllChannels wins. Scheduled and recurring recordings hold a channel number,
                // which is resolved through this map.
                channelsByNumber[channel.PreferredNumber] =channel ;
            }

            bool result = false;
            List<Board> boardList = Board.GetAllBoards();
            Logger.Debug("Board count=" + boardList.Count);
            foreach (Board board in boardList)
            {
                Logger.Debug(" - " + board.FriendlyName);
            }

            // Serials of quad boards already handled. A later quad board with the same serial is
            // skipped, so each serial adds its four fixed slots only once.
            List<string> quadSerials = new List<string>();
          
            foreach (Board board in boardList)
            {
                if (board.Present == false)
                {
                    continue;
                }
                //0=accept all recordings
                //1=reject recordings where all tuners are currently being used
                //2=always timeshift
                int schedulingType = GetDeviceScheduling(board);
                // Joins the board's source types with commas. Example: sources ATSC, Analog Tuner
                // and FM give "ATSC,Analog Tuner,FM".
                string supported = "";
                foreach (BoardSource source in board.Sources)
                {
                    string sourceType = source.SourceType;
                    if (supported != "")
                        supported += ",";
                    supported += sourceType;
                }


                // The status goes through the singleton, which creates another TVServer for each
                // board.
                string serverStatus = MivoLin.MultiMedia.ServiceFactory.GetInstance(IntPtr.Zero).GetBoardStatus(board);
                Logger.Debug("server reported status: " + serverStatus);
                

                Logger.Debug("schedulingType: " + schedulingType);
                // The number of comma-separated parts in the status is used to infer how many
                // tuners there are. The default is 1. More parts than board sources gives 2. A
                // quad board with at least 8 parts gives 4. A DCR board with exactly 3 parts gives
                // 3. Example: a board with 2 sources and status "a,b,c" gets 2, or 3 if its
                // Description contains DCR.
                string[] serverStatusParts = serverStatus.Split(new char[] { ',' });
                int tunerCount = 1;
                if ((serverStatusParts.Length > board.Sources.Count))
                {
                    tunerCount = 2;
                }

                if (board.FriendlyName.Contains("quad") && serverStatusParts.Length >= 8)
                {
                    tunerCount = 4;
                }
                Logger.Debug("tunerCount: " + tunerCount);

                if (board.Description.Contains("DCR"))
                {
                    Logger.Debug("DCR tuner parts: " + serverStatusParts.Length);
                    if (serverStatusParts.Length == 3)
                    {
                        tunerCount = 3;
                    }
                }

                // Quad boards skip the per-tuner loop by setting tunerCount to 0, and add four
                // fixed slots instead. Two are digital-only and two also take the analog tuner and
                // the first input set. ATSC support decides whether the digital part is ATSC/Clear
                // QAM or DVB-T/DVB-C.
                if (board.FriendlyName.Contains("quad"))
                {
                    tunerCount = 0;
                    if (quadSerials.Contains(board.SerialNo.ToString()))
                    {
                        continue;
                    }
                    quadSerials.Add(board.SerialNo.ToString());
                    if (supported.Contains("ATSC"))
                    {
                        deviceSources.Add(new DeviceSourceSummary("ATSC,Clear QAM", board));
                        deviceSources.Add(new DeviceSourceSummary("ATSC,Clear QAM", board));
                        deviceSources.Add(new DeviceSourceSummary("ATSC,Clear QAM,Analog Tuner,Composite1,S-Video1", board));
                        deviceSources.Add(new DeviceSourceSummary("ATSC,Clear QAM,Analog Tuner,Composite1,S-Video1", board));
                    }
                    else
                    {
                        deviceSources.Add(new DeviceSourceSummary("DVB-T,DVB-C", board));
                        deviceSources.Add(new DeviceSourceSummary("DVB-T,DVB-C", board));
                        deviceSources.Add(new DeviceSourceSummary("DVB-T,DVB-C,Analog Tuner,Composite1,S-Video1", board));
                        deviceSources.Add(new DeviceSourceSummary("DVB-T,DVB-C,Analog Tuner,Composite1,S-Video1", board));
                    }
                }
                // The supported list is rewritten in place for each tuner, so the changes carry
                // forward. After the first tuner, FM is dropped and Composite/S-Video are renamed
                // to their input-2 form. Example with 2 tuners and "DVB-T,Analog Tuner,FM": tuner
                // 0 gets "DVB-T,Analog Tuner,Composite1,S-Video1,FM". Tuner 1 gets "DVB-T,Analog
                // Tuner,Composite2,S-Video2".
                for (int j = 0; j < tunerCount; j++)
                {
                    //FM
                    if (j > 0)
                    {
                        supported = supported.Replace(",FM", "");
                        supported = supported.Replace("FM,", "");
                    }

                    if (j > 0)
                    {
                        supported = supported.Replace("Composite", "Composite2");
                        supported = supported.Replace("S-Video", "S-Video2");
                    }
                    string possibleSupported = supported;
                    // Analog Tuner expands to the external inputs that tuner can use. A single
                    // tuner gets both input sets, tuner 0 of several gets input 1, and later
                    // tuners get input 2.
                    if (j == 0)
                    {
                        if (tunerCount == 1)
                            possibleSupported = supported.Replace("Analog Tuner", "Analog Tuner,Composite1,S-Video1,Composite2,S-Video2");
                        else
                            possibleSupported = supported.Replace("Analog Tuner", "Analog Tuner,Composite1,S-Video1");
                    }
                    else
                        possibleSupported = supported.Replace("Analog Tuner", "Analog Tuner,Composite2,S-Video2");


                    // Type 0 adds every tuner. Type 1 adds a tuner only if its list still contains
                    // Analog Tuner. Type 2 adds one single-source slot per board source for each
                    // tuner, so a board with 2 tuners and 3 sources adds 6 slots.
                    if (schedulingType == 0)
                    {
                        deviceSources.Add(new DeviceSourceSummary(possibleSupported, board));
                        Logger.Debug("Possible tuner supporting: " + possibleSupported);
                    }
                    else if (schedulingType == 1)
                    {
                        if (supported.Contains("Analog Tuner"))
                        {
                            deviceSources.Add(new DeviceSourceSummary(possibleSupported, board));
                            Logger.Debug("Possible tuner supporting: " + possibleSupported);
                        }
                    }
                    else if (schedulingType == 2)
                    {
                        foreach (BoardSource source in board.Sources)
                        {
                            string sourceType = source.SourceType;
                            deviceSources.Add(new DeviceSourceSummary(sourceType, board));
                            Logger.Debug("Possible tuner supporting(2): " + sourceType);
                        }
                    }
                } //(tunerCount
                // Types 3 to 5 match no branch in the loop above, so these fixed lists are the
                // board's only slots, apart from the four slots of a quad board. Other unknown
                // types add no slots.
                if (schedulingType == 3)
                {
                    deviceSources.Add(new DeviceSourceSummary("DVB-T,Analog Tuner,Composite1,S-Video1", board));
                    deviceSources.Add(new DeviceSourceSummary("DVB-S", board));
                    Logger.Debug("Possible tuner supporting(3): DVB-T,Analog Tuner,Composite1,S-Video1");
                    Logger.Debug("Possible tuner supporting(3): DVB-S");
                }

                if (schedulingType == 4)
                {
                    deviceSources.Add(new DeviceSourceSummary("DVB-T,DVB-S,Analog Tuner,Composite1,S-Video1", board));
                    Logger.Debug("Possible tuner supporting(3): DVB-T,DVB-S,Analog Tuner,Composite1,S-Video1");
                }
                
                if (schedulingType == 5)
                {
                    deviceSources.Add(new DeviceSourceSummary("DVB-T,DVB-C,Analog Tuner,Composite1,S-Video1,FM", board));
                    deviceSources.Add(new DeviceSourceSummary("DVB-S", board));
                    Logger.Debug("Possible tuner supporting(5): DVB-T,DVB-C,Analog Tuner,Composite1,S-Video1,FM");
                    Logger.Debug("Possible tuner supporting(5): DVB-S");
                }
            }



            //We now have a list of possible device sources that could be used to 
            //satisfy this request
            //Now firstly we need to check if there are any channels scheduled at the same time
            //and remove our device source once it has been used for a recording

            //Then if we have any unmatched possible tuners that could satsify the request
            //we can go ahead and schedule, otherwise we will need to update the schedule.





            DateTime recordStartTime = startTime;
            DateTime recordEndTime = endTime;

            //Now we have a (possibly empty) list of tuners that can be used to satisfy this recording request
            // We need to work out if there are other scheduled recordings that mean that they are no 
            //longer usable....

            //First build up a list of all the scheduled recordings for channels that can be selected by this board
            try
            {
                // Records each existing recording that claimed a slot, with the normalised source
                // name it needs. This lets later recordings that do not overlap it on the same
                // source share its tuner instead of taking another slot.
                Dictionary<ScheduledRecording, string> reservedBoards = new Dictionary<ScheduledRecording, string>();
                List<RecurringRecording> recurrings = RecurringRecording.LoadAll();
                List<int> keepRecurring = new List<int>();
                foreach (RecurringRecording recurring in recurrings)
                {
                    // Only date-bounded recurrences are kept. Pending instances of any other
                    // recurrence are left out below and replaced by an occurrence built for the
                    // requested day.
                    if (recurring.RecurrenceType == (int)RecurringRecording.RecurrenceTypeEnum.DATE_BOUNDED)
                    {
                        keepRecurring.Add(recurring.ID);
                    }
                }

                List<ScheduledRecording> pendingRecordings = ScheduledRecording.GetPendingRecordings();
                List<ScheduledRecording> readyRecordings = ScheduledRecording.GetReadyRecordings();
                List<ScheduledRecording> existingRecordings = new List<ScheduledRecording>();
                
                foreach(ScheduledRecording recording in pendingRecordings)
                {
                    // RecurrenceParentID 0 marks a one-off recording, which is always kept.
                    if ((recording.RecurrenceParentID == 0)||(keepRecurring.Contains(recording.RecurrenceParentID)))
                    {
                        existingRecordings.Add(recording);
                    }
                }
                //we need to work out the start date for unbounded recurring loaded which will
                //be based upon the start time of the "instance" scheduled recording before
                //it started
                foreach(RecurringRecording recurring in recurrings)
                {
                    if (recurring.RecurrenceType != (int)RecurringRecording.RecurrenceTypeEnum.DATE_BOUNDED)
                    {
                        // For each recurrence that is not date-bounded, the first ready instance
                        // whose end (StartTime + duration) is still ahead of the current UTC time
                        // sets RecurringStartDate to that instance's local date.
                        TimeSpan duration = new TimeSpan(recurring.EndTime.Ticks - recurring.StartTime.Ticks);
                        foreach (ScheduledRecording scheduledRecording in readyRecordings)
                        {
                            if (scheduledRecording.RecurrenceParentID == recurring.ID)
                            {
                                if (scheduledRecording.StartTime.Add(duration) > DateTime.Now.ToUniversalTime())
                                {
                                    recurring.RecurringStartDate = scheduledRecording.StartTime.ToLocalTime().Date;
                                    break;
                                }
                            }
                        }
                        // Converts the request's weekday to the matching RecurringRecording day
                        // bit, so it can be tested against DayMask.
                        int thisday = 0;
                        if (recordStartTime.DayOfWeek == DayOfWeek.Sunday)
                            thisday |= (int)RecurringRecording.DayOfWeek.Sunday;
                        if (recordStartTime.DayOfWeek == DayOfWeek.Monday)
                            thisday |= (int)RecurringRecording.DayOfWeek.Monday;
                        if (recordStartTime.DayOfWeek == DayOfWeek.Tuesday)
                            thisday |= (int)RecurringRecording.DayOfWeek.Tuesday;
                        if (recordStartTime.DayOfWeek == DayOfWeek.Wednesday)
                            thisday |= (int)RecurringRecording.DayOfWeek.Wednesday;
                        if (recordStartTime.DayOfWeek == DayOfWeek.Thursday)
                            thisday |= (int)RecurringRecording.DayOfWeek.Thursday;
                        if (recordStartTime.DayOfWeek == DayOfWeek.Friday)
                            thisday |= (int)RecurringRecording.DayOfWeek.Friday;
                        if (recordStartTime.DayOfWeek == DayOfWeek.Saturday)
                            thisday |= (int)RecurringRecording.DayOfWeek.Saturday;

                        // An occurrence is built when four things hold: the request date is on or
                        // after RecurringStartDate, it is before RecurringEndDate (exclusive), the
                        // weekday bit is set, and the channel number is known.
                        if ((recordStartTime.Date >= recurring.RecurringStartDate) &&
                            (recordStartTime.Date < recurring.RecurringEndDate) &&
                            ((recurring.DayMask & thisday) != 0) && 
                        channelsByNumber.ContainsKey(recurring.Channel))
                        {
                            ScheduledRecording newScheduled = new ScheduledRecording();
                            newScheduled.Channel = recurring.Channel;
                            newScheduled.Name = recurring.Name;
                            TimeSpan durationNew = recurring.EndTime - recurring.StartTime;
                            // Uses the request's date with the recurrence's StartTime hour and
                            // minute, and zeroes the seconds. Example: a request on a Tuesday and
                            // a Tue/Thu recurrence from 19:30 to 20:15 give 19:30–20:15 that
                            // Tuesday. It is stored as UTC, like the loaded recordings.
                            DateTime start = new DateTime(recordStartTime.Year, recordStartTime.Month, recordStartTime.Day, recurring.StartTime.Hour, recurring.StartTime.Minute, 0);
                            DateTime end = start.Add(durationNew);
                            newScheduled.StartTime = start.ToUniversalTime();
                            newScheduled.EndTime = end.ToUniversalTime();
                            existingRecordings.Add(newScheduled);
                        }
                    }
                }


                // Each existing recording is checked against the request window. Recordings on
                // channels missing from channelsByNumber are skipped entirely.
                foreach (ScheduledRecording scheduledRecording in existingRecordings)
                {
                    if ((scheduledRecording.RecurrenceParentID == 0) || (keepRecurring.Contains(scheduledRecording.RecurrenceParentID)))
                    {
                        DateTime scheduleStartTime = scheduledRecording.StartTime.ToLocalTime();
                        DateTime scheduleEndTime = scheduledRecording.EndTime.ToLocalTime();
                        if (channelsByNumber.ContainsKey(scheduledRecording.Channel))
                        {
                            Channel channel = channelsByNumber[scheduledRecording.Channel] ;

                            // The same three-way test as RecordingsOverlap, with the request as
                            // recording 1.
                            bool overlap1 = ((scheduleStartTime >= recordStartTime) && (scheduleStartTime < recordEndTime));
                            bool overlap2 = ((scheduleEndTime > recordStartTime) && (scheduleEndTime < recordEndTime));
                            bool overlap3 = ((scheduleStartTime <= recordStartTime) && (scheduleEndTime >= recordEndTime));
                            if (overlap1 || overlap2 || overlap3)
                            {
                                Logger.Debug("...already has overlapping recording scheduled for " + recordStartTime + " - " + recordEndTime + "  (" + scheduledRecording.Name + ")");

                                if (overlaps != null)
                                {
                                    overlaps.Add(scheduledRecording);
                                }

                                // The loop scans slots in the order they were added. The first
                                // slot that fits is the one claimed, so earlier boards are used up
                                // first.
                                for (int i = 0; i < deviceSources.Count; i++)
                                {
                                    // Composite and S-Video are qualified by BroadcastSource: 1
                                    // selects input 2 and any other value selects input 1.
                                    // Component, Analog and HDMI all match the Analog Tuner entry.
                                    string selected = channel.SourceType;
                                    if (selected == "Composite" || selected == "S-Video")
                                    {
                                        //tuner 2 for a dual stream device can only use input 1
                                        if (channel.BroadcastSource == 1) //Analog
                                            selected += "2";
                                        else
                                            selected += "1";
                                    }
                                    if (selected == "Component" || selected == "Analog" || selected == "HDMI") //treat HDMI as component
                                    {
                                        selected = "Analog Tuner";
                                    }

                                    bool boardNotAlreadyUsed = true;
                                    foreach (ScheduledRecording existingRecording in reservedBoards.Keys)
                                    {
                                        //a recording that does not overlap one already reserved on the same
                                        //source can share its tuner
                                        if (reservedBoards[existingRecording] == selected && !RecordingsOverlap(scheduledRecording, existingRecording))
                                        {
                                            boardNotAlreadyUsed = false;
                                        }
                                    }

                                    // A slot is taken only when no non-overlapping reserved
                                    // recording already uses the same source, the slot's list
                                    // contains the source, and the board maps the channel.
                                    // Contains is a substring test on the comma list, so "Analog
                                    // Tuner" matches "DVB-T,Analog Tuner,Composite1,S-Video1".
                                    // RemoveAt followed by break keeps the index loop valid.
                                    if (boardNotAlreadyUsed && deviceSources[i].sourceSummary.Contains(selected) && deviceSources[i].board.HasChannelMapping(channel))
                                    {
                                        reservedBoards[scheduledRecording] = selected;
                                        deviceSources.RemoveAt(i);
                                        break;
                                    }

                                }


                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and the check goes on with whatever slots are left at that
                // point.
                Logger.Error("Unexpected error checking existing scheduled recordings: " + ex.ToString());
            }

            // The requested channel is normalised the same way as existing recordings. The first
            // remaining slot that lists it and whose board maps the channel makes the result true.
            // With no slots left, the result stays false.
            for (int i = 0; i < deviceSources.Count; i++)
            {
                DeviceSourceSummary deviceSource = deviceSources[i];
                string available = selectedChannel.SourceType;
                if (available == "Composite" || available == "S-Video")
                {
                    //tuner 2 for a dual stream device can only use input 1
                    if (selectedChannel.BroadcastSource == 1) //Analog
                        available += "2";
                    else
                        available += "1";
                }

                // Component and HDMI channels are matched as "Analog Tuner", as when existing
                // recordings reserve tuners.
                if (available == "Component" || available == "Analog" || available == "HDMI") //treat HDMI as component
                {
                    available = "Analog Tuner";
                }
                if (deviceSource.sourceSummary.Contains(available) && deviceSource.board.HasChannelMapping(selectedChannel))
                {
                    result = true;
                    break;
                }

            }
            if (result)
                Logger.Debug("Recording should be possible");
            else
                Logger.Debug("Recording not possible");
            return result;
        }

        public void ProcessRecurring(RecurringRecording recurringRecording)
        {
            TVServer server = new TVServer();
            // Forwarded to a new TVServer. Unlike ReloadSchedule, any exception from the server
            // reaches the caller.
            server.ProcessRecurring(recurringRecording);
        }

        public void ReloadSchedule()
        {
            TVServer server = new TVServer();
            try
            {
                Logger.Debug("tvServer.ReloadSchedule()");
                server.ReloadSchedule();

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so callers get no sign that the reload
                // failed.
                Logger.Error("Unexpected error in ReloadSchedule: " + ex.ToString());
            } 
        }

        public void CancelRecording(ScheduledRecording scheduledRecording)
        {
            Logger.Debug("tvServer.CancelRecording()");
            TVServer server = new TVServer();
            // Works like the overload that takes model, serial and source, but names the recording
            // by its object.
            server.CancelRecording(scheduledRecording);
        }

        

        //used where we want to render to a graph, but don't know which filter will render
        //this media - so we want a list of the filters so we can put them in after being
        //created as multiple filters can't render the same media type.
        public List<string> GetDecodersForMediaType(Guid majorType, Guid subType)
        {
            // Forwards directly to UtilityHelper, so the list's contents and order come from
            // there.
            return UtilityHelper.GetDecodersForMediaType(majorType, subType);
        }

    }
}
