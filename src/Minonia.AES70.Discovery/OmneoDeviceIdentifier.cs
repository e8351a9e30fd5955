/*
 * Connects to one device over an Ocp1 gateway and reads its model GUID, device name, model
 * description and serial number through the device manager, writing each answer into the
 * OmneoDevice it was handed. The constructor starts the timeout timer, registers this instance as
 * the gateway's observer and opens the connection. Once Connected is reported, the four queries
 * run in order, and the last one always ends the attempt by cleaning up and raising Identified.
 * The timer or a failed connection instead cleans up and raises TimedOut; the finished flag,
 * swapped atomically, lets only the first outcome raise an event.
 */
using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.AES70.Ocp1;
using Minonia.Utilities;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;

namespace Minonia.AES70.Discovery
{
    /// <summary>
    /// Class to open an oca gateway and grab standard info
    /// </summary>
    public class OmneoDeviceIdentifier : LoggingRoot, IOcpObserver, IOcpNotificationObserver, IDisposable
    {

        #region private fields
        /// <summary>
        /// Held only while copying an event delegate, so raisers read a consistent subscriber list.
        /// </summary>
        private object eventLock = new object();
        private OcaDeviceManager deviceManager = null;
        private Ocp1Gateway gateway = null;
        private Timer timeoutTmr;
        private bool disposedValue;
        /// <summary>
        /// 1 once Identified or TimedOut has been raised; only one of them is.
        /// </summary>
        private int finished;
        #endregion

        #region public resources
        /// <summary>
        /// Device being identified
        /// </summary>
        public OmneoDevice DiscoveredDevice { get; }

        /// <summary>
        /// Event to notify device is found and identified
        /// </summary>
        public event EventHandler Identified;
        /// <summary>
        /// Checks for subscribers without the lock first, so the common no-subscriber case skips
        /// locking; the copied delegate is invoked outside the lock.
        /// </summary>
        protected virtual void OnIdentified()
        {
            if (null == Identified) return;
            EventHandler handler = null;
            lock (eventLock)
            {
                handler = Identified;
            }
            handler?.Marshall(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event to notify when the timeout occurs
        /// </summary>
        public event EventHandler TimedOut;
        protected virtual void OnTimedOut()
        {
            if (null == TimedOut) return;
            EventHandler handler = null;
            lock (eventLock)
            {
                handler = TimedOut;
            }
            handler?.Marshall(this, EventArgs.Empty);
        }
        #endregion

        #region constructors
        /// <summary>
        /// Default class constructor
        /// </summary>
        /// <param name="adapter"></param>
        /// <param name="deviceToIdentify"></param>
        /// <param name="timeout"></param>
        public OmneoDeviceIdentifier(NetworkInterface adapter, OmneoDevice deviceToIdentify, int timeout)
        {
            LogLevelThreshold = LogLevel.Verbose;
            DiscoveredDevice = deviceToIdentify;
            // The interval is clamped to 500–30000 ms: a timeout of 3000 stays 3000, 100 becomes
            // 500 and 60000 becomes 30000. The timer repeats by default, but CleanUp stops and
            // disposes it on its first firing.
            timeoutTmr = new Timer(Math.Min(30000, Math.Max(timeout, 500)));
            timeoutTmr.Elapsed += HandleTimeout;
            timeoutTmr.Start();
            gateway = new Ocp1Gateway(adapter, DiscoveredDevice.IPAddress, DiscoveredDevice.Port);
            // Registered before Connect is called, so this object is already the observer when the
            // connection attempt begins.
            gateway.RegisterObserver(this);
            deviceManager = new OcaDeviceManager(gateway);
            // Connecting last means the timeout is already running, so a device that never answers
            // still ends in TimedOut.
            gateway.Connect();
        }
        #endregion

        #region event handlers
        public async void HandleConnectionStateChanged(object sender, OcpConnectionStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case OcpConnectionState.Connecting:
                    LogVerbose($"{nameof(OmneoDeviceIdentifier)} is connecting to {DiscoveredDevice.IPAddress}:{DiscoveredDevice.Port}");
                    break;
                case OcpConnectionState.Connected:
                    // The queries run in order and GetSerialNumber must stay last: its finally
                    // block disconnects and raises Identified, so any query placed after it would
                    // run against a closed gateway.
                    await GetModelGUID().ConfigureAwait(false);
                    await GetDeviceName().ConfigureAwait(false);
                    await GetModelDescription().ConfigureAwait(false);
                    await GetSerialNumber().ConfigureAwait(false);
                    break;
                // Any state other than Connecting or Connected counts as failure; if Identified
                // was already raised, the finished flag suppresses the TimedOut event.
                default:
                    LogWarning($"{nameof(OmneoDeviceIdentifier)} failed to connect. Aborting with TimeOut event");
                    CleanUp();
                    if (System.Threading.Interlocked.Exchange(ref finished, 1) == 0) OnTimedOut();
                    break;
            }
        }

        private async Task GetModelGUID()
        {
            try
            {
                (OcaStatus status, OcaDeviceManager.ModelGUIDStruct guid) = await deviceManager.GetModelGUID().ConfigureAwait(false);
                // A non-OK status leaves the existing values; for a device queued as a clone by
                // the refresh timer, these are the values from its earlier identification.
                if (status == OcaStatus.OK)
                {
                    DiscoveredDevice.MfrCode = guid.MfrCode;
                    DiscoveredDevice.ModelCode = guid.ModelCode;
                }
            }
            catch (Exception e)
            {
                LogException(e.ToString());
            }
        }
        private async Task GetDeviceName()
        {
            try
            {
                (OcaStatus status, string deviceName) = await deviceManager.GetDeviceName().ConfigureAwait(false);
                if (status == OcaStatus.OK)
                {
                    DiscoveredDevice.DeviceName = deviceName;
                }
            }
            catch (Exception e)
            {
                LogException(e.ToString());
            }
        }
        private async Task GetModelDescription()
        {
            try
            {
                (OcaStatus status, OcaDeviceManager.ModelDescriptionStruct modelDescription) = await deviceManager.GetModelDescription().ConfigureAwait(false);
                if (status == OcaStatus.OK)
                {
                    DiscoveredDevice.Manufacturer = modelDescription.Manufacturer;
                    DiscoveredDevice.Model = modelDescription.Name;
                    DiscoveredDevice.Version = modelDescription.Version;
                }
            }
            catch (Exception e)
            {
                LogException(e.ToString());
            }
        }
        private async Task GetSerialNumber()
        {
            try
            {
                (OcaStatus status, string serialNumber) = await deviceManager.GetSerialNumber().ConfigureAwait(false);
                if (status == OcaStatus.OK)
                {
                    DiscoveredDevice.SerialNumber = serialNumber;
                    LogVerbose($"{nameof(OmneoDeviceIdentifier)} got valid response from {DiscoveredDevice.IPAddress}:{DiscoveredDevice.Port}");
                }
            }
            catch (Exception e)
            {
                LogException(e.ToString());
            }
            finally
            {
                // Runs whether the query succeeded, failed or threw, and the earlier queries catch
                // their own exceptions, so once Connected is reached Identified is raised even if
                // every query failed, unless the timer fired first.
                timeoutTmr.Stop();
                CleanUp();
                if (System.Threading.Interlocked.Exchange(ref finished, 1) == 0) OnIdentified();
            }


        }

        /// <summary>
        /// Runs on a thread-pool thread and can race with the query sequence; whichever reaches the
        /// Interlocked exchange first decides which event is raised.
        /// </summary>
        private void HandleTimeout(Object sender, ElapsedEventArgs e)
        {
            LogWarning($"{nameof(OmneoDeviceIdentifier)} timed out");
            CleanUp();
            if (System.Threading.Interlocked.Exchange(ref finished, 1) == 0) OnTimedOut();
        }

        private void CleanUp()
        {
            // Can run more than once, e.g. on timeout and again from Dispose; exceptions are
            // logged rather than thrown, so the event handlers and Dispose that call it are not
            // interrupted.
            try
            {
                timeoutTmr.Stop();
                timeoutTmr.Elapsed -= HandleTimeout;
                timeoutTmr.Dispose();
                // The observer is removed before disconnecting, so this object has stopped
                // listening when the disconnect happens.
                gateway.RemoveObserver(this);
                gateway.Disconnect();
            }
            catch (Exception e)
            {
                LogException(e.ToString());
            }
        }

        /// <summary>
        /// The response, busy and notification callbacks are required by the observer interfaces
        /// and do nothing here.
        /// </summary>
        public void HandleResponseMessage(object sender, Ocp1RspEventArgs e)
        {
        }
        public void HandleIsBusyChanged(object sender, OcpIsBusyEventArgs e)
        {
        }

        public void HandleNotificationMessage(object sender, Ocp1NtfEventArgs e)
        {
        }
        #endregion

        #region Dispose support
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing. CleanUp also runs while the gateway is still
            // connecting, so the timer cannot fire after Dispose.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                    if (null != gateway)
                    {
                        // CleanUp does not touch finished, so Dispose itself raises neither event.
                        CleanUp();
                    }
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
