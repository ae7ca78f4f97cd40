using SoltaRel.Common;
using SoltaRel.Models;
using System;
using System.Threading.Tasks;

namespace SoltaRel.Services
{
    /// <summary>
    /// A session tracking class to handle flushing the session on API level based on device's time.
    /// Whereas the client should track session right till it ends on device.
    /// The session manager can be extended to focus more around the service's session definition.
    /// </summary>
    internal class SessionManager
    {
        private static SessionManager _instance = new SessionManager();
        private Session _session;
        private enum Action { New, Pause, End };

        private SessionManager()
        {
            _session = new Session();
        }

        /// <summary>
        /// Called from the binding class so the class gets initialized with reference to the controller.
        /// Any following initializations do not form new instances though.
        /// </summary>
        public static void InitializeSessionManager()
        {
            if (_instance == null)
            {
                _instance = new SessionManager();
            }
        }

        public static SessionManager Current
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SessionManager();
                }

                return _instance;
            }
        }

        public Session ActiveSession
        {
            get
            {
                return _session;
            }
        }

        /// <summary>
        /// Handles new Session creation.
        /// Each app process instance is tagged to an independent session.
        /// </summary>
        public async void StartSession(bool keepUserSettings)
        {
            if (!string.IsNullOrEmpty(PersistedSettings.CurrentSessionStoreName) &&
                PersistedSettings.CurrentSessionStoreName.Equals(_session.StoreName))
            {
                return;
            }

            await GetNewSessionAfterSaveCurrent(Action.New, keepUserSettings);

            if (PersistedSettings.InitialTimeStamp == DateTime.MinValue)
            {
                PersistedSettings.InitialTimeStamp = _session.StartTime;
                Debugger.Log("Updated InitialTimeStamp:" + PersistedSettings.InitialTimeStamp);
            }
        }

        /// <summary>
        /// Handles End Session creation.
        /// Primarily focuses on session normalization, which we are not yet doing here.
        /// Session end corresponds with eventual client destroy.
        /// </summary>
        public async Task EndSession()
        {
            await GetNewSessionAfterSaveCurrent(Action.End, true);
        }

        /// <summary>
        /// Handles new Session creation after persisting the current session.
        /// </summary>
        private async Task GetNewSessionAfterSaveCurrent(Action action, bool keepUserSettings)
        {
            // To save the current session if not deleted yet
            if (!string.IsNullOrEmpty(PersistedSettings.CurrentSessionStoreName) &&
                PersistedSettings.CurrentSessionStoreName.Equals(_session.StoreName))
            {
                Debugger.Log("Save active current session:" + _session.StoreName);
                _session.EndTime = DateTime.Now; // Happens only for New session not opening as continue session. So that the older session end time gets marked.
                await SessionPersistenceManager.Save(_session);
            }

            // To create a new session
            if (_session == null || !keepUserSettings)
            {
                _session = new Session();
            }
            else
            {
                _session = Session.GetNewSessionPreserveUserSettings(_session);
            }

            if (action == Action.New)
            {
                // set external factor status
                Task.Factory.StartNew(() => 
                {
                    SessionManager._instance.SetNetworkStatus();
                });
                
                PersistedSettings.CurrentSessionStoreName = _session.StoreName;
                PersistedSettings.SessionContinueSeconds = PersistedSettings.DefaultSessionContinueSeconds;
                Debugger.Log("Created new session:" + _session.StoreName);
            }
            else if (action == Action.End)
            {
                PersistedSettings.CurrentSessionStoreName = "";
                Debugger.Log("Ended session.");
            }
        }

        private void SetNetworkStatus()
        {
            _instance.ActiveSession.NetworkStatus = NetworkInformationUtils.GetNetworkStatus();
        }
    }
}
