/*
 * Extends the notification observer with handlers for connection-state changes, responses and busy
 * changes, so one implementer receives all four kinds.
 */
namespace Minonia.AES70.Ocp1
{
	public interface IOcpObserver : IOcpNotificationObserver
	{
		void HandleConnectionStateChanged(object sender, OcpConnectionStateChangedEventArgs e);
		void HandleResponseMessage(object sender, Ocp1RspEventArgs e);
		void HandleIsBusyChanged(object sender, OcpIsBusyEventArgs e);
	}
}
