/*
 * Callbacks that a UDP client observer implements to learn of data sent or received.
 */
namespace Minonia.Transport.UDP
{
    public interface IUdpClientObserver
    {
        void DataSentCallback(object sender, UdpDataTransferEventArgs e);
        void DataReceivedCallback(object sender, UdpDataTransferEventArgs e);
    }
}
