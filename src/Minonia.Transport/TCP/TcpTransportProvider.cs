/*
 * Owns at most one TcpTransport and the one observer registered on it, and builds a fresh
 * transport on each Connect after tearing the old one down. Connect, RemoveObserver and Dispose
 * change the transport and observer under observerLock, while Disconnect, SendDataAsync and
 * IsConnected read the transport field without it. The adapter decides which local address the
 * next transport binds to, so it can only change while no transport is connected.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Minonia.Utilities;

namespace Minonia.Transport.TCP
{
    /// <summary>
    /// The TCP twin of UdpTransportProvider: binds a TcpTransport to an adapter and forwards its
    /// events to the observer given to Connect. An adapter with no IPv4 address of a supported
    /// type (a loopback adapter, say) binds no local address.
    /// </summary>
    public class TcpTransportProvider : LoggingRoot, IDisposable
    {
        private NetworkInterface adapter;
        private TcpTransport transport;
        private ITcpTransportObserver observer;
        private readonly object observerLock = new object();
        private bool isDisposed;

        public TcpTransportProvider(NetworkInterface adapter)
        {
            Adapter = adapter;
        }

        public NetworkInterface Adapter
        {
            get { return adapter; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                // Only a connected transport blocks the change; an adapter swapped while
                // disconnected takes effect at the next Connect.
                if (IsConnected)
                    throw new InvalidOperationException("Adapter cannot be changed while the transport is connected.");
                adapter = value;
            }
        }

        public bool IsConnected
        {
            get { return transport != null && transport.IsConnected; }
        }

        /// <summary>
        /// Starts connecting; the outcome reaches the observer's ConnectionStateChangedCallback.
        /// Returns whether the transport is connected when the call returns.
        /// </summary>
        public bool Connect(IPEndPoint remoteEndPoint, ITcpTransportObserver observer)
        {
            if (observer == null) throw new ArgumentNullException("observer");
            // An already connected provider keeps its current transport and observer, so the
            // observer passed here is not registered in that case.
            if (IsConnected) return true;

            lock (observerLock)
            {
                // A leftover transport, such as one that disconnected, has the observer unhooked
                // and is disposed before a new one is built, so the old transport no longer
                // reports to it.
                if (transport != null) DisposeTransport();
                this.observer = observer;
                IPAddress local = NetworkInformation.GetAdapterIPAddress(adapter);
                transport = local == null ? new TcpTransport() : new TcpTransport(local);
                transport.RegisterObserver(observer);
            }
            // Runs outside the lock. If the outcome arrives later, this can return false even
            // though the observer is told of success afterwards.
            transport.Connect(remoteEndPoint);
            return IsConnected;
        }

        public void Disconnect()
        {
            transport?.Disconnect();
        }

        public void SendDataAsync(byte[] data)
        {
            if (data == null || data.Length < 1) throw new ArgumentOutOfRangeException("data");
            if (!IsConnected) throw new InvalidOperationException("Cannot send data until the transport is connected.");
            transport.SendAsync(data);
        }

        public void RemoveObserver(ITcpTransportObserver observer)
        {
            lock (observerLock)
            {
                // Only the observer currently held is removed; a null or different observer is
                // ignored without error.
                if (observer == null || observer != this.observer) return;
                transport?.RemoveObserver(observer);
                this.observer = null;
            }
        }

        private void DisposeTransport()
        {
            // Callers hold observerLock and have already checked that transport is not null.
            if (observer != null) transport.RemoveObserver(observer);
            transport.Dispose();
            transport = null;
        }

        public void Dispose()
        {
            // A repeated call returns at once without touching the transport.
            if (isDisposed) return;
            lock (observerLock)
            {
                if (transport != null) DisposeTransport();
                observer = null;
            }
            isDisposed = true;
        }
    }
}
