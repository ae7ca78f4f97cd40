using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SoltaRel.Common;
using SoltaRel.Services;

namespace SoltaRel.Models
{
    /// <summary>
    /// Model class for a given app session
    /// </summary>
    internal class Session : ICustomSerializable
    {
        #region Consts

        /// <summary>
        /// Type of file that represents a serialization of a Session
        /// </summary>
        public const string FilePrefix = "Session_";

        /// <summary>
        /// Maximum number of Events to track during a session
        /// </summary>
        private const int MaxEventsToKeep = 1000;

        /// <summary>
        /// Maximum number of EventSummary to track during a session
        /// </summary>
        private const int MaxEventSummariesToReport = 100;

        /// <summary>
        /// Maximum number of Errors to track during a session
        /// </summary>
        private const int MaxErrorsToKeep = 10;

        /// <summary>
        /// Version that serialization matches
        /// </summary>
        private const int SessionSerializationVersionValue = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new session with properties default to values
        /// </summary>
        public Session()
        {
            Debugger.Log("Initialize Session.");
            this.AppVersion = AppAttributeUtils.GetAppVersion();
            this.StartTime = DateTime.Now;
            this.EndTime = this.StartTime;
            this.PauseTime = 0;
            this.Locale = CultureInfo.CurrentCulture.Name.Replace("-", "_");
            this.TimeZone = this.GetDSTAdjustedTimeZone();
            NetworkStatus = NetworkStatus.Unknown;
            this.Location = null;
            this.UserId = "";
            this.PageViewCount = 0;
            this.Jailbroken = -1;
            this.Cracked = -1;
            this.UserGender = InternalGender.Unknown;
            this.EventLogs = new List<EventLog>();
            this.EventLogComplete = true;
            this.NumErrors = 0;
            this.ErrorLogs = new List<ErrorLog>();
        } // end constructor for Session

        /// <summary>
        /// Based on an existing Session, re-initialize all properties (almost like a copy)
        /// </summary>
        /// <param name="currSession">Session object to copy</param>
        /// <returns>A copy of this session, but with a new Start date</returns>
        public static Session GetNewSessionPreserveUserSettings(Session currSession)
        {
            Session newSession = new Session();
            newSession.UserBirthdate = currSession.UserBirthdate;
            newSession.UserGender = currSession.UserGender;
            newSession.UserId = currSession.UserId;
            return newSession;
        } // end GetNewSessionPreserveUserSettings

        /// <summary>
        /// Name the Session was saved to in storage
        /// </summary>
        public string StoreName
        {
            get { return Session.FilePrefix + this.StartTime.ToUniversalTime().Ticks / 10000; }
        }

        /// <summary>
        /// Version of serialized format to use when reading/writing the Session file
        /// </summary>
        public ushort SessionSerializationVersion
        {
            get { return Session.SessionSerializationVersionValue; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Version of the app associated with the session
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Time the session was started (set on creation)
        /// </summary>
        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Time the session was stopped (or a safe guess of the last moment of device usage)
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// The amount of time the session has been "paused"
        /// </summary>
        /// <remarks>Pauses can due to the user hitting F5 or navigating to another page</remarks>
        public long PauseTime { get; set; }

        /// <summary>
        /// Culture name (e.g. en_US) the application is running in
        /// </summary>
        public string Locale { get; set; }

        /// <summary>
        /// ISO formatted string with timezone and DST offset
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// Status of the internet connection at the start of the session
        /// </summary>
        public NetworkStatus NetworkStatus { get; set; }

        /// <summary>
        /// Unique identifier created by the application developer to identify the user
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Geo-location of the device when the session started
        /// </summary>
        public Location Location { get; set; }

        /// <summary>
        /// Number of page views tracked during a session
        /// </summary>
        public int PageViewCount { get; set; }

        /// <summary>
        /// True/False if the device is jail broken
        /// </summary>
        public sbyte Jailbroken { get; set; }

        /// <summary>
        /// True/False if the app is NOT in the Windows Store
        /// </summary>
        public sbyte Cracked { get; set; }

        /// <summary>
        /// Gender of the current user (allowing the developer to save this cross session)
        /// </summary>
        public InternalGender UserGender { get; set; }

        /// <summary>
        /// Birthdate of the user (allowing the developer to save this cross session)
        /// </summary>
        public DateTime UserBirthdate { get; private set; }

        /// <summary>
        /// List of Events tracked (limited to MaxEventsToKeep)
        /// </summary>
        private List<EventLog> EventLogs { get; set; }

        /// <summary>
        /// False if we removed any events to bring the list of events under the threshold
        /// </summary>
        public bool EventLogComplete { get; set; }

        /// <summary>
        /// Number of errors that occurred during a session
        /// </summary>
        public int NumErrors { get; set; }

        /// <summary>
        /// List of Errors tracked (limited to MaxErrorsToKeep)
        /// </summary>
        private List<ErrorLog> ErrorLogs { get; set; }

        /// <summary>
        /// Total milliseconds from the start time of the session to now
        /// </summary>
        /// <remarks>Total time the session has been alive (elapsed time from start to now)</remarks>
        /// <returns>Milliseconds since the session started</returns>
        public long SessionLength
        {
            get { return (long) this.EndTime.Subtract(this.StartTime).TotalMilliseconds; }
        } // end SessionLength

        /// <summary>
        /// True/False if Location is NOT missing
        /// </summary>
        public bool LocationPresent
        {
            get { return (this.Location != null); }
        }

        /// <summary>
        /// Number of AdLogs tracked during a session
        /// </summary>
        public ushort NumAdLogs
        {
            get { return 0; }
        }

        /// <summary>
        /// Current number of entries in the ErrorLogs list
        /// </summary>
        public int NumErrorLogCount
        {
            get { return this.ErrorLogs.Count; }
        }

        /// <summary>
        /// Current number of entries in the EventLogs list
        /// </summary>
        public int NumEventLogCount
        {
            get { return this.EventLogs.Count; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Read from a serialized file to create a Session instance
        /// </summary>
        /// <param name="reader">Custom reader to read from the serialized file</param>
        public void Read(CustomBinaryReader reader)
        {
            Debugger.Log("Read Session: Start.");
            reader.ReadUInt16();
            this.AppVersion = reader.ReadString();
            this.StartTime = reader.ReadTalvivikTimeStamp();

            this.EndTime = StartTime.Add(TimeSpan.FromMilliseconds(reader.ReadInt64()));
            this.PauseTime = reader.ReadInt64();
            this.Locale = reader.ReadString();
            this.TimeZone = reader.ReadString();
            this.NetworkStatus = (NetworkStatus)reader.ReadSByte();
            this.UserId = reader.ReadString();
            this.Location = reader.ReadOptional<Location>();
            this.PageViewCount = reader.ReadInt32();
            this.Jailbroken = reader.ReadSByte();
            this.Cracked = reader.ReadSByte();
            this.UserGender = (InternalGender) reader.ReadSByte();
            bool hasUserBirthdate = reader.ReadBoolean();
            if (hasUserBirthdate)
            {
                this.UserBirthdate = reader.ReadTalvivikTimeStamp();
            }

            reader.ReadList<EventSummary>(); // EventSummary list (no need to save it)
            this.EventLogs = reader.ReadEventLogs<EventLog>(this.StartTime);
            this.EventLogComplete = reader.ReadBoolean();
            this.NumErrors = reader.ReadInt32();

            this.ErrorLogs = reader.ReadList<ErrorLog>(); 
            reader.ReadUInt16(); // NumAdLogs
            Debugger.Log("Read Session: End.");
        } // end Read

        /// <summary>
        /// Write the instance of a Session out to a serialization file
        /// </summary>
        /// <param name="writer">Custom serializer for a Session instance</param>
        public void Write(CustomBinaryWriter writer)
        {
            Debugger.Log("Write Session: Start.");
            writer.Write(this.SessionSerializationVersion);
            writer.Write(this.AppVersion);
            writer.WriteTalvivikTimeStamp(this.StartTime);
            writer.Write((long) this.EndTime.ToUniversalTime().Subtract(this.StartTime.ToUniversalTime()).TotalMilliseconds);
            writer.Write(this.PauseTime);
            writer.Write(this.Locale);
            writer.Write(this.TimeZone);
            writer.Write((sbyte) this.NetworkStatus);
            writer.Write(this.UserId);
            writer.WriteOptional<Location>(this.Location);
            writer.Write(this.PageViewCount);
            writer.Write(this.Jailbroken);
            writer.Write(this.Cracked);
            writer.Write((sbyte) this.UserGender);
            writer.Write(this.UserBirthdate != DateTime.MinValue);
            if (this.UserBirthdate != DateTime.MinValue)
            {
                writer.WriteTalvivikTimeStamp(this.UserBirthdate);
            }

            writer.WriteList<EventSummary>(this.GetEventSummary());
            writer.WriteList<EventLog>(this.EventLogs);
            writer.Write(this.EventLogComplete);
            writer.Write(this.NumErrors);
            writer.WriteList<ErrorLog>(this.ErrorLogs);
            writer.Write(this.NumAdLogs);
            Debugger.Log("Write Session: End.");
        } // end Write

        /// <summary>
        /// Adds an event to a session
        /// </summary>
        /// <remarks>
        /// Drops the oldest event once the list grows beyond MaxEventsToKeep
        /// </remarks>
        /// <param name="eventLog">Event to add</param>
        public void AddEventLog(EventLog eventLog)
        {
            Debugger.Log("AddEventLog. Name:" + eventLog.Name + ". NewCount:" + (this.EventLogs.Count + 1));
            eventLog.SessionStartTime = this.StartTime;
            this.EventLogs.Add(eventLog);
            if (this.EventLogs.Count > Session.MaxEventsToKeep)
            {
                Debugger.Log("Enforce MaxEventsToKeep. Remove Event:" + this.EventLogs[0].Name);
                this.EventLogs.RemoveAt(0); // pull off the first (older) event log
                this.EventLogComplete = false;
            }
        } // end AddEventLog

        /// <summary>
        /// Ends the most recent timed event with the given name
        /// </summary>
        /// <param name="eventName">Name of the timed event</param>
        /// <param name="parameters">Parameters to merge into the event</param>
        public void EndTimedEvent(string eventName, List<EventParameter> parameters)
        {
            Debugger.Log("EndTimedEvent. Name:" + eventName);

            // find the last instance of this timed event going from bottom (last) to top (0)
            for (int iIndex = this.EventLogs.Count - 1; iIndex >= 0; iIndex--)
            {
                if (this.EventLogs[iIndex].Timed && eventName.Equals(this.EventLogs[iIndex].Name))
                {
                    Debugger.Log("Timed event found. Update event.");
                    // have the the end event, calculate end time duration
                    this.EventLogs[iIndex].EndTime = DateTime.Now;

                    // merge in end parameters
                    this.EventLogs[iIndex].Parameters =
                        new List<EventParameter>(this.EventLogs[iIndex].Parameters.Union(parameters));
                    return;
                }
            }
        } // end EndTimedEvent

        /// <summary>
        /// Adds an error to a session
        /// </summary>
        /// <param name="errorLog">Error to add</param>
        public void AddErrorLog(ErrorLog errorLog)
        {
            this.NumErrors++;
            Debugger.Log("AddErrorLog. Message:" + errorLog.Message + ". NewCount:" + this.NumErrors);
            this.ErrorLogs.Add(errorLog);
            if (this.ErrorLogs.Count > Session.MaxErrorsToKeep)
            {
                Debugger.Log("Enforce MaxErrorsToKeep. Remove Error:" + this.ErrorLogs[0].Message);
               this.ErrorLogs.RemoveAt(0); // pull off the first (older) error log
            }
        } // end AddErrorLog

        /// <summary>
        /// Based on the user's age, set an artificial birthdate by subtracting age from the current date
        /// </summary>
        /// <param name="age">User's age</param>
        public void SetAge(int age)
        {
            DateTime computedDate = DateTime.Now.AddYears(age * -1);
            this.UserBirthdate = new DateTime(computedDate.Year, computedDate.Month, 1); // down to month level
            Debugger.Log("New UserBirthdate:" + this.UserBirthdate.ToString());
        } // end SetAge

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Generates an adjusted time zone string that includes the DST adjustment
        /// </summary>
        /// <returns>Timezone formatted in ISO format and adjusted for DST (if observing DST)</returns>
        private string GetDSTAdjustedTimeZone()
        {
            string timezone = "";
            if (TimeZoneInfo.Local != null)
            {
                TimeSpan offset = TimeZoneInfo.Local.BaseUtcOffset;
                var hours = offset.Hours;
                if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                {
                    hours++;
                }

                timezone = "GMT" + ((hours < 0) ? "-" : "+") + Math.Abs(hours) + ((offset.Minutes != 0) ? ":" + Math.Abs(offset.Minutes).ToString("00") : "");
            }

            return timezone;
        } // end GetDSTAdjustedTimeZone

        /// <summary>
        /// Creates a summary set of events so that we don't have to send all details for each event repeated
        /// </summary>
        /// <remarks>
        /// Example event list:
        /// Video (TimeViewed:10)
        /// Video (TimeViewed:5)
        /// Summary with turn that into:
        /// Video Count:2
        /// </remarks>
        /// <returns>Summarized event list of a session</returns>
        private List<EventSummary> GetEventSummary()
        {
            Debugger.Log("Translate List<EventLog> to List<EventSummary>.");
            Dictionary<string, int> summaryDictionary = new Dictionary<string, int>();

            // get count of events
            foreach (EventLog eventLog in this.EventLogs)
            {
                if (eventLog.Name != null)
                {
                    if (summaryDictionary.ContainsKey(eventLog.Name))
                    {
                        summaryDictionary[eventLog.Name] = summaryDictionary[eventLog.Name] + 1;
                    }
                    else
                    {
                        summaryDictionary.Add(eventLog.Name, 1);
                    }
                } // skipping events w/out a name
            } // end loop each eventLog

            // build the summary list from the counts
            List<EventSummary> summaryList = new List<EventSummary>();
            foreach (string eventKeyName in summaryDictionary.Keys)
            {
                summaryList.Add(new EventSummary()
                                    {
                                        Name = eventKeyName,
                                        Count = summaryDictionary[eventKeyName]
                                    });

                // cap number (for now at 100) unique events
                if (summaryList.Count >= Session.MaxEventSummariesToReport)
                {
                    Debugger.Log("Enforce MaxEventSummariesToReport. Max:" + Session.MaxEventSummariesToReport + ". Summaries:" + summaryDictionary.Keys.Count);
                    break;
                }
            }

            return summaryList;
        } // end GetEventSummary

        #endregion // private methods
    } // end Session
} // end namespace
