namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    using System.ComponentModel;

    /// <summary>
    /// Specifies any network control protocol for
    /// a Network Interface Object.
    /// </summary>
    public enum OcaNetworkControlProtocol
    {
        /// <summary>
        /// No protocol.
        /// </summary>
        [Description("None")]
        None = 0,

        /// <summary>
        /// OCP.01 for control of Ethernet devices.
        /// This requires a reliable ordered data stream,
        /// so TCP must be used as the underlying transport.
        /// A control stream is used for sending commands and
        /// parameters while client-bound event notifications
        /// are sent over a separate event stream.
        /// </summary>
        [Description("OCP.1")]
        OCP01 = 1,

        /// <summary>
        /// OCP.2
        /// </summary>
        [Description("OCP.2")]
        OCP02 = 2,

        /// <summary>
        /// OCP.3 for control of lightweight point-to-point Ethernet devices.
        /// </summary>
        [Description("OCP.3")]
        OCP03 = 3,
    }
}
