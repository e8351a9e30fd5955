using System;

namespace Minonia.Discovery.MDNS
{
    /// <summary>
    /// One resolved service instance: its service ("_oca._tcp.local"), instance name, address and port.
    /// </summary>
    public class BrowserResponseEventArgs : EventArgs
    {
        public string AdvertisedService { get; }
        public string HostName { get; }
        public string Address { get; }
        public ushort Port { get; }

        public BrowserResponseEventArgs(string advertisedService, string hostName, string address, ushort port)
        {
            AdvertisedService = advertisedService;
            HostName = hostName;
            Address = address;
            Port = port;
        }
    }
}
