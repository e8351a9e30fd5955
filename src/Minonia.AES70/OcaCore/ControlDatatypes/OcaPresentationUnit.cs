namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of presentation units for voltage measurement and reference
    /// </summary>
    public enum OcaPresentationUnit
    {
        /// <summary>
        /// Decibel, in which 0 dB represents the RMS value of a 775 millivolt sine wave.
        /// Not a signal level. See also measured voltage.
        /// Equal to 20 * log10(measured voltage).
        /// </summary>
        dBu = 0,

        /// <summary>
        /// Decibel, in which 0 dBV represents an electrical voltage potential
        /// with an rms value of exactly (1 V initial).
        /// Not a signal level. See also measured voltage.
        /// </summary>
        dBV = 1,

        /// <summary>
        /// Volt, unit of measurement of electric potential.
        /// An electric potential difference of one volt produces the
        /// flow of one ampere of electric current when connected across one
        /// ohm of electric resistance.
        /// One volt is the same as one joule per second per coulomb.
        /// It is also the same as one watt per ampere, or one tesla times one
        /// meter squared per second.
        /// </summary>
        V = 2,
    }
}
