/*
 * The rules the Api's jobs rest on: the binary session format, the caps on what a session keeps,
 * the event summary, the number of sessions stored and the manifest lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// Checks the rules underneath Api directly: objects are written with CustomBinaryWriter
    /// through the Write helper and read back with WindowsStorage.ConvertBinaryData, caps are
    /// probed with counts just over their limits, and the private GetEventSummary is reached by
    /// reflection through Summary. Tests that change shared state
    /// (PersistedSettings.MaxSessionsStored, the TZ variable, AppxManifest.xml) restore it in a
    /// finally block so later tests see the original values.
    /// </summary>
    public class RuleTests : ApiTestBase
    {
        [Fact]
        public void SessionRoundTripsThroughTheBigEndianFormat()
        {
            var session = new Session();
            // Non-ASCII text exercises UTF-8 byte counts: "1.0-β" has five characters but six
            // bytes, since β takes two, which is the 0, 6 checked below.
            session.AppVersion = "1.0-β";
            session.UserId = "jörg";
            session.Locale = "fi_FI";
            session.Location = new Location(60.17, 24.94, 10f);
            session.SetAge(30);
            session.UserGender = InternalGender.Female;
            session.PageViewCount = 3;
            session.AddEventLog(new EventLog("Open", false, new List<EventParameter> { new EventParameter("Listing ID", "38735522") }));
            var video = new EventLog("Video", true, null);
            // Ending 1500 ms after its start must read back as Duration 1500.
            video.EndTime = video.StartTime.AddMilliseconds(1500);
            session.AddEventLog(video);
            session.AddErrorLog(new ErrorLog("-2146233079", "Listing not found.", "InvalidOperationException", DateTime.Now));
            // A five-second session must read back as SessionLength 5000, counted in milliseconds.
            session.EndTime = session.StartTime.AddSeconds(5);

            byte[] bytes = Write(session);
            Session read = WindowsStorage.ConvertBinaryData<Session>(bytes);

            // Serialization version 1, then the app version's UTF-8 byte count, both big-endian.
            Assert.Equal(new byte[] { 0, 1, 0, 6 }, bytes.Take(4));
            Assert.Equal(session.StoreName, read.StoreName);
            string zone = Environment.GetEnvironmentVariable("TZ");
            string travelledName;
            try
            {
                // Read back after the device has moved to another time zone, it keeps its name.
                Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
                TimeZoneInfo.ClearCachedData();
                travelledName = WindowsStorage.ConvertBinaryData<Session>(bytes).StoreName;
            }
            finally
            {
                // Both the variable and the cache are restored so later tests run in the original
                // zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            Assert.Equal(session.StoreName, travelledName);
            Assert.Equal(5000, read.SessionLength);
            Assert.Equal("1.0-β", read.AppVersion);
            Assert.Equal("jörg", read.UserId);
            Assert.Equal("fi_FI", read.Locale);
            Assert.Equal(60.17, read.Location.Latitude);
            Assert.Equal(10f, read.Location.Accuracy);
            Assert.Equal(session.UserBirthdate, read.UserBirthdate);
            Assert.Equal(InternalGender.Female, read.UserGender);
            Assert.Equal(3, read.PageViewCount);
            Assert.Equal(new[] { "Open", "Video" }, Events(read).Select(e => e.Name));
            Assert.Equal("38735522", Events(read)[0].Parameters.Single().Value);
            // Start times need only match within 2 ms after the round trip, and error time stamps
            // within 1 ms.
            Assert.InRange((Events(read)[0].StartTime - Events(session)[0].StartTime).TotalMilliseconds, -2, 2);
            Assert.Equal(1500, Events(read)[1].Duration);
            ErrorLog error = Errors(read).Single();
            Assert.Equal(new[] { "-2146233079", "Listing not found.", "InvalidOperationException" }, new[] { error.Id, error.Message, error.Class });
            Assert.InRange((error.TimeStamp - Errors(session)[0].TimeStamp).TotalMilliseconds, -1, 1);
            Assert.Equal(1, read.NumErrors);

            // A session with nothing set reads back with no location, a MinValue birthdate,
            // Unknown gender and no events.
            Session bare = WindowsStorage.ConvertBinaryData<Session>(Write(new Session()));
            Assert.Null(bare.Location);
            Assert.Equal(DateTime.MinValue, bare.UserBirthdate);
            Assert.Equal(InternalGender.Unknown, bare.UserGender);
            Assert.Equal(0, bare.NumEventLogCount);

            var second = new Session();
            // A report header holding two sessions must give them back in the same order.
            var header = new ReportHeader("key", "1.0", session.StartTime, new List<Property>(), new List<Session> { session, second });
            ReportHeader report = WindowsStorage.ConvertBinaryData<ReportHeader>(Write(header));
            Assert.Equal(new[] { session.StoreName, second.StoreName }, report.Sessions.Select(s => s.StoreName));
        }

        [Fact]
        public void TimedEventNeverEndedReadsBackWithDurationZero()
        {
            var session = new Session();
            // The session start and the event start (2.7 ms later) both fall off whole
            // milliseconds; an event never ended must still read back with duration 0 and EndTime
            // equal to StartTime.
            DateTime start = new DateTime(2026, 12, 18, 12, 0, 0).AddTicks(5000);
            typeof(Session).GetProperty("StartTime").SetValue(session, start);
            var video = new EventLog("Video", true, null);
            video.StartTime = start.AddTicks(27000);
            session.AddEventLog(video);

            Session read = WindowsStorage.ConvertBinaryData<Session>(Write(session));

            EventLog readVideo = Events(read).Single();
            Assert.Equal("Video", readVideo.Name);
            Assert.Equal(0, readVideo.Duration);
            Assert.Equal(readVideo.StartTime, readVideo.EndTime);
        }

        [Fact]
        public void EventAndErrorListsKeepTheNewestUpToTheirCaps()
        {
            var session = new Session();
            for (int i = 0; i < 1000; i++)
            {
                session.AddEventLog(new EventLog("Event " + i, false, null));
            }
            // Exactly 1000 events fill the list without dropping any, so it still counts as
            // complete.
            Assert.True(session.EventLogComplete);

            // The 1001st event pushes out "Event 0": the count stays 1000, the list is marked
            // incomplete and starts at "Event 1".
            session.AddEventLog(new EventLog("Event 1000", false, null));
            for (int i = 0; i < 11; i++)
            {
                session.AddErrorLog(new ErrorLog("1", "Error " + i, "Exception", DateTime.Now));
            }

            Assert.Equal(1000, session.NumEventLogCount);
            Assert.False(session.EventLogComplete);
            Assert.Equal("Event 1", Events(session)[0].Name);
            Assert.Equal(10, session.NumErrorLogCount);
            // Only the 10 newest errors are kept, starting at "Error 1", while NumErrors still
            // counts all 11.
            Assert.Equal(11, session.NumErrors);
            Assert.Equal("Error 1", Errors(session)[0].Message);
        }

        [Fact]
        public void NamesValuesAndParameterCountsAreCapped()
        {
            string text = new string('x', 300);
            // 300 characters is over the 255 cap, and 11 parameters is one over the cap of 10;
            // every name is 301 characters long, so capping cuts each one to 255.
            var parameters = Enumerable.Range(0, 11).Select(i => new Parameter(text + i, text)).ToArray();

            Api.LogEvent(text, parameters);

            EventLog logged = Events(Active).Last();
            Assert.Equal(255, logged.Name.Length);
            Assert.Equal(10, logged.Parameters.Count);
            Assert.All(logged.Parameters, p => Assert.Equal(255, p.Name.Length));
            Assert.All(logged.Parameters, p => Assert.Equal(255, p.Value.Length));
            // The EventParameter constructor itself caps the value, apart from LogEvent.
            Assert.Equal(255, new EventParameter(text, text).Value.Length);
        }

        [Fact]
        public void EventSummaryCountsNamedEventsForAtMostOneHundredNames()
        {
            var session = new Session();
            foreach (string name in new[] { "Video", "Open", "Video", null })
            {
                session.AddEventLog(new EventLog(name, false, null));
            }
            // Repeats are counted per name in order of first appearance, and the event with a null
            // name is left out of the summary.
            Assert.Equal(new[] { "Video 2", "Open 1" }, Summary(session).Select(s => s.Name + " " + s.Count));

            for (int i = 0; i < 100; i++)
            {
                session.AddEventLog(new EventLog("Event " + i, false, null));
            }
            // With 102 distinct names logged by now, the summary holds only 100 of them.
            Assert.Equal(100, Summary(session).Count);
        }

        [Fact]
        public async Task SavingBeyondMaxSessionsStoredDropsTheOldest()
        {
            int maxBefore = PersistedSettings.MaxSessionsStored;
            // Lowered so that a third save goes over the cap; the finally block puts the old value
            // back.
            PersistedSettings.MaxSessionsStored = 2;
            try
            {
                var names = new List<string>();
                for (int i = 0; i < 3; i++)
                {
                    var session = new Session();
                    names.Add(session.StoreName);
                    await SessionPersistenceManager.Save(session);
                    // The pause keeps the three saves apart in time, so which one is the oldest is
                    // unambiguous.
                    Thread.Sleep(5);
                }

                // After the third save only the two newest sessions remain, in creation order.
                Assert.Equal(names.Skip(1), SessionFiles());
            }
            finally
            {
                PersistedSettings.MaxSessionsStored = maxBefore;
            }
        }

        [Fact]
        public void AppVersionIsNullWhenTheManifestHasNoIdentity()
        {
            string manifest = File.ReadAllText("AppxManifest.xml");
            try
            {
                // A manifest without an Identity element gives no version; the real file is
                // written back in finally.
                File.WriteAllText("AppxManifest.xml", "<Package><Properties /></Package>");
                Assert.Null(AppAttributeUtils.GetAppVersion());
            }
            finally
            {
                File.WriteAllText("AppxManifest.xml", manifest);
            }
        }

        /// <summary>
        /// Serializes any ICustomSerializable to a byte array through CustomBinaryWriter over a
        /// MemoryStream, the same path the tests then read back.
        /// </summary>
        private static byte[] Write(ICustomSerializable data)
        {
            var stream = new MemoryStream();
            data.Write(new CustomBinaryWriter(stream));
            return stream.ToArray();
        }

        private static List<EventSummary> Summary(Session session)
        {
            // GetEventSummary is a non-public instance method, so it is found and called by
            // reflection.
            return (List<EventSummary>)typeof(Session).GetMethod("GetEventSummary", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(session, null);
        }
    }
}
