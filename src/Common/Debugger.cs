/*
 * The library's log: each line is written through System.Diagnostics.Debug, tagged with its level
 * where one is given.
 */
namespace SoltaRel.Common
{
    internal static class Debugger
    {
        /// <summary>
        /// Levels a log line can be given.
        /// </summary>
        public enum LogLevel
        {
            Trace,
            Error
        }

        /// <summary>
        /// Logs a line.
        /// </summary>
        /// <param name="message">Line to log</param>
        public static void Log(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }

        /// <summary>
        /// Logs a line at the given level.
        /// </summary>
        /// <param name="level">Level of the line</param>
        /// <param name="message">Line to log</param>
        public static void Log(LogLevel level, string message)
        {
            System.Diagnostics.Debug.WriteLine(message, level.ToString());
        }
    }
}
