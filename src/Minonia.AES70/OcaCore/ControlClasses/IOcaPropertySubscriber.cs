/*
 * Declares a contract for receiving property-change event data and tracking whether a subscription
 * is active.
 */
using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	public interface IOcaPropertySubscriber
	{
		bool IsSubscribed { get; set; }

		void HandlePropertyChanged(OcaEventData eventData);
	}
}
