namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of availabilities for media clocks.
    /// </summary>
    public enum OcaMediaClockAvailability
    {
        /// <summary>
        /// Media clock is unavailable.
        /// </summary>
        Unavailable = 0,

        /// <summary>
        /// Media clock is available.
        /// </summary>
        Available = 1,
    }
}
