/*
 * Reads the operating system's network adapters and reports their IPv4 address, subnet mask,
 * gateway, MAC address and status, and sends ARP requests through the native SendARP function in
 * iphlpapi.dll. Several lookups consider only Ethernet, Fast Ethernet, Gigabit Ethernet and 802.11
 * wireless adapters, and return null for any other type. GetAdapterByDescription,
 * GetAdapterByIPAddress, GetAdapterMacAddress and GetAdapterOperationalStatus apply no type
 * filter. A caller picks an adapter with one of the finder methods and passes it to the
 * per-adapter getters. Each search enumerates the adapters afresh, and nothing is cached between
 * calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;

namespace Minonia.Transport
{
    /// <summary>
    /// Utility methods for retrieving network address information
    /// </summary>
    public static class NetworkInformation
    {
        /// <summary>
        /// The native ARP call takes IPv4 addresses as 32-bit values. pMacAddr receives the
        /// hardware address, and PhyAddrLen carries the buffer length in and the written length
        /// out.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        static extern int SendARP(uint DestIP, uint SrcIP, byte[] pMacAddr, ref int PhyAddrLen);

        /// <summary>
        /// Returns the first IPv4 unicast address of a supported adapter and skips IPv6 entries.
        /// Returns null for unlisted types or when there is no IPv4 address.
        /// </summary>
        public static IPAddress GetAdapterIPAddress(NetworkInterface adapter)
        {
            switch (adapter.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.Wireless80211:
                case NetworkInterfaceType.GigabitEthernet:
                    IPInterfaceProperties ipp = adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation uipi in ipp.UnicastAddresses)
                    {
                        if (uipi.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return (uipi.Address);
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Walks the unicast list in the same order as GetAdapterIPAddress and stops at the same
        /// first IPv4 entry, so the mask belongs to the address that method returns.
        /// </summary>
        public static IPAddress GetAdapterSubnetMask(NetworkInterface adapter)
        {
            switch (adapter.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.Wireless80211:
                case NetworkInterfaceType.GigabitEthernet:
                    IPInterfaceProperties ipp = adapter.GetIPProperties();
                    foreach (UnicastIPAddressInformation uipi in ipp.UnicastAddresses)
                    {
                        if (uipi.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return (uipi.IPv4Mask);
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Returns the first configured gateway without checking its address family. Returns null
        /// for unsupported types or when no gateway is set.
        /// </summary>
        public static IPAddress GetAdapterDefaultGateway(NetworkInterface adapter)
        {
            switch (adapter.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.Wireless80211:
                case NetworkInterfaceType.GigabitEthernet:
                    if (adapter.GetIPProperties().GatewayAddresses.Count > 0)
                    {
                        return (adapter.GetIPProperties().GatewayAddresses[0].Address);
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Applies no type filter, so this works even for adapters that the other getters reject.
        /// </summary>
        public static PhysicalAddress GetAdapterMacAddress(NetworkInterface adapter)
        {
            return (adapter.GetPhysicalAddress());
        }

        /// <summary>
        /// Lists the descriptions of supported adapters in enumeration order, whatever their
        /// status; GetAdapterByDescription turns an entry back into an adapter.
        /// </summary>
        public static List<string> GetAdapterList()
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            List<string> list = new List<string>();

            foreach (NetworkInterface ni in interfaces)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.GigabitEthernet:
                        list.Add(ni.Description);
                        break;
                }
            }
            return list;
        }

        /// <summary>
        /// Uses an exact, case-sensitive match across all adapter types. The first match wins, and
        /// it returns null if none matches.
        /// </summary>
        public static NetworkInterface GetAdapterByDescription(string description)
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface ni in interfaces)
            {
                if (ni.Description == description)
                {
                    return ni;
                }
            }
            return null;
        }

        public static NetworkInterface GetAdapterByIPAddress(string ipAddress)
        {
            // Loop through the NetworkInterfaces
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface ni in interfaces)
            {
                // Get collection of IPAdresses for this NetworkInterface
                UnicastIPAddressInformationCollection unicastAddresses = ni.GetIPProperties().UnicastAddresses;

                foreach (UnicastIPAddressInformation unicast in unicastAddresses)
                {
                    string thisIPAddress = unicast.Address.ToString();
                    if (thisIPAddress == ipAddress) return ni;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first supported adapter that is Up, or else the first supported adapter
        /// seen, or null. With [Ethernet Down, Wireless Up] it returns Wireless; with [Ethernet
        /// Down, Wireless Down] it returns Ethernet.
        /// </summary>
        public static NetworkInterface GetDefaultAdapter()
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface defaultAdapter = null;

            foreach (NetworkInterface ni in interfaces)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.GigabitEthernet:
                        if (ni.OperationalStatus == OperationalStatus.Up)
                            return (ni);
                        else
                        {
                            if (defaultAdapter == null)
                                defaultAdapter = ni;
                        }
                        break;
                }
            }
            return (defaultAdapter);
        }

        /// <summary>
        /// Uses the same selection as GetDefaultAdapter but returns the description, or an empty
        /// string when no supported adapter exists.
        /// </summary>
        public static string GetDefaultAdapterDescription()
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface defaultAdapter = null;

            foreach (NetworkInterface ni in interfaces)
            {
                switch (ni.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ethernet:
                    case NetworkInterfaceType.FastEthernetT:
                    case NetworkInterfaceType.FastEthernetFx:
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.GigabitEthernet:
                        if (ni.OperationalStatus == OperationalStatus.Up)
                            return (ni.Description);
                        else
                        {
                            if (defaultAdapter == null)
                                defaultAdapter = ni;
                        }
                        break;
                }
            }
            return (defaultAdapter != null ? defaultAdapter.Description : "");
        }

        /// <summary>
        /// Finds the adapter by Id in a fresh enumeration and returns that entry's status, or
        /// Unknown if the Id is gone. A null adapter throws.
        /// </summary>
        public static OperationalStatus GetAdapterOperationalStatus(NetworkInterface adapter)
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface ni in interfaces)
            {
                if (ni.Id == adapter.Id) return ni.OperationalStatus;
            }
            return OperationalStatus.Unknown;
        }

        /// <summary>
        /// IPAddress.Parse throws on text that is not an address; the port is ignored by the ARP
        /// call.
        /// </summary>
        public static int SendARP(string address)
        {
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(address), 0);

            return (SendARP(remoteEP));
        }

        public static int SendARP(IPEndPoint remoteEndPoint)
        {
            uint destIp = BitConverter.ToUInt32(remoteEndPoint.Address.GetAddressBytes(), 0);
            byte[] macAddr = new byte[6];
            int macAddrIn = macAddr.Length;

            // Only the native status code is returned; the MAC bytes written into macAddr are not
            // passed back.
            return (SendARP(destIp, 0, macAddr, ref macAddrIn));
        }
    }
}
