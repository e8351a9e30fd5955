using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using System;
using System.Threading.Tasks;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	/// <summary>
	/// OCA abstract base class for sensors.
	/// </summary>
	public abstract class OcaSensor : OcaWorker
	{
		private const ushort DefLevel = 3;

		/// <summary>
		/// Created in the constructor, so ReadingState is usable on every sensor, unlike
		/// readingProp which waits for Init.
		/// </summary>
		private OcaPropertySync<OcaEnumItem> readingStateProp;

		protected OcaSensor(IOcpGateway gateway) : base(gateway)
		{
			readingStateProp = new OcaPropertySync<OcaEnumItem>(
				parent: this,
				name: "ReadingState",
				defLevel: DefLevel,
				getterMethodIndex: 1
				);
		}

		/// <summary>
		/// Indicates whether the reading of the sensor is
		/// invalid, overrange, underrange, or valid.
		/// </summary>
		public OcaSensorReadingState ReadingState
		{
			// Casts the raw enum item; an undefined device value yields an unnamed
			// OcaSensorReadingState rather than an error.
			get { return (OcaSensorReadingState)readingStateProp.CurrentValue.Value; }
		}

		/// <summary>
		/// Description of whether the reading of the sensor is
		/// invalid, overrange, underrange, or valid.
		/// </summary>
		public string ReadingStateDescription
		{
			get
			{
				return EnumExtensions.GetDescription(
					(OcaSensorReadingState)readingStateProp.CurrentValue.Value);
			}
		}

		/// <summary>
		/// Event raised when the value of the ReadingState property is changed.
		/// </summary>
		public event EventHandler ReadingStateChanged
		{
			add
			{
				// Shared eventLock serializes handler changes with other events of the same
				// object.
				lock (eventLock)
				{
					readingStateProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					readingStateProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Retrieves the current reading state of the sensor.
		/// Must be called to initialize the value with the
		/// current setting in the remote device.
		/// </summary>
		public async Task<(OcaStatus response, OcaSensorReadingState state)>
			GetReadingState()
		{
			OcaStatus response = await readingStateProp.GetValueAsync().ConfigureAwait(false);
			// Logging reads ReadingStateDescription after the fetch, so it shows the updated state
			// on success.
			LogResponse(response, "[" + readingStateProp.Name + ":" + ReadingStateDescription + "]", "GetReadingState");
			return (response, ReadingState);
		}

		/// <summary>
		/// Gets the initial state and subscribes to further event notifications
		/// when values change except when using a lazy subscription,
		///  i.e. LoadInitialValueOnSubscriptions is false
		/// </summary>
		protected override void GetInitialValue()
		{
			base.GetInitialValue();
			GetReadingState().SafeFireAndForget(ex => LogException(ex.ToString()));
		}
	}

	/// <summary>
	/// OCA abstract base class for sensors with a reading.
	/// </summary>
	public abstract class OcaSensor<T> : OcaSensor
		where T : OcaDatatypesBase
	{
		protected OcaPropertySync<T> readingProp;

		public bool IsInitialized
		{
			get => readingProp.IsInitialized;
		}

		public OcaSensor(IOcpGateway gateway) : base(gateway)
		{
		}

		/// <summary>
		/// Subclasses must call this in their constructor; until then readingProp is null and
		/// IsInitialized and ReadingChanged throw.
		/// </summary>
		protected virtual void Init(OcaRoot parent,
			ushort defLevel, ushort propertyIndex = 1, ushort getterMethodIndex = 1)
		{
			readingProp = new OcaPropertySync<T>(
				parent, "Reading", defLevel, propertyIndex, getterMethodIndex);
		}

		/// <summary>
		/// Event raised when the value of the OcaSensor is changed.
		/// </summary>
		public event EventHandler ReadingChanged
		{
			add
			{
				lock (eventLock)
				{
					readingProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					readingProp.ValueChanged -= value;
				}
			}
		}
	}

	/// <summary>
	/// OCA abstract base class for sensors with a numeric reading.
	/// </summary>
	public abstract class OcaValueSensor<T> : OcaSensor<T>
		where T : OcaValueTypeBase
	{
		/// <summary>
		/// Hides the base field; Init sets both, so base-class members (IsInitialized) see it too.
		/// </summary>
		protected new OcaValuePropertySync<T> readingProp;

		public OcaValueSensor(IOcpGateway gateway) : base(gateway)
		{
		}

		/// <summary>
		/// Overrides rather than extends, and assigns the base field as well.
		/// </summary>
		protected override void Init(OcaRoot parent,
			ushort defLevel, ushort propertyIndex = 1, ushort getterMethodIndex = 1)
		{
			base.readingProp = readingProp = new OcaValuePropertySync<T>(
				parent, "Reading", defLevel, propertyIndex, getterMethodIndex);
		}

		/// <summary>
		/// Event raised when the value of the OcaSensor is changed.
		/// </summary>
		public new event EventHandler ReadingChanged
		{
			add
			{
				lock (eventLock)
				{
					readingProp.ValueChanged += value;
				}
			}
			remove
			{
				lock (eventLock)
				{
					readingProp.ValueChanged -= value;
				}
			}
		}
	}
}
