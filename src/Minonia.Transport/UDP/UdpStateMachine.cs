/*
 * Holds the adapter, the ports and an optional UdpTransport for one connection state.
 * CreateUdpClient builds and opens a transport from AdapterIPAddress, LocalPort and PeerPort only
 * when none exists. DisposeUdpTransport releases the transport and clears it, and Dispose runs
 * that release once.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Minonia.Transport.UDP
{
    internal abstract class UdpStateMachine : IDisposable
    {
        #region Private Fields
        NetworkInterface adapter;
        /// <summary>
        /// Cached address of the adapter, refreshed only when a non-null adapter is assigned; a
        /// null adapter leaves the previous address in place.
        /// </summary>
        IPAddress adapterIPAddress;

        int peerPort;
        int localPort;

        UdpTransport udpTransport;

        bool isDisposed = false;
        #endregion

        #region Internal Properties

        internal NetworkInterface Adapter
        {
            get { return adapter; }
            set 
            {
                // If not changing adapters, return.
                if (Equals(value, adapter)) return;

                adapter = value;
                if (adapter != null)
                {
                    adapterIPAddress = NetworkInformation.GetAdapterIPAddress(adapter);
                }
            }
        }

        internal IPAddress AdapterIPAddress { get { return adapterIPAddress; } }

        internal int PeerPort 
        { 
            get { return peerPort; }
            set { peerPort = value; }
        }

        internal int LocalPort
        {
            get { return localPort; }
            set { localPort = value; }
        }

        internal UdpTransport UdpTransport
        {
            get { return udpTransport; }
            private set { udpTransport = value; }
        }

        #endregion

        #region Constructors
        protected UdpStateMachine()
        { }

        protected UdpStateMachine(NetworkInterface adapter, int localPort, int peerPort)
        {
            // Adapter is set first so AdapterIPAddress is resolved before any transport is
            // created.
            Adapter = adapter;
            LocalPort = localPort;
            PeerPort = peerPort;
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// The ports and the address are read at creation, so changing LocalPort or PeerPort
        /// afterwards does not affect an existing transport.
        /// </summary>
        internal void CreateUdpClient()
        {
            if (UdpTransport == null)
            {
                UdpTransport = new UdpTransport(AdapterIPAddress, LocalPort, PeerPort);
                UdpTransport.OpenSocket();
            }
        }

        internal void DisposeUdpTransport()
        {
            if (UdpTransport != null)
            {
                UdpTransport.Dispose();
                // Clearing the reference lets a later CreateUdpClient build a fresh transport.
                UdpTransport = null;
            }
        }

        /// <summary>
        /// In this base class sending does nothing.
        /// </summary>
        internal virtual void SendToAsync(IPEndPoint remoteEP, byte[] data) { }
        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    DisposeUdpTransport();
                }
            }
            // Set outside the check, so repeated Dispose calls release nothing further.
            isDisposed = true;
        }

        #endregion
    }
}
