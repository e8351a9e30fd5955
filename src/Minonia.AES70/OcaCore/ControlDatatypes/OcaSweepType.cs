namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of sweep shapes.
    /// </summary>
    public enum OcaSweepType
    {
        /// <summary>
        /// no function
        /// </summary>
        None = 0,

        /// <summary>
        /// linear
        /// </summary>
        Linear = 1,

        /// <summary>
        /// Logarithmic
        /// </summary>
        Logarithmic = 2,
    }
}
