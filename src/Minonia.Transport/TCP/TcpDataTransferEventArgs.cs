/*
 * Carries the outcome of one TCP transfer: the transport result, the socket error and the remote
 * endpoint, with the byte count taken from the buffer itself.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Minonia.Transport.TCP
{
    /// <summary>
    /// The TCP twin of UdpDataTransferEventArgs: the whole buffer is the data transferred.
    /// </summary>
    [Serializable]
    public class TcpDataTransferEventArgs : DataTransferEventArgs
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
        /// A null buffer gives a length of zero instead of throwing, so a failed transfer can still
        /// be reported with no data.
        /// </summary>
        public TcpDataTransferEventArgs(
            TransportResult result,
            SocketError socketError,
            IPEndPoint remoteEP,
            byte[] buffer
        ) : base(result, buffer, buffer == null ? 0 : buffer.Length)
        {
            this.socketError = socketError;
            this.remoteEP = remoteEP;
        }
    }
}
