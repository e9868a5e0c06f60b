using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// The kinds of messages the polling and running loops log; each is a topic (/logt_T_V), the
    /// running loops' the same as the TM services' loop topic.
    /// </summary>
    public enum JoLogCategory { Running = 2, WaitEvents = 4, MethodEntry = 5 }

    /// <summary>Topics of the application's own services (I: infrastructure, its timers).</summary>
    public static class LogCater
    {
        public const int I = 1;
    }

    /// <summary>Verbosities within a LogCater topic: I_Error, the infrastructure's caught errors.</summary>
    public static class LogSubj
    {
        public const int I_Error = 0;
    }

    /// <summary>Topics of the diagnostic messages (JoLog.Write with a topic and a verbosity).</summary>
    public static class JoEventIdRichType
    {
        public const int APP_INFO = 1;
    }

    /// <summary>
    /// The desktop client's logging facade over Serilog. Plain messages go to the global logger.
    /// Diagnostic messages carry a topic and a verbosity: they are written when the topic is on
    /// with at least that verbosity (EnsureTopic; /logt_T_V on the command line), or when the
    /// global verbosity (/log_verbose, /logp_A_B) reaches it. Messages are built only when they
    /// will be written. OutputToFileStart adds a file in the user's log folder.
    /// </summary>
    public static class JoLog
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<int, int> Topics = new Dictionary<int, int>();
        private static Logger _fileLogger;

        /// <summary>Messages of any topic up to this verbosity are written; -1 writes none but the topics'.</summary>
        public static int VerbosityLevel { get; set; } = -1;

        public static string LogDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belbeno", "Oik", "Logs");

        public static bool IsOutputToFileOpened => _fileLogger != null;

        public static void EnsureTopic(int topic, int verbosity)
        {
            lock (Sync) Topics[topic] = verbosity;
        }

        public static void ClearTopics()
        {
            lock (Sync) Topics.Clear();
        }

        public static IReadOnlyDictionary<int, int> GetTopics()
        {
            lock (Sync) return new Dictionary<int, int>(Topics);
        }

        /// <summary>Whether a message of this level, topic and verbosity would be written.</summary>
        public static bool TestWrite(LogEventLevel level, int topic, int verbosity)
        {
            if (!DestinationExists() || !Log.IsEnabled(level) && _fileLogger?.IsEnabled(level) != true) return false;
            if (verbosity <= VerbosityLevel) return true;
            lock (Sync) return Topics.TryGetValue(topic, out var topicVerbosity) && verbosity <= topicVerbosity;
        }

        /// <summary>Whether anything receives the messages: the global logger is set up or a log file is open.</summary>
        public static bool DestinationExists() => Log.Logger != Logger.None || _fileLogger != null;

        public static void Write(LogEventLevel level, string message) => WriteCore(Log.Logger, level, null, message);

        public static void Write(LogEventLevel level, Exception exception, string message) => WriteCore(Log.Logger, level, exception, message);

        public static void Write(LogEventLevel level, int topic, int verbosity, Func<string> message, Exception exception = null, bool always = false)
        {
            if (!always && !TestWrite(level, topic, verbosity)) return;
            WriteCore(Log.Logger, level, exception, $"[{topic}.{verbosity}] {message()}");
        }

        public static void Write(LogEventLevel level, int topic, int verbosity, string message, Exception exception = null, bool always = false)
        {
            if (!always && !TestWrite(level, topic, verbosity)) return;
            WriteCore(Log.Logger, level, exception, $"[{topic}.{verbosity}] {message}");
        }

        public static void Write(LogEventLevel level, Exception exception, int topic, int verbosity, string message)
        {
            if (!TestWrite(level, topic, verbosity)) return;
            WriteCore(Log.Logger, level, exception, $"[{topic}.{verbosity}] {message}");
        }

        public static void Write(LogEventLevel level, JoLogCategory category, int verbosity, Func<string> message, Exception exception = null, bool always = false) =>
            Write(level, (int)category, verbosity, message, exception, always);

        public static void Write(LogEventLevel level, Exception exception, JoLogCategory category, int verbosity, string message) =>
            Write(level, exception, (int)category, verbosity, message);

        /// <summary>As Write with a topic, to the logger the caller gives (a document's own logger).</summary>
        public static void Write(Func<ILogger> logger, LogEventLevel level, int topic, int verbosity, Func<string> message)
        {
            if (!TestWrite(level, topic, verbosity)) return;
            WriteCore(logger(), level, null, $"[{topic}.{verbosity}] {message()}");
        }

        /// <summary>As Write with a topic and an exception, to the logger the caller gives.</summary>
        public static void Write(Func<ILogger> logger, LogEventLevel level, Exception exception, int topic, int verbosity, Func<string> message, bool always = false)
        {
            if (!always && !TestWrite(level, topic, verbosity)) return;
            WriteCore(logger(), level, exception, $"[{topic}.{verbosity}] {message?.Invoke()}");
        }

        public static void OutputToFileStart()
        {
            lock (Sync)
            {
                if (_fileLogger != null) return;
                Directory.CreateDirectory(LogDirectory);
                _fileLogger = new LoggerConfiguration()
                    .MinimumLevel.Verbose()
                    .WriteTo.File(Path.Combine(LogDirectory, $"client-{DateTime.Now:yyyyMMdd-HHmmss}.log"))
                    .CreateLogger();
            }
        }

        public static void OutputToFileStop()
        {
            lock (Sync)
            {
                _fileLogger?.Dispose();
                _fileLogger = null;
            }
        }

        private static void WriteCore(ILogger logger, LogEventLevel level, Exception exception, string message)
        {
            logger.Write(level, exception, "{Message:l}", message);
            _fileLogger?.Write(level, exception, "{Message:l}", message);
        }
    }
}
