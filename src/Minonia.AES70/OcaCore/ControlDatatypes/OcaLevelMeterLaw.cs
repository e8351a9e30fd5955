namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of measurement laws for level meter objects
    /// </summary>
    public enum OcaLevelMeterLaw
    {
        /// <summary>
        /// VU, DIN 45406
        /// </summary>
        VU = 1,

        /// <summary>
        /// StandardVU (AES-16-20)
        /// </summary>
        StandardVU = 2,

        /// <summary>
        /// PPM1, DIN 45406
        /// </summary>
        PPM1 = 3,

        /// <summary>
        /// PPM2, IEC 60268-10A
        /// </summary>
        PPM2 = 4,

        /// <summary>
        /// LKFS, ITU-R BS.1770-1 (intended for loudness program metering only)
        /// </summary>
        LKFS = 5,

        /// <summary>
        /// RMS
        /// </summary>
        RMS = 6,

        /// <summary>
        /// Peak
        /// </summary>
        Peak = 7,
    }
}
