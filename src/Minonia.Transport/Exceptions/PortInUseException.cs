/*
 * Signals that a local UDP endpoint could not be bound because its address is already in use, and
 * carries that endpoint; UdpTransport.OpenSocket raises it for SocketError.AddressAlreadyInUse.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Globalization;

namespace Minonia.Transport.Exceptions
{
    [Serializable]
    public sealed class PortInUseException : TransportException
    {
        public IPEndPoint Endpoint { get; set; }

        public PortInUseException()
        { }

        public PortInUseException(string message)
            : base(message)
        { }

        public PortInUseException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// The endpoint is the one the transport tried to bind, so handlers can report which
        /// address and port was taken.
        /// </summary>
        public PortInUseException(IPEndPoint endPoint, string message, Exception innerException)
            : base(message, innerException)
        {
            Endpoint = endPoint;
        }

        public PortInUseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Reads the value stored under the same "Endpoint" key that GetObjectData writes; both
            // keys must stay in step.
            Endpoint = (IPEndPoint)info.GetValue("Endpoint", typeof(IPEndPoint));
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Endpoint", Endpoint);
        }

        public override string ToString()
        {
            // Uses invariant culture and shows only the type label and message, without stack
            // trace or inner exception.
            return String.Format(CultureInfo.InvariantCulture, "PortInUseException: {0}", Message);
        }
    }
}
