using Minonia.Transport.Exceptions;
using Minonia.Utilities;

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace Minonia.Transport.UDP
{
    /// <summary>
    /// Wraps one IPv4 UDP socket. While open it keeps one receive posted, counts bytes in and out,
    /// and raises DataSent and DataReceived on whichever thread completes the operation.
    /// </summary>
    public class UdpTransport : LoggingRoot, IDisposable
    {
        #region Constants
        /// <summary>
        /// Size of every receive buffer, and so the largest datagram that DataReceived can deliver
        /// whole.
        /// </summary>
        private const int MAX_MSG_LENGTH = 1472;
        /// <summary>
        /// Values stored in isOpen; IsOpen treats anything above zero as open.
        /// </summary>
        private const int SOCKET_CLOSED = 0;
        private const int SOCKET_OPEN = 1;
        #endregion

        #region Events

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

            // The delegate is copied under the lock and invoked outside it. A handler that blocks
            // therefore never holds up RegisterObserver or RemoveObserver on other threads.
            EventHandler<UdpDataTransferEventArgs> myEvent;
            lock (eventLock)
            {
                myEvent = DataSent;
            }

            // The first null test reads the field without the lock, so the last handler may have
            // been removed since then.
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

            // A subscriber that throws is logged, so the receive loop goes on.
            try
            {
                if (myEvent != null)
                    myEvent(this, args);
            }
            catch (Exception ex)
            {
                LogException(ex.ToString());
            }
        }

        /// <summary>
        /// There is no duplicate check. Registering the same observer twice makes each event reach
        /// it twice, and each RemoveObserver call takes away only one pair.
        /// </summary>
        public void RegisterObserver(IUdpClientObserver observer)
        {
            lock (eventLock)
            {
                DataSent += observer.DataSentCallback;
                DataReceived += observer.DataReceivedCallback;
            }
        }

        public void RemoveObserver(IUdpClientObserver observer)
        {
            lock (eventLock)
            {
                DataSent -= observer.DataSentCallback;
                DataReceived -= observer.DataReceivedCallback;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Socket being used to send and receive data for this instance.
        /// </summary>
        public Socket ClientSocket { get { return transport; } }

        /// <summary>
        /// Gets or sets the peer port for this transport instance, which is the port number
        /// that will be used when sending data. (The local port is assigned by the operating system.)
        /// </summary>
        public int PeerPort
        {
            get { return peerPort; }
            // An unchanged value returns before any check, so it is accepted even while open. A
            // different value is validated first, then rejected if the socket is open.
            set
            {
                // If the port is not being changed, return.
                if (peerPort == value) return;

                // Validate the port.
                if (!PortValidationHelper.ValidatePeerPort(value))
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                // Check if the socket is open.
                if (IsOpen)
                {
                    throw new InvalidOperationException("Peer port cannot be changed once the socket is open.");
                }

                peerPort = value;
            }
        }

        /// <summary>
        /// Gets a Boolean value that indicates whether the UDP socket is open, which
        /// means that it is ready to send and receive data.
        /// </summary>
        public bool IsOpen
        {
            // Read without a lock; the setter's Interlocked writes make the flag visible to
            // completion threads.
            get { return isOpen > 0; }
            private set 
            {
                if (value)
                {
                    // The atomic write keeps the receive loop, which tests IsOpen on I/O threads,
                    // in step with CloseSocket.
                    Interlocked.Exchange(ref isOpen, SOCKET_OPEN);
                }
                else
                {
                    Interlocked.Exchange(ref isOpen, SOCKET_CLOSED);
                }
            }
        }

        /// <summary>
        /// Both counters are updated with Interlocked.Add and wrap to negative once they pass
        /// int.MaxValue (2,147,483,647 bytes).
        /// </summary>
        public int TotalBytesIn { get { return totalBytesIn; } }
        public int TotalBytesOut { get { return totalBytesOut; } }

        #endregion

        #region Private Fields

        /// <summary>
        /// Guards the DataSent and DataReceived delegate fields while they are copied or changed.
        /// </summary>
        private object eventLock = new object();

        int peerPort;

        /// <summary>
        /// Before OpenSocket this holds the requested end point. Afterwards it holds the bound one:
        /// address Any, plus the actual port, which the OS picks when the requested port is 0.
        /// </summary>
        IPEndPoint localEP;

        /// <summary>
        /// The adapter address given to the constructor: multicast groups are joined, and
        /// multicast sent, on it (the socket itself is bound to any address).
        /// </summary>
        IPAddress adapterAddress = IPAddress.Any;

        Socket transport;

        int isOpen;
        int totalBytesIn;
        int totalBytesOut;

        bool isDisposed = false;

        #endregion

        #region Private Classes
        /// <summary>
        /// Carries the socket, end point and buffer of one operation through UserToken. The receive
        /// loop reposts on the socket stored here rather than on the current transport field.
        /// </summary>
        class StateObject
        {
            internal Socket socket;
            internal IPEndPoint remoteEP;
            internal byte[] buffer;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the UdpTransport class, bound to any local address
        /// and a port assigned by the operating system.
        /// </summary>
        public UdpTransport()
        {
            // Leaves the peer port at 0, so OpenSocket throws until PeerPort is set.
            localEP = new IPEndPoint(IPAddress.Any, 0);
        }

        /// <summary>
        /// Initializes a new instance of the UdpTransport class, using specified port numbers.
        /// </summary>
        /// <param name="peerPort">The port number where outgoing data will be sent.</param>
        public UdpTransport(int peerPort)
        {
            // Going through the PeerPort setter applies its validation. IsOpen is still false, so
            // only an invalid port can throw here.
            Initialize(new IPEndPoint(IPAddress.Any, 0), peerPort);
        }

        /// <summary>
        /// Initializes a new instance of the UdpTransport class, using specified IP addresses
        /// and port numbers.
        /// </summary>
        /// <param name="adapterIPAddress">The IP address for a network adapter.</param>
        /// <param name="peerPort">The port number where outgoing data will be sent.</param>
        public UdpTransport(IPAddress adapterIPAddress, int peerPort)
            : this(adapterIPAddress, 0, peerPort)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="C:UdpTransport"/> class.
        /// </summary>
        /// <param name="adapterIPAddress">The adapter ip address.</param>
        /// <param name="hostPort">The host port.</param>
        /// <param name="peerPort">The peer port.</param>
        public UdpTransport(IPAddress adapterIPAddress, int hostPort, int peerPort)
        {
            Initialize(new IPEndPoint(adapterIPAddress, hostPort), peerPort);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="C:UdpTransport"/> class.
        /// </summary>
        /// <param name="adapterIPAddress">The adapter ip address.</param>
        /// <param name="hostPort">The host port.</param>
        /// <param name="peerPort">The peer port.</param>
        public UdpTransport(string adapterIPAddress, int hostPort, int peerPort)
        {
            IPAddress ipAddress;
            // TryParse returns false for null as well as for malformed text, so both give
            // ArgumentException.
            if (!IPAddress.TryParse(adapterIPAddress, out ipAddress))
                throw new ArgumentException("adapterIPAdderss is not valid");
            Initialize(new IPEndPoint(ipAddress, hostPort), peerPort);
        }

        /// <summary>
        /// Initializes a new instance of the UdpTransport class, using the specified local
        /// end point and peer port.
        /// </summary>
        /// <param name="localEndPoint">The end point where data will be sent from.</param>
        /// <param name="peerPort">The port number where outgoing data will be sent.</param>
        public UdpTransport(IPEndPoint localEndPoint, int peerPort)
        {
            Initialize(localEndPoint, peerPort);
        }

        /// <summary>
        /// Initializes instance fields and properties.
        /// </summary>
        /// <param name="localEndPoint">The end point where data will be sent from.</param>
        /// <param name="peerPort">The port number where outgoing data will be sent.</param>
        private void Initialize(IPEndPoint localEndPoint, int peerPort)
        {
            localEP = localEndPoint;
            adapterAddress = localEndPoint.Address;
            PeerPort = peerPort;
        }

        #endregion

        #region IO_Completed

        /// <summary>
        /// Delegates to the proper method depending on what kind
        /// of IO operation was last performed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Only SendTo and ReceiveFrom are started on this instance; any other operation is
            // ignored.
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.SendTo:
                    SendToAsyncCallback(e);
                    break;

                case SocketAsyncOperation.ReceiveFrom:
                    ReceiveFromAsyncCallback(e);
                    break;
            }
        }

        #endregion

        #region Socket management methods

        /// <summary>
        /// Creates a new UDP socket. Binds it to any local address on the host port.
        /// </summary>
        public void OpenSocket()
        {
            // If the socket is already open, return.
            if (IsOpen) return;

            // If the peer port is not set, throw an exception.
            if (PeerPort <= 0)
                throw new ArgumentOutOfRangeException("Peer port has not been assigned.");

            // Order matters here. ReuseAddress has to be set before Bind to take effect. IsOpen
            // must be true before ReceiveFromAsync, which posts nothing while closed. localEP is
            // replaced only after Bind, so an error still reports the requested end point.
            try
            {
                transport = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                transport.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                // The UDP socket has no connection state, so bind it to the local port, then
                // immediately begin waiting for any incoming data.
                transport.Bind(new IPEndPoint(IPAddress.Any, localEP.Port));
                if (!adapterAddress.Equals(IPAddress.Any))
                    transport.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, adapterAddress.GetAddressBytes());

                IsOpen = true;

                // Get the local end point after the socket has been bound.
                localEP = (IPEndPoint)transport.LocalEndPoint;

                LogVerbose(string.Format("UdpTransport is bound to local end point {0}", localEP));

                // Begin waiting asynchronously for incoming data from any remote host, using the peer port.
                ReceiveFromAsync(new IPEndPoint(localEP.Address, PeerPort));
            }
            catch (ArgumentNullException e)
            {
                throw new ArgumentNullException("LocalEndPoint has not been assigned.", e);
            }
            catch (SocketException e)
            {
                // The "address in use" bind failure becomes PortInUseException carrying the
                // requested end point. All other socket errors propagate unchanged.
                if (e.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    throw new PortInUseException(localEP, "LocalEndPoint is already in use.", e);
                }

                // If not port related, rethrow the exception.
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Closes the existing UDP socket, if any, and releases all associated resources.
        /// </summary>
        public void CloseSocket()
        {
            // Call IsOpen's set method, which evaluates value as a boolean.
            IsOpen = false;

            // The flag is cleared before closing. Closing completes the pending receive with an
            // aborted error, and the callback then sees IsOpen false and does not repost.
            try
            {
                if (transport != null) transport.Close();
            }
            catch { }   // Stifle the error. Socket might already be closed.
            finally
            {
                // Clearing the field lets CheckSocketStateAndOpen create a fresh socket on the
                // next send.
                transport = null;
            }
        }

        #endregion

        #region Transport Methods

        /// <summary>
        /// Checks the state of the socket (Open or Closed) and opens it if needed for a new transaction.
        /// </summary>
        private void CheckSocketStateAndOpen()
        {
            // A send opens the socket on demand, so it can throw the same exceptions as
            // OpenSocket.
            if (transport == null || !IsOpen)
                OpenSocket();
        }

        /// <summary>
        /// Begins an asynchronous operation to send data to a remote host.
        /// </summary>
        /// <param name="remoteEndPoint">An IPEndPoint that represents a remote device.</param>
        /// <param name="buffer">The data to send.</param>
        public void SendToAsync(IPEndPoint remoteEndPoint, byte[] buffer)
        {
            if (remoteEndPoint == null)
                throw new ArgumentNullException("remoteIPEndPoint");
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            // Ensure that the socket is open before proceeding.
            CheckSocketStateAndOpen();

            // Not disposed here while the send may be pending: SendToAsyncCallback disposes it.
            SocketAsyncEventArgs e = new SocketAsyncEventArgs();
            {
                StateObject state = new StateObject();
                state.socket = transport;
                state.remoteEP = remoteEndPoint;
                state.buffer = buffer;

                // Pass the socket and the IP endpoint to the callback
                // through the user token.
                e.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
                e.UserToken = state;
                e.RemoteEndPoint = remoteEndPoint;
                e.SetBuffer(buffer, 0, buffer.Length);

                try
                {
                    // When SendToAsync returns false the operation has already finished and
                    // Completed will not be raised, so the callback is invoked directly.
                    bool pending = transport.SendToAsync(e);
                    if (!pending)
                        SendToAsyncCallback(e);
                }
                catch (Exception ex)
                {
                    // Failures to start the send are only logged; no DataSent event is raised for
                    // them.
                    LogException(ex.ToString());
                    e.Dispose();
                }
            }
        }

        /// <summary>
        /// Completes an asynchronous operation to send data to a remote host.
        /// </summary>
        /// <param name="e">The SocketAsyncEventArgs that represent the asynchronous operation.</param>
        private void SendToAsyncCallback(SocketAsyncEventArgs e)
        {
            StateObject state = (StateObject)e.UserToken;

            // Bytes are counted even on a short send. For example, 60 of 100 bytes adds 60 to
            // TotalBytesOut and reports BufferMismatch.
            if (e.SocketError == SocketError.Success)
            {
                Interlocked.Add(ref totalBytesOut, e.BytesTransferred);

                if (e.BytesTransferred == state.buffer.Length)
                    OnDataSent(new UdpDataTransferEventArgs(TransportResult.NoError, e.SocketError, state.remoteEP, e.Buffer, e.BytesTransferred));
                else
                {
                    LogWarning(string.Format("{0} socket send error {1}, {2}", nameof(UdpTransport), e.SocketError, state.remoteEP));
                    OnDataSent(new UdpDataTransferEventArgs(TransportResult.BufferMismatch, e.SocketError, state.remoteEP, e.Buffer, e.BytesTransferred));
                }
            }
            else
            {
                LogWarning(string.Format("{0} socket send error {1}, {2}", nameof(UdpTransport), e.SocketError, (IPEndPoint)e.RemoteEndPoint));
                // On error the event carries no data, and the end point is taken from the
                // operation rather than the state object.
                OnDataSent(new UdpDataTransferEventArgs(TransportResult.SocketSendError, e.SocketError, (IPEndPoint)e.RemoteEndPoint, null, e.BytesTransferred));
            }
            e.Dispose();
        }

        /// <summary>
        /// Begins an asynchronous operation to receive data from a remote host.
        /// </summary>
        /// <param name="remoteEndPoint"></param>
        private void ReceiveFromAsync(IPEndPoint remoteEndPoint)
        {
            // Receives are posted only while open; OpenSocket sets IsOpen first for this reason.
            if (!IsOpen) return;

            SocketAsyncEventArgs e = new SocketAsyncEventArgs();

            StateObject state = new StateObject();
            state.socket = transport;
            state.remoteEP = remoteEndPoint;
            // A fresh buffer per receive loop. The same buffer is then reused for every datagram
            // on this SocketAsyncEventArgs.
            state.buffer = new byte[MAX_MSG_LENGTH];

            e.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
            // ReceiveFromAsync requires RemoteEndPoint to be set, and on completion it is
            // overwritten with the sender's address.
            e.RemoteEndPoint = remoteEndPoint;

            // Pass the socket and the IP endpoint to the callback through the user token.
            e.UserToken = state;
            e.SetBuffer(state.buffer, 0, MAX_MSG_LENGTH);

            try
            {
                bool pending = transport.ReceiveFromAsync(e);
                if (!pending)
                    ReceiveFromAsyncCallback(e);
            }
            catch (Exception ex)
            {
                LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Completes an asynchronous operation to receive data from a remote host.
        /// </summary>
        /// <param name="e">The SocketAsyncEventArgs that represent the asynchronous operation.</param>
        private void ReceiveFromAsyncCallback(SocketAsyncEventArgs e)
        {
            try
            {
                StateObject state = (StateObject)e.UserToken;
                // This is the actual sender, not the end point passed to ReceiveFromAsync.
                IPEndPoint remoteEP = (IPEndPoint)e.RemoteEndPoint;

                if (e.SocketError == SocketError.Success)
                {
                    // A zero-length datagram succeeds with 0 bytes and is reported as
                    // NoDataReceived rather than as an error.
                    if (e.BytesTransferred > 0)
                    {
                        Interlocked.Add(ref totalBytesIn, e.BytesTransferred);

                        // Trim the buffer so all bytes sent and no other artifacts exist (e.g., if sent "1.2.3" should *not* recv "1.2.3xyz" with extra garbage xyz).
                        byte[] trimmedBuffer = new byte[e.BytesTransferred];    // Trim the data from the back of the buffer ...
                        // The repost below reuses e.Buffer, so handlers get their own copy sized
                        // to the datagram. For example, a 5-byte datagram yields a 5-byte array,
                        // not 1472 bytes.
                        Array.Copy(e.Buffer, trimmedBuffer, e.BytesTransferred);
                        OnDataReceived(new UdpDataTransferEventArgs(TransportResult.NoError, e.SocketError, remoteEP, trimmedBuffer, e.BytesTransferred));
                    }
                    else
                    {
                        LogWarning(string.Format("{0} socket receive error {1}, {2}", nameof(UdpTransport), e.SocketError, remoteEP));
                        OnDataReceived(new UdpDataTransferEventArgs(TransportResult.NoDataReceived, e.SocketError, remoteEP, null, e.BytesTransferred));
                    }
                }
                else
                {
                    LogWarning(string.Format("{0} socket receive error {1}, {2}", nameof(UdpTransport), e.SocketError, remoteEP));
                    OnDataReceived(new UdpDataTransferEventArgs(TransportResult.SocketReceiveError, e.SocketError, remoteEP, null, e.BytesTransferred));
                }

                // Immediately wait for more data if the transport is open.
                if (IsOpen)
                {
                    // The same SocketAsyncEventArgs and buffer are reposted, after errors too. A
                    // synchronous completion is handed to the thread pool, not recursed into.
                    bool pending = state.socket.ReceiveFromAsync(e);
                    if (!pending)
                        System.Threading.Tasks.Task.Run(() => ReceiveFromAsyncCallback(e));
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString());
            }
        }

        public void JoinMulticastGroup(IPAddress multicastAddress)
        {
            if (multicastAddress == null)
                throw new ArgumentNullException("multicastAddress");

            // Requires an open socket. The group is joined on the adapter's address.
            MulticastOption mcastOption = new MulticastOption(multicastAddress, adapterAddress);
            transport.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, mcastOption);
        }

        public void DropMulticastGroup(IPAddress multicastAddress)
        {
            if (multicastAddress == null)
                throw new ArgumentNullException("multicastAddress");

            // Leaves the membership on the adapter it was joined on.
            MulticastOption mcastOption = new MulticastOption(multicastAddress, adapterAddress);
            transport.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, mcastOption);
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
            // Only the first call closes the socket; later calls just set the flag again.
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (transport != null)
                    {
                        CloseSocket();
                    }
                }
            }
            isDisposed = true;
        }

        #endregion
    }
}
