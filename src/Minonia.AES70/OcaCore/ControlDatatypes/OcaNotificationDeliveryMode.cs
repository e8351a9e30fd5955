namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of delivery modes for event notifcations
    /// </summary>
    public enum OcaNotificationDeliveryMode
    {
        /// <summary>
        /// Reliable, notification targets are expected to send an acknowledgment in response
        /// to a reliable notification, if at least one subscriber is a notification target.
        /// </summary>
        Reliable = 1,

        /// <summary>
        /// Fast / unreliable, acknowledgments are not expected in response to fast notifications
        /// from an OCA Device.
        /// </summary>
        Fast = 2,
    }
}
