/*
 * What the tests share: they run one at a time (the library keeps static state), each begins with
 * reports going to a loopback port where nothing listens, and each ends its session and leaves
 * the session store and the API key as it found them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SoltaRel.Models;
using SoltaRel.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoltaRel.Tests
{
    /// <summary>
    /// Tests derive from this so that every test starts from a snapshot of the session files and
    /// the API key, and DisposeAsync restores both from that snapshot.
    /// </summary>
    public abstract class ApiTestBase : IAsyncLifetime
    {
        protected static readonly string Store = Path.Combine("LocalState", "Talvivik");

        private string[] _filesBefore;

        private string _apiKeyBefore;

        public async Task InitializeAsync()
        {
            Api.Current.DummyInitiator();
            // Waiting before the snapshot means any report still in flight has finished by the
            // time the file list is taken.
            await WaitForReports();
            this._filesBefore = SessionFiles();
            this._apiKeyBefore = PersistedSettings.APIKey;
            Api.SetReportUrl(DeadUrl());
        }

        public async Task DisposeAsync()
        {
            // A test may have pointed reports at a ReportListener, so the URL is reset before
            // EndSession and whatever the session's end sends goes to a dead port.
            Api.SetReportUrl(DeadUrl());
            await Api.EndSession();
            await WaitForReports();
            // Only files missing from the snapshot are deleted, so session files present before
            // the test survive.
            foreach (string name in SessionFiles().Except(this._filesBefore))
            {
                File.Delete(Path.Combine(Store, name));
            }
            PersistedSettings.APIKey = this._apiKeyBefore;
        }

        internal static Session Active
        {
            get { return SessionManager.Current.ActiveSession; }
        }

        protected static string[] SessionFiles()
        {
            // Only names are returned, sorted, so two snapshots can be compared with Except or
            // equality.
            return Directory.GetFiles(Store, Session.FilePrefix + "*").Select(Path.GetFileName).OrderBy(name => name).ToArray();
        }

        /// <summary>
        /// Waits until no report is under way.
        /// </summary>
        protected static async Task WaitForReports()
        {
            // A DateTime.MinValue in this private field marks that no submission is active.
            FieldInfo active = typeof(ReportManager).GetField("_activeReportSubmissionTime", BindingFlags.NonPublic | BindingFlags.Instance);
            // This polls at most 200 times at 50 ms, about ten seconds, then returns without error
            // even if a report is still running.
            for (int i = 0; i < 200 && (DateTime)active.GetValue(ReportManager.Current) != DateTime.MinValue; i++)
            {
                await Task.Delay(50);
            }
        }

        internal static List<EventLog> Events(Session session)
        {
            // If the property is renamed, GetProperty returns null and this line throws
            // NullReferenceException.
            return (List<EventLog>)typeof(Session).GetProperty("EventLogs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
        }

        internal static List<ErrorLog> Errors(Session session)
        {
            return (List<ErrorLog>)typeof(Session).GetProperty("ErrorLogs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
        }

        internal static int FreePort()
        {
            // Port 0 lets the operating system pick a free port; it is released on Stop, so it is
            // only likely, not certain, to stay free.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        internal static string DeadUrl()
        {
            return "http://127.0.0.1:" + FreePort() + "/aar.do";
        }
    }

    /// <summary>
    /// A report server of the test's own on loopback: answers every post with one status and keeps
    /// the bodies.
    /// </summary>
    internal sealed class ReportListener : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public ReportListener(HttpStatusCode status)
        {
            int port = ApiTestBase.FreePort();
            // HttpListener prefixes must end with a slash.
            this._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this._listener.Start();
            this.Url = "http://127.0.0.1:" + port + "/aar.do";
            Task.Run(async () =>
            {
                // Close makes IsListening false, and a pending GetContextAsync then throws, which
                // ends this loop.
                while (this._listener.IsListening)
                {
                    HttpListenerContext context = await this._listener.GetContextAsync();
                    var body = new MemoryStream();
                    await context.Request.InputStream.CopyToAsync(body);
                    // The loop runs on a pool thread while the test reads Bodies, so the list is
                    // locked here.
                    lock (this.Bodies)
                    {
                        this.Bodies.Add(body.ToArray());
                    }
                    context.Response.StatusCode = (int)status;
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }

        public List<byte[]> Bodies { get; } = new List<byte[]>();

        public void Dispose()
        {
            this._listener.Close();
        }
    }
}
