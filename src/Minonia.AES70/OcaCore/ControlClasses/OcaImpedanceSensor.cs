using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using System;
using System.Threading.Tasks;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	/// <summary>
	/// OCA Control Class for communicating with an
	/// OcaImpedanceSensor object in a remote device.
	/// Class ID: (1.1.2.9)
	/// Class version: 1
	/// </summary>
	[OcaControlClass]
	public class OcaImpedanceSensor : OcaValueSensor<OcaImpedance>
	{
		/// <summary>
        /// Class identification
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification
            = new OcaClassIdentification("1.1.2.9", 1);

		/// <summary>
		/// Definition level 4 is passed to Init so the Reading property lives one level below
		/// OcaSensor's ReadingState (level 3).
		/// </summary>
		private const ushort DefLevel = 4;

		/// <summary>
		/// Constructs a new instance of the OCA Control Class OcaImpedanceSensor.
		/// </summary>
		public OcaImpedanceSensor() : this(null, 0, null)
		{
		}

		/// <summary>
		/// Constructs a new instance of the OCA Control Class OcaImpedanceSensor
		/// and associates it with the specified IOcpGateway object.
		/// </summary>
		public OcaImpedanceSensor(IOcpGateway gateway): this(gateway, 0, null)
		{
		}

		/// <summary>
		/// Constructs a new instance of the OCA Control Class OcaImpedanceSensor,
		/// subscribes the specified event handler for notifications indicating
		/// a change to the sensor value. The instance is associated with
		/// the specified IOcpGateway object.
		/// You must call SubscribeChangedEvent to register the
		/// event notification.
		/// </summary>
		public OcaImpedanceSensor(IOcpGateway gateway, EventHandler handler = null)
			: this(gateway, 0, handler)
		{
        }

        /// <summary>
        /// Constructor that creates an instance of an ImpedanceSensor
        /// object.
        /// You must specify the IOcpGateway object that the instance
        /// will use for communicating with the remote application,
        /// and you must specify the object number of the remote
        /// OcaImpedanceSensor object to which it is associated.
        /// </summary>
        public OcaImpedanceSensor(IOcpGateway gateway,
			uint oNo, EventHandler handler = null) : base(gateway)
        {
            ClassName = "OcaImpedanceSensor";
			ObjectNumber.Value = oNo;
			// Must run before the handler is attached: ReadingChanged dereferences readingProp,
			// which is null until Init creates it.
			Init(this, DefLevel);
            if (handler != null)
                ReadingChanged += handler;
        }

		/// <summary>
        /// Magnitude of impedance value
        /// </summary>
		public float Magnitude
		{
			// Reads the cached value; stays at its default until GetReading or a change
			// notification updates it.
			get { return readingProp.CurrentValue.Magnitude; }
		}

		/// <summary>
		/// Phase of impedance value
		/// </summary>
		public float Phase
        {
            get { return readingProp.CurrentValue.Phase; }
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
        public OcaImpedance Reading
        {
			get { return readingProp.CurrentValue; }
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
		public OcaImpedance MinReading
		{
			get { return readingProp.MinValue; }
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
		public OcaImpedance MaxReading
		{
			get { return readingProp.MaxValue; }
		}

		/// <summary>
		/// Retrieves the current reading (impedance) from the sensor.
		/// Get before accessing the internal field value
		/// with the Reading property the first time.
		/// </summary>
		public async Task<(OcaStatus response, OcaImpedance value)> GetReading()
		{
			// Refreshes the cached value from the device; the returned tuple echoes Reading even
			// when the status is not success, so check response first.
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
			// Fire-and-forget so GetInitialValue stays synchronous; failures only reach the log,
			// and the reading may arrive after this method returns.
			GetReading().SafeFireAndForget(ex => LogException(ex.ToString()));
		}
	}
}
