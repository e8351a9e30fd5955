using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using System;
using System.Threading.Tasks;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	/// <summary>
	/// OCA Control Class for communicating with an
	/// OcaIdentificationSensor object in a remote device.
	/// Class ID: (1.1.2.6)
	/// Class version: 2
	/// </summary>
	[OcaControlClass]
	public class OcaIdentificationSensor : OcaSensor
	{
		/// <summary>
        /// Class identification
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification
            = new OcaClassIdentification("1.1.2.6", 2);

		/// <summary>
		/// Definition level passed to property syncs; the identification sensor declares it but,
		/// unlike the value sensors, never passes it to Init.
		/// </summary>
		private const ushort DefLevel = 4;

		/// <summary>
		/// Gates HandleIdentifyChanged so notifications arriving after RemoveIdentifySubscription
		/// are dropped instead of raising IdentifyChanged.
		/// </summary>
		private bool isIdentifySubscribed;
		/// <summary>
		/// Event and handler method IDs are both level 4, index 1; the same pair is rebuilt for add
		/// and remove so the subscription manager can match them.
		/// </summary>
		private readonly OcaEventID identifyChangedEventId = new OcaEventID(4, 1);
		private readonly OcaMethodID handleIdentifyChangedMethodId = new OcaMethodID(DefLevel, 1);

		/// <summary>
		/// Constructs a new instance of the OCA Control Class OcaIdentificationSensor.
		/// </summary>
		public OcaIdentificationSensor() : this(null, 0, null)
		{
		}

		/// <summary>
		/// Constructs a new instance of the OCA Control Class OcaIdentificationSensor
		/// and associates it with the specified IOcpGateway object.
		/// </summary>
		public OcaIdentificationSensor(IOcpGateway gateway) : this(gateway, 0, null)
		{
		}

		/// <summary>
		/// Constructs a new instance of the OCA Control Class OcaIdentificationSensor,
		/// subscribes the specified event handler for notifications indicating
		/// a change to the sensor value. The instance is associated with
		/// the specified IOcpGateway object.
		/// You must call SubscribeChangedEvent to register the
		/// event notification.
		/// </summary>
		public OcaIdentificationSensor(IOcpGateway gateway, EventHandler handler = null)
			: this(gateway, 0, handler)
		{
        }

        /// <summary>
        /// Constructor that creates an instance of an OcaIdentificationSensor
        /// object.
        /// You must specify the IOcpGateway object that the instance
        /// will use for communicating with the remote application.
        /// </summary>
        public OcaIdentificationSensor(IOcpGateway gateway, uint oNo, EventHandler handler = null) 
            : base(gateway)
        {
            // No Init call here: this sensor has no readingProp, only the inherited ReadingState
            // property.
            ClassName = "OcaIdentificationSensor";
            ObjectNumber.Value = oNo;
            if (handler != null)
                IdentifyChanged += handler;
        }

        /// <summary>
        /// Event raised when the value of the IdentifyChanged property is changed.
        /// </summary>
        public event EventHandler IdentifyChanged;

		/// <summary>
		/// Protected method that raises an event when a value
		/// notification is subscribed to and a value change is received
		/// from the remote application.
		/// </summary>
		protected virtual void OnIdentifyChanged()
		{
			// Early exit avoids taking the lock when nobody listens.
			if (IdentifyChanged == null)
			{
				return;
			}
			EventHandler handler = null;
			// Copy the delegate under eventLock so a concurrent unsubscribe cannot null it between
			// the check and the invoke.
			lock (eventLock)
			{
				handler = IdentifyChanged;
			}
			if (handler != null)
			{
				// Delivery goes through EventMarshaller rather than a direct invoke, so handlers
				// may run on whatever context it chooses.
				EventMarshaller.Marshall(handler, this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Callback registered with the subscription manager; ignores event data because the
		/// notification itself is the signal.
		/// </summary>
		private void HandleIdentifyChanged(OcaEventData eventData)
		{
			if (!isIdentifySubscribed)
			{
				return;
			}
			OnIdentifyChanged();
		}

		/// <summary>
		/// Instructs an OCA device to send notifications of changes to the value
		/// of the current setting of identification (e.g. a physical push-button).
		/// </summary>
		public async Task<OcaStatus>
			AddIdentifySubscription(OcaSubscriptionManager subscriptionManager)
		{
			// Set before awaiting so a notification racing the subscription reply is not
			// discarded.
			isIdentifySubscribed = true;
			OcaEvent identifyChangedEvent = new OcaEvent(ObjectNumber,
				identifyChangedEventId);
			OcaMethod handleIdentifyChangedMethod = new OcaMethod(ObjectNumber,
				handleIdentifyChangedMethodId);
			return await subscriptionManager
				.AddSubscription(identifyChangedEvent, handleIdentifyChangedMethod,
					HandleIdentifyChanged).ConfigureAwait(false);
		}

		/// <summary>
		/// Instructs an OCA device to remove the subscription to
		/// identification setting change notifications.
		/// </summary>
		public async Task<OcaStatus> RemoveIdentifySubscription(
			OcaSubscriptionManager subscriptionManager)
		{
			// Cleared first so any notification still in flight during removal is ignored.
			isIdentifySubscribed = false;
			OcaEvent evt = new OcaEvent(ObjectNumber,
				identifyChangedEventId);
			OcaMethod handler = new OcaMethod(ObjectNumber,
				handleIdentifyChangedMethodId);
			return await subscriptionManager.RemoveSubscription(evt, handler)
				.ConfigureAwait(false);
		}
	}
}
