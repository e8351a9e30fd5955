/*
 * Contract for a handler that receives notification messages with their Ocp1NtfEventArgs.
 */
namespace Minonia.AES70.Ocp1
{
	public interface IOcpNotificationObserver
	{
		void HandleNotificationMessage(object sender, Ocp1NtfEventArgs e);
	}
}
