namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of delay units used for absolute delay and phase shift values
    /// </summary>
    public enum OcaDelayUnit
    {
        /// <summary>
        /// Time
        /// </summary>
        Time = 1,

        /// <summary>
        /// Distance (cm in metric configuration, in in imperial configuration)
        /// </summary>
        Distance = 2,

        /// <summary>
        /// Sample clocks
        /// </summary>
        Samples = 3,

        /// <summary>
        /// Microseconds
        /// </summary>
        Microseconds = 4,

        /// <summary>
        /// Milliseconds
        /// </summary>
        Milliseconds = 5,

        /// <summary>
        /// Centimeters
        /// </summary>
        Centimeters = 6,

        /// <summary>
        /// Inches
        /// </summary>
        Inches = 7,

        /// <summary>
        /// Feet
        /// </summary>
        Feet = 8
    }
}
