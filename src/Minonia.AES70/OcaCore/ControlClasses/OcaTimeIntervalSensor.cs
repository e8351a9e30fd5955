using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using System;
using System.Threading.Tasks;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	/// <summary>
	/// OCA Control Class for communicating with an
	/// OcaTimeIntervalSensor object in a remote device.
	/// Class ID: (1.1.2.3)
	/// Class version: 2
	/// </summary>
	[OcaControlClass]
	public class OcaTimeIntervalSensor : OcaValueSensor<OcaTimeInterval>
	{
		/// <summary>
        /// Class identification
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification
            = new OcaClassIdentification("1.1.2.3", 2);

		/// <summary>
		/// Level 4 places Reading one level below OcaSensor's ReadingState at level 3.
		/// </summary>
		private const ushort DefLevel = 4;

		/// <summary>
		/// Constructs a new instance of the OCA Control Class OcaTimeIntervalSensor.
		/// </summary>
		public OcaTimeIntervalSensor() : this(null, 0, null)
		{
		}

		/// <summary>
		/// Constructs a new instance of the OCA Control Class OcaTimeIntervalSensor
		/// and associates it with the specified IOcpGateway object.
		/// </summary>
		public OcaTimeIntervalSensor(IOcpGateway gateway): this(gateway, 0, null)
		{
		}

		/// <summary>
		/// Constructs a new instance of the OCA Control Class OcaTimeIntervalSensor,
		/// subscribes the specified event handler for notifications indicating
		/// a change to the sensor value. The instance is associated with
		/// the specified IOcpGateway object.
		/// You must call SubscribeChangedEvent to register the
		/// event notification.
		/// </summary>
		public OcaTimeIntervalSensor(IOcpGateway gateway, EventHandler handler = null)
			: this(gateway, 0, handler)
		{
        }

        /// <summary>
        /// Constructor that creates an instance of an TimeIntervalSensor
        /// object.
        /// You must specify the IOcpGateway object that the instance
        /// will use for communicating with the remote application,
        /// and you must specify the object number of the remote
        /// OcaTimeIntervalSensor object to which it is associated.
        /// </summary>
        public OcaTimeIntervalSensor(IOcpGateway gateway,
			uint oNo, EventHandler handler = null) : base(gateway)
        {
            ClassName = "OcaTimeIntervalSensor";
			ObjectNumber.Value = oNo;
			// Must precede the ReadingChanged subscription, since that event dereferences
			// readingProp.
			Init(this, DefLevel);
            if (handler != null)
                ReadingChanged += handler;
        }

		/// <summary>
        /// The reading of the sensor is considered valid if
        /// the sensor's ReadingState is Valid; otherwise, the value
        /// should not be relied upon by any control application.
        /// Before calling this property, call GetReading to
        /// ensure the property value is current and accurate.
        /// or subscribe to event notifications of change to
        /// the Reading property implemented by PropertyChange,
        /// and call SubscribeReadingChangedEvent to enable the
		///event notifications.
        /// </summary>
        public float Reading
        {
			// Cached interval value; stale until GetReading completes or a change notification
			// arrives.
			get { return readingProp.CurrentValue.Value; }
        }

		/// <summary>
		/// The minimum expected reading for this sensor as configured
		/// in the device.
		/// Before calling this property, call GetReading to
		/// ensure the property value is current and accurate.
		/// or subscribe to event notifications of change to
		/// the Reading property implemented by PropertyChange,
		/// and call SubscribeReadingChangedEvent to enable the
		/// event notifications.
		/// </summary>
		public float MinReading
		{
			get { return readingProp.MinValue.Value; }
		}

		/// <summary>
		/// The maximum expected reading for this sensor as configured
		/// in the device.
		/// Before calling this property, call GetReading to
		/// ensure the property value is current and accurate.
		/// or subscribe to event notifications of change to
		/// the Reading property implemented by PropertyChange,
		/// and call SubscribeReadingChangedEvent to enable the
		/// event notifications.
		/// </summary>
		public float MaxReading
		{
			get { return readingProp.MaxValue.Value; }
		}

		/// <summary>
		/// Retrieves the current reading (time interval) from the sensor.
		/// Get before accessing the internal field value
		/// with the Reading property the first time.
		/// </summary>
		public async Task<(OcaStatus response, float value)> GetReading()
		{
			// On failure the cached value is unchanged, yet it is still returned with the status.
			OcaStatus response = await readingProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, readingProp.ToString(), "GetReading");
			return (response, Reading);
		}

		/// <summary>
		/// Gets the initial reading and subscribes to further event notifications
		/// when values change except when using a lazy subscription,
		///  i.e. LoadInitialValueOnSubscriptions is false
		/// </summary>
		protected override void GetInitialValue()
		{
			base.GetInitialValue();
			// Runs concurrently with the base ReadingState fetch; exceptions only go to the log.
			GetReading().SafeFireAndForget(ex => LogException(ex.ToString()));
		}
	}
}
