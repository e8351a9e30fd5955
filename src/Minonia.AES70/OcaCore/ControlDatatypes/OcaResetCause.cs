namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    using System.ComponentModel;

    /// <summary>
    /// Enumeration for reporting reset causes.
    /// </summary>
    public enum OcaResetCause
    {
        /// <summary>
        /// Power-On, power-cycled, unplugged
        /// </summary>
        [Description("Power On")]
        PowerOn = 0,

        /// <summary>
        /// internal-error, osal, etc.
        /// </summary>
        [Description("Internal Error")]
        InternalError = 1,

        /// <summary>
        /// Upgrade-W/Restart-Request... also includes any hardware
        /// configuration parameter change that requires reset to take effect
        /// </summary>
        [Description("Upgrade")]
        Upgrade = 2,

        /// <summary>
        /// External Request, e.g. physically pressing a
        /// hard or soft reset button or using OCP1
        /// </summary>
        [Description("External Request")]
        ExternalRequest = 3,
    }
}
