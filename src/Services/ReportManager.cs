/*
 * Sends the device's saved sessions to a report server as one binary-encoded POST, and deletes
 * those sessions once the server answers OK. The shared instance's SendReports gathers the stored
 * sessions, leaving out the one still in use, and builds a ReportHeader from the API key, app
 * version, start time and device properties, then serializes and posts it.
 * DeleteSessionReportsIfResponseReceived then clears the in-flight timestamp and removes the
 * stores that were sent. The two methods share the list of reported store names and the submission
 * time, which holds back further sends for up to three minutes while a post is pending.
 */
using SoltaRel.Common;
using SoltaRel.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Storage;
using System.Threading;
using Windows.System.Profile;

namespace SoltaRel.Services
{
    internal class ReportManager
    {
        /// <summary>
        /// Default target, which SetSecureTransport restores after SetReportUrl has replaced it.
        /// </summary>
        private const string secureUri = "https://reports.example/aar.do";

        static ReportManager _instance;

        private string uri = secureUri;

        /// <summary>
        /// Store names included in the post now in flight; DeleteSessionReportsIfResponseReceived
        /// reads them to decide what to delete, and null means no saved session was sent.
        /// </summary>
        private IEnumerable<string> _reportedStoreNames;

        private readonly TimeSpan MaxWaitTime = new TimeSpan(0, 3, 0);
        /// <summary>
        /// MinValue means no post is in flight; it is set just before posting and reset on response
        /// or failure.
        /// </summary>
        private DateTime _activeReportSubmissionTime = DateTime.MinValue;

        private ReportManager()
        {
            Debugger.Log("Default server uri is: " + uri);
        }

        public static ReportManager Current
        {
            get
            {
                // The instance is created on first access and reused afterwards.
                if (_instance == null)
                {
                    _instance = new ReportManager();
                }

                return _instance;
            }

        }

        public void SetReportUrl(string serverUri)
        {
            this.uri = serverUri;
            Debugger.Log("New server uri is: " + uri);
        }

        public void SetSecureTransport()
        {
            this.uri = secureUri;
            Debugger.Log("Using secure server uri: " + uri);
        }

        public async Task SendReportsWithDelay()
        {
            // ReportDelay counts seconds, so a value of 5 blocks for 5000 ms before sending.
            if (PersistedSettings.ReportDelay > 0)
            {
                Debugger.Log("Enforce Report Delay: " + PersistedSettings.ReportDelay);
                Sleep(PersistedSettings.ReportDelay * 1000);
            }

            //Force to send agent report, bcz the background task could do sendreports and set activereportsubmissiontime->maxvalue, 
            // if the app is opening at the same time, then the agentreport won't be sent in time.
            await SendReports(true); 
        }

        private static void Sleep(int ms)
        {
            // The event is never set, so this blocks the calling thread for the full ms
            // milliseconds.
            new ManualResetEvent(false).WaitOne(ms);
        }


        public async Task SendReports(bool sendAgentReport)
        {
            Debugger.Log("SendReports: Start.");
            // A send runs when nothing is in flight, or when the last post began more than three
            // minutes ago; a post started two minutes earlier makes this call skip, one started
            // four minutes earlier is treated as stale.
            if (this._activeReportSubmissionTime == DateTime.MinValue || DateTime.Now.Subtract(this._activeReportSubmissionTime) > this.MaxWaitTime)
            {
                try
                {
                    var sessions = await GetSessionsToReport();
                    // Cleared so that names from an earlier run cannot be deleted after this post.
                    this._reportedStoreNames = null;
                    Session lastSession = null;
                    if (sessions != null && sessions.Count > 0)
                    {

                        Debugger.Log("Sessions to send:" + sessions.Count);
                        this._reportedStoreNames = sessions.Select(s => s.StoreName);

                        // The last session in stored order supplies the version, and usually the
                        // start time, for the header.
                        lastSession = sessions[sessions.Count - 1];
                        Debugger.Log("LastSession:" + lastSession.StoreName);
                    }
                    else
                    {
                        // Without saved sessions, only an agent report goes ahead, and only when
                        // an active session exists to describe.
                        if (!sendAgentReport)
                        {
                            Debugger.Log("No saved sessions. Exiting.");
                            return;
                        }
                        else
                        {
                            if (SessionManager.Current == null || SessionManager.Current.ActiveSession == null)
                            {
                                Debugger.Log("No sessions to send and new session not defined.");
                                return;
                            }
                            Debugger.Log("No saved sessions.  Sending Agent report.");
                        }
                    }

                    // The active session's start time is used when nothing saved is sent or the
                    // active session is the current store; otherwise the last saved session's is
                    // used.
                    var startTime = (lastSession == null || SessionManager.Current.ActiveSession.StoreName.Equals(PersistedSettings.CurrentSessionStoreName))
                        ? SessionManager.Current.ActiveSession.StartTime
                        : lastSession.StartTime;
                    var appVersion = lastSession == null ? SessionManager.Current.ActiveSession.AppVersion : lastSession.AppVersion;
                    var properties = await GetAllProperties();
                    ReportHeader header = new ReportHeader(PersistedSettings.APIKey, appVersion, startTime, properties, sessions);

                    AsyncPostUtils postUtil = new AsyncPostUtils();
                    MemoryStream stream = new MemoryStream();
                    header.Write(new CustomBinaryWriter(stream));
                    Debugger.Log("Post. URI:" + uri + ". DataSize:" + stream.Length + ". Sessions:" + (this._reportedStoreNames == null ? "" : string.Join(",", this._reportedStoreNames.ToArray())));
                    // Set before awaiting the post so that a call arriving meanwhile is skipped by
                    // the check above.
                    this._activeReportSubmissionTime = DateTime.Now;

                    HttpResponseMessage response = await postUtil.Post(new Uri(uri, UriKind.Absolute), stream.ToArray());
                    await DeleteSessionReportsIfResponseReceived(response);
                    Debugger.Log("SendReports: End.");
                }
                catch (Exception e)
                {
                    Debugger.Log(Debugger.LogLevel.Error, "Failed to post session report. Exception:" + e.StackTrace);
                    // Reset so the next call can retry at once instead of waiting out MaxWaitTime.
                    this._activeReportSubmissionTime = DateTime.MinValue;
                }
            }
            else
            {
                Debugger.Log("SendReports: Skipped while waiting previous request call back.");
            }
        }

        private async Task<List<Session>> GetSessionsToReport()
        {
            var sessions = await SessionPersistenceManager.GetAll();

            //async receive response so, when post complete first session taken here could be current session and
            // when post complete current session state can change to closed. so removing current session 
            if (sessions != null && sessions.Count > 0 && !String.IsNullOrEmpty(PersistedSettings.CurrentSessionStoreName))
            {
                // Leaves out the session still being recorded, so a successful post cannot delete
                // a store whose state may still change.
                sessions = sessions.Where(s => !s.StoreName.Equals(PersistedSettings.CurrentSessionStoreName)).ToList();
            }

            return sessions;
        }

        public async Task DeleteSessionReportsIfResponseReceived(HttpResponseMessage response)
        {
            // Cleared on every outcome, including a null or non-OK response, so later sends are
            // not held back.
            this._activeReportSubmissionTime = DateTime.MinValue;

            Debugger.Log(response == null ? "Response is null." : "Response StatusCode:" + response.StatusCode.ToString());

            // Only an OK status deletes; on any other result the sessions stay stored and are sent
            // again next time.
            if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK && this._reportedStoreNames != null)
            {
                Debugger.Log("Delete Reported Sessions.");

                foreach (var session in this._reportedStoreNames)
                {
                    await SessionPersistenceManager.Delete(session);
                }
            }
        }

        private static async Task<List<Property>> GetAllProperties()
        {
            List<Property> allProperties = new List<Property>();
            Property manufacturer = await PropertyUtils.TryGetDeviceProperty("System.Devices.Manufacturer");

            Property modelName = await PropertyUtils.TryGetDeviceProperty("System.Devices.ModelName");

            if (modelName != null && manufacturer != null)
            {
                // Added only when both lookups succeed; manufacturer "A" and model "B" give the
                // value "A.B".
                allProperties.Add(PropertyUtils.ToProperty("device.model", manufacturer.Value + "." + modelName.Value));
            }
            
            return allProperties;
        }
    }
}
