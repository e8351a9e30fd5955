/*
 * Runs a TCP listener that accepts clients asynchronously and keeps each accepted connection as a
 * numbered session in activeSessions until it closes. Start binds and listens. One shared accept
 * args object then loops through AcceptClients and AcceptCallback. Each accepted socket takes
 * receive and send args from pools that Init fills with maxConnections items each and that
 * CloseClientSocket refills. All args complete through IO_Completed, which routes to the accept,
 * receive or send callback, and these raise the four events seen by handlers and observers. Stop
 * closes every session without ClientDisconnected and resets the counters; Dispose stops the
 * server, then detaches everything.
 */
namespace Minonia.Transport.TCP
{
    using System.Linq;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    using Minonia.Utilities;

    /// <summary>
    /// Represents the core services for a TCP server/host
    /// </summary>
    public class TcpServer : LoggingRoot, IDisposable
    {
        #region constants
        /// <summary>
        /// Each accepted session gets a new receive buffer of this size, 65536 bytes, so a single
        /// receive completion delivers at most that many bytes.
        /// </summary>
        private const int RX_BUFFER_SIZE = 0x10000;
        #endregion

        #region nested types
        /// <summary>
        /// Per-session record shared through UserToken by the session's receive and send args.
        /// CloseClientSocket sets disposed once, under a lock on this object.
        /// </summary>
        private class StateObject
        {
            internal int sessionId;
            internal bool disposed;
            internal Socket socket;
            internal SocketAsyncEventArgs rxEventArgs;
            internal SocketAsyncEventArgs txEventArgs;
        }
        #endregion

        #region events
        public event EventHandler<TcpServerClientEventArgs> ClientConnected;
        /// <summary>
        /// Copies the delegate under eventLock and invokes the copy outside it, so a long-running
        /// handler does not hold up RegisterObserver or RemoveObserver on other threads. The early
        /// null test just skips the lock when nobody listens. The other three raisers follow the
        /// same pattern.
        /// </summary>
        protected virtual void OnClientConnected(TcpServerClientEventArgs args)
        {
            if (this.ClientConnected is null) return;

            EventHandler<TcpServerClientEventArgs> handler;
            lock (this.eventLock)
            {
                handler = this.ClientConnected;
            }
            handler?.Invoke(this, args);
        }

        public event EventHandler<TcpServerClientEventArgs> ClientDisconnected;
        protected virtual void OnClientDisconnected(TcpServerClientEventArgs args)
        {
            if (this.ClientDisconnected is null) return;

            EventHandler<TcpServerClientEventArgs> handler;
            lock (this.eventLock)
            {
                handler = this.ClientDisconnected;
            }
            handler?.Invoke(this, args);
        }

        public event EventHandler<TcpPayloadEventArgs> DataReceived;
        /// <summary>
        /// Raised from the receive loop before the next receive is posted, so a slow handler delays
        /// further data on that session.
        /// </summary>
        protected virtual void OnDataReceived(TcpPayloadEventArgs args)
        {
            if (this.DataReceived is null) return;

            EventHandler<TcpPayloadEventArgs> handler;
            lock (this.eventLock)
            {
                handler = this.DataReceived;
            }
            handler?.Invoke(this, args);
        }

        public event EventHandler<TcpPayloadEventArgs> DataSent;
        /// <summary>
        /// Raised once per completed send from SendCallback. It runs on the I/O completion thread,
        /// or inline in SendAsync when the send finishes synchronously.
        /// </summary>
        protected virtual void OnDataSent(TcpPayloadEventArgs args)
        {
            if (this.DataSent is null) return;

            EventHandler<TcpPayloadEventArgs> handler;
            lock (this.eventLock)
            {
                handler = this.DataSent;
            }
            handler?.Invoke(this, args);
        }
        #endregion

        #region methods
        /// <summary>
        /// Registers a TCP server observer
        /// </summary>
        /// <param name="observer"></param>
        public void RegisterObserver(ITcpServerObserver observer)
        {
            lock (this.eventLock)
            {
                // The observers list holds each observer once, so registering the same observer
                // twice does not attach its callbacks twice.
                if (this.observers.Contains(observer)) return;

                this.observers.Add(observer);
                this.ClientConnected += observer.ClientConnectedCallback;
                this.ClientDisconnected += observer.ClientDisconnectedCallback;
                this.DataSent += observer.DataSentCallback;
                this.DataReceived += observer.DataReceivedCallback;
            }
        }

        /// <summary>
        /// Removes a TCP server observer
        /// </summary>
        /// <param name="observer"></param>
        public void RemoveObserver(ITcpServerObserver observer)
        {
            lock (this.eventLock)
            {
                // An observer that was never registered is ignored and the events are left
                // untouched.
                if (!this.observers.Contains(observer)) return;

                this.observers.Remove(observer);
                this.ClientConnected -= observer.ClientConnectedCallback;
                this.ClientDisconnected -= observer.ClientDisconnectedCallback;
                this.DataSent -= observer.DataSentCallback;
                this.DataReceived -= observer.DataReceivedCallback;
            }
        }

        /// <summary>
        /// Runs from Dispose without taking eventLock.
        /// </summary>
        private void ClearObservers()
        {
            if (this.observers.Count == 0) return;

            // Walks from the end so RemoveAt does not shift entries still to be visited.
            for (int i = this.observers.Count - 1; i >= 0; i--)
            {
                this.ClientConnected -= this.observers[i].ClientConnectedCallback;
                this.ClientDisconnected -= this.observers[i].ClientDisconnectedCallback;
                this.DataSent -= this.observers[i].DataSentCallback;
                this.DataReceived -= this.observers[i].DataReceivedCallback;
                this.observers.RemoveAt(i);
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets get the core listening socket for the server
        /// </summary>
        public Socket ServerSocket => this.server;

        /// <summary>
        /// Gets a value indicating whether the server is active and listening for connections
        /// </summary>
        public bool Active => this.active;

        /// <summary>
        /// Gets the local end point
        /// </summary>
        public IPEndPoint LocalEndPoint => this.serverEndPoint;

        /// <summary>
        /// Gets the maximum number of connections supported
        /// </summary>
        /// <remarks>
        /// More connections means more resources get consumed.
        /// </remarks>
        public int MaxConnections => this.maxConnections;

        /// <summary>
        /// Gets the total number of incoming bytes
        /// </summary>
        public int TotalBytesIn => this.totalBytesIn;

        /// <summary>
        /// Gets the total number of outgoing bytes
        /// </summary>
        public int TotalBytesOut => this.totalBytesOut;

        /// <summary>
        /// Gets a disposed state.
        /// </summary>
        public bool Disposed => this.disposed;
        #endregion

        #region fields
        /// <summary>
        /// Guards the four event delegates and the observers list.
        /// </summary>
        private object eventLock = new object();
        private Socket server;
        private IPEndPoint serverEndPoint;
        private int maxConnections;
        /// <summary>
        /// Records what RegisterObserver attached, so ClearObservers can detach every callback
        /// again.
        /// </summary>
        private List<ITcpServerObserver> observers = new List<ITcpServerObserver>();
        /// <summary>
        /// Last issued session id. GetNextSessionId increments it atomically and Stop resets it to
        /// 0, so numbering restarts at 1 after each restart.
        /// </summary>
        private int lastSessionId;
        /// <summary>
        /// Concurrent map from session id to state. The accept path and CloseClientSocket write it
        /// on I/O threads; SendAsync and DisconnectClient read it from callers' threads.
        /// </summary>
        private ConcurrentDictionary<int, StateObject> activeSessions = new ConcurrentDictionary<int, StateObject>();
        /// <summary>
        /// The byte counters are int and are updated with Interlocked.Add, which wraps past
        /// int.MaxValue. Stop sets both back to 0.
        /// </summary>
        private int totalBytesIn;
        private int totalBytesOut;
        private SocketAsyncEventArgsPool rxEventArgsPool = new SocketAsyncEventArgsPool();
        private SocketAsyncEventArgsPool txEventArgsPool = new SocketAsyncEventArgsPool();
        /// <summary>
        /// Set only after a successful Start and cleared first thing in Stop. The callbacks check
        /// it, so completions arriving after Stop do nothing.
        /// </summary>
        private bool active;
        private bool disposed;
        /// <summary>
        /// One args object is reused for every accept, so only one accept is outstanding at a time.
        /// </summary>
        private SocketAsyncEventArgs acceptEventArgs;
        #endregion

        #region constructors
        /// <summary>
        /// Create a new class instance of a Tcp Server
        /// </summary>
        /// <param name="port">Listening port</param>
        /// <param name="maxConnections">Maximum number of concurrent connections supported</param>
        /// <exception cref="ArgumentNullException"></exception>
        public TcpServer(int port, int maxConnections = 10)
            : this(new IPEndPoint(IPAddress.Any, port), maxConnections)
        {
        }

        /// <summary>
        /// Create a new class instance of a Tcp Server
        /// </summary>
        /// <param name="localEndPoint">Local end point to bind to</param>
        /// <param name="maxConnections">Maximum number of concurrent connections supported</param>
        /// <exception cref="ArgumentNullException"></exception>
        public TcpServer(IPEndPoint localEndPoint, int maxConnections = 10)
        {
            // Only the end point is validated. maxConnections is stored as given; a value of 0 or
            // less leaves the pools empty, and AcceptCallback then turns every client away.
            if (localEndPoint is null)
            {
                throw new ArgumentNullException("localEndPoint");
            }
            this.maxConnections = maxConnections;

            this.Init(localEndPoint);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Pre-builds maxConnections receive args and maxConnections send args, 10 of each by
        /// default, all wired to IO_Completed, so AcceptCallback can pop them without allocating.
        /// </summary>
        private void Init(IPEndPoint localEndPoint)
        {
            this.serverEndPoint = localEndPoint;
            for (int i = 0; i < maxConnections; i++)
            {
                rxEventArgsPool.Push(this.CreateNewSocketAsyncEventArgsPoolItem());
                txEventArgsPool.Push(this.CreateNewSocketAsyncEventArgsPoolItem());
            }
            this.acceptEventArgs = new SocketAsyncEventArgs();
            this.acceptEventArgs.Completed += this.IO_Completed;

            this.disposed = false;
        }

        /// <summary>
        /// Single completion handler for every args object this class creates; LastOperation tells
        /// which callback applies.
        /// </summary>
        private void IO_Completed(
            object sender,
            SocketAsyncEventArgs e)
        {
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Accept:
                    AcceptCallback(e);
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

        /// <summary>
        /// Interlocked.Increment returns the new value, so the first session after construction or
        /// Stop gets id 1, the next gets 2, and so on.
        /// </summary>
        private int GetNextSessionId()
        {
            return Interlocked.Increment(ref this.lastSessionId);
        }

        private SocketAsyncEventArgs CreateNewSocketAsyncEventArgsPoolItem()
        {
            SocketAsyncEventArgs eventArgs = new SocketAsyncEventArgs();
            eventArgs.Completed += this.IO_Completed;
            return eventArgs;
        }

        /// <summary>
        /// Shared gate for the receive and send callbacks. It returns false when the server is
        /// inactive or the session is already closed. A socket error or a transfer of 0 bytes
        /// closes the session and clears UserToken. For a send, an empty payload also transfers 0
        /// bytes and therefore closes the session.
        /// </summary>
        private bool CheckClientConnected(SocketAsyncEventArgs e)
        {
            if (!this.active)
                return false;

            StateObject stateObject = (StateObject)e.UserToken;
            if (stateObject.disposed)
                return false;

            try
            {
                if (e.SocketError != SocketError.Success || e.BytesTransferred == 0)
                {
                    this.CloseClientSocket(stateObject, serverStopped: false);
                    e.UserToken = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
            }
            return true;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Calling Start while active does nothing. Each Start makes a new listening socket using
        /// the end point's address family, so the server can be started again after Stop.
        /// </summary>
        public void Start()
        {
            if (this.active) return;

            try
            {
                this.server = new Socket(this.serverEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                this.server.Bind(this.serverEndPoint);
                // Up to 64 pending connections are queued by the OS before being accepted. Start
                // failures are logged, not thrown, and leave the server inactive (Active false).
                this.server.Listen(64);

                this.LogVerbose("TcpServer has started");
            }
            catch (SocketException ex)
            {
                this.LogException($"TcpServer failed to start with socket exception: {ex}");
                this.server?.Close();
                return;
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
                this.server?.Close();
                return;
            }
            // active must be set before the first accept is posted, because AcceptClients returns
            // at once while inactive.
            this.active = true;
            this.AcceptClients(this.acceptEventArgs);
        }

        /// <summary>
        /// active is cleared before the sessions close. Receive and send completions triggered by
        /// the closing sockets then find it false in CheckClientConnected and return without
        /// raising events. Sessions close with serverStopped true, so no ClientDisconnected is
        /// raised for them.
        /// </summary>
        public void Stop()
        {
            if (!this.active) return;
            this.active = false;

            foreach (StateObject stateObject in this.activeSessions.Values)
            {
                this.CloseClientSocket(stateObject, serverStopped: true);
            }
            this.activeSessions.Clear();
            Interlocked.Exchange(ref this.lastSessionId, 0);
            Interlocked.Exchange(ref this.totalBytesIn, 0);
            Interlocked.Exchange(ref this.totalBytesOut, 0);
            // Closing the listening socket ends the pending accept. Its completion reaches
            // AcceptCallback, which returns because active is now false.
            this.server.Close();
            this.server = null;

            this.LogVerbose("TcpServer has stopped");
        }

        private void AcceptClients(SocketAsyncEventArgs e)
        {
            if (!active) return;

            try
            {
                if (this.activeSessions.Count == 0)
                    this.LogVerbose("TcpServer is waiting for connections");

                // Clearing AcceptSocket makes each AcceptAsync create a new socket for the next
                // client instead of reusing the previous one. On synchronous completion
                // AcceptCallback runs on this thread and calls back into AcceptClients, so
                // consecutive synchronous accepts nest on the same stack.
                e.AcceptSocket = null;
                if (!this.server.AcceptAsync(e))
                    this.AcceptCallback(e);
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
            }
        }

        private void AcceptCallback(SocketAsyncEventArgs e)
        {
            if (!this.active) return;
            // A failed accept brings no socket. After a peer that reset or gave up early the
            // server listens again; any other error ends the accept loop, as before.
            if (e.SocketError != SocketError.Success)
            {
                this.LogWarning($"TcpServer accept failed: {e.SocketError}");
                if (e.SocketError == SocketError.ConnectionReset || e.SocketError == SocketError.ConnectionAborted)
                    this.AcceptClients(e);
                return;
            }

            // Capacity check. With maxConnections 10 and 10 sessions active, the OS still accepts
            // the 11th client, which is then shut down here with no session and no
            // ClientConnected.
            if (this.activeSessions.Count < this.maxConnections)
            {
                StateObject stateObject = new StateObject
                {
                    sessionId = this.GetNextSessionId(),
                    socket = e.AcceptSocket
                };
                // NoDelay turns off Nagle's algorithm, so small payloads go out without waiting to
                // be coalesced.
                stateObject.socket.NoDelay = true;
                SocketAsyncEventArgs rxEventArgs = this.rxEventArgsPool.Pop();
                // A new 64 KiB buffer is set on every accept. The receive args popped here may be
                // a fresh one pushed by CloseClientSocket, which carries no buffer.
                rxEventArgs.SetBuffer(new byte[TcpServer.RX_BUFFER_SIZE], 0, TcpServer.RX_BUFFER_SIZE);
                rxEventArgs.UserToken = stateObject;
                stateObject.rxEventArgs = rxEventArgs;
                SocketAsyncEventArgs txEventArgs = this.txEventArgsPool.Pop();
                // Stored with the session so CloseClientSocket can hand it back to
                // txEventArgsPool.
                txEventArgs.UserToken = stateObject;
                stateObject.txEventArgs = txEventArgs;
                // The session joins activeSessions before ClientConnected is raised, so a handler
                // can already call SendAsync or DisconnectClient with the reported id.
                this.activeSessions.TryAdd(stateObject.sessionId, stateObject);
                this.OnClientConnected(new TcpServerClientEventArgs((IPEndPoint)stateObject.socket.RemoteEndPoint, stateObject.sessionId));
                this.LogVerbose($"There are {this.activeSessions.Count} clients connected to the server");

                // On synchronous completion the receive is handed to the thread pool instead of
                // running inline, so the accept loop continues without waiting for it. The session
                // may already be closed (DisconnectClient after ClientConnected), which throws here.
                try
                {
                    if (!e.AcceptSocket.ReceiveAsync(rxEventArgs))
                        Task.Run(() => this.ReceiveCallback(rxEventArgs));
                }
                catch (Exception ex)
                {
                    this.LogException(ex.ToString());
                    this.CloseClientSocket(stateObject, serverStopped: false);
                }
            }
            else
            {
                // The rejected socket is logged by its remote end point and shut down.
                // AcceptClients below still runs, so the accept loop continues.
                this.LogVerbose($"Max connnections reached, server shut down last connection attempt from {e.AcceptSocket.RemoteEndPoint}");
                this.ShutdownSocket(e.AcceptSocket);
            }

            // keep listening for next connection attempt
            this.AcceptClients(e);
        }

        /// <summary>
        /// Does nothing while the server is inactive, even for a null payload; a null payload
        /// throws only while the server is active. An unknown or already closed session id is
        /// logged, not thrown.
        /// </summary>
        public void SendAsync(int sessionId, byte[] payload)
        {
            if (!this.active) return;
            if (payload is null) throw new ArgumentNullException("buffer");

            if (this.activeSessions.TryGetValue(sessionId, out StateObject stateObject))
            {
                try
                {
                    // Each send has args of its own, so a send made before the last one completed
                    // is not refused; the socket keeps them in order. DataSent reports e.Buffer,
                    // which is this same payload array.
                    SocketAsyncEventArgs txEventArgs = this.CreateNewSocketAsyncEventArgsPoolItem();
                    txEventArgs.UserToken = stateObject;
                    txEventArgs.SetBuffer(payload, 0, payload.Length);
                    if (!stateObject.socket.SendAsync(txEventArgs))
                        this.SendCallback(txEventArgs);
                }
                catch (Exception ex)
                {
                    this.LogException(ex.ToString());
                }
            }
            else this.LogInformation($"TcpServer.SendAsync() No active session for Session ID {sessionId}");
        }

        /// <summary>
        /// Runs from IO_Completed or inline from SendAsync. Bytes are counted only after
        /// CheckClientConnected confirms that the session is still open and the send succeeded.
        /// </summary>
        private void SendCallback(SocketAsyncEventArgs e)
        {
            try
            {
                if (!this.CheckClientConnected(e)) return;

                StateObject stateObject = (StateObject)e.UserToken;
                Interlocked.Add(ref this.totalBytesOut, e.BytesTransferred);

                this.OnDataSent(new TcpPayloadEventArgs((IPEndPoint)stateObject.socket.RemoteEndPoint, e.Buffer, stateObject.sessionId));
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Each completion copies just the received bytes out of the session buffer. For example,
        /// when 1200 bytes arrive, DataReceived gets a new 1200-byte array, and the same args and
        /// buffer are posted again for the next chunk. A socket error or a 0-byte read, which marks
        /// the peer closing, ends the loop in CheckClientConnected.
        /// </summary>
        private void ReceiveCallback(SocketAsyncEventArgs e)
        {
            try
            {
                if (!this.CheckClientConnected(e)) return;

                Interlocked.Add(ref this.totalBytesIn, e.BytesTransferred);

                StateObject stateObject = (StateObject)e.UserToken;
                byte[] buffer = new byte[e.BytesTransferred];
                Array.Copy(e.Buffer, buffer, e.BytesTransferred);
                this.OnDataReceived(new TcpPayloadEventArgs((IPEndPoint)stateObject.socket.RemoteEndPoint, buffer, stateObject.sessionId));

                // On synchronous completion Completed is not raised, so the next chunk is handed
                // to the thread pool rather than handled by recursion on this stack.
                if (!stateObject.socket.ReceiveAsync(e))
                    Task.Run(() => this.ReceiveCallback(e));
            }
            catch (Exception ex)
            {
                this.LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Closes the session with serverStopped false, so ClientDisconnected is raised. Nothing
        /// happens while the server is inactive.
        /// </summary>
        public void DisconnectClient(int sessionId)
        {
            if (!this.active) return;

            if (this.activeSessions.TryGetValue(sessionId, out StateObject stateObject))
            {
                this.CloseClientSocket(stateObject, serverStopped: false);
            }
            else this.LogInformation($"TcpServer.DisconnectClient() No active session for Session ID {sessionId}");
        }

        /// <summary>
        /// The disposed flag, checked and set under the session's lock, makes cleanup and
        /// ClientDisconnected happen once per session, even when DisconnectClient and a failed
        /// receive both close it.
        /// </summary>
        private void CloseClientSocket(StateObject stateObject, bool serverStopped)
        {
            if (stateObject is null) return;
            lock (stateObject)
            {
                if (stateObject.disposed) return;
                stateObject.disposed = true;
            }
            // Must be read before the socket closes: the ClientDisconnected event needs it, and
            // RemoteEndPoint on a closed socket throws ObjectDisposedException.
            IPEndPoint remoteEndPoint = (IPEndPoint)stateObject.socket.RemoteEndPoint;
            ShutdownSocket(stateObject.socket);
            this.activeSessions.TryRemove(stateObject.sessionId, out _);
            // The args go back to the pools for reuse by later connections. The receive may still
            // be pending on the session's own args, so fresh ones take their place in the pool.
            rxEventArgsPool.Push(this.CreateNewSocketAsyncEventArgsPoolItem());
            txEventArgsPool.Push(stateObject.txEventArgs);

            // With serverStopped true, as from Stop, the session is torn down silently, with no
            // event and no log.
            if (!serverStopped)
            {
                this.OnClientDisconnected(new TcpServerClientEventArgs(remoteEndPoint, stateObject.sessionId));
                this.LogVerbose($"There are {this.activeSessions.Count} clients connected to the server");
                if (this.activeSessions.Count == 0)
                    this.LogVerbose("TcpServer is waiting for connections");
            }
        }

        /// <summary>
        /// Shutdown disables sending and receiving before Close releases the socket. An exception
        /// from either is logged, not thrown.
        /// </summary>
        private void ShutdownSocket(Socket socket)
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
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
        /// disposedValue makes the teardown run once. Stop comes first, so no session is open when
        /// the observers are removed and IO_Completed is detached from the pooled args and the
        /// accept args. With disposing false, only the flags are set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.Stop();
                    this.ClearObservers();

                    foreach (SocketAsyncEventArgs e in rxEventArgsPool)
                    {
                        e.Completed -= this.IO_Completed;
                    }
                    foreach (SocketAsyncEventArgs e in txEventArgsPool)
                    {
                        e.Completed -= this.IO_Completed;
                    }
                    rxEventArgsPool.Clear();
                    txEventArgsPool.Clear();
                    this.acceptEventArgs.Completed -= this.IO_Completed;
                }

                this.disposedValue = true;
                // disposed backs the public Disposed property.
                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
