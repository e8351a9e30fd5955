using System;
using System.Linq;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses {
	/// <summary>
	/// A base class modeling an acutator whose setting is a <see cref="OcaFrequency"/>.
	/// </summary>
	[OcaControlClass]
	public class OcaFrequencyActuator : OcaValueActuator<OcaFrequency> {

		/// <summary>
		/// Setting property and method IDs for this class are formed at this level.
		/// </summary>
		private const ushort DefLevel = 4;

		/// <summary>
		/// Instantiates an offline object pending the receipt of an Oca object descriptor.
		/// </summary>
		public OcaFrequencyActuator() : this(null, 0, null) { }

		/// <summary>
		/// Instantiates an offline object pending the receipt of an Oca object descriptor.
		/// </summary>
		/// <param name="gateway">A gateway object to receive messages from the remote object.</param>
		public OcaFrequencyActuator(IOcpGateway gateway) : this(gateway, 0, null) { }

		/// <summary>
		/// Instantiates an offline object pending the receipt of an Oca object descriptor.
		/// </summary>
		/// <param name="gateway">A gateway object to receive messages from the remote object.</param>
		/// <param name="handler">Another object's handler that will subscribe to this object's frequency change event.</param>
		public OcaFrequencyActuator(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }

		/// <summary>
		/// Instantiates an object.
		/// </summary>
		/// <param name="gateway">A gateway object to receive messages from the remote object.</param>
		/// <param name="oNo">The remote object is presumed to reside in the Gateway at this address.</param>
		/// <param name="handler">Another object's handler that will subscribe to this object's frequency change event.</param>
		/// <remarks>If an object descriptor has already been read from the remote address, specifiy a 0 for ONo to defer instantiation
		/// until such time as the object descriptor is provided.</remarks>
		public OcaFrequencyActuator(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway) {
			ClassName = "OcaFrequencyActuator";
			ObjectNumber.Value = oNo;
			// Init must run before the handler is attached, because FrequencyChanged subscribes to
			// settingProp.
			Init(this, DefLevel, 1, 1, 2);

			// The handler is added only when one is given, so passing null means no subscription.
			if (handler != null)
				FrequencyChanged += handler;
		}

		/// <summary>
		/// The class identification.
		/// </summary>
		public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.8", 2);

		/// <summary>
		/// The value of the frequency property.
		/// </summary>
		public float Frequency {
			// Frequency reads the cached setting of the base value actuator, updated by gets, sets
			// or notifications.
			get => settingProp.CurrentValue.Value;
		}

		/// <summary>
		/// The minimum value the frequency may assume.
		/// </summary>
		public float MinFrequency { get => settingProp.MinValue.Value; }

		/// <summary>
		/// The maximum value the frequency may assume.
		/// </summary>
		public float MaxFrequency { get => settingProp.MaxValue.Value; }

		/// <summary>
		/// Event generated when the frequency has changed.
		/// </summary>
		public event EventHandler FrequencyChanged {
			add {
				lock (eventLock) {
					settingProp.ValueChanged += value;
				}
			}
			remove {
				lock (eventLock) {
					settingProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Returns the current value of the Frequency property.
		/// </summary>
		/// <returns>The status of the operationa and the value of Frqeuency.</returns>
		public async Task<(OcaStatus status, float frequency)> GetFrequency() {
			OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, settingProp.ToString(), "GetFrequency");
			return (response, Frequency);
		}

		/// <summary>
		/// Sets the value of the Frequency property.
		/// <para><b>Warning:</b> Actual behavior in response to this call is vendor-specific.</para>
		/// <para><b>Note:</b> In all cases <paramref name="value"/> is clamped to the range [MinFrequency, MaxFrequency]</para>
		/// </summary>
		/// <param name="value">The new value for the Frequency property.</param>
		/// <returns>The status of the operation and the new value of the Frequency property.</returns>
		public async Task<(OcaStatus status, float frequency)> SetFrequency(float value) {
			// No clamping happens here; any limiting is left to the base property sync or the
			// remote device.
			OcaStatus response = await settingProp.SetValueAsync(new OcaFrequency(value)).ConfigureAwait(false);
			LogResponse(response, settingProp.ToString(), "SetFrequency");
			return (response, Frequency);
		}

		/// <summary>
		/// Retrieves initial values from the remote object for the properties cached by the local object.
		/// </summary>
		/// <remarks>
		/// This method is intended to be called when an object descriptor is discovered via an object manager at a new address.
		/// </remarks>
		protected override void GetInitialValue() {
			base.GetInitialValue();
			// The read is started without waiting, and a failure is only logged.
			GetFrequency().SafeFireAndForget(ex => LogException(ex.ToString()));
		}

		/// <summary>
		/// Instantly change setting to a new value.
		/// </summary>
		/// <param name="value"><see cref="Frequency"/></param>
		public void AssignValue(float value) {
			// This changes only the local cached value and sends nothing to the remote device.
			AssignValue(new OcaFrequency(value));
		}

	}
}
