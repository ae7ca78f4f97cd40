using System;
using SoltaRel.Common;

namespace SoltaRel.Services
{
    /// <summary>
    /// Persisted settings used by the SDK
    /// </summary>
    /// <remarks>
    /// Settings are how the app configures the SDK
    /// </remarks>
    internal class PersistedSettings
    {
        #region Keys

        /// <summary>
        /// Should be a timestamp (in UTC) of the oldest valid session including past data
        /// </summary>
        private const string InitialTimeStampKeyName = "Talvivik_InitialTimeStamp";

        /// <summary>
        /// Max number of completed sessions to store before stopping adding sessions (0 means stop saving completely)
        /// </summary>
        private const string MaxSessionsStoredKeyName = "Talvivik_MaxSessionsStored";

        /// <summary>
        /// Current "open" session at the current Start name
        /// </summary>
        private const string CurrentSessionStoreNameKeyName = "Talvivik_CurrentSessionStoreName";

        /// <summary>
        /// Should be a unique ID that stays constant per device
        /// </summary>
        private const string CurrentDeviceIdKeyName = "Talvivik_CurrentDeviceIdName";

        /// <summary>
        /// Config setting of the number of seconds after the last CloseSession call that we ignore
        /// the next StartSession call so we don't create a new session as if the app is being resumed
        /// </summary>
        private const string SessionContinueSecondsKeyName = "Talvivik_SessionContinueSeconds";

        /// <summary>
        /// BOOL YES means we report at the end of the session, NO we report as events come in
        /// </summary>
        private const string EndOfSessionReportingKeyName = "Talvivik_EndOfSessionReporting";

        /// <summary>
        /// Delays reporting by a specified period
        /// </summary>
        private const string ReportDelayKeyName = "Talvivik_ReportDelay";

        /// <summary>
        /// Key for the API used to identify the platform and the app
        /// </summary>
        private const string APIKeyKeyName = "Talvivik_APIKey";

        #endregion

        #region Default Values

        /// <summary>
        /// Default number of sessions to store to local storage
        /// </summary>
        private const int DefaultMaxSessionsStored = 10;

        /// <summary>
        /// Default value of the number of seconds after closing to wait for a restart before considering it a new session
        /// </summary>
        public const int DefaultSessionContinueSeconds = 10;

        /// <summary>
        /// Default to reporting on the end of a session
        /// </summary>
        public const bool DefaultEndOfSessionReporting = true;

        /// <summary>
        /// Default delay between sessions of waiting before sending
        /// </summary>
        public const int DefaultReportDelay = 0;

        #endregion

        #region Properties

        /// <summary>
        /// Maximum number of sessions to store before we leave existing sessions and do not save new ones
        /// </summary>
        public static int MaxSessionsStored
        {
            get { return PersistedSettingUtils.GetValueOrDefault<int>(MaxSessionsStoredKeyName, PersistedSettings.DefaultMaxSessionsStored); }
            set { PersistedSettingUtils.AddOrUpdateValue(MaxSessionsStoredKeyName, value); }
        }

        /// <summary>
        /// Unique ID that stays constant per device
        /// </summary>
        public static string CurrentDeviceId
        {
            get { return PersistedSettingUtils.GetValueOrDefault<string>(CurrentDeviceIdKeyName, string.Empty); }
            set { PersistedSettingUtils.AddOrUpdateValue(CurrentDeviceIdKeyName, value); }
        }

        /// <summary>
        /// The date of the oldest valid session
        /// </summary>
        public static DateTime InitialTimeStamp
        {
            get
            {
                DateTime returnTimestamp = DateTime.MinValue;
                try
                {
                    // DateTime uses global local time so the stored global time must be converted to local
                    string timestampString = PersistedSettingUtils.GetValueOrDefault<string>(InitialTimeStampKeyName,
                                                                                             Convert.ToString(DateTime.MinValue));
                    returnTimestamp = Convert.ToDateTime(timestampString);
                }
                catch (Exception)
                {
                    // ignore bad values (must have been stored manually into storage)
                }

                return returnTimestamp;
            } // end get

            set
            {
                // DateTime uses global local time so the stored time must be converted to global time (zero)
                PersistedSettingUtils.AddOrUpdateValue(InitialTimeStampKeyName, value.ToUniversalTime().ToString("u"));
            }
        }

        /// <summary>
        /// Name of the last session serialized to local storage
        /// </summary>
        public static string CurrentSessionStoreName
        {
            get { return PersistedSettingUtils.GetValueOrDefault<string>(CurrentSessionStoreNameKeyName, string.Empty); }
            set { PersistedSettingUtils.AddOrUpdateValue(CurrentSessionStoreNameKeyName, value); }
        }

        /// <summary>
        /// Number of seconds between sessions to trigger a new session vs. returning to an existing session
        /// </summary>
        public static int SessionContinueSeconds
        {
            get { return PersistedSettingUtils.GetValueOrDefault<int>(SessionContinueSecondsKeyName, PersistedSettings.DefaultSessionContinueSeconds); }
            set { PersistedSettingUtils.AddOrUpdateValue(SessionContinueSecondsKeyName, value); }
        }

        /// <summary>
        /// Upload at the end of the session vs. report the event as it happens
        /// </summary>
        public static bool EndOfSessionReporting
        {
            get { return PersistedSettingUtils.GetValueOrDefault<bool>(EndOfSessionReportingKeyName, PersistedSettings.DefaultEndOfSessionReporting); }
            set { PersistedSettingUtils.AddOrUpdateValue(EndOfSessionReportingKeyName, value); }
        }

        /// <summary>
        /// Delay reporting for a app specific number of seconds
        /// </summary>
        public static int ReportDelay
        {
            get { return PersistedSettingUtils.GetValueOrDefault<int>(ReportDelayKeyName, PersistedSettings.DefaultReportDelay); }
            set { PersistedSettingUtils.AddOrUpdateValue(ReportDelayKeyName, value); }
        }

        /// <summary>
        /// API Key to identify the developer and platform
        /// </summary>
        public static string APIKey
        {
            get { return PersistedSettingUtils.GetValueOrDefault<string>(APIKeyKeyName, ""); }
            set { PersistedSettingUtils.AddOrUpdateValue(APIKeyKeyName, value); }
        }

        #endregion
    } // end PersistedSettings
} // end namespace
