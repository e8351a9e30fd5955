namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of measurement laws for level detector
    /// </summary>
    public enum OcaLevelDetectionLaw
    {
        /// <summary>
        /// none
        /// </summary>
        None = 0,

        /// <summary>
        /// Root Mean Square
        /// </summary>
        RMS = 1,

        /// <summary>
        /// peak
        /// </summary>
        Peak = 2,
    }
}
