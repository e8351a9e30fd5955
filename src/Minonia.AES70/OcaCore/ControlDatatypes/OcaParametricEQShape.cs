namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of available parametric equalizer shapes
    /// </summary>
    public enum OcaParametricEQShape
    {
        /// <summary>
        /// no function
        /// </summary>
        None = 0,

        /// <summary>
        /// PEQ
        /// </summary>
        PEQ = 1,

        /// <summary>
        /// LowShelv
        /// </summary>
        LowShelv = 2,

        /// <summary>
        /// HighShelv
        /// </summary>
        HighShelv = 3,

        /// <summary>
        /// LowPass
        /// </summary>
        LowPass = 4,

        /// <summary>
        /// HighPass
        /// </summary>
        HighPass = 5,

        /// <summary>
        /// BandPass
        /// </summary>
        BandPass = 6,

        /// <summary>
        /// AllPass
        /// </summary>
        AllPass = 7,

        /// <summary>
        /// Notch
        /// </summary>
        Notch = 8,

        /// <summary>
        /// Bass or LowTone Control with fixed corner frequency
        /// </summary>
        ToneControlLowFixed = 9,

        /// <summary>
        /// Bass or LowTone Control with sliding corner frequency
        /// </summary>
        ToneControlLowSliding = 10,

        /// <summary>
        /// Treble or HighTone Control with fixed corner frequency
        /// </summary>
        ToneControlHighFixed = 11,

        /// <summary>
        /// Treble or HighTone Control with sliding corner frequency
        /// </summary>
        ToneControlHighSliding = 12,
    }
}
