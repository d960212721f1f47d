/*
 * Writes each message to the console in a severity colour and appends it to a per-day text file in
 * the service directory; warnings and errors also go to the Windows event log. Every Write runs
 * under one lock, so lines from different threads never interleave. On the first write of each
 * calendar day the file name is recomputed, and a background task deletes older daily files once
 * the global configuration exists. Debug and Trace calls are omitted unless DEBUG is defined.
 */
using Solrovan.CurplayTransmitter.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Solrovan.CurplayTransmitter.Common
{
    /// <summary>
    /// Запись логов
    /// </summary>
    public static class Log {
        public const string EVTLOG_SOURCE = "jaldabex";
        public const string EVTLOG_LOG = "Application";
        public const string FILE_NAME_PATTERN = "jaldabex - {0}.log";
        /// <summary>
        /// Fallback retention in days, used when the Log section gives no integer Days value.
        /// </summary>
        public static int DAYS_FOR_DELETE = 15;

        /// <summary>
        /// Re-entrant, so RegisterEventSource can take it again when reached from Write, which
        /// already holds it.
        /// </summary>
        static object _sync = new object();

        static Regex _reDate = new Regex(@"(?<Year>\d\d\d\d)\.(?<Month>\d\d)\.(?<Day>\d\d)", RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        /// <summary>
        /// Starts as the default DateTime, so the very first Write always computes _fileName and
        /// schedules a cleanup.
        /// </summary>
        private static DateTime _lastRecordDate;
        private static string _fileName;

        static EventLogEntryType GetEventLogEntryType(LogType logType) {
            switch (logType) {
                case LogType.Warning: return EventLogEntryType.Warning;
                case LogType.Error: return EventLogEntryType.Error;
                default: return EventLogEntryType.Information;
            }
        }

        public static void RegisterEventSource()
        {
            lock (_sync)
            {
                if (!EventLog.SourceExists(EVTLOG_SOURCE))
                {
                    EventLog.CreateEventSource(EVTLOG_SOURCE, EVTLOG_LOG);
                }
            }
        }

        public static void Write(string message, LogType logEntryType = LogType.Info) {
            lock (_sync) {
                switch (logEntryType) {
                    case LogType.Info: Console.ForegroundColor = ConsoleColor.Green; break;
                    case LogType.Warning: Console.ForegroundColor = ConsoleColor.Yellow; break;
                    case LogType.Error: Console.ForegroundColor = ConsoleColor.Red; break;
                }
                // Console output comes before the try, so it still appears when writing to the
                // file or the event log fails.
                WriteConsole(message);
                try {
                    if (logEntryType != LogType.Info) {
                        WriteSystem(message, GetEventLogEntryType(logEntryType));
                    }
                    DateTime now = DateTime.Now;
                    if (now.Date != _lastRecordDate) {
                        _lastRecordDate = now.Date;
                        _fileName = Path.Combine(FileHelper.ServiceDirectory, string.Format(FILE_NAME_PATTERN, now.ToString("yyyy.MM.dd")));
                        // The task starts while this thread holds _sync, so its own Write calls
                        // block until this Write has finished.
                        Task task = new Task(() => {
                            try {
                                do {
                                    // Retention days come from Config.Instance, so the task polls
                                    // once a second until that instance has been set.
                                    System.Threading.Thread.Sleep(1000);
                                } while (Config.Instance == null);
                                List<string> deleteFileNames = new List<string>();

                                int days = Config.Instance.Ini["Log"]["Days"].AsInt ?? DAYS_FOR_DELETE;
                                foreach (string path in Directory.EnumerateFiles(FileHelper.ServiceDirectory, string.Format(FILE_NAME_PATTERN, "*"))) {
                                    string fileName = Path.GetFileName(path);

                                    Match m = _reDate.Match(fileName);
                                    if (m.Success) {
                                        // A component outside the DateTime range, such as month
                                        // 13, makes the constructor below throw, which abandons
                                        // the rest of the scan in the catch.
                                        int year = m.Groups["Year"].Value.ParseInt() ?? 0;
                                        int month = m.Groups["Month"].Value.ParseInt() ?? 0;
                                        int day = m.Groups["Day"].Value.ParseInt() ?? 0;
                                        DateTime date = new DateTime(year, month, day);
                                        // date is midnight of the file's day, so with 15 days the
                                        // file from 15 days ago is deleted as soon as any time has
                                        // passed today, while today's file is kept for any
                                        // non-negative setting.
                                        if (now - date > TimeSpan.FromDays(days)) {
                                            File.Delete(path);
                                            deleteFileNames.Add(fileName);
                                        }

                                    }
                                }
                                if (deleteFileNames.Count > 0) {
                                    Write("Были очищены старые логи:\n" + deleteFileNames.Join("\n"), LogType.Info);
                                }
                            } catch (Exception e) {
                                Write("Не удалось произвести очистку старых логов: " + e.Message, LogType.Error);
                            }
                        });
                        task.Start();
                    }
                    StringBuilder buf = new StringBuilder();
                    buf.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
                    buf.Append(" @ ");
                    buf.Append(logEntryType.ToString());
                    buf.Append(" @ ");
                    buf.Append(message);
                    buf.AppendLine();
                    File.AppendAllText(_fileName, buf.ToString());
                } catch (Exception e2) {
                    // Any failure while writing to the event log or the file is reported to the
                    // event log and in a message box instead; message box errors are ignored.
                    WriteSystem(e2.Message, EventLogEntryType.Error);
                    try {
                        System.Windows.Forms.MessageBox.Show(e2.Message);
                    } catch { }
                }
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Debug(String message) {
            Log.Write(message, LogType.Info);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void Trace([System.Runtime.CompilerServices.CallerMemberName] string memberName = null, [System.Runtime.CompilerServices.CallerFilePath] string fileName = null, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0) {
            lock (_sync) {
                Console.ForegroundColor = ConsoleColor.DarkGray;
                WriteConsole($"{memberName} ({fileName}:{lineNumber}");
            }
        }

        /// <summary>
        /// Registers the source if needed, then writes; every exception is swallowed so event log
        /// problems never reach the caller.
        /// </summary>
        static void WriteSystem(string message, EventLogEntryType entryType = EventLogEntryType.Information)
        {
            try {
                RegisterEventSource();
                EventLog.WriteEntry(EVTLOG_SOURCE, message, entryType);
            }
            catch { }
        }

        static void WriteConsole(string message) {
            // The timestamp is printed in magenta, and the caller's severity colour is restored
            // for the message itself.
            ConsoleColor save = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.Write(DateTime.Now.ToString("HH:mm:ss.fff "));
            Console.ForegroundColor = save;
            Console.WriteLine(message);
        }
    }
}
