using System.ComponentModel;

namespace Minonia.Utilities
{
    /// <summary>
    /// Log severities, from least to most severe, so that &lt; compares severity. None turns
    /// logging off.
    /// </summary>
    public enum LogLevel
    {
        [Description("None")]
        None,
        [Description("Trace")]
        Trace,
        [Description("Verbose")]
        Verbose,
        [Description("Debug")]
        Debug,
        [Description("Info")]
        Info,
        [Description("Warning")]
        Warning,
        [Description("Error")]
        Error,
        [Description("Critical")]
        Critical
    }
}
