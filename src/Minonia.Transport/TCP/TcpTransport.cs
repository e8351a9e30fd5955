/*
 * Maintains one outgoing TCP client connection and reports it through ConnectionStateChanged,
 * DataReceived and DataSent. Connect binds a new IPv4 socket to the stored local end point and
 * connects asynchronously, while an optional one-shot timer races the connect. Two flags checked
 * under eventLock decide whether ConnectCallback or HandleConnectTimeout handles the attempt. A
 * successful connect starts a receive loop that raises DataReceived per chunk, until an error or a
 * close by the peer calls ForceShutdown. Sends draw args from a pool and SendCallback returns
 * them; Disconnect and ForceShutdown share the teardown.
 */
namespace Minonia.Transport.TCP
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Timers;
    using Minonia.Utilities;

    public class TcpTransport : LoggingRoot, IDisposable
    {
        #region constants
        /// <summary>
        /// Each receive loop uses one buffer of 65536 bytes, allocated per connection in
        /// ReceiveAsync.
        /// </summary>
        private const int RX_BUFFER_SIZE = 65536;
        /// <summary>
        /// Number of send args made up front. SendAsync creates more when the pool runs dry and
        /// SendCallback pushes every one back, so the pool can grow past 10.
        /// </summary>
        private const int TX_EVENTARGS_POOL_SIZE = 10;
        #endregion

        #region nested types
        /// <summary>
        /// Ties a receive to the socket it was posted on, so ReceiveCallback can tell whether
        /// transport has since been replaced or cleared.
        /// </summary>
        private class StateObject
        {
            internal Socket socket;
            internal byte[] buffer;
        }
        #endregion

        #region events
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        /// <summary>
        /// Reads the delegate under eventLock and invokes it outside the lock; the other two
        /// raisers do the same.
        /// </summary>
        protected virtual void OnConnectionStateChanged(ConnectionStateChangedEventArgs args)
        {
            if (this.ConnectionStateChanged is null) return;

            EventHandler<ConnectionStateChangedEventArgs> handler;
            lock (this.eventLock)
            {
                handler = this.ConnectionStateChanged;
            }
            handler?.Invoke(this, args);
        }

        public event EventHandler<TcpDataTransferEventArgs> DataSent;
        protected virtual void OnDataSent(TcpDataTransferEventArgs args)
        {
            if (this.DataSent is null) return;

            EventHandler<TcpDataTransferEventArgs> handler;
            lock (this.eventLock)
            {
                handler = this.DataSent;
            }
            handler?.Invoke(this, args);
        }

        public event EventHandler<TcpDataTransferEventArgs> DataReceived;
        protected virtual void OnDataReceived(TcpDataTransferEventArgs args)
        {
            if (this.DataReceived is null) return;

            EventHandler<TcpDataTransferEventArgs> handler;
            lock (this.eventLock)
            {
                handler = this.DataReceived;
            }
            handler?.Invoke(this, args);
        }
        #endregion

        #region methods
        #region observers
        /// <summary>
        /// Unlike TcpServer there is no observer list. Registering the same observer twice attaches
        /// its callbacks twice, and each RemoveObserver detaches one copy.
        /// </summary>
        public void RegisterObserver(ITcpClientObserver observer)
        {
            lock (this.eventLock)
            {
                this.ConnectionStateChanged += observer.ConnectionStateChangedCallback;
                this.DataSent += observer.DataSentCallback;
                this.DataReceived += observer.DataReceivedCallback;
            }
        }

        public void RemoveObserver(ITcpClientObserver observer)
        {
            lock (this.eventLock)
            {
                this.ConnectionStateChanged -= observer.ConnectionStateChangedCallback;
                this.DataSent -= observer.DataSentCallback;
                this.DataReceived -= observer.DataReceivedCallback;
            }
        }
        #endregion
        #endregion

        #region properties
        /// <summary>
        /// Gets the undelying TCP client socket
        /// </summary>
        public Socket ClientSocket
        {
            get
            {
                return this.transport;
            }
        }

        /// <summary>
        /// Gets or sets the connection timeout value in milliseconds.
        /// </summary>
        /// <remarks>
        /// Pass in a value of 0 to disable the connection timeout and the connection attempt will potentially
        /// block on the underlying operating system for potentially several minutes.
        /// </remarks>
        public int ConnectTimeout
        {
            get
            {
                return this.connectTimeout;
            }
            set
            {
                // Negative values are clamped; for example, -5 becomes 0, which disables the
                // timeout.
                value = value < 0 ? 0 : value;
                this.connectTimeout = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the underlying TCP socket
        /// has the Connected property set to true.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Reflects Socket.Connected as of the socket's last operation. It is false once
                // Disconnect sets transport to null.
                return this.transport != null && this.transport.Connected;
            }
        }

        /// <summary>
        /// Gets the total number of incoming bytes
        /// </summary>
        public int TotalBytesIn
        {
            get
            {
                return this.totalBytesIn;
            }
        }

        /// <summary>
        /// Gets the total number of outgoing bytes
        /// </summary>
        public int TotalBytesOut
        {
            get
            {
                return this.totalBytesOut;
            }
        }
        #endregion

        #region fields
        private object eventLock = new object();
        private IPEndPoint localEndPoint;
        private IPEndPoint remoteEndPoint;
        private Socket transport;
        private SocketAsyncEventArgsPool txEventArgsPool = new SocketAsyncEventArgsPool();
        /// <summary>
        /// True only while ForceShutdown runs, so the Disconnect called from there skips its own
        /// Disconnected event.
        /// </summary>
        private bool forceShutdown;
        /// <summary>
        /// Both flags are read and written under eventLock. Whichever of ConnectCallback and
        /// HandleConnectTimeout runs first sets its flag, and the other then backs off.
        /// </summary>
        private bool isConnectTimeoutCalled;
        private bool isConnectCallbackCalled;
        /// <summary>
        /// Byte counters updated with Interlocked.Add. Unlike in TcpServer, nothing here resets
        /// them.
        /// </summary>
        private int totalBytesIn;
        private int totalBytesOut;
        /// <summary>
        /// Milliseconds. At 0, Connect starts no timer.
        /// </summary>
        private int connectTimeout;
        private System.Timers.Timer tmrConnectTimeout;
        #endregion

        #region constructors
        public TcpTransport()
        {
            // Port 0 lets the OS pick an ephemeral local port on each connect.
            this.Initialize(new IPEndPoint(IPAddress.Any, 0));
        }

        public TcpTransport(IPAddress adapterIPAddress)
        {
            this.Initialize(new IPEndPoint(adapterIPAddress, 0));
        }

        public TcpTransport(IPEndPoint localEndPoint)
        {
            this.Initialize(localEndPoint);
        }
        #endregion

        #region private members
        /// <summary>
        /// AutoReset is false, so each Start in Connect fires HandleConnectTimeout at most once.
        /// </summary>
        private void Initialize(IPEndPoint localEndPoint)
        {
            this.localEndPoint = localEndPoint;
            this.tmrConnectTimeout = new System.Timers.Timer();
            this.tmrConnectTimeout.AutoReset = false;
            this.tmrConnectTimeout.Elapsed += this.HandleConnectTimeout;
            for (int i = 0; i < TcpTransport.TX_EVENTARGS_POOL_SIZE; i++)
            {
                txEventArgsPool.Push(this.CreateNewSocketAsyncEventArgsPoolItem());
            }
        }

        private SocketAsyncEventArgs CreateNewSocketAsyncEventArgsPoolItem()
        {
            SocketAsyncEventArgs txEventArgs = new SocketAsyncEventArgs();
            txEventArgs.Completed += this.IO_Completed;
            return txEventArgs;
        }

        private void IO_Completed(
            object sender,
            SocketAsyncEventArgs e)
        {
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Connect:
                    ConnectCallback(e);
                    break;
                case SocketAsyncOperation.Receive:
                    ReceiveCallback(e);
                    break;
                case SocketAsyncOperation.Send:
                    SendCallback(e);
                    break;
                default:
                    // ignore all other completion cases
                    break;
            }
        }
        #endregion

        #region public methods
        public void Connect(IPEndPoint remoteEndPoint)
        {
            // The argument checks come before the connected check, so a bad end point throws even
            // when already connected. A valid call while connected is ignored.
            if (remoteEndPoint is null) throw new ArgumentNullException("remoteEndPoint cannot be null.");
            if (!PortValidationHelper.ValidatePeerPort(remoteEndPoint.Port)) throw new ArgumentOutOfRangeException("port must be in the range 1 to 65535.");
            if (this.IsConnected) return;

            try
            {
                // The timer starts before the socket is created, so time spent in Bind counts
                // toward the timeout.
                if (this.ConnectTimeout > 0)
                {
                    this.tmrConnectTimeout.Interval = this.ConnectTimeout;
                    this.tmrConnectTimeout.Start();
                    lock (this.eventLock)
                    {
                        isConnectTimeoutCalled = false;
                        isConnectCallbackCalled = false;
                    }
                }
                this.remoteEndPoint = remoteEndPoint;
                // Always an IPv4 socket. localEndPoint keeps the requested address, so with port 0
                // every Connect binds to a new ephemeral port, not to one still in TIME_WAIT.
                this.transport = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this.transport.NoDelay = true;
                this.transport.Bind(localEndPoint);

                this.LogVerbose($"TcpTransport is bound to local end point {this.transport.LocalEndPoint}");

                // The connect args are made per call and are not pooled.
                SocketAsyncEventArgs args = new SocketAsyncEventArgs();
                args.Completed += this.IO_Completed;
                args.RemoteEndPoint = remoteEndPoint;
                bool pending = this.transport.ConnectAsync(args);
                if (!pending)
                    ConnectCallback(args);
            }
            catch (SocketException ex)
            {
                // Any failure before the connect is posted, such as Bind on an address already in
                // use, stops the timer and reports HostNotReachable through ForceShutdown.
                LogException($"Connect failed with socket exception: {ex}");
                this.tmrConnectTimeout.Stop();
                this.ForceShutdown(ConnectionState.HostNotReachable);
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
                this.tmrConnectTimeout.Stop();
                this.ForceShutdown(ConnectionState.HostNotReachable);
            }
        }

        /// <summary>
        /// ConnectSocket is set only when the connect succeeded, so null here means it failed. If
        /// the timeout already claimed the attempt, a socket that connected late is torn down
        /// through ForceShutdown and the callback ends.
        /// </summary>
        private void ConnectCallback(SocketAsyncEventArgs e)
        {
            lock (this.eventLock)
            {
                if (this.isConnectTimeoutCalled)
                {
                    if (e.ConnectSocket != null)
                        this.ForceShutdown(ConnectionState.HostNotReachable);
                    return;
                }
                this.isConnectCallbackCalled = true;
                this.tmrConnectTimeout.Stop();
            }

            // The receive loop starts before Connected is raised. If starting it throws, the
            // attempt ends as HostNotReachable instead.
            bool success = false;
            try
            {
                if (e.ConnectSocket != null)
                {
                    this.ReceiveAsync();
                    success = true;
                }
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
            }
            finally
            {
                if (success)
                    this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs(true, ConnectionState.Connected, ""));
                else
                    this.ForceShutdown(ConnectionState.HostNotReachable);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires. It gives up if ConnectCallback
        /// already ran; otherwise it marks the attempt timed out and calls ForceShutdown, which
        /// closes the still unconnected socket and reports HostNotReachable.
        /// </summary>
        private void HandleConnectTimeout(object sender, ElapsedEventArgs e)
        {
            lock (this.eventLock)
            {
                if (this.isConnectCallbackCalled) return;
                this.isConnectTimeoutCalled = true;
            }
            this.ForceShutdown(ConnectionState.HostNotReachable);
        }

        /// <summary>
        /// Does nothing unless the socket reports connected. Exceptions from Shutdown or Close are
        /// logged.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (this.IsConnected)
                {
                    // Taken out before the shutdown ends the pending receive, so that receive
                    // does not report this deliberate disconnect as HostShutdown.
                    Socket socket = this.transport;
                    this.transport = null;
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();

                    if (!this.forceShutdown)
                        this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs(false, ConnectionState.Disconnected, ""));
                }
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Always raises the reason, even when nothing was connected, such as after a failed or
        /// timed-out connect, whose socket is closed here.
        /// </summary>
        private void ForceShutdown(ConnectionState reason)
        {
            // Example of a peer close: ReceiveCallback calls ForceShutdown(HostShutdown).
            // Disconnect then closes the socket without a Disconnected event, because this flag is
            // true, and listeners see one event carrying HostShutdown.
            this.forceShutdown = true;
            this.Disconnect();
            this.transport?.Close();
            this.OnConnectionStateChanged(new ConnectionStateChangedEventArgs(false, reason, ""));
            this.forceShutdown = false;
        }

        /// <summary>
        /// A null buffer throws even when disconnected. While disconnected, a valid buffer is
        /// dropped silently.
        /// </summary>
        public void SendAsync(byte[] buffer)
        {
            if (buffer is null)
                throw new ArgumentNullException("buffer");
            if (!this.IsConnected)
                return;

            SocketAsyncEventArgs txEventArgs = this.txEventArgsPool.Pop();
            if (txEventArgs is null)
                txEventArgs = this.CreateNewSocketAsyncEventArgsPoolItem();

            // The caller's array is used directly, not copied, and DataSent reports it back as
            // e.Buffer.
            txEventArgs.SetBuffer(buffer, 0, buffer.Length);
            try
            {
                bool pending = this.transport.SendAsync(txEventArgs);
                if (!pending)
                    this.SendCallback(txEventArgs);
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
            }
        }
        #endregion

        #region async callbacks/helpers
        /// <summary>
        /// Failed or zero-byte sends raise no event and do not end the connection. The args go back
        /// to the pool in every case, including ones made on demand.
        /// </summary>
        private void SendCallback(SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success && e.BytesTransferred > 0)
            {
                Interlocked.Add(ref this.totalBytesOut, e.BytesTransferred);
                this.OnDataSent(new TcpDataTransferEventArgs(TransportResult.NoError, SocketError.Success, remoteEndPoint, e.Buffer));
            }
            // done with send operation, so put the transaction object back in the pool
            this.txEventArgsPool.Push(e);
        }

        /// <summary>
        /// Starts the receive loop for the current transport; ConnectCallback calls it once per
        /// successful connect. Each call makes a new args object and StateObject, and neither is
        /// pooled.
        /// </summary>
        private void ReceiveAsync()
        {
            if (!this.IsConnected)
                return;

            StateObject so = new StateObject();
            so.socket = this.transport;
            so.buffer = new byte[TcpTransport.RX_BUFFER_SIZE];

            try
            {
                SocketAsyncEventArgs rxEventArgs = new SocketAsyncEventArgs();
                rxEventArgs.Completed += this.IO_Completed;
                rxEventArgs.SetBuffer(so.buffer, 0, TcpTransport.RX_BUFFER_SIZE);
                rxEventArgs.UserToken = so;
                bool pending = this.transport.ReceiveAsync(rxEventArgs);

                // Have another go via recursion if I/O is handled synchronously
                if (!pending)
                    this.ReceiveCallback(rxEventArgs);
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
            }
        }

        /// <summary>
        /// After each delivered chunk, the same args and buffer are posted again while the socket
        /// reports connected. The loop stops when IsConnected turns false or a read fails.
        /// </summary>
        private void ReceiveCallback(SocketAsyncEventArgs e)
        {
            try
            {
                // UserToken holds the StateObject set in ReceiveAsync.
                StateObject so = (StateObject)e.UserToken;

                // Zero bytes means the peer closed the connection. Both that and a socket error
                // end the connection with HostShutdown, unless Disconnect already took the socket.
                if (e.SocketError == SocketError.Success && e.BytesTransferred > 0)
                {
                    // For example, when 300 bytes arrive, the counter grows by 300 and
                    // DataReceived gets a new 300-byte array, while the 65536-byte buffer is
                    // reused for the next receive.
                    Interlocked.Add(ref this.totalBytesIn, e.BytesTransferred);
                    byte[] buffer = new byte[e.BytesTransferred];
                    Array.Copy(e.Buffer, buffer, e.BytesTransferred);
                    this.OnDataReceived(new TcpDataTransferEventArgs(TransportResult.NoError, SocketError.Success, remoteEndPoint, buffer));
                }
                else
                {
                    if (so.socket == this.transport)
                        this.ForceShutdown(ConnectionState.HostShutdown);
                    return;
                }

                // setup for next pending receive
                if (this.IsConnected)
                {
                    // can post an asynchronous receive operation
                    bool pending = so.socket.ReceiveAsync(e);

                    // Have another go on the thread pool, not by recursion, if I/O is handled
                    // synchronously
                    if (!pending)
                        System.Threading.Tasks.Task.Run(() => this.ReceiveCallback(e));
                }
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
            }
        }
        #endregion

        #region IDisposable
        private bool disposedValue;
        /// <summary>
        /// disposedValue makes the teardown run once. Disconnect raises Disconnected if a
        /// connection was open; the timer's handler is then detached, and the timer is stopped and
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.Disconnect();
                    this.tmrConnectTimeout.Elapsed -= HandleConnectTimeout;
                    this.tmrConnectTimeout.Stop();
                    this.tmrConnectTimeout.Dispose();
                }
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
    #region ConnectionStateChangedEventArgs
    /// <summary>
    /// Event data for ConnectionStateChanged. IsConnected and State are fixed when the object is
    /// made, while Message stays settable; the transport passes an empty string everywhere.
    /// </summary>
    [Serializable]
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        private bool isConnected;
        private ConnectionState state;

        public bool IsConnected
        {
            get
            {
                return this.isConnected;
            }
        }

        public ConnectionState State
        {
            get
            {
                return this.state;
            }
        }

        public string Message { get; set; }

        /// <summary>
        /// message defaults to an empty string when omitted.
        /// </summary>
        public ConnectionStateChangedEventArgs(bool isConnected, ConnectionState state, string message = "")
        {
            this.isConnected = isConnected;
            this.state = state;
            this.Message = message;
        }
    }
    #endregion
}
