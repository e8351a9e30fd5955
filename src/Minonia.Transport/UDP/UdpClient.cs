/*
 * Sends and receives UDP datagrams over one IPv4 socket and reports every outcome through the
 * DataSent and DataReceived events. OpenSocket binds the socket, starts a receive that re-arms
 * itself from its own callback, and registers a thread-pool wait on receiveEvent. Receive
 * completions never raise events directly: they put result objects on receiveQueue under
 * receiveLock and signal receiveEvent, and HandleMessages drains the queue on a pool thread and
 * raises DataReceived. Send results are raised on the caller's thread for SendTo and on the
 * completion thread for SendToAsync. CloseSocket clears the open flag first, so completions
 * arriving afterwards return without raising events or re-arming.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Minonia.Transport.Exceptions;
using Minonia.Transport.UDP;
using Minonia.Utilities;

namespace Minonia.Transport.UDP
{
	[Serializable]
	internal class UdpClient : LoggingRoot, IDisposable
	{

		/// <summary>
		/// Size of the buffer each receive uses, and so the most bytes a single DataReceived result
		/// can carry.
		/// </summary>
		private const int MAX_MSG_LENGTH = 1472;
		/// <summary>
		/// Values written to isOpen through Interlocked.Exchange; IsOpen reads any positive value
		/// as open.
		/// </summary>
		private const int SOCKET_CLOSED = 0;
		private const int SOCKET_OPEN = 1;

		#region Public Events
		public event EventHandler<UdpDataTransferEventArgs> DataSent;
		/// <summary>
		/// The null check outside the lock is a fast exit; the delegate is then copied under
		/// eventLock so a concurrent RemoveObserver cannot empty it between check and call, and
		/// handlers run outside the lock.
		/// </summary>
		protected virtual void OnDataSent(UdpDataTransferEventArgs args)
		{
			if (DataSent == null) return;

			EventHandler<UdpDataTransferEventArgs> sentEvent = null;
			lock (eventLock)
			{
				sentEvent = this.DataSent;
			}
			if (sentEvent != null)
			{
				sentEvent(this, args);
			}
		}

		public event EventHandler<UdpDataTransferEventArgs> DataReceived;
		/// <summary>
		/// Same pattern as OnDataSent; it is only called from HandleMessages, so these handlers run
		/// on a thread-pool thread rather than on the socket completion thread.
		/// </summary>
		protected virtual void OnDataReceived(UdpDataTransferEventArgs args)
		{
			if (DataReceived == null) return;

			EventHandler<UdpDataTransferEventArgs> receiveEvent = null;
			lock (eventLock)
			{
				receiveEvent = this.DataReceived;
			}
			if (receiveEvent != null)
			{
				receiveEvent(this, args);
			}
		}

		/// <summary>
		/// Subscribes both callbacks under eventLock; registering the same observer twice makes
		/// each callback run twice per event, and each RemoveObserver call takes away one pair.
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

		#region Member Variables
		/// <summary>
		/// Zero until assigned; OpenSocket refuses to open while it is zero or less.
		/// </summary>
		private int peerPort;
		private IPEndPoint localEndPoint;
		/// <summary>
		/// Guards receiveQueue between the receive callbacks that fill it and HandleMessages, which
		/// drains it.
		/// </summary>
		private System.Object receiveLock = new System.Object();
		/// <summary>
		/// Guards adding, removing and reading the DataSent and DataReceived delegates.
		/// </summary>
		private System.Object eventLock = new System.Object();
		private Socket clientSocket;
		/// <summary>
		/// An int rather than a bool so it can be written with Interlocked.Exchange; read through
		/// IsOpen.
		/// </summary>
		private int isOpen;
		private Queue<UdpDataTransferEventArgs> receiveQueue = new Queue<UdpDataTransferEventArgs>();

		private RegisteredWaitHandle receiveWaitHandle = null;
		/// <summary>
		/// Manual-reset event that stays signaled while queued results wait; HandleMessages resets
		/// it before draining.
		/// </summary>
		private ManualResetEvent receiveEvent = new ManualResetEvent(false);

		private bool isDisposed = false;		
		#endregion

		/// <summary>
		/// Context for one asynchronous send or receive, passed as AsyncState; it holds the socket
		/// captured when the operation began, so completion ends on that socket even if
		/// clientSocket changes, plus the receive buffer that re-arming reuses.
		/// </summary>
		private class StateObject
		{
			internal Socket socket;
			internal IPEndPoint peerIPEndPoint; 
			internal byte[] buffer;
		}

		#region Public Properties
		public Socket ClientSocket
		{
			get { return clientSocket; }
			set { clientSocket = value; }
		}

		public int PeerPort
		{
			get { return peerPort; }
			set 
			{ 
				// Returning early for an unchanged value also skips the open check, so assigning
				// the current port on an open socket does not throw.
				if (peerPort == value) return; // Port already
				if (!PortValidationHelper.ValidatePeerPort(value)) // Validate
					throw new ArgumentOutOfRangeException("value");
				if (IsOpen) // can't change while open
					throw new System.InvalidOperationException(
                        "Peer port cannot be changed once the socket is open.");
				peerPort = value; 
			}
		}

		public bool IsOpen
		{
			get { return isOpen > 0; }
			private set
			{
				// Interlocked.Exchange makes the write atomic and visible to the completion
				// threads that read IsOpen.
				if (value)
					Interlocked.Exchange(ref isOpen, SOCKET_OPEN);
				else
					Interlocked.Exchange(ref isOpen, SOCKET_CLOSED);
			}
		}
		#endregion

		/// <summary>
		/// Leaves peerPort at zero, so PeerPort must be set before OpenSocket; sends that open the
		/// socket on demand fail until it is.
		/// </summary>
		public UdpClient()
		{
			localEndPoint = new IPEndPoint(IPAddress.Any, 0);
		}

		public UdpClient(int peerPort)
		{
			Initialize(new IPEndPoint(IPAddress.Any, 0), peerPort);
		}

		/// <summary>
		/// Chains with host port zero, which lets the system pick the local port at bind time.
		/// </summary>
		public UdpClient(IPAddress adapterIPAddress, int peerPort)
			: this(adapterIPAddress, 0, peerPort)
		{
		}

		public UdpClient(IPAddress adapterIPAddress, int hostPort, int peerPort)
		{
			Initialize(new IPEndPoint(adapterIPAddress, hostPort), peerPort);
		}

		public UdpClient(IPEndPoint localEndPoint, int peerPort)
		{
			Initialize(localEndPoint, peerPort);
		}

		#region Methods
		private void Initialize(IPEndPoint localEndPoint, int peerPort)
		{
			this.localEndPoint = localEndPoint;
			// Goes through the PeerPort setter so the value is validated; IsOpen is still false
			// here, so the open check cannot fire.
			PeerPort = peerPort;
		}

		public void OpenSocket()
		{
            // Returns at once when already open, leaving the existing socket, receive loop and
            // wait registration in place.
            if (IsOpen) return;
						
            if (PeerPort <= 0)
			{
				throw new ArgumentOutOfRangeException(
                    "Peer port has not been assigned.");
			}

            try
            {
                clientSocket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Dgram, ProtocolType.Udp);
                clientSocket.ReceiveBufferSize = 32768;
                clientSocket.SetSocketOption(SocketOptionLevel.Socket,
                        SocketOptionName.ReuseAddress, true);
                
                // Only the port of localEndPoint is used: the socket binds on every local IPv4
                // address, and port zero lets the system choose one.
                clientSocket.Bind(new IPEndPoint(IPAddress.Any, localEndPoint.Port));
				// Set before ReceiveFromAsync, which returns without starting anything while the
				// client is closed.
				IsOpen = true;
				// Replaces the requested end point with the bound one, so with a requested port of
				// zero localEndPoint.Port now holds the port the system assigned.
				localEndPoint = (IPEndPoint)clientSocket.LocalEndPoint;
                LogMessage(LogLevel.Verbose, "ClientSocket is bound to port " + localEndPoint.ToString());

                // This end point only seeds the sender address that each receive completion
                // overwrites; datagrams from any sender are received.
                ReceiveFromAsync(new IPEndPoint(localEndPoint.Address, PeerPort));
				// With an infinite timeout and repeated waits, HandleMessages runs whenever
				// receiveEvent is signaled; a result queued before this registration keeps the
				// manual-reset event signaled, so it is still delivered.
				receiveWaitHandle = ThreadPool.RegisterWaitForSingleObject(
                    receiveEvent, HandleMessages, null, -1, false);

			}
			catch (ArgumentNullException ane)
			{
                throw new System.ArgumentNullException(
                    "LocalEndPoint has not been assigned.", 
				    ane); // Re-throw a more descriptive exception
			}
            catch (System.Net.Sockets.SocketException EAddrInUse) 
			{
                // Only address-in-use becomes PortInUseException, carrying the requested end point
                // since the bound one was never read; other socket errors propagate unchanged.
                if (EAddrInUse.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
					throw new PortInUseException(
						localEndPoint, "LocalEndPoint is already in use.", EAddrInUse);
                }
                else
                    throw;
			}
            catch (System.Exception)
			{
                throw;
			}
		}

        public void CloseSocket()
		{
			// Cleared first so that completions triggered by closing see IsOpen false and return
			// without raising events or starting another receive.
			IsOpen = false;
			try
			{
                if (clientSocket != null)
                {
                    clientSocket.Close();
                }
			}
			catch { }
			finally
			{
				// The reference and the wait registration are dropped even when Close throws;
				// results still in receiveQueue stay queued.
				clientSocket = null;
                if (receiveWaitHandle != null)
                {
                    receiveWaitHandle.Unregister(null);
                    receiveWaitHandle = null;
                }
			}			
		}

		private void CheckSocketStateAndOpen()
		{
            // Lets sends open the socket on demand, which needs PeerPort already assigned.
            if (clientSocket == null || !IsOpen)
			{
				OpenSocket();
			}
		}        

        /// <summary>
        /// Synchronously sends the specified buffer to the specified IP end point.
        /// </summary>
        /// <param name="peerIPEndPoint">An IP end point (address and port).</param>
        /// <param name="buffer">A byte array containing the message.</param>
        public void SendTo(IPEndPoint peerIPEndPoint, byte[] buffer)
        {
            if (peerIPEndPoint == null)
                throw new System.ArgumentNullException("peerIPEndPoint");           

			EndPoint ip = peerIPEndPoint;

            int bytesSent = 0;
            UdpDataTransferEventArgs args = null;

            try
            {
                // Inside the try, so a failure to open, such as an unassigned peer port or a port
                // in use, is reported through DataSent as SocketSendError instead of being thrown.
                CheckSocketStateAndOpen();
                bytesSent = ClientSocket.SendTo(buffer, ip);
            }
            catch (ObjectDisposedException)
            {
                // A disposed socket is reported as Terminated with SocketError.Shutdown and zero
                // bytes.
                args = new UdpDataTransferEventArgs(
                    TransportResult.Terminated, SocketError.Shutdown, peerIPEndPoint, buffer, 0);
            }
            catch (System.Net.Sockets.SocketException SE)
            {
                args = new UdpDataTransferEventArgs(
                    TransportResult.SocketSendError, SE.SocketErrorCode, peerIPEndPoint, buffer, 0);
            }
            catch (System.Exception)
            {
                args = new UdpDataTransferEventArgs(
                    TransportResult.SocketSendError, SocketError.SocketError, peerIPEndPoint, buffer, 0);
            }
            finally
            {
                if (args != null) OnDataSent(args);
            }
            // A failed send has been reported above, and only once.
            if (args != null) return;

            // Compares the count the socket reports with the buffer length: a 100-byte buffer with
            // 100 sent gives NoError, with 60 sent gives BufferMismatch carrying 60.
            if (bytesSent != buffer.Length)
            {
                args = new UdpDataTransferEventArgs(TransportResult.BufferMismatch,
                    SocketError.SocketError,
                    peerIPEndPoint, buffer, bytesSent);
                OnDataSent(args);
            }
            else
            {
                args = new UdpDataTransferEventArgs(TransportResult.NoError,
                    SocketError.Success,
                    peerIPEndPoint, buffer, bytesSent);
                OnDataSent(args);
            }


        }

        /// <summary>
        /// Asynchronously sends the specified buffer to the specified IP end point.
        /// </summary>
        /// <param name="peerIPEndPoint">An IP end point (address and port).</param>
        /// <param name="buffer">A byte array containing the message.</param>
        public void SendToAsync(IPEndPoint peerIPEndPoint, byte[] buffer)
        {
            if (peerIPEndPoint == null)
                throw new System.ArgumentNullException("peerIPEndPoint");

            // Outside the try, unlike SendTo, so open failures such as PortInUseException are
            // thrown to the caller rather than raised through DataSent.
            CheckSocketStateAndOpen();
						
			EndPoint ip = peerIPEndPoint;

            StateObject state = new StateObject();
            state.socket = clientSocket;
            state.peerIPEndPoint = peerIPEndPoint;
            state.buffer = buffer;
			UdpDataTransferEventArgs args = null;
			try
			{
                // Only a failure to start the send is reported here, including a null buffer
                // failing on buffer.Length; the outcome of a started send is raised by
                // SendToAsyncCallback.
                state.socket.BeginSendTo(
					buffer, 0, buffer.Length, SocketFlags.None, ip,
					new AsyncCallback(SendToAsyncCallback), state);
			}
			catch (ObjectDisposedException)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.Terminated, SocketError.Shutdown, peerIPEndPoint, buffer, 0);
			}
			catch (System.Net.Sockets.SocketException SE)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.SocketSendError, SE.SocketErrorCode, peerIPEndPoint, buffer, 0);
			}
			catch (System.Exception)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.SocketSendError, SocketError.SocketError, peerIPEndPoint, buffer, 0);
			}
			finally
			{
				if (args != null) OnDataSent(args);
			}
		}

        /// <summary>
        /// Method to handle the completion of a send.
        /// </summary>
        private void SendToAsyncCallback(IAsyncResult ar)
        {
            // Completions after CloseSocket raise nothing, so a send pending at close is never
            // reported.
            if (!IsOpen) return;

            StateObject state = (StateObject)ar.AsyncState;
            EndPoint ip = state.peerIPEndPoint;
			IPEndPoint peerIPEndPoint = null;
            int bytesSent = 0;
			UdpDataTransferEventArgs args = null;
			try
			{
                bytesSent = state.socket.EndSendTo(ar);
                // Assigned only after EndSendTo succeeds, so every failure result carries a null
                // end point.
                peerIPEndPoint = (IPEndPoint)ip;
            }
			catch (ObjectDisposedException)
			{
				// Terminated carries a null buffer, while the other failures carry the sent
				// buffer.
				args = new UdpDataTransferEventArgs(
					TransportResult.Terminated, SocketError.Shutdown, peerIPEndPoint, null, 0);
			}
			catch (System.Net.Sockets.SocketException SE)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.SocketSendError, SE.SocketErrorCode, peerIPEndPoint, state.buffer, 0);
			}
			catch (System.Exception)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.SocketSendError, SocketError.SocketError, peerIPEndPoint, state.buffer, 0);
	        }
			finally
			{
                if (args != null) OnDataSent(args);
            }
			// A failed send has been reported above, and only once.
			if (args != null) return;

			// Same length check as SendTo, using the buffer kept in the state object.
			if (bytesSent != state.buffer.Length)
			{
				args = new UdpDataTransferEventArgs(TransportResult.BufferMismatch,
					SocketError.SocketError,
                    peerIPEndPoint, state.buffer, bytesSent);
				OnDataSent(args);
			}
			else
			{
				args = new UdpDataTransferEventArgs(TransportResult.NoError,
					SocketError.Success,
                    peerIPEndPoint, state.buffer, bytesSent);
				OnDataSent(args);
			}
		}
		

		/// <summary>
		/// Starts the first receive of the loop with a fresh buffer of MAX_MSG_LENGTH bytes; later
		/// receives are started by ReceiveFromAsyncCallback with the same state and buffer.
		/// </summary>
		private void ReceiveFromAsync(IPEndPoint peerIPEndPoint)
		{
            if (!IsOpen) return;

            StateObject state = new StateObject();
            state.socket = clientSocket;
            state.peerIPEndPoint = peerIPEndPoint;
            state.buffer = new byte[MAX_MSG_LENGTH];

			UdpDataTransferEventArgs args = null;
			try
			{
                EndPoint ip = peerIPEndPoint;
				state.socket.BeginReceiveFrom(
					state.buffer, 0, MAX_MSG_LENGTH, SocketFlags.None, ref ip,
					new AsyncCallback(ReceiveFromAsyncCallback), state);
			}
			catch (ObjectDisposedException)
			{
				args = new UdpDataTransferEventArgs(
                    TransportResult.Terminated, SocketError.Shutdown, 
                    peerIPEndPoint, null, 0);
			}
			catch (System.Net.Sockets.SocketException SE)
			{
				args = new UdpDataTransferEventArgs(TransportResult.SocketReceiveError,
					SE.SocketErrorCode, peerIPEndPoint, null, 0);
			}
			catch (System.Exception)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.SocketReceiveError, SocketError.SocketError, 
                    peerIPEndPoint, null, 0);
			}
			finally
			{
				// A successful start leaves args null, which EnqueueMessage ignores; a failure is
				// delivered through DataReceived, not DataSent.
				EnqueueMessage(args);
			}
		}

        /// <summary>
        /// Callback to handle the completion of BeginReceiveFrom.
        /// </summary>
        private void ReceiveFromAsyncCallback(IAsyncResult ar)
        {
            // After CloseSocket the loop stops here: nothing is queued and no new receive starts.
            if (!IsOpen) return;

            StateObject state = (StateObject)ar.AsyncState;
            EndPoint peerIPEndPoint = state.peerIPEndPoint;
            int bytesReceived = 0;
			UdpDataTransferEventArgs args = null;
			try
			{
				// Replaces peerIPEndPoint with the sender's end point, which the result and the
				// next receive then use.
				bytesReceived = state.socket.EndReceiveFrom(ar, ref peerIPEndPoint);
                if (bytesReceived > 0)
                {
                    try
                    {
                        // Copies only the received bytes into a new array, so a 20-byte datagram
                        // gives a 20-byte Buffer with BytesTransferred 20, and the shared state
                        // buffer can be reused for the next receive.
                        byte[] data = new byte[bytesReceived];
                        Buffer.BlockCopy(state.buffer, 0, data, 0, bytesReceived);
						args = new UdpDataTransferEventArgs(
							TransportResult.NoError,
                            SocketError.Success, 
                            (IPEndPoint)peerIPEndPoint, 
                            data, bytesReceived);
                    }
                    catch // Buffer mismatch
                    {
                        args = new UdpDataTransferEventArgs(
						    TransportResult.BufferMismatch,
						    SocketError.Success, (IPEndPoint)peerIPEndPoint, 
                            null, bytesReceived);
                    }
                }
                else
                {
                    // A zero-length datagram is reported as NoDataReceived with a null buffer.
                    args = new UdpDataTransferEventArgs(
                        TransportResult.NoDataReceived,
                        SocketError.Success, (IPEndPoint)peerIPEndPoint, null, bytesReceived);
                }
			}
			catch (ObjectDisposedException)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.Terminated, SocketError.Shutdown, null, null, 0);
			}
			catch (System.Net.Sockets.SocketException SE)
            {
                // On ConnectionReset the socket is closed, so IsOpen is false and the re-arm below
                // is skipped; other socket errors keep the loop running.
                if (SE.SocketErrorCode == SocketError.ConnectionReset)
                {
                    CloseSocket();
                }
				// Failure results from completing the receive carry a null end point.
				args = new UdpDataTransferEventArgs(
					TransportResult.SocketReceiveError, SE.SocketErrorCode, null, null, 0);
			}
			catch (System.Exception)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.SocketReceiveError, SocketError.SocketError, null, null, 0);
			}
			finally
			{
				EnqueueMessage(args);
			}

			// Cleared so the result queued above is not queued a second time if re-arming
			// succeeds.
			args = null;
			try
			{
                if (IsOpen)
                {
                    // Clears the whole buffer before reuse; data already handed out lives in its
                    // own copy.
                    Array.Clear(state.buffer, 0, MAX_MSG_LENGTH);
                    // Passes the last sender's end point by reference, only as the seed the next
                    // completion overwrites.
                    state.socket.BeginReceiveFrom(
                        state.buffer, 0, MAX_MSG_LENGTH, SocketFlags.None, ref peerIPEndPoint,
                        new AsyncCallback(ReceiveFromAsyncCallback), state);
                }
			}
			catch (ObjectDisposedException)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.Terminated, SocketError.Shutdown, 
                    (IPEndPoint)peerIPEndPoint, null, 0);
			}
			catch (System.Net.Sockets.SocketException SE)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.SocketReceiveError, SE.SocketErrorCode, 
                    (IPEndPoint)peerIPEndPoint, null, 0);
			}
			catch (System.Exception)
			{
				args = new UdpDataTransferEventArgs(
					TransportResult.SocketReceiveError, SocketError.SocketError, 
                    (IPEndPoint)peerIPEndPoint, null, 0);
			}
			finally
			{
				EnqueueMessage(args);
			}
        }

				       
		private void EnqueueMessage(UdpDataTransferEventArgs args)
		{
			// Results arriving while nothing subscribes to DataReceived are dropped rather than
			// kept for later subscribers.
			if (args == null || DataReceived == null) return;

			lock (receiveLock) 
			{
				receiveQueue.Enqueue(args);
				// Signaling inside the lock ties each queued item to a set event that
				// HandleMessages will see.
				receiveEvent.Set();
			}
		}

		private void HandleMessages(object state, bool timedOut)
		{
			// With the infinite timeout registered in OpenSocket, timedOut stays false.
			if (timedOut) return;
			Queue<UdpDataTransferEventArgs> messageQueue = new Queue<UdpDataTransferEventArgs>();

			// Resetting before draining matters: a result queued after the drain sets the event
			// again and triggers another run, whereas resetting afterwards could erase that signal
			// and leave the item waiting.
			receiveEvent.Reset();
			// Items are moved to a local queue under the lock and raised outside it, so slow
			// handlers do not keep receive callbacks from queuing.
			lock (receiveLock)
			{
				while (receiveQueue.Count > 0)
				{
					messageQueue.Enqueue(receiveQueue.Dequeue());
				}
			}

			while (messageQueue.Count > 0)
			{
				UdpDataTransferEventArgs item = messageQueue.Dequeue();
				OnDataReceived(item);
			}		
		}
		#endregion

		#region Multicast methods
		/// <summary>
		/// Uses clientSocket directly, so OpenSocket must have run; localEndPoint.Address, the
		/// bound address after opening, selects the interface for the membership.
		/// </summary>
		public void JoinMulticastGroup(IPAddress multicastAddress)
		{
			if (multicastAddress == null)
                throw new System.ArgumentNullException("multicastAddress");

            MulticastOption multicastOption = new MulticastOption(
                multicastAddress, localEndPoint.Address);

            clientSocket.SetSocketOption(SocketOptionLevel.IP,
				SocketOptionName.AddMembership, multicastOption);			
		}
		
		public void DropMulticastGroup(IPAddress multicastAddress)
		{	
			if (multicastAddress == null)
                throw new System.ArgumentNullException("multicastAddress");

            // The drop names only the group, with no interface.
            MulticastOption multicastOption = new MulticastOption(multicastAddress);

            clientSocket.SetSocketOption(SocketOptionLevel.IP,
				SocketOptionName.DropMembership, multicastOption);
		}
		#endregion

		#region IDisposable Members

		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}	

		/// <summary>
		/// Closes the socket only on explicit disposal and only when one exists; isDisposed is set
		/// in every case, so later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing) 
		{
			if(!isDisposed) 
			{	
				if(disposing) 
				{
					if (clientSocket != null)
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
