/*
 * Appends timestamped text lines to a log file in the user's Documents folder, and turns
 * exceptions from unhandled and first-chance exception events into entries in that same log. Both
 * handlers build a multi-line text with GetMsgString and pass it to WriteString, which opens,
 * appends to and closes the file on every call. A thread-static flag keeps the first-chance
 * handler from recursing on exceptions raised while it logs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using SysEnv = System.Environment;

namespace FendeVel
{
    /// <summary>
    /// Class for manage log-file
    /// </summary>
    public static class LogStream
    {
        #region Consts

        private const string __FileName = "fendevel_log.txt";

        #endregion

        #region Fields

        private static readonly string __FilePath;
        /// <summary>
        /// Start of the interval printed by traced writes; it is set at class initialisation, so
        /// the first traced line shows milliseconds since then.
        /// </summary>
        private static DateTime __LastTime;
        [ThreadStatic]
        private static bool __InFirstChance;

        #endregion

        #region Constructor

        static LogStream()
        {
            __LastTime = DateTime.Now;
            __FilePath = Path.Combine(SysEnv.GetFolderPath(SysEnv.SpecialFolder.MyDocuments), __FileName);
        }

        #endregion

        #region Methods

        public static void WriteString(string str, bool TraceTime = false)
        {
            try
            {
                // Append mode creates the file if missing, and no handle stays open between calls.
                using (var  writer = new StreamWriter(new FileStream(__FilePath, FileMode.Append, FileAccess.Write)))
                {
                    var dateTime = DateTime.Now;
                    var msg = $"{dateTime.Day:D2}.{dateTime.Month:D2}.{dateTime.Year:D2} " +
                              $"{dateTime.Hour:D2}:{dateTime.Minute:D2}:{dateTime.Second:D2}." +
                              $"{dateTime.Millisecond:D3}";
                    if (TraceTime)
                    {
                        // Elapsed milliseconds since the previous traced write, e.g. 10:00:00.000
                        // then 10:00:01.250 prints 1250.
                        writer.WriteLine("{0} {1} -> {2}", msg, (dateTime - __LastTime).TotalMilliseconds, str);
                        __LastTime = dateTime;
                    }
                    else
                    {
                        writer.WriteLine("{0} -> {1}", msg, str);
                    }
                }
            }
            catch (Exception exc)
            {
                // Write failures go to Trace, so callers never get an exception from logging.
                Trace.TraceError(exc.ToString());
            }
        }

        public static void LogStreamExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
        {
            WriteString(GetMsgString((Exception)e.ExceptionObject), false);
        }

        public static void LogStreamFirstChanceExceptionEventHandler(object sender, FirstChanceExceptionEventArgs e)
        {
            // Exceptions thrown during logging raise first-chance events on this same thread, and
            // this check drops them; other threads are unaffected.
            if (__InFirstChance)
            {
                return;
            }

            __InFirstChance = true;
            try
            {
                WriteString(GetMsgString(e.Exception), false);
            }
            finally
            {
                // Reset in finally so later exceptions on this thread are still logged after a
                // failed write.
                __InFirstChance = false;
            }
        }

        private static string GetMsgString(Exception exc)
        {
            if (exc == null)
            {
                return "null exception!";
            }

            var result = new StringBuilder();
            // Blank lines before and after separate the block from the "->" prefix and the next
            // entry.
            result.AppendLine();
            result.AppendLine($"{exc.GetType()} occured: {exc.Message}");
            result.AppendLine($"   Inner rxception: {exc.InnerException}");
            result.AppendLine("         Help link: " + exc.HelpLink);
            result.AppendLine("       Stack trace: " + exc.StackTrace);
            result.AppendLine($"       Target site: {exc.TargetSite}");
            result.AppendLine();

            return result.ToString();
        }

        #endregion
    }
}
