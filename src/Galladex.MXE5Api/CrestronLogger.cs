using Minonia.Utilities;

namespace Galladex.MXE5Api
{
    /// <summary>
    /// Logger class that prints messages to the Crestron console.
    /// </summary>
    public class CrestronLogger : LoggerRoot
    {
        /// <summary>
        /// Created once in the static constructor and shared by every caller of GetLogger.
        /// </summary>
        private static CrestronLogger instance;

        /// <summary>
        /// Static constructor for the CrestronLogger class.
        /// </summary>
        static CrestronLogger()
        {
            instance = new CrestronLogger();
        }

        /// <summary>
        /// Gets the singleton instance of the CrestronLogger class.
        /// </summary>
        /// <returns>The singleton instance of the CrestronLogger class.</returns>
        public static CrestronLogger GetLogger()
        {
            return instance;
        }

        /// <summary>
        /// Logs a message to the Crestron console.
        /// </summary>
        /// <param name="message">The message to log.</param>
        public override void Log(LogMessageArgs message)
        {
            // Drops the message when logging is off, or when the message's level is below the
            // global threshold.
            if (LoggerRoot.LogLevelThreshold == LogLevel.None || message.LogLevel < LoggerRoot.LogLevelThreshold)
                return;

            Crestron.SimplSharp.CrestronConsole.PrintLine(FormatMessage(message));
        }

        /// <summary>
        /// Formats the log message for console output.
        /// </summary>
        /// <param name="message">The message to format.</param>
        /// <returns>The formatted message for console output.</returns>
        private string FormatMessage(LogMessageArgs message)
        {
            string outputMessage = "";

            // A timestamp is added only when that option is enabled, and it is padded with a space
            // on each side.
            if (LoggerRoot.IsTimestamped)
                outputMessage += string.Format(" {0} ", message.Timestamp);

            // Left-aligns the level name in a field of 9 characters so the message text lines up.
            // For example, "Info" is followed by 5 spaces before the colon.
            outputMessage += string.Format("{0,-9}", message.LogLevel.GetDescription());
            outputMessage += string.Format(": {0}", message.Message);

            if (LoggerRoot.IncludeCallerInfo)
                outputMessage += FormatCallerInfo(message.CallerFilePath, message.CallerMemberName, message.CallerLineNumber);

            return outputMessage;
        }

        /// <summary>
        /// Formats caller information for console output.
        /// </summary>
        /// <param name="callerFilePath">The file path of the caller.</param>
        /// <param name="callerMemberName">The member name of the caller.</param>
        /// <param name="callerLineNumber">The line number of the caller.</param>
        /// <returns>The formatted caller information for console output.</returns>
        private string FormatCallerInfo(string callerFilePath, string callerMemberName, long callerLineNumber)
        {
            // Puts each piece of caller detail on its own tab-indented line with CRLF line breaks,
            // after the message text.
            return string.Format("\r\n\tSource file: {0}\r\n\tMember name: {1}\r\n\tLine number: {2}",
                callerFilePath,
                callerMemberName,
                callerLineNumber);
        }
    }
}
