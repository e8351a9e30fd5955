namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    using System.ComponentModel;

    /// <summary>
    /// Specifies any network media protocol for Network Interface Object.
    /// </summary>
    public enum OcaNetworkMediaProtocol
    {
        /// <summary>
        /// No protocol.
        /// </summary>
        [Description("None")]
        None = 0,

        /// <summary>
        /// Audinate’s 3rd generation audio networking protocol for
        /// their Dante digital networks.
        /// Dante AVB traffic runs on VLAN 2 for AV3 hardware devices.
        /// </summary>
        [Description("AV3")]
        AV3 = 1,

        /// <summary>
        /// IEEE AVB Traffic Protocol of IEEE 802.1BA
        /// </summary>
        [Description("AVB TP")]
        AVBTP = 2,

        /// <summary>
        /// Dante audio networking protocol
        /// </summary>
        [Description("Dante")]
        Dante = 3,

        /// <summary>
        /// Cobranet audio networking protocol
        /// </summary>
        [Description("Cobranet")]
        Cobranet = 4,

        /// <summary>
        /// RTP protocol for the AES67 and SMPTE audio specifications
        /// for interconnecting heterogeneous audio networks.
        /// </summary>
        [Description("AES67")]
        AES67 = 5,

        /// <summary>
        /// Professional Media Over Managed IP Networks:
        /// Real-Time Transport of Constant Bit Rate Media Signals over an IP Network
        /// </summary>
        [Description("SMPTE Audio")]
        SMPTEAudio = 6,

        /// <summary>
        /// LiveWire audio networking protocol
        /// </summary>
        [Description("LiveWire")]
        LiveWire = 7,

        /// <summary>
        /// Another networking protocol
        /// </summary>
        [Description("Extension Point")]
        ExtensionPoint = 8,
    }
}
