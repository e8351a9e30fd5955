using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// This control class describes a classical filter of low-pass (high-cut), high-pass (low-cut), all-pass or band-pass type.
    /// The filter shall comprise a number of cascaded filter sections, such that the overall characteristic complies with an
    /// elliptic, Chebyshev or Butterworth response.
    /// This control class extends OcaActuator. Additional inherited class definitions are OcaRoot and OcaWorker.
    /// </summary>
    [OcaControlClass]
    public class OcaFilterClassical : OcaActuator
    {
        /// <summary>
        /// This level is shared by every property and method of this class and is passed to each
        /// property sync.
        /// </summary>
        const ushort DefLevel = 4;

        /// <summary>
        /// Control class identification definition manually copied from CONTROL_CLASSES.xml (object lcp-experimental.cc of
        /// the included opensource OCA-Open-Java implementation)
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.9", 2);

        /// <summary>
        /// Creates the object with no gateway and object number 0.
        /// </summary>
        public OcaFilterClassical() : this(null, 0u)
        {
        }

        public OcaFilterClassical(IOcpGateway gateway) : this(gateway, 0u)
        {
        }

        /// <summary>
        /// ONo is written into the ObjectNumber inherited from the base class before the property
        /// syncs are created.
        /// </summary>
        public OcaFilterClassical(IOcpGateway gateway, uint ONo) : base(gateway)
        {
            ClassName = "OcaFilterClassical";
            ObjectNumber.Value = ONo;
            // The arguments after DefLevel are the property index and then the getter and setter
            // method indexes within level 4. Each property takes the next pair of method numbers,
            // so these must stay consistent with setMultipleMethodID.
            frequencyProp = new OcaValuePropertySync<OcaFrequency>(this, "Frequency", DefLevel, 1, 1, 2);
            passbandProp = new OcaPropertySync<OcaEnumItem>(this, "Bandpass", DefLevel, 2, 3, 4);
            shapeProp = new OcaPropertySync<OcaEnumItem>(this, "Shape", DefLevel, 3, 5, 6);
            orderProp = new OcaValuePropertySync<OcaUInt16>(this, "Order", DefLevel, 4, 7, 8);
            parameterProp = new OcaValuePropertySync<OcaFloat32>(this, "Parameter", DefLevel, 5, 9, 10);
        }

        OcaValuePropertySync<OcaFrequency> frequencyProp;
        /// <summary>
        /// The value of the classical filter frequency (net gain = -3dB, if absolute cut filtering is used).
        /// </summary>
        public float Frequency => frequencyProp.CurrentValue.Value;
        /// <summary>
        /// The current minimum value of the filter's frequency (net gain = -3dB, if absolute cut filtering is used).
        /// </summary>
        public float MinFrequency => frequencyProp.MinValue.Value;
        /// <summary>
        /// The current maximum value of the filter's frequency (net gain = -3dB, if absolute cut filtering is used).
        /// </summary>
        public float MaxFrequency => frequencyProp.MaxValue.Value;
        /// <summary>
        /// Event notifying about a change in the Frequency property.
        /// </summary>
        public event EventHandler FrequencyChanged
        {
            add
            {
                // Subscription changes are serialised on eventLock. The handler is attached to the
                // property sync object itself, so it is raised whenever that object reports a
                // changed value.
                lock (eventLock)
                {
                    frequencyProp.ValueChanged += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    frequencyProp.ValueChanged -= value;
                }
            }
        }
        /// <summary>
        /// Obtains the value of the filter the frequency (net gain = -3dB, if absolute cut filtering is used).
        /// </summary>
        /// <returns>Method status and the current value of the Frequency property.</returns>
        public async Task<(OcaStatus, float)> GetFrequency()
        {
            OcaStatus response = await frequencyProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, frequencyProp.ToString());
            // The returned value is whatever is cached after the call, whether or not the response
            // status reports success.
            return (response, Frequency);
        }
        /// <summary>
        /// Sets the value of the filter frequency (net gain = -3dB, if absolute cut filtering is used).
        /// </summary>
        /// <param name="value">Frequency value to set.</param>
        /// <returns>Method status and the actual Frequency property value.</returns>
        public async Task<(OcaStatus, float)> SetFrequency(float value)
        {
            OcaStatus response = await frequencyProp.SetValueAsync(new OcaFrequency(value)).ConfigureAwait(false);
            LogResponse(response, frequencyProp.ToString());
            // If the device rejects the set, the value returned is the previous cached frequency,
            // not the value requested. Callers should check the status.
            return (response, Frequency);
        }

        OcaPropertySync<OcaEnumItem> passbandProp;
        /// <summary>
        /// Obtains the value of the low-pass, high-pass, band-pass or all-pass filter type.
        /// </summary>
        public OcaFilterPassband Passband => (OcaFilterPassband)passbandProp.CurrentValue.Value;
        /// <summary>
        /// Obtains the value of the low-pass, high-pass, band-pass or all-pass filter type.
        /// </summary>
        public string PassbandDescription => ((OcaFilterPassband)passbandProp.CurrentValue.Value).GetDescription();
        /// <summary>
        /// Event notifying about a change in the Passband property.
        /// </summary>
        public event EventHandler PassbandChanged
        {
            add
            {
                lock (eventLock)
                {
                    passbandProp.ValueChanged += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    passbandProp.ValueChanged -= value;
                }
            }
        }
        /// <summary>
        /// Gets the value of the low-pass, high-pass, band-pass or all-pass filter type.
        /// </summary>
        /// <returns>Method status and the current value of the Passband property.</returns>
        public async Task<(OcaStatus, OcaFilterPassband)> GetPassband()
        {
            OcaStatus response = await passbandProp.GetValueAsync().ConfigureAwait(false);
            // The text is logged after the await, so it reflects the value that the response left
            // in the cache.
            LogResponse(response, PassbandDescription);
            return (response, Passband);
        }
        /// <summary>
        /// Sets the value of the low-pass, high-pass, band-pass or all-pass filter type.
        /// </summary>
        /// <param name="passband">Passband value to set.</param>
        /// <returns>Method status and the actual Passband property value.</returns>
        public async Task<(OcaStatus, OcaFilterPassband)> SetPassband(OcaFilterPassband passband)
        {
            // Casting to byte keeps only the low eight bits of the enum value, so enum values must
            // fit in a byte.
            OcaStatus response = await passbandProp.SetValueAsync(new OcaEnumItem((byte)passband)).ConfigureAwait(false);
            LogResponse(response, PassbandDescription);
            return (response, Passband);
        }

        OcaPropertySync<OcaEnumItem> shapeProp;
        /// <summary>
        /// Obtains the value of the Chebyshev, elliptic, maximally flat/Butterworth, linear phase or Bessel filter shape.
        /// </summary>
        public OcaClassicalFilterShape Shape => (OcaClassicalFilterShape)shapeProp.CurrentValue.Value;
        /// <summary>
        /// Obtains the value of the Chebyshev, elliptic, maximally flat/Butterworth, linear phase or Bessel filter shape.
        /// </summary>
        public string ShapeDescription => ((OcaClassicalFilterShape)shapeProp.CurrentValue.Value).GetDescription();
        /// <summary>
        /// Event notifying about a change in the Shape property.
        /// </summary>
        public event EventHandler ShapeChanged
        {
            add
            {
                lock (eventLock)
                {
                    shapeProp.ValueChanged += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    shapeProp.ValueChanged -= value;
                }
            }
        }
        /// <summary>
        /// Gets the value of the Chebyshev, elliptic, maximally flat/Butterworth, linear phase or Bessel filter shape.
        /// </summary>
        /// <returns>Method status and the current value of the Shape property.</returns>
        public async Task<(OcaStatus, OcaClassicalFilterShape)> GetShape()
        {
            OcaStatus response = await shapeProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, ShapeDescription);
            return (response, Shape);
        }
        /// <summary>
        /// Sets the value of the Chebyshev, elliptic, maximally flat/Butterworth, linear phase or Bessel filter shape.
        /// </summary>
        /// <param name="shape">Shape value to set.</param>
        /// <returns>Method status and the actual Shape property value.</returns>
        public async Task<(OcaStatus, OcaClassicalFilterShape)> SetState(OcaClassicalFilterShape shape)
        {
            OcaStatus response = await shapeProp.SetValueAsync(new OcaEnumItem((byte)shape)).ConfigureAwait(false);
            LogResponse(response, ShapeDescription);
            return (response, Shape);
        }

        OcaValuePropertySync<OcaUInt16> orderProp;
        /// <summary>
        /// Obtains the actual order of the classical filter.
        /// </summary>
        public ushort Order => orderProp.CurrentValue.Value;
        /// <summary>
        /// The current minimum Order property value.
        /// </summary>
        public ushort MinOrder => orderProp.MinValue.Value;
        /// <summary>
        /// The current maximum Order property value.
        /// </summary>
        public ushort MaxOrder => orderProp.MaxValue.Value;
        /// <summary>
        /// Event notifying about a change in the Order property.
        /// </summary>
        public event EventHandler OrderChanged
        {
            add
            {
                lock (eventLock)
                {
                    orderProp.ValueChanged += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    orderProp.ValueChanged -= value;
                }
            }
        }
        /// <summary>
        /// Obtains the value of the filter order.
        /// </summary>
        /// <returns>Method status and the current value of the Order property.</returns>
        public async Task<(OcaStatus, ushort)> GetOrder()
        {
            OcaStatus status = await orderProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(status, orderProp.ToString());
            return (status, Order);
        }
        /// <summary>
        /// Sets the value of the filter order.
        /// </summary>
        /// <param name="value">The filter order value to set.</param>
        /// <returns>Method status and the actual Order property value.</returns>
        public async Task<(OcaStatus, ushort)> SetWidthParameter(ushort value)
        {
            OcaStatus status = await orderProp.SetValueAsync(new OcaUInt16(value)).ConfigureAwait(false);
            LogResponse(status, orderProp.ToString());
            return (status, Order);
        }

        OcaValuePropertySync<OcaFloat32> parameterProp;
        /// <summary>
        /// The value of the filter width parameter (width of frequency response between points of -3 dB with respect
        /// to gain at the filter frequency) in kHz for band-pass amd band-stop filters.
        /// </summary>
        public float Parameter => parameterProp.CurrentValue.Value;
        /// <summary>
        /// The current minimum Parameter property value.
        /// </summary>
        public float MinParameter => parameterProp.MinValue.Value;
        /// <summary>
        /// The current maximum Parameter property value.
        /// </summary>
        public float MaxParameter => parameterProp.MaxValue.Value;
        /// <summary>
        /// Event notifying about a change in the Parameter property.
        /// </summary>
        public event EventHandler ParameterChanged
        {
            add
            {
                lock (eventLock)
                {
                    parameterProp.ValueChanged += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    parameterProp.ValueChanged -= value;
                }
            }
        }
        /// <summary>
        /// Obtains the value of the filter width parameter in kHz for band-pass amd band-stop filters.
        /// </summary>
        /// <returns>Method status and the current value of the Parameter property.</returns>
        public async Task<(OcaStatus, float)> GetParameter()
        {
            OcaStatus status = await parameterProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(status, parameterProp.ToString());
            return (status, Parameter);
        }
        /// <summary>
        /// Sets the value of the filter width parameter in kHz for band-pass amd band-stop filters.
        /// </summary>
        /// <returns>Method status and the actual Parameter property value.</returns>
        public async Task<(OcaStatus, float)> SetParameter(float value)
        {
            OcaStatus status = await parameterProp.SetValueAsync(new OcaFloat32(value)).ConfigureAwait(false);
            LogResponse(status, parameterProp.ToString());
            return (status, Parameter);
        }

        /// <summary>
        /// Method index 11 in level 4 follows the getter and setter pairs 1 through 10 that the
        /// property syncs use in the constructor.
        /// </summary>
        readonly OcaMethodID setMultipleMethodID = new OcaMethodID(DefLevel, 11);
        /// <summary>
        /// Sets one or more of the values of classical filter class properties. Values to set are defined in the Value
        /// array of the method. The Mask structure reference parameter is used to set filter parameter number and the
        /// filter value to be set. The Mask produced by the method execution is readable by subsequent calls of
        /// GetMultiple on which setting of MatchesMask is based.
        /// </summary>
        /// <param name="mask">Refers to the Mask structure defining the parameter number and the parameter value of the filter to be set.
        /// Each parameter value to be set can be interpreted according to the associated index for the decoding.</param>
        /// <param name="frequency">Frequency property value to set, null if not to be set.</param>
        /// <param name="passband">Passband property value to set, null if not to be set.</param>
        /// <param name="shape">Shape property value to set, null if not to be set.</param>
        /// <param name="order">Order property value to set, null if not to be set.</param>
        /// <param name="parameter">Parameter property value to set, null if not to be set.</param>
        /// <returns>Method status.</returns>
        public async Task<OcaStatus> SetMultiple(OcaParameterMask mask, OcaFrequency frequency, OcaFilterPassband passband,
            OcaClassicalFilterShape shape, OcaUInt16 order, OcaFloat32 parameter)
        {
            if (mask == null) throw new ArgumentNullException(nameof(mask));
            // The mask must flag at least one property; a mask of zero throws before anything is
            // sent, so a call never goes out carrying only the mask.
            if (mask.GetValue() < 1) throw new ArgumentOutOfRangeException(nameof(mask), "Mask must flag at least one parameter to be set.");
            // The count starts at 1 for the mask itself and goes up by one for each flagged
            // property, so it always equals the number of items added to ParameterList.
            Ocp1OutboundParameters parms = new Ocp1OutboundParameters(1);
            // The mask goes first, followed by the flagged values in bit order: frequency (0),
            // passband (1), shape (2), order (3), parameter (4). Adding them in any other order
            // would misalign the values with the mask bits.
            parms.ParameterList.Add(mask);
            if (mask.Pars.Get(0))
            {
                // The frequency argument is only required when bit 0 is set; an unflagged null is
                // ignored.
                if (frequency == null) throw new ArgumentNullException(nameof(frequency));
                // The value is clamped only when the known range is non-empty. If min and max are
                // equal, for example both still 0 before the first read, the value is passed
                // through unchanged. With a range of 20..20000, 25000 becomes 20000 and 10 becomes
                // 20. The clamp writes into the caller's frequency object.
                if (MaxFrequency > MinFrequency) frequency.Value = Math.Min(MaxFrequency, Math.Max(frequency.Value, MinFrequency));
                parms.ParameterCount++;
                parms.ParameterList.Add(frequency);
            }
            if (mask.Pars.Get(1))
            {
                // Passband and shape are enum values, so they need no null check or clamp. Each is
                // sent as a one-byte enum item.
                parms.ParameterCount++;
                parms.ParameterList.Add(new OcaEnumItem((byte)passband));
            }
            if (mask.Pars.Get(2))
            {
                parms.ParameterCount++;
                parms.ParameterList.Add(new OcaEnumItem((byte)shape));
            }
            if (mask.Pars.Get(3))
            {
                if (order == null) throw new ArgumentNullException(nameof(order));
                // Order is clamped the same way and only when MaxOrder > MinOrder. With a range of
                // 1..8, an order of 12 is sent as 8. The caller's OcaUInt16 is modified in place.
                if (MaxOrder > MinOrder) order.Value = Math.Min(MaxOrder, Math.Max(order.Value, MinOrder));
                parms.ParameterCount++;
                parms.ParameterList.Add(order);
            }
            if (mask.Pars.Get(4))
            {
                if (parameter == null) throw new ArgumentNullException(nameof(parameter));
                // Parameter is clamped in the same way, and the clamped value also ends up in the
                // caller's object.
                if (MaxParameter > MinParameter) parameter.Value = Math.Min(MaxParameter, Math.Max(parameter.Value, MinParameter));
                parms.ParameterCount++;
                parms.ParameterList.Add(parameter);
            }
            // The frequency property object is used only to carry the command for method 4.11. The
            // call does not update any of the cached values, so Frequency, Order and the other
            // properties keep their old values until they are read again.
            OcaStatus response = await frequencyProp.ExecuteCommand(setMultipleMethodID, parms).ConfigureAwait(false);
            // No property text is logged because several values may have been set at once.
            LogResponse(response, "");
            return response;
        }

        /// <summary>
        /// Refreshes every property after the base class has initialised. The reads are started
        /// without awaiting and may complete in any order. Failures are only logged and are not
        /// thrown to the caller.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // The clamps in SetMultiple depend on the min and max values filled in by these reads.
            // Until they arrive, the ranges are empty and no clamping happens.
            GetFrequency().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetPassband().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetShape().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetOrder().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetParameter().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
    }

    /// <summary>
    /// This control class describes an audio FIR digital filter/equalizer.
    /// This control class extends OcaActuator. Additional inherited class definitions are OcaRoot and OcaWorker.
    /// </summary>
    [OcaControlClass]
    public class OcaFilterFIR : OcaActuator
    {
        /// <summary>
        /// Control class identification definition manually copied from CONTROL_CLASSES.xml (object lcp-experimental.cc of
        /// the included opensource OCA-Open-Java implementation)
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.12", 2);

        const ushort DefLevel = 4;

        public OcaFilterFIR() : this(null, 0u)
        {
        }

        public OcaFilterFIR(IOcpGateway gateway) : this(gateway, 0u)
        {
        }

        public OcaFilterFIR(IOcpGateway gateway, uint oNo) : base(gateway)
        {
            ClassName = "OcaFilterFIR";
            ObjectNumber.Value = oNo;
            lengthProp = new OcaValuePropertySync<OcaUInt32>(this, "Length", DefLevel, 1, 1, 2);
            // Coefficients reuses method 2 as its getter, the same number given to Length's
            // setter. Unlike the classical filter, the FIR method numbers are not consecutive
            // pairs.
            coefficientsProp = new OcaPropertySync<OcaList<OcaFloat32>>(this, "Coefficients", DefLevel, 2, 2, 3);
            sampleRateProp = new OcaValuePropertySync<OcaFrequency>(this, "SampleRate", DefLevel, 3, 4, 5);
        }

        OcaValuePropertySync<OcaUInt32> lengthProp;
        /// <summary>
        /// Obtains the actual number of filter coefficients.
        /// </summary>
        public uint Length => lengthProp.CurrentValue.Value;
        /// <summary>
        /// The current minimum Length property value.
        /// </summary>
        public uint MinLength => lengthProp.MinValue.Value;
        /// <summary>
        /// The current maximum Length property value.
        /// </summary>
        public uint MaxLength => lengthProp.MaxValue.Value;
        /// <summary>
        /// Event notifying about a change in the Length property.
        /// </summary>
        public event EventHandler LengthChanged
        {
            add
            {
                lock (eventLock)
                {
                    lengthProp.ValueChanged += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    lengthProp.ValueChanged -= value;
                }
            }
        }
        /// <summary>
        /// Obtains the actual number of filter coefficients.
        /// </summary>
        /// <returns>Method status and the current value of the Length property.</returns>
        public async Task<(OcaStatus, float)> GetLength()
        {
            OcaStatus response = await lengthProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, lengthProp.ToString());
            return (response, Length);
        }

        OcaPropertySync<OcaList<OcaFloat32>> coefficientsProp;
        /// <summary>
        /// Obtains the list of filter coefficients, starting with the first and ending with the last.
        /// </summary>
        public List<OcaFloat32> Coefficients => coefficientsProp.CurrentValue.Items;
        /// <summary>
        /// Event notifying about a change in the Coefficients property.
        /// </summary>
        public event EventHandler CoefficientsChanged
        {
            add
            {
                lock (eventLock)
                {
                    coefficientsProp.ValueChanged += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    coefficientsProp.ValueChanged -= value;
                }
            }
        }
        /// <summary>
        /// Obtains the list of filter coefficients, starting with the first and ending with the last.
        /// </summary>
        /// <returns>Method status and the current value of the Coefficients property.</returns>
        public async Task<(OcaStatus, List<OcaFloat32>)> GetCoefficients()
        {
            OcaStatus response = await coefficientsProp.GetValueAsync().ConfigureAwait(false);
            // An empty text is logged here because the list can be long.
            LogResponse(response, "");
            return (response, Coefficients);
        }
        /// <summary>
        /// Sets the list of filter coefficients, starting with the first and ending with the last.
        /// </summary>
        /// <param name="coefficients">The list of coefficients to set.</param>
        /// <returns>Method status.</returns>
        public async Task<OcaStatus> SetCoefficients(OcaList<OcaFloat32> coefficients)
        {
            // The coefficients are passed through as given, with no check against Length or
            // against MinLength and MaxLength.
            OcaStatus response = await coefficientsProp.SetValueAsync(coefficients).ConfigureAwait(false);
            LogResponse(response, "");
            return response;
        }

        OcaValuePropertySync<OcaFrequency> sampleRateProp;
        /// <summary>
        /// Obtains the sample rate of the audio signal entering the filter.
        /// </summary>
        public float SampleRate => sampleRateProp.CurrentValue.Value;
        /// <summary>
        /// The current minimum SampleRate property value.
        /// </summary>
        public float MinSampleRate => sampleRateProp.MinValue.Value;
        /// <summary>
        /// The current maximum SampleRate property value.
        /// </summary>
        public float MaxSampleRate => sampleRateProp.MaxValue.Value;
        /// <summary>
        /// Event notifying about a change in the SampleRate property.
        /// </summary>
        public event EventHandler SampleRateChanged
        {
            add
            {
                lock (eventLock)
                {
                    sampleRateProp.ValueChanged += value;
                }
            }
            remove
            {
                lock (eventLock)
                {
                    sampleRateProp.ValueChanged -= value;
                }
            }
        }
        /// <summary>
        /// Obtains the sample rate of the audio signal entering the filter.
        /// </summary>
        /// <returns>Method status and the current value of the SampleRate property.</returns>
        public async Task<(OcaStatus, float)> GetSampleRate()
        {
            OcaStatus response = await sampleRateProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, sampleRateProp.ToString());
            return (response, SampleRate);
        }
        /// <summary>
        /// Sets the sample rate of the audio signal entering the filter. Not settable if SamplingFrequencySelect
        /// property of associated OcaDifferentiator object is set to non-zero value.
        /// </summary>
        /// <param name="sampleRate">The value of sample rate to set.</param>
        /// <returns>Method status and the actual SampleRate property value.</returns>
        public async Task<(OcaStatus, float)> SetSampleRate(float sampleRate)
        {
            // The sample rate is clamped only when the cached range is non-empty. With a range of
            // 44100..96000, a request for 192000 is sent as 96000. The value returned is the
            // cached SampleRate, which may differ from the value requested.
            if (MaxSampleRate > MinSampleRate) sampleRate = Math.Min(MaxSampleRate, Math.Max(sampleRate, MinSampleRate));
            OcaStatus response = await sampleRateProp.SetValueAsync(new OcaFrequency(sampleRate)).ConfigureAwait(false);
            LogResponse(response, sampleRateProp.ToString());
            return (response, SampleRate);
        }

        /// <summary>
        /// Starts reading Length, Coefficients and SampleRate without awaiting. Errors go to the
        /// log and are not thrown.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            GetLength().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetCoefficients().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetSampleRate().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
    }
}
