namespace Minonia.Utilities
{
    /// <summary>
    /// A log sink. The settings are shared by every sink; each sink applies them in Log.
    /// </summary>
    public abstract class LoggerRoot
    {
        public static LogLevel LogLevelThreshold { get; set; } = LogLevel.Info;
        public static bool IsTimestamped { get; set; }
        public static bool IncludeCallerInfo { get; set; }

        public abstract void Log(LogMessageArgs message);
    }
}
