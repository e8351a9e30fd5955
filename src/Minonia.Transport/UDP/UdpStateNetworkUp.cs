/*
 * A UDP state that creates its UDP client during construction and hands every SendToAsync call
 * straight to UdpTransport.
 */
using System.Net;
using System.Net.NetworkInformation;

using Minonia.Transport;

namespace Minonia.Transport.UDP
{
    internal class UdpStateNetworkUp : UdpStateMachine
    {
        internal UdpStateNetworkUp(
            NetworkInterface adapter,
            int localPort,
            int peerPort
        ) : base(adapter, localPort, peerPort)
        {
            // The client is created before the constructor returns, so the state can send as soon
            // as it exists.
            CreateUdpClient();
        }

        internal override void SendToAsync(IPEndPoint peer, byte[] data)
        {
            UdpTransport.SendToAsync(peer, data);
        }
    }
}
