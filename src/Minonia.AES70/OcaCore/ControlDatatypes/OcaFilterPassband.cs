namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of filter passband types.
    /// </summary>
    public enum OcaFilterPassband
    {
        /// <summary>
        /// High-pass filter passes high frequency energy
        /// </summary>
        HiPass = 1,

        /// <summary>
        /// Low-pass filters passes low frequency energy
        /// </summary>
        LowPass = 2,

        /// <summary>
        /// Band-pass filter passes energy in a defined frequency range
        /// </summary>
        BandPass = 3,

        /// <summary>
        /// Band-reject filter passes energy around a defined notch frequency
        /// </summary>
        BandReject = 4,

        /// <summary>
        /// All-pass filter section passes delayed, frequency dependent energy
        /// </summary>
        AllPass = 5,
    }
}
