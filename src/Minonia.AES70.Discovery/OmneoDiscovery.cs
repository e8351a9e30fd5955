/*
 * Browses mDNS on one network adapter for OCA services and keeps a cache of found devices keyed by
 * host name. Answers for the insecure service are queued, and each dequeued entry is handed to an
 * OmneoDeviceIdentifier unless that host already has one running; only devices that finish
 * identification enter the cache and raise DeviceAdded. Answers for the secure service are cached
 * directly, without connecting, under the host name plus ".ocasec". From the first identification
 * on, a 30-second timer re-queues copies of cached insecure devices, and one that then times out
 * is removed with DeviceRemoved. Each cache change raises CacheChanged with a fresh list.
 */
using System;
using System.Collections.Concurrent;
using Minonia.Discovery.MDNS;
using System.Timers;
using System.Collections.Generic;
using Minonia.Utilities;
using System.Linq;
using Minonia.AES70.Ocp1;
using System.Net.NetworkInformation;

namespace Minonia.AES70.Discovery
{
    /// <summary>
    /// Class to send MDNS query messages to discover OMNEO devices
    /// </summary>
    public class OmneoDiscovery : LoggingRoot, IDisposable
    {
        #region private fields
        /// <summary>
        /// Passed to each identifier, whose clamp to 500–30000 ms leaves 3000 unchanged.
        /// </summary>
        private const int timeout = 3000;
        /// <summary>
        /// Matched exactly against the advertised service of each browser answer; only these two
        /// strings are acted on.
        /// </summary>
        private const string service = "_oca._tcp.local";
        private const string secureService = "_ocasec._tcp.local";
        private object eventLock = new object();
        private Queue<OmneoDevice> getDetailsQueue = new Queue<OmneoDevice>();
        /// <summary>
        /// Identifiers still running, keyed by host name; an entry is removed when its identifier
        /// reports either outcome.
        /// </summary>
        private ConcurrentDictionary<string,OmneoDeviceIdentifier> devicesAwaitingDetails = new ConcurrentDictionary<string, OmneoDeviceIdentifier>();
        /// <summary>
        /// Insecure devices are keyed by host name and secure ones by host name plus ".ocasec", so
        /// a host advertising both services gets two entries.
        /// </summary>
        private ConcurrentDictionary<string, OmneoDevice> discoveredDevices = new ConcurrentDictionary<string, OmneoDevice>();
        /// <summary>
        /// Repeats every 30 s once started; it is first started by HandleIdentified, not by
        /// StartDiscovery.
        /// </summary>
        private Timer refreshTimer = new Timer(30000);
        private Browser browser;
        private NetworkInterface adapter;
        private bool disposedValue;
        #endregion

        #region public resources
        /// <summary>
        /// Event to notify when device is added
        /// </summary>
        public event EventHandler<OmneoDeviceEventArgs> DeviceAdded;
        /// <summary>
        /// Same pattern for all three raisers: return early when nobody is subscribed, copy the
        /// delegate under eventLock, then invoke the copy outside the lock.
        /// </summary>
        protected virtual void OnDeviceAdded(OmneoDeviceEventArgs e)
        {
            if (null == DeviceAdded) return;
            EventHandler<OmneoDeviceEventArgs> handler = null;
            lock (eventLock)
            {
                handler = DeviceAdded;
            }
            handler?.Marshall(this, e);
        }

        /// <summary>
        /// Event to notify when device is removed
        /// </summary>
        public event EventHandler<OmneoDeviceEventArgs> DeviceRemoved;
        protected virtual void OnDeviceRemoved(OmneoDeviceEventArgs e)
        {
            if (null == DeviceRemoved) return;
            EventHandler<OmneoDeviceEventArgs> handler = null;
            lock (eventLock)
            {
                handler = DeviceRemoved;
            }
            handler?.Marshall(this, e);
        }

        /// <summary>
        /// Event to notify when cache is changed
        /// </summary>
        public event EventHandler<List<OmneoDevice>> CacheChanged;
        protected virtual void OnCacheChanged(List<OmneoDevice> e)
        {
            if (null == CacheChanged) return;
            EventHandler<List<OmneoDevice>> handler = null;
            lock (eventLock)
            {
                handler = CacheChanged;
            }
            handler?.Marshall(this, e);
        }

        /// <summary>
        /// Gets whether discovery is running
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Gets list of devices
        /// </summary>
        public List<OmneoDevice> DiscoveredDevices { get { return discoveredDevices.Values.ToList(); } }

        /// <summary>
        /// Gets and sets whether to implement browser control
        /// </summary>
        public bool Locate 
        { 
            get
            {
                // Reads false and ignores writes until the first StartDiscovery creates the
                // browser.
                if (null != browser) return browser.Locate; return false;
            } 
            set
            {
                if (null != browser) browser.Locate = value;
            }
        }

        #endregion

        #region constructor
        /// <summary>
        /// Default class constructor
        /// </summary>
        public OmneoDiscovery(NetworkInterface adapter)
        {
            // No network activity here; discovery begins with StartDiscovery.
            this.adapter = adapter;
            refreshTimer.Elapsed += HandleRefreshTimerElapsed;
        }
        #endregion

        #region support functions
        /// <summary>
        /// Call to start device discovery looking for module default service
        /// </summary>
        public void StartDiscovery()
        {
            // Ignored while running. This overload queries only the insecure service, so secure
            // devices are found only when a caller passes the secure service name to another
            // overload.
            if (IsRunning) return;
            InitializeBrowser();
            browser.Query(service);
        }

        /// <summary>
        /// Call to start device discovery looking for the given service
        /// </summary>
        public void StartDiscovery(string service)
        {
            if (IsRunning) return;
            InitializeBrowser();
            browser.Query(service);
        }

        /// <summary>
        /// Call to start device discovery looking for the given services
        /// </summary>
        public void StartDiscovery(List<string> services)
        {
            if (IsRunning) return;
            InitializeBrowser();
            browser.Query(services);
        }

        private void InitializeBrowser()
        {
            IsRunning = true;
            LogVerbose("Starting Discovery");
            // The browser is created once and reused after StopDiscovery, and its handlers are
            // attached only here, so a restart does not subscribe twice.
            if (null == browser)
            {
                browser = new Browser(adapter);
                browser.QueryResponse += HandleQueryResponse;
                browser.DomainRemoved += HandleDomainRemoved;
            }
        }

        /// <summary>
        /// Stops the device discovery
        /// </summary>
        public void StopDiscovery()
        {
            IsRunning = false;
            LogVerbose("Stopping Discovery");
            browser?.Stop();
            refreshTimer.Stop();
            // Handlers come off each pending identifier before it is disposed, so none of them
            // reports back after the stop. The cache is then cleared without raising DeviceRemoved
            // or CacheChanged.
            foreach (KeyValuePair<string, OmneoDeviceIdentifier> device in devicesAwaitingDetails)
            {
                device.Value.Identified -= HandleIdentified;
                device.Value.TimedOut -= HandleTimedOut;
                device.Value.Dispose();
            }
            devicesAwaitingDetails.Clear();
            lock (getDetailsQueue) getDetailsQueue.Clear();
            discoveredDevices.Clear();
        }

        private void HandleQueryResponse(object sender, BrowserResponseEventArgs e)
        {
            try
            {
                // Insecure answers do not touch the cache; the device enters it only after
                // identification succeeds.
                if (e.AdvertisedService == service)
                {
                    OmneoDevice device = new OmneoDevice();
                    device.HostName = e.HostName;
                    device.ServiceType = OcpServiceType.Insecure;
                    device.IPAddress = e.Address;
                    device.Port = e.Port;
                    lock (getDetailsQueue) getDetailsQueue.Enqueue(device);
                    // Each answer adds one entry and dequeues one, which need not be the same
                    // device when earlier entries are still waiting.
                    GetDeviceDetails();
                }
                else if (e.AdvertisedService == secureService)
                {
                    LogInformation($"{nameof(OmneoDiscovery)} found secure OCA device {e.HostName} at {e.Address}:{e.Port}");
                    OmneoDevice device = new OmneoDevice();
                    device.HostName = e.HostName;
                    device.ServiceType = OcpServiceType.Secure;
                    device.IPAddress = e.Address;
                    device.Port = e.Port;
                    string secureHostName = device.HostName + ".ocasec";
                    if (discoveredDevices.ContainsKey(secureHostName))
                    {
                        // An existing entry is replaced only when address or port changed; a
                        // repeated answer with the same endpoint raises nothing.
                        if ((discoveredDevices[secureHostName].IPAddress != device.IPAddress) || (discoveredDevices[secureHostName].Port != device.Port))
                        {
                            discoveredDevices[secureHostName] = device;
                            OnCacheChanged(DiscoveredDevices);
                        }
                    }
                    else
                    {
                        discoveredDevices.TryAdd(secureHostName, device);
                        OnCacheChanged(DiscoveredDevices);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Secure records map to the ".ocasec" key as in HandleQueryResponse. Removal here raises
        /// CacheChanged only, not DeviceRemoved, and leaves any identifier already running for that
        /// host untouched.
        /// </summary>
        private void HandleDomainRemoved(object sender, BrowserResponseEventArgs e)
        {
            string hostName = e.HostName;
            if (e.AdvertisedService == secureService) hostName = e.HostName + ".ocasec";
            if (discoveredDevices.ContainsKey(hostName))
            {
                discoveredDevices.TryRemove(hostName, out _);
                OnCacheChanged(DiscoveredDevices);
            }
        }

        private void GetDeviceDetails()
        {
            // Takes one device per call. If that host is already being identified, the dequeued
            // entry is dropped rather than requeued.
            // Browser answers, identifier callbacks and the refresh timer run on different threads,
            // so the queue is only touched under its lock.
            OmneoDevice device;
            lock (getDetailsQueue)
            {
                if (0 == getDetailsQueue.Count) return;
                device = getDetailsQueue.Dequeue();
            }
            if (devicesAwaitingDetails.ContainsKey(device.HostName))
                return;

            // The identifier starts its timer and opens its connection inside its constructor.
            OmneoDeviceIdentifier deviceIdentifier = new OmneoDeviceIdentifier(adapter, device, timeout);
            deviceIdentifier.Identified += HandleIdentified;
            deviceIdentifier.TimedOut += HandleTimedOut;
            devicesAwaitingDetails.TryAdd(device.HostName, deviceIdentifier);
        }
        /// <summary>
        /// Besides updating the cache, each completion dequeues the next waiting device, so the
        /// queue drains by chaining one identification after another.
        /// </summary>
        private void HandleIdentified(object sender, EventArgs e)
        {
            try
            {
                OmneoDevice device = ((OmneoDeviceIdentifier)sender).DiscoveredDevice;
                if (devicesAwaitingDetails.ContainsKey(device.HostName))
                {
                    devicesAwaitingDetails[device.HostName].Identified -= HandleIdentified;
                    devicesAwaitingDetails[device.HostName].TimedOut -= HandleTimedOut;
                    devicesAwaitingDetails.TryRemove(device.HostName, out _);
                }

                if (discoveredDevices.ContainsKey(device.HostName))
                {
                    // Only a change of device name, address or port replaces the cached entry; if
                    // a refresh returns a new Version or serial number alone, the cached entry
                    // keeps the old values.
                    if ((discoveredDevices[device.HostName].DeviceName != device.DeviceName) || (discoveredDevices[device.HostName].IPAddress != device.IPAddress) ||
                        (discoveredDevices[device.HostName].Port != device.Port))
                    {
                        discoveredDevices[device.HostName] = device;
                        OnCacheChanged(DiscoveredDevices);
                    }
                }
                else
                {
                    discoveredDevices.TryAdd(device.HostName, device);
                    LogInformation($"{nameof(OmneoDiscovery)} added {device.HostName} to cache: [Device Name:{device.DeviceName}, Model:{device.Model} at {device.IPAddress}:{device.Port}]");
                    // New devices raise DeviceAdded before CacheChanged.
                    OnDeviceAdded(new OmneoDeviceEventArgs(device));
                    OnCacheChanged(DiscoveredDevices);
                }
     
                ((OmneoDeviceIdentifier)sender).Dispose();
                GetDeviceDetails();

                // Started on the first successful identification and left running; later
                // completions find it enabled.
                if (!refreshTimer.Enabled) refreshTimer.Start();
            }
            catch (Exception ex)
            {
                LogCritical(ex.ToString());
            }
        }
        /// <summary>
        /// Called both for a real timeout and for a failed connection. A device that never made it
        /// into the cache is simply dropped from the pending set without any event.
        /// </summary>
        private void HandleTimedOut(object sender, EventArgs e)
        {
            try
            {
                OmneoDevice device = ((OmneoDeviceIdentifier)sender).DiscoveredDevice;
                devicesAwaitingDetails[device.HostName].Identified -= HandleIdentified;
                devicesAwaitingDetails[device.HostName].TimedOut -= HandleTimedOut;
                devicesAwaitingDetails.TryRemove(device.HostName, out _);
                if (discoveredDevices.ContainsKey(device.HostName))
                {
                    discoveredDevices.TryRemove(device.HostName, out _);
                    LogWarning("OmneoDiscovery timed out waiting for " + device.HostName + " to answer questions. Device has been removed from cache.");
                    OnDeviceRemoved(new OmneoDeviceEventArgs(device));
                    OnCacheChanged(DiscoveredDevices);
                }

                // Asks the browser to drop its record under the host name followed by the insecure
                // service name.
                browser.TryRemoveRecord(device.HostName + "._oca._tcp.local");
                device = null;
                ((OmneoDeviceIdentifier)sender).Dispose();
                GetDeviceDetails();
            }
            catch (Exception ex)
            {
                LogCritical(ex.ToString());
            }
        }

        /// <summary>
        /// Re-queues clones of every cached insecure entry; secure entries are never re-checked.
        /// The identifier writes its answers into the clone, so the cached object stays as it was
        /// until HandleIdentified compares the two.
        /// </summary>
        private void HandleRefreshTimerElapsed(Object source, ElapsedEventArgs e)
        {
            foreach (var item in discoveredDevices)
            {
                if (item.Value.ServiceType == OcpServiceType.Insecure)
                {
                    lock (getDetailsQueue)
                    {
                        if (!getDetailsQueue.Contains(item.Value))
                        {
                            getDetailsQueue.Enqueue(item.Value.Clone());
                        }
                    }
                }
            }
            // Only one identifier starts per tick; the rest follow as each completion calls
            // GetDeviceDetails again.
            GetDeviceDetails();
        }
        #endregion

        #region Dispose support
        protected virtual void Dispose(bool disposing)
        {
            // Stops discovery if it is running, then detaches and disposes the browser and refresh
            // timer; a second call does nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                    if (IsRunning)
                        StopDiscovery();

                    if (null != browser)
                    {
                        browser.QueryResponse -= HandleQueryResponse;
                        browser.DomainRemoved -= HandleDomainRemoved;
                        browser.Dispose();
                    }

                    refreshTimer.Elapsed -= HandleRefreshTimerElapsed;
                    refreshTimer.Dispose();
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
