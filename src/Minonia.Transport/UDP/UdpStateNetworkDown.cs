/*
 * A UDP state that forwards its adapter and ports to the base constructor and, unlike the
 * network-up state, creates no UDP client.
 */
using System.Net.NetworkInformation;

namespace Minonia.Transport.UDP
{
    internal class UdpStateNetworkDown : UdpStateMachine
    {
        internal UdpStateNetworkDown(
            NetworkInterface adapter,
            int localPort,
            int peerPort
        ) : base(adapter, localPort, peerPort)
        {
        }
    }
}
