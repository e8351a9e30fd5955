/*
 * Runs an OCP.1 client over a TCP transport: it frames outgoing commands and keep-alives, sends
 * queued commands one at a time, and cuts the inbound byte stream into whole messages that it
 * dispatches by type. SendCommandAsync stores a task under the command's handle, and
 * DecodeResponse completes it when a response carrying that handle arrives, while notifications,
 * connection changes and busy changes reach observers through events. Three timers share the
 * connection state: one sends heartbeats when sending is idle, one discards a command left
 * unanswered, and one disconnects when the device stays silent. Sending commands requires the
 * transport to have reported Connected.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Timers;
using Minonia.AES70.OcaCore;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Transport;
using Minonia.Transport.TCP;
using Minonia.Utilities;
using Timer = System.Timers.Timer;

namespace Minonia.AES70.Ocp1
{
    /// <summary>
    /// Generic gateway for communicating with devices that use the OCP.1 protocol.
    /// </summary>
    public partial class Ocp1Gateway : LoggingRoot, IOcpGateway, ITcpTransportObserver, ITcpClientObserver, IDisposable
    {
        private class PendingRequest
        {
            internal OcaONo TargetONo { get; set; }
            internal OcaMethodID MethodID { get; set; }

            internal PendingRequest(OcaONo targetONo, OcaMethodID methodID)
            {
                TargetONo = targetONo;
                MethodID = methodID;
            }
        }

        /// <summary>
        /// One complete inbound message as cut from the receive buffer: the remote endpoint text,
        /// the type read from byte 7, and every byte of the message from the sync byte through the
        /// end of its pdu.
        /// </summary>
        private class StateObject
        {
            internal OcpMessageType MessageType { get; set; }
            internal string Address { get; set; }
            internal byte[] Message { get; set; }

            internal StateObject(string address, OcpMessageType msgType, byte[] msg)
            {
                Address = address;
                MessageType = msgType;
                Message = msg;
            }
        }

        /// <summary>
        /// Starting capacity of the receive buffer and also the exclusive upper bound accepted for
        /// a pdu size, so one inbound message is at most 32768 bytes including its sync byte.
        /// </summary>
        private const int RX_BUFFER_SIZE = 32768;
        /// <summary>
        /// Header bytes counted in the pdu size: protocol version (2), pdu size (4), message type
        /// (1) and message count (2). The sync byte in front is not counted, which is why a whole
        /// message spans pdu size plus one bytes.
        /// </summary>
        private const int OCP1_HEADER_SIZE = 9;
        /// <summary>
        /// Length of the smallest message, a keep-alive with a 2-byte payload: 1 sync byte + 9
        /// header bytes + 2. The receive path also uses it, minus one, as the smallest pdu size it
        /// accepts.
        /// </summary>
        private const int OCP1_MINIMUM_SIZE = 12;
        /// <summary>
        /// DequeueNextMessage reports busy once more than this many commands wait in the queue.
        /// </summary>
        private const int IS_BUSY_THRESHOLD = 10;
        /// <summary>
        /// Expected first byte of every message; the receive path drops the whole buffer when a
        /// message does not start with it.
        /// </summary>
        private readonly OcaUInt8 SYNC_VAL = new OcaUInt8(0x3b);
        private readonly OcaUInt16 PROTOCOL_VERSION = new OcaUInt16(0x0001);

        private TcpTransportProvider transport;
        /// <summary>
        /// Commands waiting to be sent; replaced by a fresh queue each time the transport reports
        /// Connected, so commands left from an earlier connection are dropped.
        /// </summary>
        private ConcurrentQueue<List<byte>> txQueue;
        private readonly List<IOcpObserver> observers = new List<IOcpObserver>();
        private readonly List<IOcpNotificationObserver> notificationObservers = new List<IOcpNotificationObserver>();
        /// <summary>
        /// Maps the handle of each Command sent with SendCommandAsync to the task its caller
        /// awaits; entries leave when a matching response completes them, on an answer timeout, or
        /// in CleanUp.
        /// </summary>
        private readonly ConcurrentDictionary<uint, TaskCompletionSource<Ocp1Response>> outstandingRequests =
            new ConcurrentDictionary<uint, TaskCompletionSource<Ocp1Response>>();

        /// <summary>
        /// Fires heartbeats; every send restarts it, so a keep-alive only goes out after a full
        /// interval with nothing sent. Its interval also sets the keep-alive payload and the
        /// lost-connection timeout, and DecodeKeepAlive may change it.
        /// </summary>
        private readonly Timer keepAliveTimer = new Timer(5000);
        /// <summary>
        /// Started when a command needing an answer is sent and stopped whenever the next one is
        /// dequeued; if it fires, the command is treated as lost.
        /// </summary>
        private readonly Timer waitingForAnswerTimer = new Timer(5000);
        /// <summary>
        /// Given three times the keep-alive interval when first started by a send and stopped by
        /// any received data, so it only fires when the device has been silent that long.
        /// </summary>
        private readonly Timer lostConnectionTimer = new Timer();

        private readonly object txLock = new object();
        private readonly object eventLock = new object();

        private string ipAddress;
        private int port;

        /// <summary>
        /// True from a Connect that passed its checks until Disconnect; host-unreachable,
        /// host-shutdown and lost-connection handling do nothing while it is false.
        /// </summary>
        private bool connectCalled = false;
        private bool isConnected = false;
        /// <summary>
        /// Set and cleared only by DequeueNextMessage, with hysteresis: it turns on above
        /// IS_BUSY_THRESHOLD queued commands and off only when the queue is empty.
        /// </summary>
        private bool isBusy = false;
        private bool isInitialized = false;
        /// <summary>
        /// True while a command sent from the queue awaits its answer; EnqueueMessage leaves new
        /// commands queued instead of sending them while it is set.
        /// </summary>
        private bool waitingForAnswer = false;
        /// <summary>
        /// Consecutive answer timeouts; any received data resets it, and the third timeout in a row
        /// drops the connection.
        /// </summary>
        private int lostMsgCounter = 0;
        /// <summary>
        /// Handle of the last command sent that awaits its answer.
        /// </summary>
        private uint sentHandle;
        private NetworkInterface networkAdapter;
        /// <summary>
        /// Last command handle issued, read and written under txLock; CleanUp resets it so handles
        /// restart from 1.
        /// </summary>
        private uint handle;
        /// <summary>
        /// Set when the receive buffer ends in a partial message, so a following chunk shorter than
        /// a minimum message is still accepted as its continuation.
        /// </summary>
        private bool waitingForStream;

        #region event handlers

        /// <summary>
        /// Event for connection state changes (delegate approach).
        /// </summary>
        public event EventHandler<OcpConnectionStateChangedEventArgs> ConnectionStateChanged;


        /// <summary>
        /// Raises the ConnectionStateChanged event.
        /// </summary>
        /// <param name="e">The OcpConnectionStateChangedEventArgs instance containing the connection state information.</param>
        protected virtual void OnConnectionStateChanged(OcpConnectionStateChangedEventArgs e)
        {
            // The handler is copied under eventLock, the lock the register and remove methods hold
            // while changing subscriptions, and then handed with this gateway and the arguments to
            // EventMarshaller outside the lock; the other On methods follow the same pattern.
            if (ConnectionStateChanged == null) return;
            EventHandler<OcpConnectionStateChangedEventArgs> handler;
            lock (eventLock)
            {
                handler = ConnectionStateChanged;
            }
            if (handler != null) EventMarshaller.Marshall(handler, new object[] { this, e });
        }

        /// <summary>
        /// Event for received messages (delegate approach).
        /// </summary>
        public event EventHandler<Ocp1RspEventArgs> MessageReceived;

        /// <summary>
        /// Event that is raised when a Message is received.
        /// </summary>
        protected virtual void OnMessageReceived(Ocp1RspEventArgs e)
        {
            if (MessageReceived == null) return;
            EventHandler<Ocp1RspEventArgs> handler;
            lock (eventLock)
            {
                handler = MessageReceived;
            }
            if (handler != null) EventMarshaller.Marshall(handler, new object[] { this, e });
        }


        /// <summary>
        /// Event for received asynchronous notifications (delegate approach).
        /// </summary>
        public event EventHandler<Ocp1NtfEventArgs> NotificationReceived;

        /// <summary>
        /// Event that is raised when a Notification is received.
        /// </summary>
        protected virtual void OnNotificationReceived(Ocp1NtfEventArgs e)
        {
            if (NotificationReceived == null) return;
            EventHandler<Ocp1NtfEventArgs> handler;
            lock (eventLock)
            {
                handler = NotificationReceived;
            }
            if (handler != null) EventMarshaller.Marshall(handler, new object[] { this, e });
        }


        /// <summary>
        /// Event for TX queue backlog (delegate approach).
        /// </summary>
        public event EventHandler<OcpIsBusyEventArgs> IsBusyChanged;

        /// <summary>
        /// Raises the IsBusyChanged event.
        /// </summary>
        /// <param name="e">The OcpIsBusyEventArgs.</param>
        protected virtual void OnIsBusyChanged(OcpIsBusyEventArgs e)
        {
            if (IsBusyChanged == null) return;
            EventHandler<OcpIsBusyEventArgs> handler;
            lock (eventLock)
            {
                handler = IsBusyChanged;
            }
            if (handler != null) EventMarshaller.Marshall(handler, new object[] { this, e });
        }

        #endregion

        #region register observers

        /// <summary>
        /// Register inbound asynchronous notification observer.
        /// </summary>
        /// <param name="observer"></param>
        public void RegisterObserver(IOcpObserver observer)
        {
            // Holding eventLock keeps the observer list and the four subscriptions in step with
            // the handler copies taken when events are raised; a duplicate observer returns early,
            // so each observer's handlers are attached once.
            lock (eventLock)
            {
                if (observers.Contains(observer))
                {
                    return;
                }
                observers.Add(observer);
                ConnectionStateChanged += observer.HandleConnectionStateChanged;
                MessageReceived += observer.HandleResponseMessage;
                NotificationReceived += observer.HandleNotificationMessage;
                IsBusyChanged += observer.HandleIsBusyChanged;
            }
        }

        /// <summary>
        /// Remove inbound asynchronous notification observer.
        /// </summary>
        /// <param name="observer"></param>
        public void RemoveObserver(IOcpObserver observer)
        {
            lock (eventLock)
            {
                if (!observers.Contains(observer))
                {
                    return;
                }
                ConnectionStateChanged -= observer.HandleConnectionStateChanged;
                MessageReceived -= observer.HandleResponseMessage;
                NotificationReceived -= observer.HandleNotificationMessage;
                IsBusyChanged -= observer.HandleIsBusyChanged;
                observers.Remove(observer);
            }
        }

        /// <summary>
        /// Register inbound asynchronous notification observer.
        /// </summary>
        /// <param name="observer"></param>
        public void RegisterNotificationObserver(IOcpNotificationObserver observer)
        {
            lock (eventLock)
            {
                if (notificationObservers.Contains(observer))
                {
                    return;
                }
                notificationObservers.Add(observer);
                NotificationReceived += observer.HandleNotificationMessage;
            }
        }

        /// <summary>
        /// Remove inbound asynchronous notification observer.
        /// </summary>
        /// <param name="observer"></param>
        public void RemoveNotificationObserver(IOcpNotificationObserver observer)
        {
            lock (eventLock)
            {
                if (!notificationObservers.Contains(observer))
                {
                    return;
                }
                NotificationReceived -= observer.HandleNotificationMessage;
                notificationObservers.Remove(observer);
            }
        }

        /// <summary>
        /// Removes every registered observer and notification observer.
        /// </summary>
        private void ClearObservers()
        {
            // Both loops walk array copies because RemoveObserver and RemoveNotificationObserver
            // remove entries from the lists being enumerated.
            foreach (var observer in observers.ToArray()) RemoveObserver(observer);
            foreach (var observer in notificationObservers.ToArray()) RemoveNotificationObserver(observer);
        }

        #endregion

        // accessors

        /// <summary>
        /// Returns the connection state of the gateway.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
        }


        /// <summary>
        /// Returns whether the gateway's transmit queue is backlogged.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
        }

        /// <summary>
        /// Gets / sets the gateway's network adapter.
        /// </summary>
        public NetworkInterface NetworkAdapter
        {
            get { return networkAdapter; }
            set
            {
                // A null or unchanged adapter is ignored. Before the transport exists, as in the
                // constructor, the value is only stored and InitializeTransport builds the
                // transport on it; once the transport exists, the change is applied only while it
                // is disconnected and is otherwise dropped without notice.
                if (value == null || networkAdapter == value) return;

                if (transport == null)
                {
                    networkAdapter = value;
                    return;
                }

                // Errors from the transport's adapter setter are logged, not rethrown, and
                // networkAdapter has already taken the new value by then.
                if (transport != null && !transport.IsConnected)
                {
                    try
                    {
                        networkAdapter = value;
                        transport.Adapter = value;
                    }
                    catch (Exception ex)
                    {
                        LogMessage(LogLevel.Error, ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Gets / sets the IP address that this gateway will connect to.
        /// </summary>
        public string IPAddress
        {
            get { return ipAddress; }
            set
            {
                // Null, empty or unchanged values return silently; any other text must parse as an
                // IP address or the setter throws, leaving the old address in place.
                if (string.IsNullOrEmpty(value) || ipAddress == value) return;

                if (System.Net.IPAddress.TryParse(value, out _))
                {
                    ipAddress = value;
                }
                else
                {
                    throw new ArgumentException("IPAddress is not valid.");
                }
            }
        }

        /// <summary>
        /// Gets / sets the IP Port that this gateway will connect to.
        /// </summary>
        public int Port
        {
            get { return port; }
            set
            {
                if (port == value) return;
                // Only ports 1024 through 65535 are accepted; for example 80 throws and the
                // previous value stays.
                if (value < 1024 || value > 65535)
                {
                    throw new ArgumentOutOfRangeException("Port");
                }
                port = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ocp1Gateway"/> class.
        /// </summary>
        public Ocp1Gateway(NetworkInterface adapter, string address, int port)
        {
            LogLevelThreshold = LogLevel.Info;

            // The adapter is set before InitializeTransport runs, because the transport is built
            // on NetworkAdapter. The address check throws for null or empty input, which the
            // IPAddress setter would silently ignore.
            NetworkAdapter = adapter ?? throw new ArgumentNullException("adapter");

            if (string.IsNullOrEmpty(address)) throw new ArgumentNullException("address");
            if (port < 1024 || port > 65535) throw new ArgumentOutOfRangeException("port");

            IPAddress = address;
            Port = port;

            InitializeTransport();
        }

        private void InitializeTransport()
        {
            // If building the transport throws, the error is logged and isInitialized stays false,
            // so Connect retries InitializeTransport; the timer handlers are attached only after
            // the transport is built.
            try
            {
                // setup transport
                transport = new TcpTransportProvider(NetworkAdapter);

                // initialize timers
                keepAliveTimer.Elapsed += KeepAliveTimerElapsed;
                waitingForAnswerTimer.Elapsed += WaitingForAnswerTimerElapsed;
                lostConnectionTimer.Elapsed += LostConnectionTimerElapsed;

                // set state
                isInitialized = true;
            }
            catch (Exception ex)
            {
                LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Connects the gateway.
        /// </summary>
        public void Connect()
        {
            if (NetworkAdapter == null)
            {
                LogWarning("OCP.1 Error: Network adapter cannot be null");
                return;
            }

            if (!isInitialized) InitializeTransport();

            if (transport == null)
            {
                LogWarning(string.Format("OCP.1 Error: Transport is null, cannot call Connect() for {0}:{1}", IPAddress, Port));
                return;
            }

            if (transport.IsConnected)
            {
                LogWarning(
                    string.Format(
                        "OCP.1 Error: Transport already connected to {0}:{1}, cannot call Connect() again", IPAddress,
                        Port));
                return;
            }

            // connectCalled is set only after every check has passed. An address that no longer
            // parses skips the connection attempt without raising Connecting.
            connectCalled = true;
            try
            {
                IPAddress addr;
                if (System.Net.IPAddress.TryParse(IPAddress, out addr))
                {
                    var ep = new IPEndPoint(addr, Port);
                    string msg =
                        string.Format("OCP.1 Gateway is connecting to OCA device at {0}:{1}", IPAddress, Port);
                    LogDebug(msg);
                    // Raised before connecting, since the transport can report Connected at once.
                    OnConnectionStateChanged(new OcpConnectionStateChangedEventArgs(false,
                                                                                    OcpConnectionState.Connecting,
                                                                                    msg));
                    transport.Connect(ep, this);
                }
            }
            catch (Exception ex)
            {
                LogMessage(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Disconnects the gateway.
        /// </summary>
        public void Disconnect()
        {
            // connectCalled is cleared first, even when not connected, so later host-loss and
            // lost-connection callbacks are ignored; a gateway that was not connected raises no
            // Disconnected event.
            connectCalled = false;
            if (transport == null || !transport.IsConnected) return;

            DisconnectInternal();
            string str = string.Format("OCP.1 Gateway has disconnected from OCA device at {0}:{1}", IPAddress, Port);
            LogDebug(str);
            OnConnectionStateChanged(new OcpConnectionStateChangedEventArgs(false, OcpConnectionState.Disconnected, str));
        }

        /// <summary>
        /// Disconnects the gateway.
        /// </summary>
        private void DisconnectInternal()
        {
            // CleanUp runs in the finally block, so state, timers, buffers and pending requests
            // are reset even if disconnecting the transport fails.
            try
            {
                try
                {
                    transport.Disconnect();
                }
                catch (Exception ex)
                {
                    LogException(ex.ToString());
                }
            }
            finally
            {
                CleanUp();
            }
        }

        /// <summary>
        /// Cleans up all queues and timers.
        /// </summary>
        private void CleanUp()
        {
            // Resets every per-connection flag and counter, so a later Connect starts with an idle
            // send path and no lost-answer count.
            isConnected = false;
            lostMsgCounter = 0;
            isBusy = false;
            waitingForAnswer = false;

            waitingForAnswerTimer.Stop();
            keepAliveTimer.Stop();
            lostConnectionTimer.Stop();

            lock (txLock)
            {
                // handle is written under txLock, the lock GetNextHandle uses.
                handle = 0;
            }
            // Partial inbound data is discarded so it cannot be joined to bytes from a later
            // connection.
            lock (rxLock)
            {
                rxBuffer.Clear();
            }
            // Requests still waiting for an answer are cancelled, so their callers do not wait
            // forever, and dropped from the map.
            foreach (var request in outstandingRequests.Values) request.TrySetCanceled();
            outstandingRequests.Clear();
        }

        /// <summary>
        /// Handles ConnectionStateChanged events from the Tcp transport.
        /// </summary>
        void ITcpClientObserver.ConnectionStateChangedCallback(object sender, ConnectionStateChangedEventArgs e)
        {
            string msg;

            switch (e.State)
            {
                case ConnectionState.Connecting:
                    break;
                case ConnectionState.Connected:
                    // A new queue is built before isConnected becomes true, since sending checks
                    // isConnected and then uses txQueue. The immediate keep-alive goes out on the
                    // fast path, which skips the queue and answer tracking.
                    txQueue = new ConcurrentQueue<List<byte>>();
                    isConnected = true;
                    keepAliveTimer.Start();
                    SendKeepAlive();
                    msg = string.Format("OCP.1 Gateway is connected to OCA device at {0}:{1}", IPAddress, Port);
                    LogDebug(msg);
                    OnConnectionStateChanged(new OcpConnectionStateChangedEventArgs(true, OcpConnectionState.Connected,
                                                        msg));
                    break;
                case ConnectionState.HostNotReachable:
                    // Ignored after Disconnect or before any Connect. This path does not run
                    // CleanUp; it only marks the gateway disconnected and stops heartbeats.
                    if (!connectCalled) return;
                    isConnected = false;
                    keepAliveTimer.Stop();
                    msg = string.Format("OCP.1 Error: OCA device at {0}:{1} is not reachable", IPAddress, Port);
                    LogWarning(msg);
                    OnConnectionStateChanged(new OcpConnectionStateChangedEventArgs(false, OcpConnectionState.HostNotReachable,
                                                        msg));
                    break;
                case ConnectionState.HostShutdown:
                    if (!connectCalled) return;
                    isConnected = false;
                    keepAliveTimer.Stop();
                    msg = string.Format("OCP.1 Error: OCA device at {0}:{1} shut down the connection", IPAddress, Port);
                    LogWarning(msg);
                    OnConnectionStateChanged(new OcpConnectionStateChangedEventArgs(false, OcpConnectionState.HostShutdown, msg));
                    break;
            }
        }

        /// <summary>
        /// Handles NetworkStateChanged events from the Tcp transport.
        /// </summary>
        void ITcpTransportObserver.NetworkStateChangedCallback(object sender, NetworkStateChangedEventArgs e)
        {
            LogDebug(string.Format("OCP.1 Network state changed to {0}", e.NetworkState));

            // Only NetworkDown is acted on, whether or not Connect was called; other network
            // states are just logged.
            if (e.NetworkState == NetworkState.NetworkDown)
            {
                isConnected = false;
                keepAliveTimer.Stop();
                string msg = "OCP.1 Error: Network adapter " + NetworkAdapter.Description + " is down";
                LogWarning(msg);
                OnConnectionStateChanged(new OcpConnectionStateChangedEventArgs(false, OcpConnectionState.NetworkDown, msg));
            }
        }

        private void LostConnectionTimerElapsed(object sender, ElapsedEventArgs e)
        {
            ConnectionLost();
        }


        #region transmit routines

        /// <summary>
        /// Reached from the lost-connection timer and from the third answer timeout in a row; it
        /// tears the connection down through CleanUp and reports LostHeartbeat. Nothing happens
        /// once Disconnect has cleared connectCalled.
        /// </summary>
        private void ConnectionLost()
        {
            if (!connectCalled) return;

            DisconnectInternal();

            string msg =
                string.Format("OCP.1 Error: OCA device at {0}:{1} is not responding, disconnecting gateway",
                              IPAddress, Port);
            LogWarning(msg);
            OnConnectionStateChanged(new OcpConnectionStateChangedEventArgs(false, OcpConnectionState.LostHeartbeat,
                                                                            msg));
        }

        /// <summary>
        /// Throws when not connected. The command is queued like any other, but no task is
        /// registered for its handle, so nothing waits for a reply.
        /// </summary>
        public void SendCommandNRAsync(OcaONo targetONo, OcaMethodID methodID, Ocp1OutboundParameters parameters)
        {
            if (!isConnected) throw new InvalidOperationException("OCP.1 Gateway is not connected");
            EnqueueMessage(EncodeCommand(OcpMessageType.CommandNR, targetONo, methodID, parameters, null), false);
        }


        /// <summary>
        /// The task is registered under the handle inside EncodeCommand, before the message is
        /// queued, so a response cannot arrive ahead of its registration. It completes with the
        /// matching response or is cancelled on answer timeout or disconnect;
        /// RunContinuationsAsynchronously keeps the caller's continuation off the receive thread
        /// that calls SetResult.
        /// </summary>
        public async Task<Ocp1Response> SendCommandAsync(OcaONo targetONo, OcaMethodID methodID, Ocp1OutboundParameters parameters)
        {
            if (!isConnected) throw new InvalidOperationException("OCP.1 Gateway is not connected");
            var taskCompletionSource = new TaskCompletionSource<Ocp1Response>(TaskCreationOptions.RunContinuationsAsynchronously);
            EnqueueMessage(EncodeCommand(OcpMessageType.Command, targetONo, methodID, parameters, taskCompletionSource), false);
            return await taskCompletionSource.Task;
        }

        private List<byte> EncodeCommand(OcpMessageType msgType, OcaONo targetONo, OcaMethodID methodID, Ocp1OutboundParameters parameters, 
                                            TaskCompletionSource<Ocp1Response> taskCompletionSource)
        {
            // compute pdu size and construct message body
            var pduSize = new OcaUInt32(16);
            // pduSize starts at 16 and grows by each parameter's encoded size. With an empty
            // parameter list, 16 plus the count byte gives 17, written as the command size;
            // EncodeHeader then adds 9, so the header carries 26.
            var msgCount = new OcaUInt16(1);
            var body = new List<byte>();

            // Each command takes a new handle, which the response echoes and which keys
            // outstandingRequests.
            OcaUInt32 hnd = new OcaUInt32();
            hnd.Value = GetNextHandle();
            body.AddRange(hnd.Encode());
            body.AddRange(targetONo.Encode());
            body.AddRange(methodID.DefLevel.Encode());
            body.AddRange(methodID.MethodIndex.Encode());
            // A single Ocp1NullParam is written as its own encoding with no parameter-count byte;
            // any other list, empty ones included, gets a one-byte count followed by each
            // parameter.
            if (parameters.ParameterCount == 1 && parameters.ParameterList[0] is Ocp1NullParam)
            {
                body.AddRange(parameters.ParameterList[0].Encode());
                pduSize.Value += (uint)parameters.ParameterList[0].EncodedSize;
            }
            else
            {
                body.Add(parameters.ParameterCount);
                pduSize.Value++;
                foreach (var item in parameters.ParameterList)
                {
                    body.AddRange(item.Encode());
                    pduSize.Value += (uint) item.EncodedSize;
                }
            }

            // encode msgs, assemble
            body.InsertRange(0, pduSize.Encode());
            // The size field is inserted before EncodeHeader adds the header bytes to pduSize, so
            // it holds the command's size while the header holds that plus 9; inserting the header
            // at index 0 afterwards puts it in front of the size field.
            body.InsertRange(0, EncodeHeader(pduSize, msgType, msgCount));
            // Only Command registers a task; an entry already stored under the same handle is
            // replaced.
            if (msgType == OcpMessageType.Command) 
            {
                outstandingRequests.AddOrUpdate(hnd.Value, taskCompletionSource, (key, oldValue) => taskCompletionSource);
            }

            // return assembled message
            return body;
        }

        #region helpers

        /// <summary>
        /// Returns handles from 1 to 24576: once the counter reaches 24576 it resets to 0 and the
        /// call returns 1, so 0 is never issued. The lock gives concurrent senders distinct values.
        /// </summary>
        private uint GetNextHandle()
        {
            lock (txLock)
            {
                if (handle >= 24576) handle = 0;
                return ++handle;
            }
        }

        /// <summary>
        /// Encodes the OCP.1 message header.
        /// </summary>
        /// <param name="pduSize">The pdu size, incremented by the header size.</param>
        /// <param name="msgType">The message type.</param>
        /// <param name="msgCount">The message count.</param>
        private byte[] EncodeHeader(OcaUInt32 pduSize, OcpMessageType msgType, OcaUInt16 msgCount)
        {
            // The pdu size covers everything after the sync byte, so the 9 header bytes are added
            // here to the body size the caller passes. The header is written as sync byte,
            // version, pdu size, type byte and message count, 10 bytes in all.
            pduSize.Value += OCP1_HEADER_SIZE;

            var header = new List<byte>();
            header.AddRange(SYNC_VAL.Encode());
            header.AddRange(PROTOCOL_VERSION.Encode());
            header.AddRange(pduSize.Encode());
            header.Add((byte)msgType);
            header.AddRange(msgCount.Encode());

            return header.ToArray();
        }

        #endregion


        #region keep-alive handling

        /// <summary>
        /// Stops itself once the gateway is no longer connected; otherwise sends a heartbeat, which
        /// only happens after an interval with no other send because SendMessage restarts this
        /// timer.
        /// </summary>
        private void KeepAliveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!isConnected) keepAliveTimer.Stop();
            else SendKeepAlive();
        }

        private void SendKeepAlive()
        {
            // A 2-byte payload plus the 9 header bytes gives a pdu size of 11 and a 12-byte
            // message, OCP1_MINIMUM_SIZE. The payload is the interval in whole seconds: the
            // default 5000 ms sends 5, and 1500 ms would send 1.
            OcaUInt32 pduSize = new OcaUInt32(2);
            OcaUInt16 msgCount = new OcaUInt16(1);
            OcaUInt16 payload = new OcaUInt16((ushort)(keepAliveTimer.Interval / 1000));

            var msg = new List<byte>();
            msg.AddRange(EncodeHeader(pduSize, OcpMessageType.KeepAlive, msgCount));
            msg.AddRange(payload.Encode());

            // Sent on the fast path so heartbeats bypass the command queue and never set
            // waitingForAnswer.
            EnqueueMessage(msg, true);
        }

        #endregion

        #region queueing, sending & receiving messages

        /// <summary>
        /// Fast messages go straight to the socket. Others join the queue and are sent at once only
        /// if no earlier command awaits its answer; otherwise DequeueNextMessage sends them when a
        /// response arrives or the answer timer fires.
        /// </summary>
        private void EnqueueMessage(List<byte> message, bool fast)
        {
            if (fast) SendMessage(message.ToArray(), true);
            else
            {
                txQueue.Enqueue(message);
                if (!waitingForAnswer) DequeueNextMessage();
            }
        }

        private void DequeueNextMessage()
        {
            // Clearing waitingForAnswer and stopping the answer timer marks the previous command
            // as done, whether a response arrived or it timed out.
            waitingForAnswer = false;
            waitingForAnswerTimer.Stop();

            // When disconnected nothing is sent and the busy state is left as it is.
            if (!isConnected) return;

            List<byte> msg = null;
            if (txQueue.TryDequeue(out msg))
            {
                // At most one command is sent per call; the busy check below sees the count after
                // this dequeue.
                if (msg.Count > 0) SendMessage(msg.ToArray(), false);
            }

            // update busy state
            if (txQueue.Count > IS_BUSY_THRESHOLD && !isBusy)
            {
                isBusy = true;
                OnIsBusyChanged(new OcpIsBusyEventArgs(true));
            }
            else if (txQueue.Count == 0 && isBusy)
            {
                isBusy = false;
                OnIsBusyChanged(new OcpIsBusyEventArgs(false));
            }
        }

        private void SendMessage(byte[] message, bool fast)
        {
            // only lock/sequence if command requires a response
            if (!fast)
            {
                waitingForAnswer = true;
                // The handle follows the 10-byte header and the 4-byte command size.
                sentHandle = Codec.ToUInt32(message, 14);
                if (!waitingForAnswerTimer.Enabled) waitingForAnswerTimer.Start();
            }

            try
            {
                // Restarting the keep-alive timer on every send, fast or not, postpones the next
                // heartbeat by a full interval.
                keepAliveTimer.Stop();
                keepAliveTimer.Start();

                // Started only when not already running, at three keep-alive intervals: with the
                // default 5000 ms it fires 15000 ms after a send unless DataReceivedCallback stops
                // it first.
                if (!lostConnectionTimer.Enabled)
                {
                    lostConnectionTimer.Interval = keepAliveTimer.Interval * 3;
                    lostConnectionTimer.Start();
                }
                // Completion is reported through DataSentCallback. If this throws, the error is
                // logged and the command stays marked as awaiting its answer, so the answer timer
                // deals with it.
                transport.SendDataAsync(message);
            }
            catch (Exception ex)
            {
                LogException(ex.ToString());
            }
        }


        /// <summary>
        /// Each expiry counts one lost answer. On the first and second, the caller awaiting the
        /// last sent handle is cancelled and the next queued command is sent; the third with no
        /// data received in between drops the connection instead.
        /// </summary>
        private void WaitingForAnswerTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lostMsgCounter++;
            if (lostMsgCounter > 2)
            {
                ConnectionLost();
            }
            else
            {
                LogWarning(
                    string.Format(
                        "OCP.1 Error: Device at {0}:{1} timed out waiting for an answer - the last message has been discarded!",
                        IPAddress, Port));
                // The caller awaiting the discarded command is cancelled rather than left waiting.
                if (outstandingRequests.TryRemove(sentHandle, out var abandoned)) abandoned.TrySetCanceled();

                DequeueNextMessage();
            }
        }

        /// <summary>
        /// Handles data sent from the local endpoint to the remote endpoint.
        /// </summary>
        void ITcpClientObserver.DataSentCallback(object sender, TcpDataTransferEventArgs e)
        {
            // A non-zero socket error counts as a failure even when the result reports no error.
            // Buffers up to 1024 bytes are logged in hex, larger ones only by length.
            if (e.Result != TransportResult.NoError || e.SocketError != 0)
            {
                LogWarning(string.Format("OCP.1 Error: Tx Command sent to {0} failed, Result Code = {1}, Socket Error Code = {2}", e.RemoteEP, e.Result, e.SocketError));
            }
            else
            {
                if (e.Buffer.Length <= 1024) LogVerbose(string.Format("OCP.1 Tx Command sent to {0} = {1}", e.RemoteEP, BitConverter.ToString(e.Buffer).Replace("-", " ")));
                else LogVerbose(string.Format("OCP.1 Tx Command sent to {0} = {1} bytes sent", e.RemoteEP, e.Buffer.Length));
            }
        }

        /// <summary>
        /// Holds inbound bytes that do not yet form a whole message between receive callbacks;
        /// guarded by rxLock.
        /// </summary>
        private readonly List<byte> rxBuffer = new List<byte>(RX_BUFFER_SIZE);
        private readonly object rxLock = new object();
        private bool isDisposed = false;

        /// <summary>
        /// Handles data received by the local endpoint from the remote endpoint.
        /// </summary>
        void ITcpClientObserver.DataReceivedCallback(object sender, TcpDataTransferEventArgs e)
        {
            // Any data, even malformed, shows the device is alive: the lost-connection timer is
            // stopped and the answer-timeout count reset.
            lostConnectionTimer.Stop();
            lostMsgCounter = 0;

            // parse the message
            OcaUInt32 pduSize = new OcaUInt32();
            OcpMessageType msgType;
            List<StateObject> messageList = new List<StateObject>();

            try
            {
                if (e.Result == TransportResult.NoError && e.Buffer !=null && e.Buffer.Length > 0)
                {
                    // A chunk shorter than the smallest message is only accepted when it continues
                    // a partial message; otherwise it is dropped without touching the buffer.
                    if (!waitingForStream && e.Buffer.Length < OCP1_MINIMUM_SIZE)
                    {
                        LogWarning("OCP.1 Error: Incomplete message received from " + e.RemoteEP.ToString());
                        return;
                    }
                    lock (rxLock)
                    {
                        rxBuffer.AddRange(e.Buffer);
                    }

                    lock (rxLock)
                    {
                        while (rxBuffer.Count > 0)
                        {
                            // Every loop pass starts at a message boundary, so byte 0 must be the
                            // sync byte. A mismatch clears the whole buffer and returns, so
                            // messages already cut from this chunk are not decoded either.
                            if (rxBuffer[0] != SYNC_VAL.Value)
                            {
                                LogWarning(string.Format("OCP.1 Error: SyncVal mismatch from {0}", e.RemoteEP));
                                rxBuffer.Clear();
                                return;
                            }

                            // check if a complete header has been received, stop if not
                            if (rxBuffer.Count < OCP1_HEADER_SIZE)
                            {
                                // The size at bytes 3 to 6 and the type at byte 7 must be buffered
                                // before they are read; with fewer bytes the loop waits for the
                                // next chunk.
                                waitingForStream = true;
                                break;
                            }

                            // decode the pdu size
                            pduSize.Decode(rxBuffer.GetRange(3, 4).ToArray(), 0);

                            // reject pdu sizes that cannot form a valid message or exceed the receive buffer
                            if (pduSize.Value < OCP1_MINIMUM_SIZE - 1 || pduSize.Value >= RX_BUFFER_SIZE)
                            {
                                // Accepted pdu sizes run from 11, a keep-alive's, to 32767, so a
                                // message spans 12 to 32768 bytes. A bad size leaves no way to
                                // find the next message, so the buffer is cleared and messages
                                // already cut are not decoded.
                                LogWarning(string.Format("OCP.1 Error: Invalid pdu size from {0}", e.RemoteEP));
                                rxBuffer.Clear();
                                waitingForStream = false;
                                return;
                            }

                            // check if a complete message has been received, stop if not
                            if (rxBuffer.Count < pduSize.Value + 1)
                            {
                                // A message spans pdu size plus one bytes: a keep-alive with pdu
                                // size 11 needs 12 buffered bytes, and with fewer the loop stops
                                // and keeps them for the next chunk.
                                waitingForStream = true;
                                break;
                            }

                            OcaUInt16 protocolVersion = new OcaUInt16();
                            // A message with another protocol version is skipped whole by its pdu
                            // size, and parsing continues with the next one.
                            protocolVersion.Decode(rxBuffer.GetRange(1, 2).ToArray(), 0);
                            if (protocolVersion.Value != PROTOCOL_VERSION.Value)
                            {
                                LogWarning(string.Format("OCP.1 Error: Unsupported OCP.1 protocol version from {0}", e.RemoteEP));
                                rxBuffer.RemoveRange(0, (int)pduSize.Value + 1);
                                continue;
                            }

                            // check if type is known
                            if (rxBuffer[7] < (byte) OcpMessageType.Command || rxBuffer[7] > (byte) OcpMessageType.KeepAlive)
                            {
                                // The range check accepts every byte value from Command to
                                // KeepAlive, so it depends on the accepted message types
                                // having contiguous enum values.
                                LogWarning(string.Format("OCP.1 Error: Unknown pdu type from {0}", e.RemoteEP));
                                // As with a version mismatch, the message is skipped by its size
                                // instead of clearing the buffer.
                                rxBuffer.RemoveRange(0, (int) pduSize.Value + 1);
                                continue;
                            }

                            // we have a full message, lets process it
                            msgType = (OcpMessageType) rxBuffer[7];
                            // The copy includes the sync byte, so within StateObject.Message the
                            // type is at offset 7 and the message count at offset 8.
                            var msg = new StateObject(e.RemoteEP.ToString(), msgType, rxBuffer.GetRange(0, (int) pduSize.Value + 1).ToArray());
                            messageList.Add(msg);
                            rxBuffer.RemoveRange(0, (int) pduSize.Value + 1);
                        }
                    }

                    // Messages are decoded after rxLock is released, so observer handlers and
                    // completed tasks do not run while the receive buffer is locked.
                    foreach (var msg in messageList)
                    {
                        DecodeMessage(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Decodes the OCP.1 message.
        /// </summary>
        /// <param name="so">The state object.</param>
        private void DecodeMessage(StateObject so)
        {
            switch (so.MessageType)
            {
                case OcpMessageType.CommandNR:
                case OcpMessageType.Command:
                    DecodeCommand(so);
                    break;
                case OcpMessageType.Notification:
                    if (so.Message.Length <= 1024) LogVerbose("OCP.1 Rx Notification from " + so.Address + " = " + BitConverter.ToString(so.Message).Replace("-", " "));
                    else LogVerbose(string.Format("OCP.1 Rx Notification from {0} = {1} bytes received", so.Address, so.Message.Length));
                    DecodeNotification(so);
                    break;
                case OcpMessageType.Response:
                    if (so.Message.Length <= 1024) LogVerbose("OCP.1 Rx Response from " + so.Address + " = " + BitConverter.ToString(so.Message).Replace("-", " "));
                    else LogVerbose(string.Format("OCP.1 Rx Response from {0} = {1} bytes received", so.Address, so.Message.Length));
                    // The next queued command is sent as soon as any response message arrives,
                    // before the response is matched to a handle.
                    DequeueNextMessage();
                    DecodeResponse(so);
                    break;
                case OcpMessageType.KeepAlive:
                    DecodeKeepAlive(so);
                    break;
            }
        }

        /// <summary>
        /// Decodes the OCP.1 Command message (not implemented as no support for receiving commands).
        /// </summary>
        /// <param name="so">The message state object.</param>
        private void DecodeCommand(StateObject so)
        {
            // Inbound commands are only logged; the device gets no reply.
            LogDebug("OCP.1 Error: Controller does not support commands from the remote device");
        }

        /// <summary>
        /// Decode the OCP.1 notification message.
        /// </summary>
        /// <param name="so">The message state object.</param>
        private void DecodeNotification(StateObject so)
        {
            try
            {
                // message count
                int i = 8;
                // Bytes 8 and 9 of the message, sync byte included, hold the message count; the
                // notifications start right after it at offset 10.
                OcaUInt16 msgCount = new OcaUInt16();
                msgCount.Decode(so.Message, i);
                i += msgCount.EncodedSize;

                // A count of 0 is logged and the whole message ignored.
                if (msgCount.Value < 1)
                {
                    LogWarning("OCP.1 Error: Invalid notification message count from " + so.Address);
                    return;
                }

                // decode each notification from its own bytes (its parameters run to the end of
                // what it is given), then move past it
                for (int j = 0; j < msgCount.Value; j++)
                {
                    // Each notification begins with its own 4-byte size counted from its first
                    // byte, so the slice of ntfSize bytes from i is that notification alone and i
                    // plus its size is the next. For example, at i = 10 with size 20 the next
                    // starts at 30.
                    var ntfSize = new OcaUInt32();
                    ntfSize.Decode(so.Message, i);
                    var ntf = new Ocp1Notification();
                    ntf.Decode(so.Message.Skip(i).Take((int)ntfSize.Value).ToArray(), 0);
                    i += (int)ntfSize.Value;
                    // Each notification is raised as soon as it is decoded, so if a later one
                    // fails, the earlier ones have already been delivered before the catch logs
                    // the error.
                    OnNotificationReceived(new Ocp1NtfEventArgs(ntf));
                }
            }
            catch (Exception ex)
            {
                LogWarning("OCP.1 Error: Invalid notification message from " + so.Address);
                LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Decodes the OCP.1 response message..
        /// </summary>
        /// <param name="so">The message state object.</param>
        private void DecodeResponse(StateObject so)
        {
            try
            {
                // message count
                int i = 8;
                OcaUInt16 msgCount = new OcaUInt16();
                msgCount.Decode(so.Message, i);
                i += 2;

                if (msgCount.Value < 1)
                {
                    LogWarning("OCP.1 Error: Invalid response message count from " + so.Address);
                    return;
                }

                // decode each response
                for (int j = 0; j < msgCount.Value; j++)
                {
                    // each response from its own bytes (its parameters run to the end of what it
                    // is given), then move past it
                    var rspSize = new OcaUInt32();
                    // Responses are sliced by their own 4-byte size exactly as notifications are
                    // in DecodeNotification.
                    rspSize.Decode(so.Message, i);
                    var rsp = new Ocp1Response();
                    rsp.Decode(so.Message.Skip(i).Take((int)rspSize.Value).ToArray(), 0);
                    i += (int)rspSize.Value;

                    TaskCompletionSource<Ocp1Response> taskCompletionSource = null;
                    // TryRemove takes the entry out, so the same task cannot be completed twice. A
                    // response with no waiting task, such as one whose command already timed out,
                    // ends processing of any further responses in this message.
                    if (outstandingRequests.TryRemove(rsp.Handle.Value, out taskCompletionSource))
                    {
                        taskCompletionSource.SetResult(rsp);
                    }
                    else
                    {
                        LogWarning("OCP.1 Error: No matching request for response from " + so.Address);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWarning("OCP.1 Error: Invalid response message from " + so.Address);
                LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Decodes the heartbeat message.
        /// </summary>
        /// <param name="so">The OCP message payload.</param>
        private void DecodeKeepAlive(StateObject so)
        {
            try
            {
                // check pdu size
                int pduSize = so.Message.Length;

                // A keep-alive is 12 bytes with a 2-byte payload in seconds or 14 bytes with a
                // 4-byte payload in milliseconds; any other length is logged but still decoded, as
                // the 4-byte form.
                if (pduSize != OCP1_MINIMUM_SIZE && pduSize != 14)
                {
                    LogWarning("OCP.1 Error: Invalid heartbeat message length from " + so.Address);
                }

                // check msg count
                int i = 8;
                OcaUInt16 msgCount = new OcaUInt16();
                msgCount.Decode(so.Message, i);
                i += 2;
                if (msgCount.Value != 1)
                {
                    LogWarning("OCP.1 Error: Invalid heartbeat message count from " + so.Address);
                }

                int heartbeatIntervalMs = 0;
                // For example, 12 bytes with payload 5 gives 5000 ms, and 14 bytes with payload
                // 2500 gives 2500 ms. A 4-byte value above int.MaxValue turns negative in the cast
                // and is rejected below.
                if (pduSize == OCP1_MINIMUM_SIZE)
                {
                    OcaUInt16 payload = new OcaUInt16();
                    payload.Decode(so.Message, i);
                    heartbeatIntervalMs = payload.Value * 1000;
                }
                else
                {
                    OcaUInt32 payload = new OcaUInt32();
                    payload.Decode(so.Message, i);
                    heartbeatIntervalMs = (int)payload.Value;
                }

                // the lost connection timer runs at three times the keep-alive interval
                if (heartbeatIntervalMs <= 0 || heartbeatIntervalMs > int.MaxValue / 3)
                {
                    LogWarning("OCP.1 Error: Invalid heartbeat interval from " + so.Address);
                    return;
                }

                // The device's interval replaces the local one, so later heartbeats, their
                // payload, and the lost-connection timeout set when that timer next starts all
                // follow it; a running timer is restarted so the new interval applies from now.
                if (keepAliveTimer.Interval != heartbeatIntervalMs)
                {
                    // if we already have an interval, stop and start to apply the new interval
                    if (keepAliveTimer.Enabled)
                    {
                        keepAliveTimer.Stop();
                        keepAliveTimer.Interval = heartbeatIntervalMs;
                        keepAliveTimer.Start();
                    }
                    else
                    {
                        keepAliveTimer.Interval = heartbeatIntervalMs;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWarning("OCP.1 Error: Invalid heartbeat from " + so.Address);
                LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Publicly-facing Dispose for normal calls.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Implements custom dispose activities.
        /// </summary>
        /// <param name="disposing">Whether or not the class is being disposed normally (as opposed to due to an exception).</param>
        protected virtual void Dispose(bool disposing)
        {
            // isDisposed makes repeated calls do nothing. The transport stops reporting to this
            // gateway before it is disposed, each timer's Elapsed handler is removed before the
            // timer is disposed, and observers are detached last.
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (transport != null)
                    {
                        transport.RemoveObserver(this);
                        transport.Dispose();
                    }
                    if (keepAliveTimer != null)
                    {
                        keepAliveTimer.Elapsed -= KeepAliveTimerElapsed;
                        keepAliveTimer.Dispose();
                    }
                    if (waitingForAnswerTimer != null)
                    {
                        waitingForAnswerTimer.Elapsed -= WaitingForAnswerTimerElapsed;
                        waitingForAnswerTimer.Dispose();
                    }
                    if (lostConnectionTimer != null)
                    {
                        lostConnectionTimer.Elapsed -= LostConnectionTimerElapsed;
                        lostConnectionTimer.Dispose();
                    }

                    ClearObservers();
                }
                isDisposed = true;
            }
        }

        /// <summary>
        /// The explicit interface implementation runs the same disposal as the public Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion

        #endregion
    }
}
