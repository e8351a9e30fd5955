namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of locked states for media clocks.
    /// </summary>
    public enum OcaMediaClockLockState
    {
        /// <summary>
        /// Undefined (initial value)
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Locked
        /// </summary>
        Locked = 1,

        /// <summary>
        /// In the process of locking
        /// </summary>
        Synchronizing = 2,

        /// <summary>
        /// Running independently, undisciplined
        /// </summary>
        FreeRun = 3,

        /// <summary>
        /// Not running (power off or reset)
        /// </summary>
        Stopped = 4,
    }
}
