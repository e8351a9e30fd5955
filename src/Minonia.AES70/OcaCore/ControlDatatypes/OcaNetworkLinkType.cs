namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    using System.ComponentModel;

    /// <summary>
    /// Specifies any networking port interface for
    /// a TSP or a Network Interface Object.
    /// </summary>
    public enum OcaNetworkLinkType
    {
        /// <summary>
        /// No link type
        /// </summary>
        [Description("None")]
        None = 0,

        /// <summary>
        /// IEEE 802.3 compliant wired Ethernet link
        /// </summary>
        [Description("Ethernet Wired")]
        EthernetWired = 1,

        /// <summary>
        /// IEEEE 802.11 compliant wireless Ethernet link
        /// </summary>
        [Description("EthernetWireless")]
        EthernetWireless = 2,

        /// <summary>
        /// USB connection
        /// </summary>
        [Description("USB")]
        USB = 3,

        /// <summary>
        /// Direct point-to-point connection over LVDS encoded TTL serial data
        /// </summary>
        [Description("Serial P2P")]
        SerialP2P = 4,
    }
}
