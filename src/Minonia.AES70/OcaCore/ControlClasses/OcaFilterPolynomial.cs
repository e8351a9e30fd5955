using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses {

	/// <summary>
	/// A base class that models a single polynomial filter, the coefficients of which are calculated
	/// by OcaFilterParametric. The OcaFilterPolynomial object implements the filter math for one biquad
	/// (second order limited.) Even order OcaFilterPolynomial objects can be cascaded (serially linked) 
	/// to implement higher-order filters.
	/// </summary>
	[OcaControlClass]
	public class OcaFilterPolynomial : OcaActuator {

		/// <summary>
		/// Every property and method ID in this class is formed at this level.
		/// </summary>
		private const ushort DefLevel = 4;

		private OcaPropertySync<OcaList<OcaFloat32>> aProp;
		private OcaPropertySync<OcaList<OcaFloat32>> bProp;
		private OcaValuePropertySync<OcaFrequency> sampleRateProp;
		private OcaPropertySync<OcaUInt8> maxOrderProp;

		/// <summary>
		/// Instantiates an offline object pending the receipt of an Oca object descriptor.
		/// </summary>
		public OcaFilterPolynomial() : this(null, 0) { }

		/// <summary>
		/// Instantiates an offline object pending the receipt of an Oca object descriptor.
		/// </summary>
		/// <param name="gateway">A gateway object to receive messages from the remote object.</param>
		public OcaFilterPolynomial(IOcpGateway gateway) : this(gateway, 0) { }

		/// <summary>
		/// Instantiates an object.
		/// </summary>
		/// <param name="gateway">A gateway object to receive messages from the remote object.</param>
		/// <param name="oNo">The remote object is presumed to reside in the Gateway at this address.</param>
		/// <remarks>If an object descriptor has already been read from the remote address, specifiy a 0 for ONo to defer instantiation
		/// until such time as the object descriptor is provided.</remarks>
		public OcaFilterPolynomial(IOcpGateway gateway, uint oNo) : base(gateway) {
			ClassName = "OcaFilterPolynomial";
			ObjectNumber.Value = oNo;

			// A and B are read and written together by the methods on aProp (get 1, set 2).
			aProp = new OcaPropertySync<OcaList<OcaFloat32>>(this, "Numerator - A", DefLevel, 1, 1, 2);
			// B has no get or set method of its own (both 0) and is filled locally from aProp's
			// replies.
			bProp = new OcaPropertySync<OcaList<OcaFloat32>>(this, "Denominator - B", DefLevel, 2, 0, 0);
			sampleRateProp = new OcaValuePropertySync<OcaFrequency>(this, nameof(SampleRate), DefLevel, 3, 3, 4);
			// MaxOrder has a get method but no set method (0), so it is read-only from this side.
			maxOrderProp = new OcaPropertySync<OcaUInt8>(this, "MaxOrder", DefLevel, 4, 5, 0);
		}

		/// <summary>
		/// The class identification.
		/// </summary>
		public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.11", 2);

		/// <summary>
		/// The vector of coefficients relating inputs to the current output value.
		/// </summary>
		/// <remarks>
		/// Many implementations store these values in their input buffers.
		/// </remarks>
		public List<OcaFloat32> A { get => aProp.CurrentValue.Items; }

		/// <summary>
		/// The vector of coefficients relating past outputs to the current output value.
		/// </summary>
		public List<OcaFloat32> B { get => bProp.CurrentValue.Items; }

		/// <summary>
		/// Event generated when either the A or B coefficient vector has changed.
		/// </summary>
		public event EventHandler CoefficientsChanged {
			add {
				lock (eventLock) {
					// Only aProp's change event is wired, so a change that reaches only B does not
					// raise this event.
					aProp.ValueChanged += value;
				}
			}
			remove {
				lock (eventLock) {
					aProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Retrieves the current value of the A and B properties.
		/// </summary>
		/// <returns>The operation status, the A, and the B vectors.</returns>
		public async Task<(OcaStatus status, List<OcaFloat32> A, List<OcaFloat32> B)> GetCoefficients() {

			(OcaStatus status, OcaList<OcaFloat32> value) response = await aProp.GetValueAsync<OcaList<OcaFloat32>>().ConfigureAwait(false);

			// B is updated only on success, so a failed read leaves the earlier B in place.
			if (response.status == OcaStatus.OK) {
				// B is assigned the same value that was read into A, so after this call A and B
				// hold the same list.
				bProp.AssignValue(response.value);
			}

			LogResponse(response.status, "", "GetCoefficients");
			// A and B are the cached lists, returned whether or not the read succeeded.
			return (response.status, A, B);
		}

		/// <summary>
		/// Sets the coefficients of the filter.
		/// <para><b>Warning:</b> Actual behavior in response to this command is vendor-specific.</para>
		/// </summary>
		/// <param name="numerators">The new numerator coefficients (A vector).</param>
		/// <param name="denominators">The new denominator coefficients (B vector. B[0] must equal 1.0)</param>
		/// <returns>The operation status.</returns>
		public async Task<OcaStatus> SetCoefficients(OcaList<OcaFloat32> numerators, OcaList<OcaFloat32> denominators) {
			// Both vectors travel in one command with numerators first, so A and B change on the
			// remote together.
			Ocp1OutboundParameters p = new Ocp1OutboundParameters(2);
			p.ParameterList.Add(numerators);
			p.ParameterList.Add(denominators);

			OcaStatus response = await aProp.SetValueAsync(p).ConfigureAwait(false);

			// The local B is updated only when the remote accepts the set, which keeps the cached
			// B in step with what the remote confirmed.
			if (response == OcaStatus.OK)
				bProp.AssignValue(denominators);
			LogResponse(response, "", "SetCoefficients");
			return response;
		}

		/// <summary>
		/// The sample rate at which the filter coefficients were calulated.
		/// </summary>
		public float SampleRate { get => sampleRateProp.CurrentValue.Value; }

		/// <summary>
		/// Minimum value that can be written to the sample rate property.
		/// </summary>
		public float MinSampleRate { get => sampleRateProp.MinValue.Value; }

		/// <summary>
		/// Maximum value that can be written to the sample rate property.
		/// </summary>
		public float MaxSampleRate { get => sampleRateProp.MaxValue.Value; }

		/// <summary>
		/// Event generated when the sample rate property changes.
		/// </summary>
		public event EventHandler SampleRateChanged {
			add {
				lock (eventLock) {
					sampleRateProp.ValueChanged += value;
				}
			}
			remove {
				lock (eventLock) {
					sampleRateProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Retrieves the current value of the SampleRate property
		/// </summary>
		/// <returns>The operation status and current sample rate.</returns>
		public async Task<(OcaStatus status, float sampleRate)> GetSampleRate() {
			OcaStatus response = await sampleRateProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, sampleRateProp.ToString(), "GetSampleRate");
			return (response, SampleRate);
		}

		/// <summary>
		/// Sets the sample rate.
		/// <para><b>Warning:</b> Actual behavior in response to this command is vendor-specific.</para>
		/// <para><b>Note:</b> In all cases, <paramref name="sampleRate"/> is clamped to the range [MinSampleRate, MaxSampleRate].</para>
		/// </summary>
		/// <param name="sampleRate"><see cref="SampleRate"/></param>
		/// <returns>The operation status and current sample rate.</returns>
		public async Task<(OcaStatus status, float sampleRate)> SetSampleRate(float sampleRate) {

			// The clamp is skipped when the range is not usable; e.g. with limits 44100 and 96000,
			// an input of 192000 is sent as 96000.
			if (MaxSampleRate > MinSampleRate)
				sampleRate = Math.Min(MaxSampleRate, Math.Max(sampleRate, MinSampleRate));

			// The value returned is the cached sample rate, which equals the clamped input only if
			// the set succeeded.
			OcaStatus response = await sampleRateProp.SetValueAsync(new OcaFrequency(sampleRate)).ConfigureAwait(false);
			LogResponse(response, sampleRateProp.ToString(), "SetSampleRate");
			return (response, SampleRate);
		}

		/// <summary>
		/// The integer order of the polynomial (most arrangements of A and B per the above specification are second order.)
		/// </summary>
		public byte MaxOrder { get => maxOrderProp.CurrentValue.Value; }

		/// <summary>
		/// Event generated when the MaxOrder property has changed.
		/// </summary>
		public event EventHandler MaxOrderChanged {
			add {
				lock (eventLock) {
					maxOrderProp.ValueChanged += value;
				}
			}
			remove {
				lock (eventLock) {
					maxOrderProp.ValueChanged -= value;
				}
			}
		}

		/// <summary>
		/// Retrieves the current value of the MaxOrder property.
		/// </summary>
		/// <returns>The operation status and maximum order of the filter.</returns>
		public async Task<(OcaStatus status, byte order)> GetMaxOrder() {
			OcaStatus response = await maxOrderProp.GetValueAsync().ConfigureAwait(false);
			LogResponse(response, maxOrderProp.ToString(), "GetMaxOrder");
			return (response, MaxOrder);
		}

		/// <summary>
		/// Retrieves initial values from the remote object for the properties cached by the local object.
		/// </summary>
		/// <remarks>
		/// This method is intended to be called when an object descriptor is discovered via an object manager at a new address.
		/// </remarks>
		protected override void GetInitialValue() {
			// The base values are requested first; the gets below run concurrently, and any
			// failure is only logged.
			base.GetInitialValue();

			GetCoefficients().SafeFireAndForget(ex => LogException(ex.ToString()));
			GetSampleRate().SafeFireAndForget(ex => LogException(ex.ToString()));
			GetMaxOrder().SafeFireAndForget(ex => LogException(ex.ToString()));
		}
	}
}
