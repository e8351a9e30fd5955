using System;
using System.Linq;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses {
	/// <summary>
	/// This class models a single parametric equalizer filter.
	/// </summary>
	[OcaControlClass]
	public class OcaFilterParametric : OcaActuator {

		/// <summary>
		/// Every method and property ID in this class is formed at this level, so it must match the
		/// level the remote class uses for these members.
		/// </summary>
		private const ushort DefLevel = 4;

		private OcaValuePropertySync<OcaFrequency> frequencyProp;
		private OcaPropertySync<OcaEnumItem> shapeProp;
		private OcaValuePropertySync<OcaFloat32> widthParameterProp;
		private OcaValuePropertySync<OcaDB> inBandGainProp;
		private OcaValuePropertySync<OcaFloat32> shapeParameterProp;

		/// <summary>
		/// Method 11 follows the get/set pairs 1 to 10 given to the five properties in the
		/// constructor; changing either numbering without the other would send the wrong command.
		/// </summary>
		private readonly OcaMethodID setMultipleMethodID = new OcaMethodID(DefLevel, 11);

		/// <summary>
		/// Instantiates an offline object pending the receipt of an Oca object descriptor.
		/// </summary>
		public OcaFilterParametric() : this(null, 0) { }

		/// <summary>
		/// Instantiates an offline object pending the receipt of an Oca object descriptor.
		/// </summary>
		/// <param name="gateway">A gateway object to receive messages from the remote object.</param>
		public OcaFilterParametric(IOcpGateway gateway) : this(gateway, 0) { }

		/// <summary>
		/// Instantiates an object.
		/// </summary>
		/// <param name="gateway">A gateway object to receive messages from the remote object.</param>
		/// <param name="ONo">The remote object is presumed to reside in the Gateway at this address.</param>
		/// <remarks>If an object descriptor has already been read from the remote address, specifiy a 0 for ONo to defer instantiation
		/// until such time as the object descriptor is provided.</remarks>
		public OcaFilterParametric(IOcpGateway gateway, uint ONo) : base(gateway) {

			// ClassName and ObjectNumber are set before the property syncs are built, so each sync
			// is created against an object that already has its identity.
			ClassName = "OcaFilterParametric";
			// An ONo of 0 leaves the object offline until a descriptor supplies the real address.
			ObjectNumber.Value = ONo;

			// Arguments after the name are the level, the property index, and the get and set
			// method indexes, e.g. Frequency is property 1 with get method 1 and set method 2.
			frequencyProp = new OcaValuePropertySync<OcaFrequency>(this, "Frequency", DefLevel, 1, 1, 2);
			// Shape uses a plain sync rather than a value sync, so it has no Min or Max to clamp
			// against.
			shapeProp = new OcaPropertySync<OcaEnumItem>(this, "Shape", DefLevel, 2, 3, 4);
			widthParameterProp = new OcaValuePropertySync<OcaFloat32>(this, "WidthParameter", DefLevel, 3, 5, 6);
			inBandGainProp = new OcaValuePropertySync<OcaDB>(this, "InBandGain", DefLevel, 4, 7, 8);
			shapeParameterProp = new OcaValuePropertySync<OcaFloat32>(this, "ShapeParameter", DefLevel, 5, 9, 10);
		}

		/// <summary>
		/// The class identification.
		/// </summary>
		public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.10", 2);

		/// <summary>
		/// The filter frequency.
		/// </summary>
		public float Frequency { get => frequencyProp.CurrentValue.Value; }

		/// <summary>
		/// The minimum value this property is permitted to attain.
		/// </summary>
		public float MinFrequency { get => frequencyProp.MinValue.Value; }

		/// <summary>
		/// The maximum value this property is permitted to attain.
		/// </summary>
		public float MaxFrequency { get => frequencyProp.MaxValue.Value; }

		/// <summary>
		/// Event generated when the frequency has changed.
		/// </summary>
		public event EventHandler FrequencyChanged {
			add {
				lock (eventLock) {
					// Subscribers attach straight to the property sync, so the event fires
					// whenever that sync reports a change, whether from a get, a set or a remote
					// notification.
					frequencyProp.ValueChanged += value;
				}
			}
			remove {
				lock (eventLock) {
					frequencyProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Retrieves the current value of the Frequency property.
		/// </summary>
		/// <returns>The operation status and the value of the Frequency.</returns>
		public async Task<(OcaStatus status, float frequency)> GetFrequency() {
			// ConfigureAwait(false) lets the logging and return run on any thread, so callers must
			// not assume they resume on the UI thread.
			OcaStatus response = await frequencyProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, frequencyProp.ToString(), "GetFrequency");
			// The returned value is the cached one, so after a failed get it is the previous value
			// rather than anything the remote reported.
			return (response, Frequency);
		}

		/// <summary>
		/// Sets the value of the Frequency property.
		/// <para><b>Warning:</b> Actual behavior in response to this command is vendor-specific.</para>
		/// <para><b>Note:</b> in all cases, <paramref name="value"/> is clamped to the range [MinFrequency, MaxFrequency].</para>
		/// </summary>
		/// <param name="value">The new value of Frequency.</param>
		/// <returns>The operation status and the new value of Frequency.</returns>
		public async Task<(OcaStatus status, float frequency)> SetFrequency(float value) {
			// No clamping happens here, unlike SetMulitple; any limiting is left to the property
			// sync or the remote device.
			OcaStatus response = await frequencyProp.SetValueAsync(new OcaFrequency(value)).ConfigureAwait(false);
			LogResponse(response, frequencyProp.ToString(), "SetFrequency");
			return (response, Frequency);
		}

		/// <summary>
		/// The filter shape.
		/// </summary>
		public OcaParametricEQShape Shape { get => (OcaParametricEQShape)shapeProp.CurrentValue.Value; }

		/// <summary>
		/// The description of the enumerated item corresponding to the filter shape (localized).
		/// </summary>
		public string ShapeDescription { get => ((OcaParametricEQShape)shapeProp.CurrentValue.Value).GetDescription(); }

		/// <summary>
		/// Event generated when the filter shape has changed.
		/// </summary>
		public event EventHandler ShapeChanged {
			add {
				lock (eventLock) {
					shapeProp.ValueChanged += value;
				}
			}
			remove {
				lock (eventLock) {
					shapeProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Retrieves the current value of the Shape property.
		/// </summary>
		/// <returns>The operation status and value of the Shape property.</returns>
		public async Task<(OcaStatus status, OcaParametricEQShape shape)> GetShape() {
			OcaStatus response = await shapeProp.GetValueAsync().ConfigureAwait(false);
			// The log shows the cached shape description after the call, which after a failure is
			// the old shape.
			LogResponse(response, ShapeDescription, "GetShape");
			return (response, Shape);
		}

		/// <summary>
		/// Sets the value of the Shape property.
		/// <para><b>Warning:</b> Actual behavior in response to this command is vendor-specific.</para>
		/// </summary>
		/// <param name="shape">The new shape for the filter.</param>
		/// <returns>The operation staus and the new value of the Shape property.</returns>
		public async Task<(OcaStatus status, OcaParametricEQShape shape)> SetState(OcaParametricEQShape shape) {
			// The enum is narrowed to a byte, so shape values above 255 would be truncated.
			OcaStatus response = await shapeProp.SetValueAsync(new OcaEnumItem((byte)shape)).ConfigureAwait(false);
			LogResponse(response, ShapeDescription, "SetState");
			return (response, Shape);
		}

		/// <summary>
		/// The width parameter; i.e., bandwidth measured in octaves or Q.
		/// Not applicable to OcaParametricEQShape.Peak (a fixed bandwidth is assumed.)
		/// </summary>
		public float WidthParameter { get => widthParameterProp.CurrentValue.Value; }

		/// <summary>
		/// Minimum value of the WidthParameter.
		/// </summary>
		public float MinWidthParameter { get => widthParameterProp.MinValue.Value; }

		/// <summary>
		/// Maximum value of the WidthParameter.
		/// </summary>
		public float MaxWidthParameter { get => widthParameterProp.MaxValue.Value; }

		/// <summary>
		/// Event generated when the width parameter has changed.
		/// </summary>
		public event EventHandler WidthParameterChanged {
			add {
				lock (eventLock) {
					widthParameterProp.ValueChanged += value;
				}
			}
			remove {
				lock (eventLock) {
					widthParameterProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Retrieves the current value of the WidthParameter property.
		/// </summary>
		/// <returns>The operation status and value of WidthParameter.</returns>
		public async Task<(OcaStatus status, float width)> GetWidthParameter() {
			OcaStatus response = await widthParameterProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, widthParameterProp.ToString(), "GetWidthParameter");
			return (response, WidthParameter);
		}

		/// <summary>
		/// Sets the WidthParameter property.
		/// <para><b>Warning:</b> Actual behavior in response to this command is vendor-specific.</para>
		/// <para><b>Note:</b> in all cases, <paramref name="value"/> is clamped to the range [MinWidthParameter, MaxWidthParameter].</para>
		/// </summary>
		/// <param name="value">The new value of the WidthParameter property.</param>
		/// <returns>The operation status and new WidthParameter value.</returns>
		public async Task<(OcaStatus status, float width)> SetWidthParameter(float value) {
			OcaStatus response = await widthParameterProp.SetValueAsync(new OcaFloat32(value)).ConfigureAwait(false);
			LogResponse(response, widthParameterProp.ToString(), "SetWidthParameter");
			return (response, WidthParameter);
		}

		/// <summary>
		/// The in-band gain; i.e., the gain applied outside the rejection notch of Low and High pass
		/// filters, the maximum gain or minimum gain of Peak filter, or the gain on the passband side
		/// of Low and High Shelf filters.
		/// </summary>
		public float InBandGain { get => inBandGainProp.CurrentValue.Value; }

		/// <summary>
		/// The minimum value of InBandGain.
		/// </summary>
		public float MinInBandGain { get => inBandGainProp.MinValue.Value; }

		/// <summary>
		/// The maximum value of InBandGain.
		/// </summary>
		public float MaxInBandGain { get => inBandGainProp.MaxValue.Value; }

		/// <summary>
		/// Event generated when the in-band gain parameter has changed.
		/// </summary>
		public event EventHandler InBandGainChanged {
			add {
				lock (eventLock) {
					inBandGainProp.ValueChanged += value;
				}
			}
			remove {
				lock (eventLock) {
					inBandGainProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Retrieves the current value of the InBandGain property.
		/// </summary>
		/// <returns>The operation status and value of InBandGain.</returns>
		public async Task<(OcaStatus, float gain)> GetInBandGain() {
			OcaStatus response = await inBandGainProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, inBandGainProp.ToString(), "GetInBandGain");
			return (response, InBandGain);
		}

		/// <summary>
		/// Sets the value of the InBandGain property.
		/// <para><b>Warning:</b> Actual behavior in response to this command is vendor-specific.</para>
		/// <para><b>Note:</b> The final value of this property is clamped to the range [MinInBandGain, MaxInBandGain].</para>
		/// </summary>
		/// <param name="value">The new value of the InBandGain propety.</param>
		/// <returns>The staus of the operation and the new value of InBandGain.</returns>
		public async Task<(OcaStatus, float)> SetInBandGain(float value) {
			OcaStatus response = await inBandGainProp.SetValueAsync(new OcaDB(value)).ConfigureAwait(false);
			LogResponse(response, inBandGainProp.ToString(), "SetInBandGain");
			return (response, InBandGain);
		}

		/// <summary>
		/// The Shape Parameter
		/// </summary>
		public float ShapeParameter { get => shapeParameterProp.CurrentValue.Value; }

		/// <summary>
		/// The minimum value of ShapeParameter.
		/// </summary>
		public float MinShapeParameter { get => shapeParameterProp.MinValue.Value; }

		/// <summary>
		/// The maximum value of ShapeParameter.
		/// </summary>
		public float MaxShapeParameter { get => shapeParameterProp.MaxValue.Value; }

		/// <summary>
		/// Event generated when the shape parameter has changed.
		/// </summary>
		public event EventHandler ShapeParameterChanged {
			add {
				lock (eventLock) {
					shapeParameterProp.ValueChanged += value;
				}
			}
			remove {
				lock (eventLock) {
					shapeParameterProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Retrieves the current value of the ShapeParameter property.
		/// </summary>
		/// <returns>The status of the operation and value of ShapeParameter.</returns>
		public async Task<(OcaStatus, float param)> GetShapeParameter() {
			OcaStatus response = await shapeParameterProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, shapeParameterProp.ToString(), "GetShapeParameter");
			return (response, ShapeParameter);
		}

		/// <summary>
		/// Sets the ShapeParameter proeprty.
		/// <para><b>Warning:</b> Actual behavior in response to this command is vendor-specific.</para>
		/// <para><b>Note:</b> Clamps its argument to the range [MinShapeParameter, MaxShapeParameter].</para>
		/// </summary>
		/// <param name="value">The new value of the ShapeParameter.</param>
		/// <returns>The status of the operation and the new value of ShapeParameter.</returns>
		public async Task<(OcaStatus, float param)> SetShapeParameter(float value) {
			OcaStatus response = await shapeParameterProp.SetValueAsync(new OcaFloat32(value)).ConfigureAwait(false);
			LogResponse(response, shapeParameterProp.ToString(), "SetShapeParameter");
			return (response, ShapeParameter);
		}

		/// <summary>
		/// Executes a method to set several properties simultaneously.
		/// <para><b>Warning:</b> Actual behavior in response to this command is vendor-specific.</para>
		/// </summary>
		/// <param name="mask">The bitmask indicating which properties to set.</param>
		/// <param name="frequency">The frequency parameter.</param>
		/// <param name="shape">The filter shape.</param>
		/// <param name="widthParameter">The width parameter.</param>
		/// <param name="inBandGain">The in-band gain.</param>
		/// <param name="shapeParameter">The shape parameter.</param>
		/// <returns>The operation status.</returns>
		public async Task<OcaStatus> SetMulitple(OcaParameterMask mask, OcaFrequency frequency, OcaParametricEQShape shape, OcaFloat32 widthParameter, OcaDB inBandGain, OcaFloat32 shapeParameter) {
			// The mask must be checked for null first because every later step reads it.
			if (mask == null) throw new ArgumentNullException(nameof(mask));
			// A mask of zero would send a command that changes nothing, so at least one bit is
			// required.
			if (mask.GetValue() < 1) throw new ArgumentOutOfRangeException(nameof(mask), "Mask must flag at least one parameter to be set.");

			// The count starts at 1 for the mask alone and grows by one for each flagged value, so
			// it always equals the number of entries in ParameterList.
			Ocp1OutboundParameters p = new Ocp1OutboundParameters(1);
			p.ParameterList.Add(mask);

			// Bit 0 selects frequency, bit 1 shape, bit 2 width, bit 3 in-band gain and bit 4
			// shape parameter, and values are added in that order, which fixes their order on the
			// wire.
			if (mask.Pars.Get(0)) {
				// A null argument is rejected only when its bit is set; unflagged arguments may be
				// null.
				if (frequency == null) throw new ArgumentNullException(nameof(frequency));

				// Clamping is skipped when the range is empty or unset (Max not greater than Min),
				// e.g. with both limits 0 the value is sent unchanged; with limits 20 and 20000,
				// an input of 5 becomes 20.
				if (MaxFrequency > MinFrequency)
					frequency.Value = Math.Min(MaxFrequency, Math.Max(frequency.Value, MinFrequency));

				p.ParameterCount++;
				p.ParameterList.Add(frequency);
			}

			if (mask.Pars.Get(1)) {
				// Shape is a value type, so it needs no null check and has no range to clamp.
				p.ParameterCount++;
				p.ParameterList.Add(new OcaEnumItem((byte)shape));
			}

			if (mask.Pars.Get(2)) {
				if (widthParameter == null) throw new ArgumentNullException(nameof(widthParameter));

				// As with frequency, the clamp applies only when a usable range is known, and it
				// changes the caller's object in place.
				if (MaxWidthParameter > MinWidthParameter)
					widthParameter.Value = Math.Min(MaxWidthParameter, Math.Max(widthParameter.Value, MinWidthParameter));

				p.ParameterCount++;
				p.ParameterList.Add(widthParameter);
			}

			if (mask.Pars.Get(3)) {
				if (inBandGain == null) throw new ArgumentNullException(nameof(inBandGain));

				// As with frequency, the clamp applies only when a usable range is known, and it
				// changes the caller's object in place.
				if (MaxInBandGain > MinInBandGain)
					inBandGain.Value = Math.Min(MaxInBandGain, Math.Max(inBandGain.Value, MinInBandGain));

				p.ParameterCount++;
				p.ParameterList.Add(inBandGain);
			}

			if (mask.Pars.Get(4)) {
				if (shapeParameter == null) throw new ArgumentNullException(nameof(shapeParameter));

				// As with frequency, the clamp applies only when a usable range is known, and it
				// changes the caller's object in place.
				if (MaxShapeParameter > MinShapeParameter)
					shapeParameter.Value = Math.Min(MaxShapeParameter, Math.Max(shapeParameter.Value, MinShapeParameter));

				p.ParameterCount++;
				p.ParameterList.Add(shapeParameter);
			}

			// The command is sent through frequencyProp only as a carrier for the object's
			// address; it does not limit the command to frequency.
			OcaStatus response = await frequencyProp.ExecuteCommand(setMultipleMethodID, p).ConfigureAwait(false);
			// The cached property values are not updated here, so they stay stale until a get or a
			// change notification arrives.
			LogResponse(response, "", "SetMulitple");
			return response;
		}

		/// <summary>
		/// Retrieves initial values from the remote object for the properties cached by the local object.
		/// </summary>
		/// <remarks>
		/// This method is intended to be called when an object descriptor is discovered via an object manager at a new address.
		/// </remarks>
		protected override void GetInitialValue() {
			// The base values are requested first; the five gets below are started without
			// waiting, so their replies may arrive in any order.
			base.GetInitialValue();
			// Failures are only logged, so one failed get does not stop the others.
			GetFrequency().SafeFireAndForget(ex => LogException(ex.ToString()));
			GetShape().SafeFireAndForget(ex => LogException(ex.ToString()));
			GetWidthParameter().SafeFireAndForget(ex => LogException(ex.ToString()));
			GetInBandGain().SafeFireAndForget(ex => LogException(ex.ToString()));
			GetShapeParameter().SafeFireAndForget(ex => LogException(ex.ToString()));
		}
	}
}
