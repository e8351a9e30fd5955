namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of possible polarity states for a polarity object.
    /// </summary>
    public enum OcaPolarityState
    {
        /// <summary>
        /// non-inverted
        /// </summary>
        NonInverted = 1,

        /// <summary>
        /// inverted
        /// </summary>
        Inverted = 2,
    }
}
