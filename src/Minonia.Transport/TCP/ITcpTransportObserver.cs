/*
 * Extends the TCP client observer callbacks with one more for network state changes.
 */
namespace Minonia.Transport.TCP
{
    public interface ITcpTransportObserver : ITcpClientObserver
    {
        void NetworkStateChangedCallback(object sender, NetworkStateChangedEventArgs e);
    }
}
