/*
 * Delegate for a handler that receives the OcaEventData of a notification.
 */
using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.Ocp1
{
	public delegate void OcpNotificationCallback(OcaEventData eventData);
}
