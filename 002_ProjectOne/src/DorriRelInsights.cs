/*
 * Captures crash reports on Android. Init routes Console output into an in-memory stream, attaches
 * two timestamping trace listeners that write log files in the cache directory, and subscribes to
 * the AppDomain's unhandled exceptions and the task scheduler's unobserved task exceptions. Both
 * handlers drop the exceptions that ignoreException recognises and pass the rest, wrapped with a
 * tag naming their source, to LogUnhandledException. That method reports only the first exception
 * it accepts. It closes the listeners so their files can be attached, mails a report with device,
 * version, map, player position and the full exception chain, copies the logs into a Logs folder
 * of the saves storage, and then opens fresh listeners.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Graphics;
using RPG;

namespace ProjectOne
{
    static class DorriRelInsights
    {

        public static void Init()
        {
            // Once the first call has finished, repeated calls do nothing.
            if (Initialized) return;
            // From here on, Console writes go to the StreamWriter over ms rather than to the
            // platform console.
            Console.SetOut(new StreamWriter(ms));
            startup_trace_listeners();
            Console.WriteLine(Bitmap.CompressFormat.Png.GetType());
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            Initialized = true;
        }

        /// <summary>
        /// Static field initializers run before any static member is used, so ms and the two file
        /// names already exist when Init needs them.
        /// </summary>
        static MemoryStream ms = new MemoryStream();
        #region These handlers are static - single use

        /// <summary>
        /// Called from Init and again at the end of LogUnhandledException. Each call creates new
        /// listener objects over the same two files and stores their absolute paths, which
        /// reporting later uses for existence checks and attachments.
        /// </summary>
        static void startup_trace_listeners()
        {
            trace_output_filename_rooted = Path.GetFullPath(trace_output_filename);
            debug_output_filename_rooted = Path.GetFullPath(debug_output_filename);
            Trace.Listeners.Add(trace_listener = new MyTraceListener(trace_output_filename, "myTraceListener"));
            Trace.Listeners.Add(debug_listener = new MyTraceListener(debug_output_filename, "myDebugListener"));
        }
        static TextWriterTraceListener debug_listener;
        static TextWriterTraceListener trace_listener;
        static Exception exc;
        /// <summary>
        /// Both log files sit in the app's cache directory as Xamarin.Essentials reports it.
        /// </summary>
        static string trace_output_filename = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "TraceOutput.log");
        static string trace_output_filename_rooted;

        static string debug_output_filename = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "DebugOutput.log");
        static string debug_output_filename_rooted;

        /// <summary>
        /// Ignored exceptions are marked observed so the scheduler treats them as handled; all
        /// others are wrapped with the TS tag and logged without being marked.
        /// </summary>
        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var e = unobservedTaskExceptionEventArgs.Exception;
            if (ignoreException(e))
            {
                unobservedTaskExceptionEventArgs.SetObserved();
                return;
            }
            LogUnhandledException(new Exception("TS-UnobservedTaskException", e));
        }

        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // ExceptionObject need not be an Exception, and the cast then gives null.
            // ignoreException returns false for null, so the wrapper is logged with no inner
            // exception.
            var e = unhandledExceptionEventArgs.ExceptionObject as Exception;
            if (ignoreException(e))
            {
                return;
            }
            LogUnhandledException(new Exception("CD-UnhandledException", e));
        }

        /// <summary>
        /// Returns true for a DorrirelLoggedException, for an AggregateException whose first inner
        /// exception after flattening is one, or for a WebException whose HResult equals one
        /// specific value; anything else returns false.
        /// </summary>
        static bool ignoreException(Exception e)
        {
            while (true)
            {
                if (e is DorrirelLoggedException)
                {
                    return true;
                }
                // Flatten yields an AggregateException whose inner list holds no nested
                // aggregates. InnerException is the first item of that list, so only that one is
                // checked.
                if ((e as AggregateException) is var aggregate && aggregate != null)
                {
                    e = aggregate.Flatten();
                    if (e.InnerException != null)
                    {
                        e = e.InnerException;
                    }
                    if (e is DorrirelLoggedException)
                    {
                        return true;
                    }
                }
                // Runs the checks again while e is still an aggregate after the flattening step.
                if (e is AggregateException)
                {
                    continue;
                }
                if ((e as System.Net.WebException) is var webException && webException != null)
                {
                    if (webException.HResult == -2146233079)
                    {
                        return true;
                    }
                }
                break;
            }
            return false;
        }



        #region Upload

        /// <summary>
        /// Adds a UTC timestamp to each written line and a frame and thread header to each trace
        /// event.
        /// </summary>
        class MyTraceListener : TextWriterTraceListener
        {
            public MyTraceListener(string fileName, string name) : base(fileName, name)
            {
            }

            public override void WriteLine(string message)
            {
                var n = DateTime.UtcNow;
                // The stamp is a four-digit year, then two-digit month and day, an underscore,
                // two-digit hour, minute and second, and finally >>.
                var timetag = $"{n.Year}{n.Month:00}{n.Day:00}_{n.Hour:00}{n.Minute:00}{n.Second:00}>>";
                var t = $"{timetag}{message}";
                base.WriteLine(t);
            }
            /// <summary>
            /// Object writes pass through with no timestamp; only WriteLine adds one.
            /// </summary>
            public override void Write(object o)
            {
                base.Write(o);
            }

            List<string> addons;
            /// <summary>
            /// Writes a prefix such as (F120-MT1-AT:2) holding Game1's framen counter, the managed
            /// thread id and the Java thread id. The same list is cleared and reused on each call.
            /// </summary>
            public void WriteEventHeader()
            {
                addons = addons ?? new List<string>();
                addons.Clear();
                addons.Add($"F{Game1.Instance1.framen}");
                addons.Add($"MT{System.Threading.Thread.CurrentThread.ManagedThreadId}");
                addons.Add($"AT:{Java.Lang.Thread.CurrentThread().Id}");
                base.Write($"({string.Join('-',addons)})");
            }

            public void WriteEventFooter()
            {
            }

            /// <summary>
            /// Each TraceEvent overload writes the header first so the base output follows it;
            /// WriteEventFooter adds nothing.
            /// </summary>
            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                WriteEventHeader();
                base.TraceEvent(eventCache, source, eventType, id, message);
                WriteEventFooter();

            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
            {
                WriteEventHeader();
                base.TraceEvent(eventCache, source, eventType, id);
                WriteEventFooter();

            }

            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
            {
                WriteEventHeader();
                base.TraceEvent(eventCache, source, eventType, id, format, args);
                WriteEventFooter();

            }

        }

        static bool Initialized = false;
        /// <summary>
        /// Only the first exception that passes the null and expiry checks is processed. exc is set
        /// before the DorrirelLoggedException and NoAudioHardwareException filters, so even a
        /// filtered exception blocks every later report.
        /// </summary>
        internal static void LogUnhandledException(Exception e)
        {
            if (exc != null) return;
            if (e == null) return;
            // After the release date plus the expiration time, reports stop entirely and exc stays
            // null.
            if (DateTime.Now > Globals.version_released_date + Globals.error_log_expiration_time) return;
            exc =  e;
            if (e is DorrirelLoggedException) return;
            if (e is Microsoft.Xna.Framework.Audio.NoAudioHardwareException) return;
            var e1 = e;
            var sb = new StringBuilder();
            try
            {
                // e1 becomes the innermost exception, whose type name goes into the subject; if
                // tracing throws, e1 stays e and sb keeps whatever was appended. For example, a
                // CD-UnhandledException wrapper around a NullReferenceException gives E:
                // NullReferenceException.
                e1 = TraceException(e, sb);
            }
            catch
            {
            }

            if (Trace.Listeners != null)
            {
                // The listeners are removed and disposed before sending, so their buffered text is
                // flushed and the files are closed for attaching and copying.
                Trace.Listeners.Remove(trace_listener);
            }
            if (Trace.Listeners != null)
            {
                Trace.Listeners.Remove(debug_listener);
            }
            if (trace_listener != null) trace_listener.Dispose();
            if (debug_listener != null) debug_listener.Dispose();
   
            // Recipient of every report sent below.
            var targetEmail1 = "crash-reports@reports.example";
            var type = "undefined";
            try
            {
                // The subject shows undefined when the device name cannot be read.
                type = Devices.GetDeviceName();
            }
            catch
            {

            }
            var subject2 = $"DD V: {Globals.current_version_string} E: {e1?.GetType().Name} D:{type}";
            var body = "";
            if (Globals.game_map != null)
            {
                body += $"map_id: {Globals.game_map?.map_id} ";
                if (Globals.data_mapinfo != null)
                {
                    // ElementAtOrDefault treats map_id as a position in data_mapinfo; out of range
                    // it yields null, and the name is then left out.
                    var map_info = Globals.data_mapinfo.ElementAtOrDefault(Globals.game_map.map_id);
                    if (map_info != null)
                    {
                        body += $"[{map_info.name}] ";
                    }
                }
            }
            // The coordinates print as empty when there is no player.
            body += $"Player: x: {Globals.game_player?.x}, y: {Globals.game_player?.y} ";
            body += "\n\n "+sb.ToString();
            // fm below comes from FileTools, so FileTools is initialised here if that has not
            // happened yet.
            if (!FileTools.Initialized)
            {
                FileTools.Init("Doom and Destiny");
            }
            var fm = FileTools.Saves;
            var n = DateTime.UtcNow;
            // This stamp uses underscores between every field and names the copies Debug_ and
            // Trace_ followed by the stamp inside Logs.
            var timetag = $"{n.Year}_{n.Month:00}_{n.Day:00}__{n.Hour:00}_{n.Minute:00}_{n.Second:00}";
            try
            {
                if (!fm.DirectoryExists("Logs"))
                {
                    fm.CreateDirectory("Logs");
                }
                // The attachment list starts from the error report manager's files and gains each
                // log file that exists.
                var fn = ErrorReportManager.PrepareAttachmentsForErrorReport(3, false, true);
                if (File.Exists(debug_output_filename_rooted))
                {
                    fn.Add(debug_output_filename_rooted);
                }
                if (File.Exists(trace_output_filename_rooted))
                {

                    fn.Add(trace_output_filename_rooted);
                }
                if (fn == null)
                {
                    fn = new System.Collections.Generic.List<string>();
                }
                // A throw from this send or from the Logs folder setup moves to the fallback
                // below; failures while copying logs after a successful send are ignored.
                ErrorReportManager.email_send(targetEmail1, subject2, body, fn.ToArray());
                try
                {
                    if (File.Exists(debug_output_filename_rooted))
                    {
                        fm.CopyFile(debug_output_filename_rooted, Path.Combine("Logs", $"Debug_{timetag}.log"));
                    }
                    if (File.Exists(trace_output_filename_rooted))
                    {
                        fm.CopyFile(trace_output_filename_rooted, Path.Combine("Logs", $"Trace_{timetag}.log"));
                    }
                }
                catch
                {
                }
            }
            catch (Exception _e)
            {
                {
                    // The fallback retries with only the log files, then with no attachments,
                    // appending each error's text to the body; the log copies are then attempted
                    // again.
                    body += "\n\n ERROR SENDING ATTACHMENTS : " + _e.ToString();
                    try
                    {
                        var files = new System.Collections.Generic.List<string>();
                        if (File.Exists(debug_output_filename_rooted))
                        {
                            files.Add(debug_output_filename_rooted);
                        }
                        if (File.Exists(trace_output_filename_rooted))
                        {
                            files.Add(trace_output_filename_rooted);
                        }
                        ErrorReportManager.email_send(targetEmail1, subject2, body, files.ToArray());
                    }
                    catch (Exception e2)
                    {
                        body += "\n\n 2nd ERROR SENDING ATTACHMENTS : " + e2.ToString();
                        ErrorReportManager.email_send(targetEmail1, subject2, body, null);
                    }
                    try
                    {
                        if (File.Exists(debug_output_filename_rooted))
                        {
                            fm.CopyFile(debug_output_filename_rooted, Path.Combine("Logs", $"Debug_{timetag}.log"));
                        }
                        if (File.Exists(trace_output_filename_rooted))
                        {
                            fm.CopyFile(trace_output_filename_rooted, Path.Combine("Logs", $"Trace_{timetag}.log"));
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Reopens tracing so logging continues after the report.
            startup_trace_listeners();
        }

        /// <summary>
        /// Appends each exception's ToString, separated by Inner Exception: lines, and returns the
        /// innermost exception. For example, A wrapping B wrapping C appends A, the marker, B, the
        /// marker and C, and returns C. Because ToString already includes inner exceptions, deeper
        /// ones appear more than once. A null e appends nothing and returns null.
        /// </summary>
        static Exception TraceException(Exception e,StringBuilder sb)
        {
            var current1 = e;
            while (current1 != null)
            {
                sb.AppendLine(current1.ToString());
                if (current1.InnerException == null)
                {
                    break;
                }
                current1 = current1.InnerException;
                if (current1 != null)
                {
                    sb.AppendLine("Inner Exception:");
                }
            }

            return current1;
        }
        #endregion

        #endregion
    }
}
