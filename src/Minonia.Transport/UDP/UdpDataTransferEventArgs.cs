/*
 * Adds the socket error code and remote endpoint of a UDP transfer to the base result, buffer and
 * byte count, all fixed at construction.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Minonia.Transport.UDP
{
    [Serializable]
    public class UdpDataTransferEventArgs : DataTransferEventArgs
    {
        private SocketError socketError;
        private IPEndPoint remoteEP;

        public SocketError SocketError
        {
            get { return (socketError); }
        }

        public IPEndPoint RemoteEP
        {
            get { return (remoteEP); }
        }

        /// <summary>
        /// Result, buffer and byte count go to the base class; this class stores only the socket
        /// error and endpoint.
        /// </summary>
        public UdpDataTransferEventArgs(
            TransportResult result,
            SocketError socketError,
            IPEndPoint remoteEP,
            byte[] buffer,
            int bytesTransferred
        ) : base(result, buffer, bytesTransferred)
        {
            this.socketError = socketError;
            this.remoteEP = remoteEP;
        }
    }
}
