namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// State of a definitive event subscription manager used
    /// to observe the results of changed OCA device properties
    /// such as binary or sensor readings.
    /// </summary>
    public enum OcaSubscriptionManagerState
    {
        /// <summary>
        /// Normal state where events are processed and
        /// notifications received from the target device.
        /// </summary>
        Normal = 1,

        /// <summary>
        /// Events have been disabled and will not be processed
        /// until their state is returned to Normal.
        /// Notifications will not be received from the target device
        /// when their state is EventsDisabled.
        /// </summary>
        EventsDisabled = 2,
    }
}
