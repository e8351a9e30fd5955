/*
 * Mutable record of one discovered OCA device: where it was found (host name, address, port,
 * secure or insecure service) plus identity fields that are filled in after connecting to it.
 */
using Minonia.AES70.Ocp1;
using Minonia.Discovery.MDNS;
using Minonia.Utilities;
using System;
using System.Net;

namespace Minonia.AES70.Discovery
{
    /// <summary>
    /// Class to hold device metadata that can be updated
    /// </summary>
    public class OmneoDevice
    {
        public string HostName { get; set; }

        public OcpServiceType ServiceType { get; set; }
        public string DeviceName { get; set; }

        public string MfrCode { get; set; }
        public string Manufacturer { get; set; }
        public string ModelCode { get; set; }
        public string Model { get; set; }
        public string Version { get; set; }
        public string SerialNumber { get; set; }

        public string IPAddress { get; set; }
        public UInt16 Port { get; set; }

        /// <summary>
        /// Shallow copy, so setting properties on the copy leaves the original untouched.
        /// </summary>
        public OmneoDevice Clone()
        {
            return (OmneoDevice)MemberwiseClone();
        }

    }

}
