using System;

namespace Minonia.AES70.Discovery
{
    /// <summary>
    /// OmneoDeviceEventArgs specifies the EventArgs of an OmneoDevice
    /// </summary>
    public class OmneoDeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Specifies the OmneoDevice object
        /// </summary>
        public OmneoDevice Device
        {
            // Settable so a handler or the raiser can fill the device after construction; it may
            // stay null.
            get; set;
        }

        /// <summary>
        /// Empty OmneoDeviceEventArgs constructor
        /// </summary>
        public OmneoDeviceEventArgs()
        {
        }

        /// <summary>
        /// OmneoDeviceEventArgs constructor
        /// </summary>
        /// <param name="device"></param>
        public OmneoDeviceEventArgs(OmneoDevice device)
        {
            // Stores the given reference as is, including null.
            Device = device;
        }
    }
}
