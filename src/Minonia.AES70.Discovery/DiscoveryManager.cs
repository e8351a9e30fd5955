using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Minonia.AES70.Discovery
{
    /// <summary>
    /// DiscoveryManager is a singleton class to manage the OmneoDiscovery object.
    /// </summary>
    public class DiscoveryManager
    {
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static readonly DiscoveryManager instance = new DiscoveryManager();

        /// <summary>
        /// Singleton OmneoDiscovery instance
        /// </summary>
        private static OmneoDiscovery discovery;

        /// <summary>
        /// Specifies the DNS-SD browser
        /// </summary>
        public static OmneoDiscovery OmneoBrowser { get { if (discovery != null) { return discovery; } return null; } }

        /// <summary>
        /// Specifies the discovery manager's device cache
        /// </summary>
        public static List<OmneoDevice> Cache { get { if (discovery != null) { return discovery.DiscoveredDevices; } return null; } }

        /// <summary>
        /// Specifies the running state of the OmneoDiscovery instance
        /// </summary>
        public static bool IsRunning { get { if (discovery != null) { return discovery.IsRunning; } return false; } }

        /// <summary>
        /// Starts Discovery for AES70 Omneo services
        /// </summary>
        public static void StartDiscovery()
        {
            // Does nothing until Initialize has run, and ignores a second start while a search is
            // active, so calling this twice is harmless.
            if (discovery == null || discovery.IsRunning) { return; }
            discovery.StartDiscovery();
        }

        /// <summary>
        /// Starts Discovery for the specified service
        /// </summary>
        /// <param name="service"></param>
        public static void StartDiscovery(string service)
        {
            // Same guards as the parameterless overload: before Initialize or while running, the
            // requested service is silently ignored.
            if (discovery == null || discovery.IsRunning) { return; }
            discovery.StartDiscovery(service);
        }

        /// <summary>
        /// Starts Discovery for a list of specified services
        /// </summary>
        /// <param name="services"></param>
        public static void StartDiscovery(List<string> services)
        {
            // A running search is not restarted with the new list; stop it first to change the
            // services being browsed.
            if (discovery == null || discovery.IsRunning) { return; }
            discovery.StartDiscovery(services);
        }

        /// <summary>
        /// DiscoveryManager constructor
        /// </summary>
        private DiscoveryManager()
        {
            
        }
        /// <summary>
        /// Initializes the OmneoDiscovery instance configured to use the specified network interface
        /// </summary>
        /// <param name="networkInterface"></param>
        public static void Initialize(NetworkInterface networkInterface)
        {
            // Only the first call creates the session, so later calls with a different adapter are
            // ignored and the first adapter stays bound.
            if(discovery == null)
            {
                discovery = new OmneoDiscovery(networkInterface);
            }
        }

        /// <summary>
        /// Stops the OmneoDiscovery instance
        /// </summary>
        public static void StopDiscovery()
        {
            // Before Initialize or when already stopped this returns without touching the session.
            if (discovery == null || !discovery.IsRunning) return;
            discovery.StopDiscovery();
        }

        /// <summary>
        /// Specifies whether devices shall locate themselves upon discovery
        /// </summary>
        public static bool Locate { get { if (discovery != null) return discovery.Locate; return false; } set { if (discovery != null) discovery.Locate = value; } }

        /// <summary>
        /// Retrieves a discovered OmneoDevice by its host name or device name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isHostName"></param>
        /// <returns></returns>
        public static OmneoDevice GetDevice(string name, bool isHostName)
        {
            // A stopped search yields null even if devices were found earlier, and so does a
            // search with no devices yet.
            if (discovery == null || !discovery.IsRunning || discovery.DiscoveredDevices.Count == 0) return null;
            foreach (OmneoDevice d in discovery.DiscoveredDevices)
            {
                // Null entries in the device list are skipped rather than dereferenced.
                if (d == null) continue;
                if (isHostName)
                {
                    // Comparison is exact and case-sensitive; the first matching device in list
                    // order wins over any duplicates.
                    if (d.HostName == name) return d;
                    continue;
                }

                if (d.DeviceName == name) return d;
            }
            return null;
        }
    }
}
