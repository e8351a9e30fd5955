/*
 * Runs the server side of OCP.1 over a TCP transport: Ocp1Server creates one Ocp1Client per
 * session when the transport reports a connection, and routes each received payload to that
 * session's client by session id. The client appends the bytes to its own buffer and cuts out
 * complete frames, each a sync byte, a nine-byte header and a body. It checks each frame's
 * version, type and count, then raises one event per command or notification in the body. A
 * keep-alive from the peer sets up two timers on the client: one sends heartbeats back, and the
 * other raises ClientMissing, after which the server drops the session, disconnects it and
 * disposes the client. Disconnects reported by the transport also remove and dispose the client.
 */
using System.Net;
using System.Net.Sockets;
using System.Collections.Concurrent;

using System;
using System.Linq;

using System.Diagnostics;
using System.Timers;
using System.Collections.Generic;

using Minonia.Transport;
using Minonia.Transport.TCP;
using Minonia.Utilities;

using Minonia.AES70.OcaCore;

namespace Minonia.AES70.Ocp1
{
    /// <summary>
    /// Holds the receive buffer, keep-alive state and timers of one TCP session; Ocp1Server creates
    /// and disposes it and feeds it payloads through ProcessIncomingMessage.
    /// </summary>
    internal class Ocp1Client : LoggingRoot, IDisposable
    {
        #region Constants

        /// <summary>
        /// Initial capacity only; the list grows past it when more bytes are buffered.
        /// </summary>
        private const int RX_BUFFER_SIZE = 65536;

        /// <summary>
        /// Header length after the sync byte; the header is read from buffer offsets 1 to 9.
        /// </summary>
        private const int OCP1_HEADER_SIZE = 9;
        /// <summary>
        /// Fewest buffered bytes before a fresh frame is parsed; checked only while
        /// waitingForStream is false.
        /// </summary>
        private const int OCP1_MINIMUM_SIZE = 12;

        /// <summary>
        /// Required value of the first byte of each frame; a mismatch discards the whole buffer.
        /// </summary>
        private const int SYNC_VAL = 59;
        /// <summary>
        /// Frames with any other version are skipped whole.
        /// </summary>
        private const int PROTOCOL_VERSION = 1;

        #endregion

        #region Declarations
        private TcpServer transport;
        
        private IPEndPoint clientEndPoint;
        /// <summary>
        /// Key of this client in the server's dictionary and the id passed to SendAsync.
        /// </summary>
        private int sessionId;

        /// <summary>
        /// Guards the copy of event delegates in the On* methods.
        /// </summary>
        private object eventLock = new object();

        /// <summary>
        /// Bytes received but not yet consumed; each frame is parsed from index 0, and consumed
        /// frames are removed from the front.
        /// </summary>
        private List<byte> rxBuffer = new List<byte>(RX_BUFFER_SIZE);
        /// <summary>
        /// Last keep-alive received; its HeartbeatTime sets the timers, and this same object is
        /// re-encoded for each heartbeat sent.
        /// </summary>
        private Ocp1KeepAlive heartbeat = new Ocp1KeepAlive();

        /// <summary>
        /// Both timers stay null until the first keep-alive arrives, which is why SendMessage and
        /// Dispose test for null.
        /// </summary>
        private System.Timers.Timer keepAliveTimer;
        /// <summary>
        /// Runs for three heartbeat intervals; every incoming payload stops it and the next send
        /// starts it again, so it elapses only if nothing arrives within that time after a send.
        /// </summary>
        private System.Timers.Timer lostConnectionTimer;

        /// <summary>
        /// Set when a frame is incomplete; nothing here sets it back to false, so after the first
        /// wait the minimum-size check is skipped.
        /// </summary>
        private bool waitingForStream = false;

        private List<IOcpCommandObserver> commandObservers = new List<IOcpCommandObserver>();
        private List<IOcpNotificationObserver> notificationObservers = new List<IOcpNotificationObserver>();

        #endregion

        #region Events

        public event EventHandler ClientMissing; //If lost connection timer expires
        /// <summary>
        /// Copies the delegate under eventLock so the test and the call see one snapshot, then
        /// hands it to EventMarshaller.Marshall; the early null test skips the lock when nobody is
        /// subscribed.
        /// </summary>
        protected virtual void OnClientMissing()
        {
            if (ClientMissing == null)
                return;

            EventHandler localEvent = null;
            lock (eventLock)
            {
                localEvent = ClientMissing;
            }

            if (localEvent != null)
                EventMarshaller.Marshall(localEvent, this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised once per command decoded from a Command or CommandNR frame, in frame order.
        /// </summary>
        public event EventHandler<Ocp1CmdEventArgs> CommandReceived;
        /// <summary>
        /// Same snapshot pattern as OnClientMissing.
        /// </summary>
        protected virtual void OnCommandReceived(Ocp1CmdEventArgs e)
        {
            if (CommandReceived == null)
                return;

            EventHandler<Ocp1CmdEventArgs> localEvent = null;
            lock (eventLock)
            {
                localEvent = CommandReceived;
            }

            if (localEvent != null)
                EventMarshaller.Marshall(localEvent, this, e);
        }

        /// <summary>
        /// Raised once per notification decoded from a Notification frame.
        /// </summary>
        public event EventHandler<Ocp1NtfEventArgs> NotificationReceived;
        /// <summary>
        /// Same snapshot pattern as OnClientMissing.
        /// </summary>
        protected virtual void OnNotificationReceived(Ocp1NtfEventArgs e)
        {
            if (NotificationReceived == null)
                return;

            EventHandler<Ocp1NtfEventArgs> localEvent = null;
            lock (eventLock)
            {
                localEvent = NotificationReceived;
            }

            if (localEvent != null)
                EventMarshaller.Marshall(localEvent, this, e);
        }

        #endregion

        #region Properties

        public int SessionId
        {
            get { return sessionId; }
        }

        public IPEndPoint ClientEndPoint
        {
            get { return clientEndPoint; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores its arguments; ProcessKeepAlive creates the timers later.
        /// </summary>
        public Ocp1Client(TcpServer transport, IPEndPoint clientEndPoint, int sessionId)
        {
            this.transport = transport;
            this.clientEndPoint = clientEndPoint;
            this.sessionId = sessionId;
        }

        #endregion

        #region Timer Methods

        /// <summary>
        /// Fires each time the interval passes while the timer runs, since AutoReset keeps its
        /// default of true; the server copes with repeats because its TryRemove succeeds only once.
        /// </summary>
        private void LostConnectionTimerElapsed(object sender, ElapsedEventArgs e)
        {
            //If we can't restart the timer with a keep a lived the server should hangup the client connection
            OnClientMissing();
        }

        #endregion

        #region Message processing methods

		/// <summary>
		/// Every outgoing message passes through here so the timers follow traffic.
		/// </summary>
		private void SendMessage(byte[] message)
		{
		    try
		    {
                // Stop then Start restarts the countdown, so the next heartbeat goes out a full
                // interval after this send.
                if (keepAliveTimer != null && keepAliveTimer.Enabled)
                {
                    keepAliveTimer.Stop();
                    keepAliveTimer.Start();
                }
                
                // Armed only if not already running, so repeated sends do not push back the
                // deadline; only incoming data stops it.
                if (lostConnectionTimer != null && !lostConnectionTimer.Enabled)
                    lostConnectionTimer.Start();

			    // Exceptions from this call or the timer calls above are logged and not rethrown
			    // to the caller or the timer thread.
			    transport.SendAsync(sessionId, message);
		    }
            catch (Exception ex)
		    {
		        LogException(ex.ToString());
		    }
		}

        /// <summary>
        /// Parses as many complete frames as the buffer holds and stops at the first incomplete
        /// one, keeping its bytes for the next payload.
        /// </summary>
        public void ProcessIncomingMessage(TcpPayloadEventArgs e)
        {
            //Restart timeout logic
            if (lostConnectionTimer != null)
                lostConnectionTimer.Stop();

            int index = 0;
            // Appending joins a frame that TCP split across reads before parsing starts.
            rxBuffer.AddRange(e.Payload);

            while (rxBuffer.Count > 0)
            {
                //Each message starts at the beginning of the buffer
                index = 0;

                #region Check if we have enough data in the buffer

                // A fresh frame needs at least 12 buffered bytes; with 5 buffered the method
                // returns and waits.
                if ((!waitingForStream) && (rxBuffer.Count < OCP1_MINIMUM_SIZE))
                {
                    // The start of a message that TCP has split: kept until the rest arrives.
                    waitingForStream = true;
                    return;
                }

                #endregion

                #region SyncVal Verification

                // A bad first byte leaves no way to find the next frame boundary, so everything
                // buffered is dropped.
                if (rxBuffer[0] != SYNC_VAL)
                {
                    LogWarning(string.Format("OCP.1 Error: SyncVal mismatch from {0}, message has been discarded", e.RemoteEndPoint));
                    rxBuffer.Clear();
                    return;
                }

                #endregion

                //Start processing after SyncVal
                index += 1;

                #region Process header

                // The sync byte plus the header, 10 bytes, must be present before decoding; this
                // matters when the minimum-size check was skipped.
                if (rxBuffer.Count < OCP1_HEADER_SIZE + 1)
                {
                    waitingForStream = true;
                    return;
                }

                Ocp1Header header = new Ocp1Header();
                // Copies header bytes 1 to 9 into a new array so Decode reads them from offset 0.
                header.Decode(rxBuffer.GetRange(1, OCP1_HEADER_SIZE).ToArray(), 0);

                //Move beyond header
                index += OCP1_HEADER_SIZE;

                //Determine message size
                int messageSize = header.MessageSize;

                // MessageSize counts the header and body but not the sync byte, so it can be no
                // smaller than the header.
                if (messageSize < OCP1_HEADER_SIZE)
                {
                    LogWarning(string.Format("OCP.1 Error: Invalid message size from {0}, message has been discarded", e.RemoteEndPoint));
                    rxBuffer.Clear();
                    return;
                }

                #endregion

                #region Check if the size of the buffer is valid for stream mode

                // Example: MessageSize 20 needs 21 buffered bytes; with 18 bytes the frame waits
                // for more data.
                if (rxBuffer.Count - 1 < messageSize)
                {
                    waitingForStream = true;
                    return;
                }

                #endregion

                #region Verify protocol version

                // Checked only once the whole frame is buffered, so the bad frame can be skipped
                // without losing the ones after it.
                if (header.ProtocolVersion != PROTOCOL_VERSION)
                {
                    LogWarning(string.Format("OCP.1 Error: Unsupported OCP.1 protocol version from {0}, message has been discarded", e.RemoteEndPoint));
                    // A whole frame is messageSize + 1 bytes including the sync byte; removing it
                    // lets the loop go on with the next frame.
                    rxBuffer.RemoveRange(0, messageSize + 1);

                    //Reset marker after removal
                    index = 0;

                    continue;
                }

                #endregion

                #region Check for unkown message types

                // Any type outside the range from 0 up to KeepAlive is skipped like a bad version.
                if ((int)header.MessageType < 0 || header.MessageType > OcpMessageType.KeepAlive)
                {
                    LogWarning(string.Format("OCP.1 Error: Unknown message type from {0}, message has been discarded", e.RemoteEndPoint));
                    rxBuffer.RemoveRange(0, messageSize + 1);

                    //Reset marker after removal
                    index = 0;

                    continue;
                }

                #endregion

                #region Verify message count

                // A frame must carry at least one item.
                if (header.MessageCount < 1)
                {
                    LogWarning(string.Format("OCP.1 Error: Invalid message count from {0}, message has been discarded", e.RemoteEndPoint));
                    rxBuffer.RemoveRange(0, messageSize + 1);

                    //Reset marker after removal
                    index = 0;

                    continue;
                }

                #endregion

                // The body starts at index 10 and is messageSize - 9 bytes long; MessageSize 20
                // gives 11 bytes from offset 10.
                byte[] message = rxBuffer.GetRange(index, messageSize - OCP1_HEADER_SIZE).ToArray();
                // The frame leaves the buffer before dispatch, so event handlers run with the
                // buffer already advanced.
                rxBuffer.RemoveRange(0, messageSize + 1);
            
                switch(header.MessageType)
                {
                    // Both command kinds are handled alike here; this class sends no response.
                    case(OcpMessageType.CommandNR):
                    case(OcpMessageType.Command):
                        #region Iterate commands
                        index = 0;
                        for(int i=0; i<header.MessageCount; i++)
                        {
                            // The body ran out before MessageCount items were read.
                            if (index >= message.Length)
                            {
                                LogWarning(string.Format("OCP.1 Error: Invalid command size from {0}, remaining commands have been discarded", e.RemoteEndPoint));
                                break;
                            }

                            Ocp1Command cmd = new Ocp1Command();
                            cmd.Decode(message, index);
                            // CommandSize covers the whole command, so adding it moves index to
                            // the next one; a zero size would loop in place and an oversized one
                            // would read past the body, so the rest is dropped.
                            int commandSize = (int)cmd.CommandSize.Value;

                            if (commandSize <= 0 || commandSize > message.Length - index)
                            {
                                LogWarning(string.Format("OCP.1 Error: Invalid command size from {0}, remaining commands have been discarded", e.RemoteEndPoint));
                                break;
                            }

                            index += commandSize;

                            OnCommandReceived(new Ocp1CmdEventArgs(cmd));
                        }
                        #endregion
                        break;
                    // Decoded the same way as commands, one NotificationSize at a time.
                    case(OcpMessageType.Notification):
                        #region Iterate notifications
                        index = 0;
                        for(int i=0; i<header.MessageCount; i++)
                        {
                            if (index >= message.Length)
                            {
                                LogWarning(string.Format("OCP.1 Error: Invalid notification size from {0}, remaining notifications have been discarded", e.RemoteEndPoint));
                                break;
                            }

                            Ocp1Notification ntf = new Ocp1Notification();
                            ntf.Decode(message, index);
                            int notificationSize = (int)ntf.NotificationSize.Value;

                            // Same bounds rule as for commands, using NotificationSize.
                            if (notificationSize <= 0 || notificationSize > message.Length - index)
                            {
                                LogWarning(string.Format("OCP.1 Error: Invalid notification size from {0}, remaining notifications have been discarded", e.RemoteEndPoint));
                                break;
                            }

                            index += notificationSize;

                            OnNotificationReceived(new Ocp1NtfEventArgs(ntf));
                        }
                        #endregion
                        break;
                    // Responses are dropped without processing.
                    case(OcpMessageType.Response):
                        break;
                    case(OcpMessageType.KeepAlive):
                        #region Extract keep alive
                        index = 0;

                        // Overwrites the stored heartbeat, decoded from body offset 0 whatever
                        // MessageCount says.
                        heartbeat.Decode(message, index);
                        ProcessKeepAlive();
                        #endregion
                        break;
                }
            }
        }

        #endregion

        #region KeepAlive methods

        /// <summary>
        /// Sends the stored keep-alive each interval; SendMessage also restarts this timer.
        /// </summary>
        private void KeepAliveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            SendMessage(heartbeat.Encode());
        }

        /// <summary>
        /// Runs on every keep-alive frame; the first call creates the timers.
        /// </summary>
        public void ProcessKeepAlive()
        {
            // Both timers are created together, so later null tests on keepAliveTimer cover both.
            if(keepAliveTimer == null)
            {
                keepAliveTimer = new System.Timers.Timer();
                keepAliveTimer.Elapsed += KeepAliveTimerElapsed;

                lostConnectionTimer = new System.Timers.Timer();
                lostConnectionTimer.Elapsed += LostConnectionTimerElapsed;
            }

            // Only a changed heartbeat time retunes the timers and answers at once; the Timer
            // Interval setter throws ArgumentException for zero or less, and that would leave
            // ProcessIncomingMessage.
            if(keepAliveTimer.Interval != heartbeat.HeartbeatTime)
            {
                keepAliveTimer.Stop();
                keepAliveTimer.Interval = heartbeat.HeartbeatTime;
                // Example: HeartbeatTime 1000 gives intervals of 1000 and 3000, read by Timer as
                // milliseconds.
                lostConnectionTimer.Interval = heartbeat.HeartbeatTime * 3;
                keepAliveTimer.Start();

                // Answers at once, so the peer gets a keep-alive before the first interval
                // elapses.
                SendMessage(heartbeat.Encode());
            }
        }

        #endregion

        #region IDisposable Methods

        private bool disposedValue = false; //To detect redundant calls

        /// <summary>
        /// Only the timers need releasing; both exist whenever keepAliveTimer does.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Handlers are removed before Dispose so later ticks no longer call into this
                    // client.
                    if (keepAliveTimer != null)
                    {
                        keepAliveTimer.Elapsed -= KeepAliveTimerElapsed;
                        keepAliveTimer.Dispose();

                        lostConnectionTimer.Elapsed -= LostConnectionTimerElapsed;
                        lostConnectionTimer.Dispose();
                    }
                }

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    /// Transport observer that maps session ids to Ocp1Client instances; activeClients is a
    /// ConcurrentDictionary, so transport callbacks and the timer-driven ClientMissing handler can
    /// use it from different threads.
    /// </summary>
    public class Ocp1Server : LoggingRoot, ITcpServerObserver, IDisposable
    {
        #region Declarations

        private TcpServer transport;

        /// <summary>
        /// An entry lives from connect until a disconnect or ClientMissing removes it.
        /// </summary>
        private ConcurrentDictionary<int, Ocp1Client> activeClients = new ConcurrentDictionary<int, Ocp1Client>();

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the transport and registers this server as its observer; StartServer must still
        /// be called before any session arrives.
        /// </summary>
        public Ocp1Server()
        {
            this.Init();
        }

        #endregion

        #region Member methods


        private void Init()
        {
            // Observer registration comes before Start, so no callback is missed.
            transport = new TcpServer(1234, 10);
            transport.RegisterObserver(this);
        }

        public void StartServer()
        {
            transport.Start();
        }

        public void StopServer()
        {
            transport.Stop();
        }

        public void ClientConnectedCallback(object sender, TcpServerClientEventArgs e)
        {
            Ocp1Client newClient = new Ocp1Client(transport, e.RemoteEndPoint, e.SessionId);
            // On a duplicate session id the new client is neither stored nor subscribed, but the
            // connect message is still logged.
            if (activeClients.TryAdd(e.SessionId, newClient))
            {
                newClient.ClientMissing += this.HandleClientMissing;
            }

            LogVerbose(string.Format("Remote client {0} (Session ID {1}) has connected", e.RemoteEndPoint, e.SessionId));
        }

        /// <summary>
        /// The sender is the client that raised the event.
        /// </summary>
        private void HandleClientMissing(object sender, EventArgs e)
        {
            Ocp1Client client = (Ocp1Client) sender;

            // TryRemove succeeds once per client, so repeated timer ticks or a racing disconnect
            // callback cannot disconnect or dispose twice.
            if (activeClients.TryRemove(client.SessionId, out _))
            {
                LogVerbose(string.Format("Remote client {0} (Session ID {1}) is missing, server has shut down the connection", client.ClientEndPoint, client.SessionId));

                // The transport is told to drop the session before the client is disposed; a later
                // disconnect callback for it finds no entry.
                transport.DisconnectClient(client.SessionId);
                client.Dispose();
            }
        }

        public void ClientDisconnectedCallback(object sender, TcpServerClientEventArgs e)
        {
            Ocp1Client client;
            
            // Unknown sessions, such as ones already removed after ClientMissing, are ignored.
            if (activeClients.TryRemove(e.SessionId, out client))
            {
                client.Dispose();

                LogVerbose(string.Format("Remote client {0} (Session ID {1}) shut down the connection", e.RemoteEndPoint, e.SessionId));
            }
        }

        public void DataReceivedCallback(object sender, TcpPayloadEventArgs e)
        {
            Ocp1Client client;
            
            // Payloads for sessions without a client are dropped without a log entry.
            if (activeClients.TryGetValue(e.SessionId, out client))
            {
                client.ProcessIncomingMessage(e);

                // Logged after parsing; BitConverter gives 0A-FF and Replace turns it into 0A FF.
                LogVerbose(string.Format("Remote client {0} (Session ID {1}) incoming payload [{2}]", e.RemoteEndPoint, e.SessionId, BitConverter.ToString(e.Payload).Replace("-", " ")));
            }
        }

        public void DataSentCallback(object sender, TcpPayloadEventArgs e)
        {
            Ocp1Client client;

            // Sent data is only logged, and only for known sessions.
            if (activeClients.TryGetValue(e.SessionId, out client))
            {
                LogVerbose(string.Format("Remote client {0} (Session ID {1}) outgoing payload [{2}]", e.RemoteEndPoint, e.SessionId, BitConverter.ToString(e.Payload).Replace("-", " ")));
            }
        }

        #endregion

        #region IDisposable Members

        private bool disposedValue = false;

        /// <summary>
        /// Sets the flag and releases nothing else; the transport is stopped only through
        /// StopServer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing) {}

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
