/*
 * Plays the app: calls each member of SoltaRel.Api in an app's order against the report URL and
 * with the API key given on the command line, then shows the session files left in local storage.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SoltaRel;
using SoltaRel.Models;

namespace SoltaRel.Example
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // The app runs from its own folder, where the library finds its manifest and keeps LocalState.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Example <report url> <api key>");
                return;
            }

            Api.SetReportUrl(args[0]);
            Api.SetUserId("user-42");
            Api.SetAge(30);
            Api.SetGender(Gender.Female);
            Api.StartSession(args[1]);
            Console.WriteLine("Started a session with API key '" + args[1] + "', reporting to " + args[0]);

            // The user looks around for a moment.
            await Task.Delay(1000);
            Api.SetLocation(60.17, 24.94, 10f);
            Api.SetVersion("1.2.0");
            Api.LogPageView();
            Api.LogEvent("Open listing", new[] { new Parameter("Listing ID", "38735522") });
            Api.LogEvent("Watch video", true);
            Api.EndTimedEvent("Watch video", new[] { new Parameter("Quality", "HD") });
            try
            {
                throw new InvalidOperationException("Listing not found.");
            }
            catch (Exception e)
            {
                Api.LogError(e.Message, e);
            }
            Console.WriteLine("Logged a page view, an event with parameters, a timed event and an error.");

            await Api.EndSession();
            Console.WriteLine("Ended the session.");

            string store = Path.Combine("LocalState", "Talvivik");
            string[] files = Directory.Exists(store) ? Directory.GetFiles(store, "Session_*") : new string[0];
            Array.Sort(files);
            Console.WriteLine("Session files left in " + store + ": " + files.Length);
            foreach (string file in files)
            {
                Console.WriteLine("  " + Path.GetFileName(file));
            }
        }
    }
}
