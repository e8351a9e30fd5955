/*
 * Extends the UDP client observer callbacks with one more for network state changes.
 */
namespace Minonia.Transport.UDP
{
    public interface IUdpTransportObserver : IUdpClientObserver
    {
        void NetworkStateChangedCallback(object sender, NetworkStateChangedEventArgs e);
    }
}
