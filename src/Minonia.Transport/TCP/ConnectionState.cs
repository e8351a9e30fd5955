/*
 * Names the states a TCP connection can be in; Disconnected comes first, so it is the zero
 * default.
 */
namespace Minonia.Transport.TCP
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        LostHeartbeat,
        HostNotReachable,
        HostShutdown,
        Aborted,
        Down
    }
}
