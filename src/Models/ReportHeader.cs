using System;
using System.Collections.Generic;
using SoltaRel.Common;
using SoltaRel.Services;

namespace SoltaRel.Models
{
    internal class ReportHeader : ICustomSerializable
    {
        #region Constants

        /// <summary>
        ///  Version of the protocol used in the report. Increase this value when
        /// changing the format of sessions sent to the server.
        /// </summary>
        private const ushort ReportProtocolVersionValue = 15;

        /// <summary>
        /// Protocol version used to deserialize server responses
        /// </summary>
        private const ushort ResponseProtocolVersionValue = 0;

        /// <summary>
        /// Timestamp when the agent cache is created or cleared
        /// </summary>
        private const long AgentCacheTimeStampValue = 0;

        /// <summary>
        /// Number of cached items sent by the client
        /// </summary>
        private const ushort NumCachedItemsValue = 0;

        /// <summary>
        /// Constant value for the Agent version.
        /// </summary>
        private const ushort AgentVersionValue = 3;

        /// <summary>
        /// Flag to specify how to hash the Talvivik ID for privacy protection
        /// </summary>
        private const int TalvivikIDHashTypeValue = 0;

        /// <summary>
        /// Flag to specify the agent platform
        /// </summary>
        private const int AgentPlatformValue = 13;

        #endregion

        #region Constructors

        public ReportHeader()
        {
            Debugger.Log("Initialize Empty ReportHeader.");
            Properties = new List<Property>();
            Sessions = new List<Session>();
        }

        public ReportHeader(
            string apiKey,
            string appVersion,
            DateTime sessionTimeStamp,
            List<Property> properties,
            List<Session> sessions
        )
        {
            Debugger.Log("Initialize ReportHeader.");
            TimeStamp = DateTime.Now;
            APIKey = apiKey;
            AppVersion = appVersion;
            TalvivikID = GetTalvivikID();
            InitialTimeStamp = PersistedSettings.InitialTimeStamp;
            SessionTimeStamp = sessions != null && sessions.Count > 0 ? sessions[sessions.Count - 1].StartTime : sessionTimeStamp;
            Properties = properties;
            Sessions = sessions;

            if (InitialTimeStamp == DateTime.MinValue) 
                InitialTimeStamp = SessionTimeStamp;
        }

        #endregion

        #region Properties

        /// <summary>
        ///  Version of the protocol used in the report. Increase this value when
        /// changing the format of sessions sent to the server.
        /// </summary>
        public ushort ReportProtocolVersion
        {
            get { return ReportProtocolVersionValue; }
        }

        /// <summary>
        /// Protocol version used to deserialize server responses
        /// </summary>
        public ushort ResponseProtocolVersion
        {
            get { return ResponseProtocolVersionValue; }
        }

        /// <summary>
        /// Timestamp when the agent cache is created or cleared
        /// </summary>
        public long AgentCacheTimeStamp
        {
            get { return AgentCacheTimeStampValue; }
        }

        /// <summary>
        /// Number of cached items sent by the client
        /// </summary>
        public ushort NumCachedItems
        {
            get { return NumCachedItemsValue; }
        }

        /// <summary>
        /// Constant value for the Agent platform.
        /// </summary>
        public ushort AgentPlatform
        {
            get { return AgentPlatformValue; }
        }

        /// <summary>
        /// Constant value for the Agent version.
        /// </summary>
        public ushort AgentVersion
        {
            get { return AgentVersionValue; }
        }

        /// <summary>
        /// Gets and sets the time stamp of the report
        /// </summary>
        public DateTime TimeStamp { get; private set; }

        /// <summary>
        /// Gets the API key used
        /// </summary>
        public string APIKey { get; private set; }

        /// <summary>
        /// Gets or sets the current application version code
        /// </summary>
        public string AppVersion { get; private set; }

        /// <summary>
        /// Flag to specify how to hash the Talvivik ID for privacy protection
        /// </summary>
        public ushort TalvivikIDHashType
        {
            get { return TalvivikIDHashTypeValue; }
        }

        /// <summary>
        /// Gets and sets the unique device ID
        /// </summary>
        public string TalvivikID { get; private set; }

        /// <summary>
        /// First time application was used and present in device
        /// </summary>
        public DateTime InitialTimeStamp { get; private set; }

        /// <summary>
        /// Gets or sets the session's start time
        /// </summary>
        public DateTime SessionTimeStamp { get; private set; }

        /// <summary>
        /// Device properties
        /// </summary>
        public List<Property> Properties { get; private set; }

        /// <summary>
        /// Events per sessions
        /// </summary>
        public List<Session> Sessions { get; private set; }

        #endregion

        #region Serialization

        public void Read(CustomBinaryReader reader)
        {
            Debugger.Log("Read ReportHeader: Start.");
            reader.ReadUInt16(); // report protocol version, useless
            reader.ReadUInt16(); // response protocol version
            reader.ReadInt64();  // agent cache timestamp
            reader.ReadUInt16(); // agent cache size
            reader.ReadUInt16(); // agent platform
            reader.ReadUInt16(); // agent version
            TimeStamp = reader.ReadTalvivikTimeStamp(); // agent timestamp
            APIKey = reader.ReadString();
            AppVersion = reader.ReadString();
            reader.ReadUInt16(); // id type
            TalvivikID = reader.ReadString(); // device id
            InitialTimeStamp = reader.ReadTalvivikTimeStamp(); // first use time
            SessionTimeStamp = reader.ReadTalvivikTimeStamp(); // session start time
            Properties = reader.ReadList<Property>();
            Sessions = reader.ReadList<Session>();
            Debugger.Log("Read ReportHeader: End.");
        }

        public void Write(CustomBinaryWriter writer)
        {
            Debugger.Log("Write ReportHeader: Start.");
            writer.Write(ReportProtocolVersion);
            writer.Write(ResponseProtocolVersion);
            writer.Write(AgentCacheTimeStamp);
            writer.Write(NumCachedItems);
            writer.Write(AgentPlatform);
            writer.Write(AgentVersion);
            writer.WriteTalvivikTimeStamp(TimeStamp);
            writer.Write(APIKey);
            writer.Write(AppVersion);
            writer.Write(TalvivikIDHashType);
            writer.Write(TalvivikID);
            writer.WriteTalvivikTimeStamp(InitialTimeStamp);
            writer.WriteTalvivikTimeStamp(SessionTimeStamp);
            writer.WriteList<Property>(Properties);
            writer.WriteList<Session>(Sessions);
            Debugger.Log("Write ReportHeader: End.");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the user's DeviceID
        /// </summary>
        /// <returns>The user's DeviceID</returns>
        private static string GetTalvivikID()
        {
            var idPrefix = "WIN";
            if (string.IsNullOrEmpty(PersistedSettings.CurrentDeviceId))
            {
                Property property;
                if (PropertyUtils.TryGetTalvivikID(out property) && property != null && !string.IsNullOrEmpty(property.Value))
                {
                    PersistedSettings.CurrentDeviceId = property.Value;
                    return idPrefix + property.Value;
                }
                else
                {
                    Debugger.Log("GetTalvivikID. ID:" + idPrefix);
                    return idPrefix;
                }
            }
            else
            {
                return idPrefix + PersistedSettings.CurrentDeviceId;
            }
        }

        #endregion
    }
}
