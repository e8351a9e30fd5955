/*
 * Callbacks that a TCP client observer implements to learn of connection state changes and of data
 * sent or received.
 */
namespace Minonia.Transport.TCP
{
    public interface ITcpClientObserver
    {
        void ConnectionStateChangedCallback(object sender, ConnectionStateChangedEventArgs e);
        void DataSentCallback(object sender, TcpDataTransferEventArgs e);
        void DataReceivedCallback(object sender, TcpDataTransferEventArgs e);
    }
}
