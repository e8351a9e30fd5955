namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of implementation options for classical filters
    /// </summary>
    public enum OcaClassicalFilterShape
    {
        /// <summary>
        /// Butterworth
        /// </summary>
        Butterworth = 1,

        /// <summary>
        /// Bessel
        /// </summary>
        Bessel = 2,

        /// <summary>
        /// Chebyshev
        /// </summary>
        Chebyshev = 3,

        /// <summary>
        /// LinkwitzRiley
        /// </summary>
        LinkwitzRiley = 4,
    }
}
