namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of delay units supported main clock objects.
    /// </summary>
    public enum OcaTimeUnits
    {
        /// <summary>
        /// Seconds
        /// </summary>
        Seconds = 1,

        /// <summary>
        /// Sample clocks
        /// </summary>
        Samples = 2,
    }
}
