/*
 * A UDP state built with no adapter or ports, through the base parameterless constructor.
 */
namespace Minonia.Transport.UDP
{
    internal class UdpStateOffline : UdpStateMachine
    {
        internal UdpStateOffline()
        {
        }
    }
}
