namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// Specifies any time reference type for a Time Source Object.
    /// </summary>
    public enum OcaTimeReferenceType
    {
        /// <summary>
        /// Specifies the reference has not yet been determined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The device's own private reference time such as
        /// when running PTP noSync profile.
        /// </summary>
        Local = 1,

        /// <summary>
        /// Another device providing the reference time.
        /// </summary>
        Private = 2,

        /// <summary>
        /// Global Positioning System
        /// </summary>
        GPS = 3,

        /// <summary>
        /// Galileo
        /// </summary>
        Galileo = 4,

        /// <summary>
        /// GLONASS Russian Satellite Positioning System
        /// </summary>
        GLONASS = 5,
    }
}
