namespace Minonia.AES70.OcaCore.ControlDatatypes
{
    /// <summary>
    /// List of media clock types.
    /// See AES Report: AES-R16-2016
    /// TGX supports Internal (a.k.a. Local), Network (a.k.a. EtherSync),
    /// and External (a.k.a. Word clock).
    /// A standard OCA media clock could be a PTP clock also.
    /// </summary>
    public enum OcaMediaClockType
    {
        /// <summary>
        /// Undefined media clock type
        /// </summary>
        None = 0,

        /// <summary>
        /// Internal/Local media clock that is independently clocked within
        /// the device and does not have any I/O associated with it.
        /// </summary>
        Internal = 1,

        /// <summary>
        /// A media clock based on time received by transmission of the
        /// clock in a network.
        /// </summary>
        Network = 2,

        /// <summary>
        /// External/Digital media clock that a device received from an I/O
        /// port within a device.
        /// </summary>
        External = 3,
    }
}
