/*
 * Declares the Windows Runtime contract behind Api as two interfaces. The instance interface holds
 * one member. The static interface carries the whole logging surface: sessions, plain and timed
 * events, errors, page views and user details. Both interfaces are marked exclusive to Api, so no
 * other class can implement them.
 */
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
}
