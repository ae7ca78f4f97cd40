/*
 * One test a job of SoltaRel.Api, called as an app calls it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SoltaRel.Common;
using SoltaRel.Models;
using SoltaRel.Services;
using Xunit;

namespace SoltaRel.Tests
{
    /// <summary>
    /// Each test drives SoltaRel.Api through its static calls in the order an app would, then
    /// inspects the outcome through ApiTestBase members such as Active, PersistedSettings, Events,
    /// Errors and SessionFiles. Each test starts its own session under a distinct API key, so its
    /// assertions concern that session. Report tests point the library at a local ReportListener
    /// that answers with a chosen HTTP status, await WaitForReports, and decode the posted bodies
    /// with WindowsStorage.ConvertBinaryData into the same ReportHeader type the library writes.
    /// </summary>
    public class ApiTests : ApiTestBase
    {
        [Fact]
        public void StartSessionStoresTheKeyAndMakesANewSessionCurrent()
        {
            // Captured before StartSession so NotSame can show that a new Session object replaced
            // it rather than the old one being reused.
            Session before = Active;

            Api.StartSession("key-start");

            Assert.Equal("key-start", PersistedSettings.APIKey);
            Assert.NotSame(before, Active);
            // The settings mirror the live session's store name; EndSession blanks it again, as
            // the next test asserts.
            Assert.Equal(Active.StoreName, PersistedSettings.CurrentSessionStoreName);
        }

        [Fact]
        public async Task EndSessionSavesTheSessionToLocalStorage()
        {
            Api.StartSession("key-end");
            Api.LogEvent("Saved");
            // Taken before EndSession so the saved file can be found by name once the session has
            // ended.
            string storeName = Active.StoreName;

            await Api.EndSession();

            Assert.Contains(storeName, SessionFiles());
            Assert.Equal("", PersistedSettings.CurrentSessionStoreName);
            // Reading the file back through the binary format shows that the event list was saved,
            // not only a file with the right name.
            Session saved = await WindowsStorage.Get<Session>(SessionPersistenceManager.BaseDir, storeName);
            Assert.Equal(storeName, saved.StoreName);
            Assert.Equal("Saved", Events(saved).Single().Name);
        }

        [Fact]
        public void LogEventAddsEventsInEachForm()
        {
            Api.StartSession("key-events");

            // The four calls cover the four overloads: name only, name with the timed flag, name
            // with parameters, and all three.
            Api.LogEvent("Plain");
            Api.LogEvent("Timed", true);
            Api.LogEvent("With parameters", new[] { new Parameter("Listing ID", "38735522") });
            Api.LogEvent("Timed with parameters", new[] { new Parameter("Quality", "HD") }, true);

            var events = Events(Active);
            // The expected arrays line up with the calls in order, so the session keeps events in
            // the order they were logged.
            Assert.Equal(new[] { "Plain", "Timed", "With parameters", "Timed with parameters" }, events.Select(e => e.Name));
            Assert.Equal(new[] { false, true, false, true }, events.Select(e => e.Timed));
            Assert.Equal(new[] { 0, 0, 1, 1 }, events.Select(e => e.Parameters.Count));
            Assert.Equal("Listing ID", events[2].Parameters[0].Name);
            Assert.Equal("38735522", events[2].Parameters[0].Value);
            // Every event records the start time of the session it belongs to.
            Assert.All(events, e => Assert.Equal(Active.StartTime, e.SessionStartTime));
        }

        [Fact]
        public void EndTimedEventEndsTheLatestOfThatNameAndMergesParameters()
        {
            Api.StartSession("key-timed");
            Api.LogEvent("Video", true);
            Api.LogEvent("Video", new[] { new Parameter("Start", "0:00") }, true);
            Api.LogEvent("Other", true);
            // The pause makes the ended events' durations measurable: both must come out at 20 ms
            // or more.
            Thread.Sleep(20);

            Api.EndTimedEvent("Video", new[] { new Parameter("End", "1:30") });
            // Ending without parameters leaves that event's list empty, as asserted below.
            Api.EndTimedEvent("Other");

            var events = Events(Active);
            // The first "Video" stays at duration 0 because EndTimedEvent ended only the latest
            // event of that name, the one logged with parameters.
            Assert.Equal(0, events[0].Duration);
            Assert.True(events[1].Duration >= 20);
            // Parameters are merged: the event's own "Start" comes first and the "End" given on
            // ending is appended after it.
            Assert.Equal(new[] { "Start", "End" }, events[1].Parameters.Select(p => p.Name));
            Assert.True(events[2].Duration >= 20);
            Assert.Empty(events[2].Parameters);
        }

        [Fact]
        public void LogErrorAddsTheExceptionToTheSession()
        {
            Api.StartSession("key-error");
            var exception = new InvalidOperationException("Listing not found.");

            Api.LogError("Could not open the listing.", exception);

            ErrorLog error = Errors(Active).Single();
            Assert.Equal(1, Active.NumErrors);
            // Id is the exception's HResult as text and Class is its short type name, while
            // Message comes from the first argument, not from the exception.
            Assert.Equal(exception.HResult.ToString(), error.Id);
            Assert.Equal("Could not open the listing.", error.Message);
            Assert.Equal("InvalidOperationException", error.Class);
            Assert.True((DateTime.Now - error.TimeStamp).TotalSeconds < 5);
        }

        [Fact]
        public void LogPageViewCountsPageViews()
        {
            Api.StartSession("key-pages");

            Api.LogPageView();
            Api.LogPageView();

            Assert.Equal(2, Active.PageViewCount);
        }

        [Fact]
        public void UserDetailsSetBeforeTheStartAreKeptAndTheRestChangeTheSession()
        {
            // Age, gender and user id are set before StartSession and must still appear on the new
            // session.
            Api.SetAge(30);
            Api.SetGender(Gender.Male);
            Api.SetUserId("user-7");
            Api.StartSession("key-user");
            Api.SetLocation(60.17, 24.94, 10f);
            Api.SetVersion("2.0.1");

            DateTime expected = DateTime.Now.AddYears(-30);
            // An age becomes a birthdate on the first day of the current month, 30 years back: run
            // in June of year Y, it yields 1 June of Y-30.
            Assert.Equal(new DateTime(expected.Year, expected.Month, 1), Active.UserBirthdate);
            // The public Gender.Male arrives in the session as InternalGender.Male.
            Assert.Equal(InternalGender.Male, Active.UserGender);
            Assert.Equal("user-7", Active.UserId);
            Assert.Equal(60.17, Active.Location.Latitude);
            Assert.Equal(24.94, Active.Location.Longitude);
            Assert.Equal(10f, Active.Location.Accuracy);
            Assert.Equal("2.0.1", Active.AppVersion);
        }

        [Fact]
        public async Task ReportsGoToTheReportUrlOrTheSecureOne()
        {
            using (var server = new ReportListener(HttpStatusCode.OK))
            {
                Api.SetReportUrl(server.Url);
                Api.StartSession("key-url");
                // StartSession alone posts one report, hence Single below; WaitForReports lets it
                // arrive before the body is read.
                await WaitForReports();

                ReportHeader report = WindowsStorage.ConvertBinaryData<ReportHeader>(server.Bodies.Single());
                Assert.Equal("key-url", report.APIKey);
                Assert.Equal("3.4.5.6", report.AppVersion);
                // The device id sent in the header begins with "WIN".
                Assert.StartsWith("WIN", report.TalvivikID);
            }

            Api.SetSecureTransportEnabled();

            // The uri field is private, so reflection reads it; the true argument lets Activator
            // call ReportManager's non-public constructor.
            FieldInfo uri = typeof(ReportManager).GetField("uri", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal("https://reports.example/aar.do", uri.GetValue(ReportManager.Current));
            // A ReportManager built after the call also holds the secure URL, so the setting
            // reaches later instances as well as the current one.
            Assert.Equal("https://reports.example/aar.do", uri.GetValue(Activator.CreateInstance(typeof(ReportManager), true)));
        }

        [Theory]
        [InlineData(HttpStatusCode.OK, false)]
        [InlineData(HttpStatusCode.BadRequest, true)]
        public async Task PostedSessionsAreDeletedOnlyOn200(HttpStatusCode status, bool kept)
        {
            using (var server = new ReportListener(status))
            {
                Api.SetReportUrl(server.Url);
                Api.StartSession("key-delivery");
                await WaitForReports();
                string storeName = Active.StoreName;

                await Api.EndSession();

                // Two posts are expected: one when the session starts and one when it ends.
                Assert.Equal(2, server.Bodies.Count);
                ReportHeader report = WindowsStorage.ConvertBinaryData<ReportHeader>(server.Bodies[1]);
                Assert.Contains(storeName, report.Sessions.Select(s => s.StoreName));
                // With 200 the posted session's file is deleted; with 400 it stays in local
                // storage to be sent again later.
                Assert.Equal(kept, SessionFiles().Contains(storeName));
            }
        }

        [Fact]
        public async Task SessionsStayWhenNoServerAnswers()
        {
            // No ReportListener is started here, so no server answers the post and the ended
            // session must remain on disk.
            Api.StartSession("key-offline");
            await WaitForReports();
            string storeName = Active.StoreName;

            await Api.EndSession();

            Assert.Contains(storeName, SessionFiles());
        }
    }
}
