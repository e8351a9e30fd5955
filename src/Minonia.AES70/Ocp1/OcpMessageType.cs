/*
 * Numbers the message kinds explicitly, from CommandNR = 0 to KeepAlive = 4.
 */
namespace Minonia.AES70.Ocp1
{
    public enum OcpMessageType
	{
		CommandNR = 0,
		Command = 1,
		Notification = 2,
		Response = 3,
		KeepAlive = 4
	}
}
