using System;

namespace Minonia.Utilities
{
    /// <summary>
    /// One log message with its level, time and the place in the code that logged it.
    /// </summary>
    public class LogMessageArgs : EventArgs
    {
        public LogLevel LogLevel { get; }
        public DateTime Timestamp { get; }
        public string Message { get; }
        public string CallerFilePath { get; }
        public string CallerMemberName { get; }
        public int CallerLineNumber { get; }

        public LogMessageArgs(LogLevel logLevel, string message, string callerFilePath, string callerMemberName, int callerLineNumber)
        {
            LogLevel = logLevel;
            Timestamp = DateTime.Now;
            Message = message;
            CallerFilePath = callerFilePath;
            CallerMemberName = callerMemberName;
            CallerLineNumber = callerLineNumber;
        }
    }
}
