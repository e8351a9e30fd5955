/*
 * Lists connection states; Disconnected is 0 and so is the default value.
 */
namespace Minonia.AES70.Ocp1
{
	public enum OcpConnectionState
	{
		Disconnected,
		Connecting,
		Connected,
		LostHeartbeat,
		HostNotReachable,
		HostShutdown,
		Aborted,
		Discovering,
		NetworkDown
	}

}
