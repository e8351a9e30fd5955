/*
 * Follows one network adapter and keeps a UDP transport open on it while the adapter is up.
 * Connect subscribes to NetworkChange address events and calls GetNetworkState. That method scans
 * the machine's interfaces and swaps stateMachine between offline, network-up and network-down
 * state objects, disposing the old transport, rejoining remembered multicast groups and raising
 * NetworkStateChanged. The provider observes the current UdpTransport and relays its sent and
 * received events to its own observers, whose list and subscriptions share eventLock. Port and
 * adapter settings can change only while IsConnected is false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Net.NetworkInformation;
using Minonia.Utilities;
using Minonia.Transport.Exceptions;


namespace Minonia.Transport.UDP
{
    [Serializable]
    public class UdpTransportProvider : LoggingRoot, IUdpClientObserver, IDisposable
    {
        #region Events

        // the event signature specifies the source
        // and an object derived from EventArgs.  
        public event EventHandler<NetworkStateChangedEventArgs> NetworkStateChanged;

        /// <summary>
        /// onNetworkStateChanged - the publisher method.  
        /// </summary>
        /// <param name="args">Event arguments that carry the new network state.</param>
        ///        
        protected virtual void OnNetworkStateChanged(NetworkStateChangedEventArgs args)
        {
            // Stored before subscribers run, so IsConnected read inside a NetworkStateChanged
            // handler already reflects the new state.
            networkState = args.NetworkState;

            // only invoke if there are subscribers registered
            if (NetworkStateChanged == null) return;

            // The delegate is copied under the lock and invoked outside it, so handlers run
            // without holding eventLock and see a stable invocation list even if observers change
            // meanwhile.
            EventHandler<NetworkStateChangedEventArgs> myEvent;
            lock (eventLock)
            {
                myEvent = NetworkStateChanged;
            }

            if (myEvent != null)
                myEvent(this, args);
        }

        // the event signature specifies the source
        // and an object derived from EventArgs.  
        public event EventHandler<UdpDataTransferEventArgs> DataSent;

        /// <summary>
        /// onDataSent - the publisher method.  
        /// </summary>
        /// <param name="args">Event arguments that describe the result of the send operation.</param>
        ///        
        protected virtual void OnDataSent(UdpDataTransferEventArgs args)
        {
            // only invoke if there are subscribers registered
            if (DataSent == null) return;

            EventHandler<UdpDataTransferEventArgs> myEvent;
            lock (eventLock)
            {
                myEvent = DataSent;
            }

            if (myEvent != null)
                myEvent(this, args);
        }

        public event EventHandler<UdpDataTransferEventArgs> DataReceived;

        /// <summary>
        /// onDataReceived - the publisher method.  
        /// this is called typically only after the TCP/IP stack already deems a message has arrived... 
        /// </summary>
        /// <param name="args">Event arguments that describe the result of the receive operation.</param>
        protected virtual void OnDataReceived(UdpDataTransferEventArgs args)
        {
            // only invoke if there are subscribers registered
            if (DataReceived == null) return;

            EventHandler<UdpDataTransferEventArgs> myEvent;
            lock (eventLock)
            {
                myEvent = DataReceived;
            }

            if (myEvent != null)
                myEvent(this, args);
        }

        /// <summary>
        /// Each observer is subscribed to all three events together; the list check makes a second
        /// registration of the same observer a no-op, so its callbacks are not added twice.
        /// </summary>
        public void RegisterObserver(IUdpTransportObserver observer)
        {
            lock (eventLock)
            {
                if (observers.Contains(observer))
                {
                    return;
                }

                observers.Add(observer);

                DataSent += observer.DataSentCallback;
                DataReceived += observer.DataReceivedCallback;
                NetworkStateChanged += observer.NetworkStateChangedCallback;
            }
        }

        /// <summary>
        /// Unsubscribes only observers present in the list, keeping the list and the three event
        /// subscriptions in step.
        /// </summary>
        public void RemoveObserver(IUdpTransportObserver observer)
        {
            lock (eventLock)
            {
                if (!observers.Contains(observer))
                {
                    return;
                }

                observers.Remove(observer);

                DataSent -= observer.DataSentCallback;
                DataReceived -= observer.DataReceivedCallback;
                NetworkStateChanged -= observer.NetworkStateChangedCallback;
            }
        }

        private void ClearObservers()
        {
            lock (eventLock)
            {
                if (observers.Count > 0)
                {
                    // Walks backwards so RemoveAt does not shift the indices still to be visited.
                    for (int i = observers.Count - 1; i >= 0; i--)
                    {
                        DataSent -= observers[i].DataSentCallback;
                        DataReceived -= observers[i].DataReceivedCallback;
                        NetworkStateChanged -= observers[i].NetworkStateChangedCallback;

                        observers.RemoveAt(i);
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Changing the adapter is refused while connected; otherwise the new adapter is pushed
        /// into the current state object and its IP address is resolved again.
        /// </summary>
        public NetworkInterface Adapter
        {
            get { return adapter; }
            set
            {
                // If not changing adapters, return.
                if (value.Equals(adapter)) return;

                // Check that state machine is not Open.
                if (IsConnected)
                {
                    throw new InvalidOperationException("Adapter cannot be changed while the transport is connected.");
                }

                adapter = value;
                // Keeps the state object in step, so a transport created by CreateUdpClient
                // afterwards uses this adapter's address.
                if (stateMachine != null) stateMachine.Adapter = value;

                if (adapter != null)
                {
                    // GetNetworkState compares a fresh lookup against this cached value to detect
                    // an address change.
                    adapterIPAddress = NetworkInformation.GetAdapterIPAddress(adapter);
                }
            }
        }

        /// <summary>
        /// Checks run in order: an unchanged value returns, a connected transport throws
        /// InvalidOperationException, then an invalid port throws ArgumentOutOfRangeException.
        /// </summary>
        public int LocalPort
        {
            get { return localPort; }
            set
            {
                // Return if value is unchanged.
                if (localPort == value) return;

                // Check that state machine is not Open.
                if (IsConnected)
                {
                    throw new InvalidOperationException("Local port cannot be changed while the transport is connected.");
                }

                // Validate the port.
                if (!PortValidationHelper.ValidateHostPort(value))
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                localPort= value;
                // The new port reaches a socket only when the state object builds its next
                // transport.
                if (stateMachine != null) stateMachine.LocalPort = value;
            }
        }

        /// <summary>
        /// Also the default destination port for the SendDataAsync overloads that take no port.
        /// </summary>
        public int RemotePort
        {
            get { return remotePort; }
            set
            {
                // Return if value is unchanged.
                if (remotePort == value) return;

                // Check that state machine is not Open.
                if (IsConnected)
                {
                    throw new InvalidOperationException("Remote port cannot be changed while the transport is connected.");
                }

                // Validate the port.
                if (!PortValidationHelper.ValidatePeerPort(value))
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                remotePort = value;
                if (stateMachine != null) stateMachine.PeerPort = value;
            }
        }

        public bool IsConnected 
        { 
            get
            {
                // True only when a state object holds an open transport and the last raised
                // network state is neither Closed nor NetworkDown; the result is also cached in
                // isConnected.
                isConnected = stateMachine != null && 
                              stateMachine.UdpTransport != null && 
                              stateMachine.UdpTransport.IsOpen && 
                              networkState != NetworkState.Closed && 
                              networkState != NetworkState.NetworkDown;

                return isConnected;
            }
        }
        #endregion
                
        #region Private Fields

        /// <summary>
        /// Registered observers, kept so their subscriptions can be removed one by one in
        /// RemoveObserver and ClearObservers.
        /// </summary>
        List<IUdpTransportObserver> observers = new List<IUdpTransportObserver>();

        NetworkInterface adapter;
        IPAddress adapterIPAddress;
        int localPort;
        int remotePort;

        /// <summary>
        /// The observer passed to Connect; Disconnect removes it, while observers registered
        /// directly stay.
        /// </summary>
        IUdpTransportObserver defaultObserver;
        /// <summary>
        /// Current state object; Disconnect and GetNetworkState replace it with a new instance on
        /// each state change.
        /// </summary>
        UdpStateMachine stateMachine;
        NetworkState networkState;

        bool isConnected = false;

        /// <summary>
        /// Groups the caller asked to join; kept across state changes and Disconnect so they are
        /// joined again when the network comes up.
        /// </summary>
        List<IPAddress> multicastAddresses;

        object eventLock = new object();

        bool isDisposed = false;
        #endregion

        #region Constructors

        public UdpTransportProvider(NetworkInterface adapter, int remotePort)
        {
            // The setters run their checks here; stateMachine is still null, so IsConnected is
            // false and no state object is touched.
            Adapter = adapter;
            RemotePort = remotePort;

            // Starts in the offline state until Connect evaluates the adapter.
            stateMachine = new UdpStateOffline(); 
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns whether the adapter was found up with an open transport; a down adapter still
        /// leaves the provider listening for address changes.
        /// </summary>
        public bool Connect()
        {
            // Check if already connected
            if (IsConnected) return true;

            AcceptNetworkEvents();
            // The first state check runs synchronously, so IsConnected below reflects its result.
            GetNetworkState();

            return IsConnected;
        }

        /// <summary>
        /// If already connected, returns true without registering the observer or replacing
        /// defaultObserver.
        /// </summary>
        public bool Connect(IUdpTransportObserver observer)
        {
            if (observer == null)
                throw new ArgumentNullException("observer");

            // Check if already connected
            if (IsConnected) return true;

            // Keep a reference to the default observer to allow
            // disconnecting it later.
            defaultObserver = observer;
            // Registered before the state check, so this observer also receives the first
            // NetworkStateChanged.
            RegisterObserver(defaultObserver);

            AcceptNetworkEvents();
            GetNetworkState();

            return IsConnected;
        }

        /// <summary>
        /// The default observer is detached even when the provider is already offline.
        /// </summary>
        public void Disconnect()
        {
            // Do nothing if already disconnected.
            if (!(stateMachine is UdpStateOffline))
            {
                // Stops address events first, so no later address change rebuilds a transport
                // after this disconnect.
                SuppressNetworkEvents();

                // Groups are joined on the socket only in the network-up state; the address list
                // is kept for the next Connect.
                if (stateMachine is UdpStateNetworkUp && multicastAddresses != null)
                {
                    foreach(IPAddress ipAddress in multicastAddresses)
                    {
                        stateMachine.UdpTransport.DropMulticastGroup(ipAddress);
                    }
                }

                if (stateMachine.UdpTransport != null)
                {
                    // Unsubscribing before disposal stops the released transport from raising
                    // events into this provider.
                    stateMachine.UdpTransport.RemoveObserver(this);
                    stateMachine.DisposeUdpTransport();
                }
               
                stateMachine = new UdpStateOffline();
            }

            // If a default observer is attached, remove it.
            if (defaultObserver != null)
            {
                RemoveObserver(defaultObserver);
                defaultObserver = null;
            }
        }

        public void JoinMulticastGroup(IPAddress multicastAddress)
        {
            if (multicastAddress == null)
                throw new ArgumentNullException("multicastAddress");

            // Created lazily; DropMulticastGroup and GetNetworkState treat null as no groups.
            if (multicastAddresses == null) multicastAddresses = new List<IPAddress>();

            // Do nothing if already joined.
            if (!multicastAddresses.Contains(multicastAddress))
            {
                // In any other state the address is only recorded; GetNetworkState joins it when
                // the network comes up.
                if (stateMachine is UdpStateNetworkUp)
                {
                    stateMachine.UdpTransport.JoinMulticastGroup(multicastAddress);
                }

                // Make sure that list contains address so rejoin can occur after state change.
                multicastAddresses.Add(multicastAddress);
            }
        }

        public void DropMulticastGroup(IPAddress multicastAddress)
        {
            if (multicastAddress == null)
                throw new ArgumentNullException("multicastAddress");

            // Do nothing if already dropped ...
            if (multicastAddresses != null && multicastAddresses.Contains(multicastAddress))
            {
                // Groups are joined on a socket only in the network-up state, so only there is
                // there a membership to drop.
                if (stateMachine is UdpStateNetworkUp)
                {
                    stateMachine.UdpTransport.DropMulticastGroup(multicastAddress);
                }

                multicastAddresses.Remove(multicastAddress);
            }
        }

        #endregion

        #region DataSentCallback

        /// <summary>
        /// Both listed results fall through to the same relay, so every send result, errors
        /// included, reaches DataSent subscribers.
        /// </summary>
        public void DataSentCallback(object sender, UdpDataTransferEventArgs e)
        {
            switch (e.Result)
            {
                case TransportResult.NoError:
                    break;

                case TransportResult.BufferMismatch:
                    break;
            }

            OnDataSent(e);
        }

        #endregion

        #region Send methods

        public void SendDataAsync(string remoteIPAddress, string data)
        {
            // ASCII encoding turns characters outside 0–127 into '?' bytes, so "hé" is sent as the
            // two bytes 0x68 0x3F.
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
            SendDataAsync(remoteIPAddress, RemotePort, buffer);
        }

        public void SendDataAsync(string remoteIPAddress, byte[] data)
        {
            SendDataAsync(remoteIPAddress, RemotePort, data);
        }

        public void SendDataAsync(string remoteIPAddress, int remotePort, byte[] data)
        {
            IPAddress ipAddress;

            // An unparsable address throws ArgumentException before any send.
            if (!IPAddress.TryParse(remoteIPAddress, out ipAddress))
                throw new ArgumentException("Peer IP address is not valid.");

            SendDataAsync(ipAddress, remotePort, data);
        }

        public void SendDataAsync(IPAddress remoteIPAddress, byte[] data)
        {
            SendDataAsync(remoteIPAddress, RemotePort, data);
        }

        /// <summary>
        /// The overloads without a port use RemotePort; all of them end in the IPEndPoint overload
        /// below.
        /// </summary>
        public void SendDataAsync(IPAddress remoteIPAddress, int remotePort, byte[] data)
        {
            IPEndPoint ep = new IPEndPoint(remoteIPAddress, remotePort);
            SendDataAsync(ep, data);
        }

        /// <summary>
        /// Sends the data.
        /// </summary> 
        /// <param name="remoteIPEndPoint">The remote end point.</param>
        /// <param name="data">The data.</param>
        public void SendDataAsync(IPEndPoint remoteIPEndPoint, byte[] data)
        {
            if (remoteIPEndPoint == null)
                throw new ArgumentNullException("remoteIPEndPoint");
            // The destination port gets the same ValidatePeerPort check as RemotePort.
            if (!PortValidationHelper.ValidatePeerPort(remoteIPEndPoint.Port))
                throw new ArgumentOutOfRangeException("peerPort");
            // An empty payload is rejected as well as null, so no zero-length datagram is queued.
            if (data == null || data.Length < 1)
                throw new ArgumentOutOfRangeException("data");
            // Checked last, so argument errors are reported even while disconnected.
            if (!IsConnected)
                throw new InvalidOperationException("Cannot send data until the transport is connected.");

            // Sending is delegated to the current state object; the base
            // UdpStateMachine.SendToAsync does nothing.
            stateMachine.SendToAsync(remoteIPEndPoint, data);
        }

        #endregion

        #region DataReceivedCallback

        /// <summary>
        /// Relays transport receive results, errors included; UdpTransport.OnDataReceived catches
        /// and logs any exception thrown by a subscriber reached from here.
        /// </summary>
        public void DataReceivedCallback(object sender, UdpDataTransferEventArgs e)
        {
            OnDataReceived(e);
        }

        #endregion

        #region NetworkChange Events
        private void AcceptNetworkEvents()
        {
            // Removed first, so a second Connect does not subscribe twice.
            NetworkChange.NetworkAddressChanged -= NetworkAddressChanged;
            NetworkChange.NetworkAddressChanged += NetworkAddressChanged;
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so Disconnect can call this in
        /// any state.
        /// </summary>
        private void SuppressNetworkEvents()
        {
            NetworkChange.NetworkAddressChanged -= NetworkAddressChanged;
        }

        private void NetworkAddressChanged(object sender, EventArgs e)
        {
            // Re-evaluates the whole state on every address change, whatever adapter it concerns.
            GetNetworkState();
        }

        private void GetNetworkState()
        {
            NetworkInterface[] networkCards = NetworkInterface.GetAllNetworkInterfaces();
            // Stays Closed unless the configured adapter, matched by Id, is found with
            // OperationalStatus.Up.
            NetworkState state = NetworkState.Closed;
            IPAddress address = null;

            foreach (NetworkInterface adapter in networkCards)
            {
                if (adapter.Id == Adapter.Id && adapter.OperationalStatus == OperationalStatus.Up)
                {
                    state = NetworkState.NetworkUP;

                    try
                    {
                        // If this lookup throws, the scan continues with the next interface,
                        // though state has already become NetworkUP.
                        address = NetworkInformation.GetAdapterIPAddress(adapter);

                        // A changed address means the current transport was set up for the old
                        // one; when a transport exists it is released and the state reset to
                        // offline, so the up branch below builds a fresh transport.
                        if (address != null && !address.Equals(adapterIPAddress))
                        {
                            if (stateMachine.UdpTransport != null)
                            {
                                stateMachine.UdpTransport.RemoveObserver(this);
                                stateMachine.DisposeUdpTransport();
                                stateMachine = new UdpStateOffline();
                            }

                            // Setting Adapter refreshes adapterIPAddress; it passes the
                            // IsConnected check because no open transport remains at this point.
                            Adapter = adapter;
                        }
                    }
                    catch (Exception) { continue; }

                    break;
                }
            }

            if (state == NetworkState.NetworkUP)
            {
                // Already up means no new transport and no event, so repeated address changes with
                // the same address are silent.
                if (!(stateMachine is UdpStateNetworkUp))
                {
                    stateMachine = new UdpStateNetworkUp(Adapter, LocalPort, RemotePort);
                    // The new state object's transport is used directly here; the provider
                    // observes it to relay its events.
                    stateMachine.UdpTransport.RegisterObserver(this);
                     
                    if (multicastAddresses != null)
                    {
                        foreach (IPAddress ipAddress in multicastAddresses)
                        {
                            // Rejoins every remembered group on the new socket.
                            stateMachine.UdpTransport.JoinMulticastGroup(ipAddress);
                        }
                    }
                    OnNetworkStateChanged(new NetworkStateChangedEventArgs(NetworkState.NetworkUP));
                }
            }
            else
            {
                // Any state that is not up, including offline, moves to network-down once,
                // releasing its transport.
                if (!(stateMachine is UdpStateNetworkDown))
                {
                    if (stateMachine.UdpTransport != null)
                    {
                        stateMachine.UdpTransport.RemoveObserver(this);
                        stateMachine.DisposeUdpTransport();
                    }
                    stateMachine = new UdpStateNetworkDown(Adapter, LocalPort, RemotePort);
                    // Subscribers learn of the loss here; the stored networkState becomes
                    // NetworkDown, so IsConnected turns false.
                    OnNetworkStateChanged(new NetworkStateChangedEventArgs(NetworkState.NetworkDown));
                }

            }
        }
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
                    // Disconnect releases the transport and the network subscription before the
                    // observers are cleared.
                    Disconnect();
                    ClearObservers();
                }
            }

            // Set outside the check, so a second Dispose does nothing.
            isDisposed = true;
        }

        #endregion
    }
}
