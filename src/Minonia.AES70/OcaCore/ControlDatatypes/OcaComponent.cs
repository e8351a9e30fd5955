namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    using System.ComponentModel;

    /// <summary>
    /// Specifies any firmware(s) or software device or component(s) addressable
    /// via OCP.1 communications.  This enum is based on TGXDEF.H OCC-reported versions,
    /// and other device-reported AES70 firmware/software versions.
    /// </summary>
    public enum OcaComponent
    {
        /// <summary>
        /// Minimal state DSP running at boot. No input or output is processed.
        /// </summary>
        [Description("Boot Loader")]
        BootLoader = 0,

        /// <summary>
        /// FPGA
        /// </summary>
        [Description("FPGA")]
        FPGA = 1,

        /// <summary>
        /// MicroBlaze
        /// </summary>
        [Description("Micro Blaze")]
        MicroBlaze = 2,

        /// <summary>
        /// Gen3 DanteAPI
        /// </summary>
        [Description("Dante API")]
        DanteAPI = 3,

        /// <summary>
        /// AES70 FW Gateway
        /// </summary>
        [Description("Gateway")]
        Gateway = 4,

        /// <summary>
        /// Crypto Block (DanteCryptoSecurity)
        /// </summary>
        [Description("Crypto Block")]
        CryptoBlock = 5,

        /// <summary>
        /// IPIF Interface (e.g. GPIO 8, AFDX, etc.)
        /// </summary>
        [Description("IPIF Interface")]
        IPIFInterface = 6,

        /// <summary>
        /// I2C-based link to host processor (TGX Front)
        /// </summary>
        [Description("Host Processor")]
        HostProcessor = 7,

        /// <summary>
        /// TGX/IPX only
        /// </summary>
        [Description("TGX Front Touch Display")]
        TGXFront = 40,

        /// <summary>
        /// TGX/IPX only
        /// </summary>
        [Description("TGX/IPX SMPS Processor")]
        SMPSProcessor = 41,

        /// <summary>
        /// DSP800 firmware image
        /// </summary>
        [Description("Host Processor")]
        DSP800FirmwareImage = 42,
    }
}
