/*
 * Keeps one process-wide list of sinks shared by all subclasses, while each instance has its own
 * severity threshold. LogMessage filters by level, copies the list under its lock and then calls
 * each sink outside the lock, so a sink's Log can register or remove sinks without waiting on the
 * list. The Log… helpers fix the level and pass the compiler-filled caller information straight
 * through, so the file, member and line come from the code that called the helper, not from this
 * class.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Minonia.Utilities
{
    /// <summary>
    /// Base of every class that logs. A message at or above the object's threshold is handed to
    /// every registered sink.
    /// </summary>
    public abstract class LoggingRoot
    {
        private static readonly List<LoggerRoot> loggers = new List<LoggerRoot>();

        /// <summary>
        /// Set per instance, apart from the static LoggerRoot.LogLevelThreshold of the same name;
        /// this one only decides whether the sinks are called at all.
        /// </summary>
        public LogLevel LogLevelThreshold { get; set; } = LogLevel.Info;

        /// <summary>
        /// Adds a sink; a sink already registered is not added twice.
        /// </summary>
        public static void RegisterLogger(LoggerRoot logger)
        {
            lock (loggers)
            {
                // Contains uses the sink's Equals, so an override of Equals decides what counts as
                // already registered.
                if (!loggers.Contains(logger)) loggers.Add(logger);
            }
        }

        public static void RemoveLogger(LoggerRoot logger)
        {
            lock (loggers) loggers.Remove(logger);
        }

        public void LogMessage(LogLevel level, string message,
            [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            // A message at None is dropped, and so is every message while the threshold is None;
            // otherwise the enum order decides. Example: with the default Info threshold, Debug
            // (3) < Info (4) is dropped, while Warning (5) passes.
            if (level == LogLevel.None || LogLevelThreshold == LogLevel.None || level < LogLevelThreshold) return;

            LoggerRoot[] sinks;
            lock (loggers) sinks = loggers.ToArray();
            // With no sinks registered, no LogMessageArgs is built, so no timestamp is taken.
            if (sinks.Length == 0) return;

            var args = new LogMessageArgs(level, message, callerFilePath, callerMemberName, callerLineNumber);
            // Every sink gets the same args instance. An exception from one sink skips the
            // remaining sinks and reaches the caller of LogMessage.
            foreach (var sink in sinks) sink.Log(args);
        }

        public void LogVerbose(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
            => LogMessage(LogLevel.Verbose, message, callerFilePath, callerMemberName, callerLineNumber);

        public void LogDebug(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
            => LogMessage(LogLevel.Debug, message, callerFilePath, callerMemberName, callerLineNumber);

        public void LogInformation(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
            => LogMessage(LogLevel.Info, message, callerFilePath, callerMemberName, callerLineNumber);

        public void LogWarning(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
            => LogMessage(LogLevel.Warning, message, callerFilePath, callerMemberName, callerLineNumber);

        public void LogException(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
            => LogMessage(LogLevel.Error, message, callerFilePath, callerMemberName, callerLineNumber);

        public void LogCritical(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "", [CallerLineNumber] int callerLineNumber = 0)
            => LogMessage(LogLevel.Critical, message, callerFilePath, callerMemberName, callerLineNumber);
    }
}
