namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Specifies device media clock lock status.
    /// </summary>
    public enum OcaTimeSouceSyncStatus
    {
        /// <summary>
        /// Sync status not yet determined (device is starting up).
        /// </summary>
        Undefined = 0,
        
        /// <summary>
        /// Starting out from not being synchronized.
        /// </summary>
        Unsynchronized = 1,

        /// <summary>
        /// Attempting to sync to the clock master (transitioning).
        /// </summary>
        Synchronizing = 2,

        /// <summary>
        /// Locked (preset number of packets or seconds successfully achieved since last location status change).
        /// </summary>
        Synchronized = 3
    }
}
