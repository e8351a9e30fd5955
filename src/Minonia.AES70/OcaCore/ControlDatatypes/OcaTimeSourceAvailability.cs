namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    using System.ComponentModel;

    /// <summary>
    /// Specifies any availability status (presence and absence)
    /// of a time master for synchronization to which a device may sync; 
    /// in other words we can successfully contact a time master
    /// (whether or not it is accurate).
    /// </summary>
    public enum OcaTimeSourceAvailability
    {
        /// <summary>
        /// Reference time source not available since there is
        /// no response from the time master.
        /// </summary>
        [Description("Unavailable")]
        Unavailable = 0,

        /// <summary>
        /// Reference time source is available for synchronization.
        /// </summary>
        [Description("Available")]
        Available = 1,
    }
}
