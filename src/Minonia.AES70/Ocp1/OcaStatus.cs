/*
 * Lists result statuses, each with a Description attribute giving readable text. The values are
 * implicit and run from OK = 0 to BufferOverflow = 14. Inserting or reordering members therefore
 * changes the number of every later member.
 */
using System;
using System.ComponentModel;

namespace Minonia.AES70.Ocp1
{
    public enum OcaStatus
    {
        /// <summary>
        /// OK is 0, the default of an unset OcaStatus, so a status field never assigned reads as
        /// success.
        /// </summary>
        [Description("OK")]
        OK,
        [Description("Protocol version error")]
        ProtocolVersionError,
        [Description("Device error")]
        DeviceError,
        [Description("Device locked")]
        Locked,
        [Description("Bad format")]
        BadFormat,
        [Description("Bad object number")]
        BadONo,
        [Description("Parameter error")]
        ParameterError,
        [Description("Parameter out of range")]
        ParameterOutOfRange,
        [Description("Not implemented")]
        NotImplemented,
        [Description("Invalid request")]
        InvalidRequest,
        [Description("Processing failed")]
        ProcessingFailed,
        [Description("Bad method")]
        BadMethod,
        [Description("Partially succeeded")]
        PartiallySucceeded,
        [Description("Timeout")]
        Timeout,
        [Description("Buffer overflow")]
        BufferOverflow
    }
}
