/*
 * Callbacks that a TCP server observer implements to learn when clients connect or disconnect and
 * when payload data is sent or received.
 */
namespace Minonia.Transport.TCP
{
    public interface ITcpServerObserver
    {
        void ClientConnectedCallback(object sender, TcpServerClientEventArgs e);
        void ClientDisconnectedCallback(object sender, TcpServerClientEventArgs e);
        void DataSentCallback(object sender, TcpPayloadEventArgs e);
        void DataReceivedCallback(object sender, TcpPayloadEventArgs e);
    }
}
