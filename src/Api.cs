/*
 * Declares the Windows Runtime contract behind Api as two interfaces. The instance interface holds
 * one member. The static interface carries the whole logging surface: sessions, plain and timed
 * events, errors, page views and user details. Both interfaces are marked exclusive to Api, so no
 * other class can implement them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SoltaRel.Common;
using SoltaRel.Models;
using SoltaRel.Services;
using Windows.Foundation;

namespace SoltaRel
{
    [Windows.Foundation.Metadata.Guid(2325251154u, 5398, 22283, 78, 7, 56, 176, 47, 113, 222, 12)]
    [Windows.Foundation.Metadata.Version(589824u)]
    [Windows.Foundation.Metadata.ExclusiveTo(typeof(Api))]
    internal interface IApiClass
    {
        /// <summary>
        /// This is the only instance member; every logging call goes through IApiStatic instead.
        /// </summary>
        void DummyInitiator();
    }

    [Windows.Foundation.Metadata.Guid(2193720345u, 5833, 21699, 107, 22, 218, 172, 6, 241, 16, 194)]
    [Windows.Foundation.Metadata.Version(589824u)]
    [Windows.Foundation.Metadata.ExclusiveTo(typeof(Api))]
    internal interface IApiStatic
    {
        /// <summary>
        /// This is the only member that returns an IAsyncAction, so it is the only one a caller can
        /// await.
        /// </summary>
        Windows.Foundation.IAsyncAction EndSession();

        /// <summary>
        /// The Overload names give each same-named method a distinct name in the Windows Runtime
        /// metadata, while C# callers still see a single method name.
        /// </summary>
        [Windows.Foundation.Metadata.Overload("EndTimedEvent1")]
        void EndTimedEvent([System.Runtime.InteropServices.In] string eventName);

        [Windows.Foundation.Metadata.Overload("EndTimedEvent2")]
        void EndTimedEvent([System.Runtime.InteropServices.In] string eventName, [System.Runtime.InteropServices.In] Windows.Foundation.Collections.IVector<SoltaRel.Models.Parameter> parameters);

        /// <summary>
        /// Current exposes an Api instance through the static interface.
        /// </summary>
        SoltaRel.Api Current { get; }

        /// <summary>
        /// The error arrives as a Windows Runtime HResult, which C# projects from an Exception.
        /// </summary>
        void LogError([System.Runtime.InteropServices.In] string message, [System.Runtime.InteropServices.In] Windows.Foundation.HResult exception);

        /// Logs an event.
        [Windows.Foundation.Metadata.Overload("LogEvent1")]
        void LogEvent([System.Runtime.InteropServices.In] string eventName);

        /// <summary>
        /// LogEvent2 and LogEvent3 both take two arguments, so DefaultOverload picks this bool
        /// variant for languages that cannot choose between overloads by parameter type.
        /// </summary>
        [Windows.Foundation.Metadata.DefaultOverload]
        [Windows.Foundation.Metadata.Overload("LogEvent2")]
        void LogEvent([System.Runtime.InteropServices.In] string eventName, [System.Runtime.InteropServices.In] bool timed);

        [Windows.Foundation.Metadata.Overload("LogEvent3")]
        void LogEvent([System.Runtime.InteropServices.In] string eventName, [System.Runtime.InteropServices.In] Windows.Foundation.Collections.IVector<SoltaRel.Models.Parameter> parameters);

        [Windows.Foundation.Metadata.Overload("LogEvent4")]
        void LogEvent([System.Runtime.InteropServices.In] string eventName, [System.Runtime.InteropServices.In] Windows.Foundation.Collections.IVector<SoltaRel.Models.Parameter> parameters, [System.Runtime.InteropServices.In] bool timed);

        void LogPageView();

        void SetAge([System.Runtime.InteropServices.In] int age);

        /// This sets the user's gender.
        void SetGender([System.Runtime.InteropServices.In] SoltaRel.Models.Gender gender);

        /// This sets the user's location.
        void SetLocation([System.Runtime.InteropServices.In] double latitude, [System.Runtime.InteropServices.In] double longitude, [System.Runtime.InteropServices.In] float accuracy);

        void SetReportUrl([System.Runtime.InteropServices.In] string serverUrl);

        /// <summary>
        /// Takes no argument, so it can only switch secure transport on; this interface has no call
        /// that switches it off.
        /// </summary>
        void SetSecureTransportEnabled();

        /// This sets a user id.
        void SetUserId([System.Runtime.InteropServices.In] string userId);

        void SetVersion([System.Runtime.InteropServices.In] string version);

        void StartSession([System.Runtime.InteropServices.In] string apiKey);
    }

    /// <summary>
    /// The library's entry class. An app calls its static members, the forms in which a C# caller
    /// sees IApiStatic, to start and end sessions, log events, errors and page views, and set the
    /// user's details; each call goes to the active session or to the report manager.
    /// </summary>
    [Windows.Foundation.Metadata.Version(589824u)]
    public sealed class Api : IApiClass
    {
        #region Private Members

        private static readonly Api _current;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the one instance before any static member runs, so the session manager and the
        /// session store are there before anything reads storage.
        /// </summary>
        static Api()
        {
            _current = new Api();
        }

        private Api()
        {
            SessionManager.InitializeSessionManager();
            SessionPersistenceManager.Current.DummyInitiator();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The one Api instance.
        /// </summary>
        public static Api Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The session that the calls change.
        /// </summary>
        private static Session ActiveSession
        {
            get { return SessionManager.Current.ActiveSession; }
        }

        #endregion

        #region Sessions

        /// <summary>
        /// Used simply to ensure that the instance gets created.
        /// </summary>
        public void DummyInitiator()
        {
            Debugger.Log("Calling initialize Api.");
        }

        /// <summary>
        /// Stores the API key, starts a session that keeps the user details already set, and starts
        /// sending the waiting reports, returning while the post is under way.
        /// </summary>
        /// <param name="apiKey">Key that identifies the app</param>
        public static void StartSession(string apiKey)
        {
            PersistedSettings.APIKey = apiKey;
            SessionManager.Current.StartSession(true);
            _ = ReportManager.Current.SendReportsWithDelay();
        }

        /// <summary>
        /// Saves the active session, then sends the saved sessions when reporting at the end of a
        /// session is on.
        /// </summary>
        public static IAsyncAction EndSession()
        {
            return EndSessionAsync().AsAsyncAction();
        }

        private static async Task EndSessionAsync()
        {
            await SessionManager.Current.EndSession();
            if (PersistedSettings.EndOfSessionReporting)
            {
                await ReportManager.Current.SendReports(false);
            }
        }

        #endregion

        #region Events and Errors

        public static void LogEvent(string eventName)
        {
            LogEvent(eventName, null, false);
        }

        public static void LogEvent(string eventName, bool timed)
        {
            LogEvent(eventName, null, timed);
        }

        public static void LogEvent(string eventName, IList<Parameter> parameters)
        {
            LogEvent(eventName, parameters, false);
        }

        /// <summary>
        /// Adds an event with its parameters to the active session.
        /// </summary>
        /// <param name="eventName">Name of the event</param>
        /// <param name="parameters">Parameters of the event, or null</param>
        /// <param name="timed">True when EndTimedEvent ends the event later</param>
        public static void LogEvent(string eventName, IList<Parameter> parameters, bool timed)
        {
            ActiveSession.AddEventLog(new EventLog(eventName, timed, ToEventParameters(parameters)));
        }

        public static void EndTimedEvent(string eventName)
        {
            EndTimedEvent(eventName, null);
        }

        /// <summary>
        /// Ends the most recent timed event of that name, merging in the parameters.
        /// </summary>
        /// <param name="eventName">Name of the timed event</param>
        /// <param name="parameters">Parameters to merge into the event, or null</param>
        public static void EndTimedEvent(string eventName, IList<Parameter> parameters)
        {
            ActiveSession.EndTimedEvent(eventName, ToEventParameters(parameters));
        }

        /// <summary>
        /// Adds an error to the active session: its id is the exception's HResult and its class
        /// the exception's type name.
        /// </summary>
        /// <param name="message">Message of the error</param>
        /// <param name="exception">Exception behind the error</param>
        public static void LogError(string message, Exception exception)
        {
            ActiveSession.AddErrorLog(new ErrorLog(Convert.ToString(exception.HResult), message, exception.GetType().Name, DateTime.Now));
        }

        public static void LogPageView()
        {
            ActiveSession.PageViewCount++;
        }

        #endregion

        #region User Details and Reporting

        public static void SetAge(int age)
        {
            ActiveSession.SetAge(age);
        }

        public static void SetGender(Gender gender)
        {
            ActiveSession.UserGender = (InternalGender)gender;
        }

        public static void SetLocation(double latitude, double longitude, float accuracy)
        {
            ActiveSession.Location = new Location(latitude, longitude, accuracy);
        }

        public static void SetUserId(string userId)
        {
            ActiveSession.UserId = userId;
        }

        public static void SetVersion(string version)
        {
            ActiveSession.AppVersion = version;
        }

        public static void SetReportUrl(string serverUrl)
        {
            ReportManager.Current.SetReportUrl(serverUrl);
        }

        public static void SetSecureTransportEnabled()
        {
            ReportManager.Current.SetSecureTransport();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Turns the app's parameters into the session's; no parameters give an empty list.
        /// </summary>
        private static List<EventParameter> ToEventParameters(IList<Parameter> parameters)
        {
            var eventParameters = new List<EventParameter>();
            if (parameters != null)
            {
                foreach (Parameter parameter in parameters)
                {
                    eventParameters.Add(new EventParameter(parameter.Name, parameter.Value));
                }
            }
            return eventParameters;
        }

        #endregion
    }
}
