namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Reading state for OcaSensor objects.
    /// These distinguish between errors that are reported by measurement,
    /// and errors that occur during communication (piping) or
    /// internal processing (pipe-cleaning).
    /// </summary>
    public enum OcaSensorReadingState
    {
        /// <summary>
        /// Read failure or failure to exist.
        /// If unable to create or connect to FIFO pipe or object is missing indicating an error has occured.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Valid
        /// </summary>
        Valid = 1,

        /// <summary>
        /// Underrange
        /// </summary>
        Underrange = 2,

        /// <summary>
        /// Overrange
        /// </summary>
        Overrange = 3,

        /// <summary>
        /// Error
        /// </summary>
        Error = 4
    }
}
