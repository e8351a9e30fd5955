/*
 * Mirrors four properties of a remote filter object (transfer function, sample rate and two length
 * limits) through property-sync objects that hold the cached values and carry the remote calls.
 * Each Get or Set method awaits its sync object, logs the outcome and returns the status together
 * with the cached value. GetInitialValue starts all four reads without awaiting them, and change
 * events forward subscriptions to the matching sync object under a shared lock. TFMinLength and
 * TFMaxLength are read-only here, since they have getters but no setters.
 */
using Minonia.AES70.Ocp1;
using Minonia.Utilities;
using System;
using System.Threading.Tasks;
using Minonia.AES70.OcaCore.ControlDatatypes;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Arbitary curve filter
    /// </summary>
    [OcaControlClass]
    public class OcaFilterArbitaryCurve : OcaActuator
    {
        /// <summary>
        /// Every property and method number in this class is paired with this level, so changing it
        /// moves all four properties at once.
        /// </summary>
        private const ushort DefLevel = 4;

        #region Construction

        /// <summary>
        /// Default constructor
        /// </summary>
        public OcaFilterArbitaryCurve() : this(null, 0) { }

        /// <summary>
        /// Constructor with gateway
        /// </summary>
        /// <param name="gateway"></param>
        public OcaFilterArbitaryCurve(IOcpGateway gateway) : this(gateway, 0) { }

        /// <summary>
        /// Constructor with gateway and object number
        /// </summary>
        /// <param name="gateway"></param>
        /// <param name="oNo"></param>
        public OcaFilterArbitaryCurve(IOcpGateway gateway, uint oNo) : base(gateway)
        {
            ClassName = "OcaFilterArbitaryCurve";
            // The default constructors pass 0, so the object number stays 0 unless a caller
            // supplies one.
            ObjectNumber.Value = oNo;

            // The numbers after DefLevel follow a pattern of a property index and then two method
            // indices; for example, SampleRate is property 2 with methods 3 and 4.
            transferFunctionProp = new OcaPropertySync<OcaTransferFunction>(this, "TransferFunction", DefLevel, 1, 1, 2);
            sampleRateProp = new OcaValuePropertySync<OcaFrequency>(this, "SampleRate", DefLevel, 2, 3, 4);
            // The last argument is 0 for both length properties, where the writable ones pass a
            // set method index, and no Set method is offered for them.
            tfMinLengthProp = new OcaPropertySync<OcaUInt16>(this, "TFMinLength", DefLevel, 3, 5, 0);
            tfMaxLengthProp = new OcaPropertySync<OcaUInt16>(this, "TFMaxLength", DefLevel, 4, 6, 0);
        }
        #endregion

        #region OPC Methods

        #region TransferFunction
        /// <summary>
        /// Current transfer function for this filter
        /// </summary>
        public OcaTransferFunction TransferFunction => transferFunctionProp.CurrentValue;

        /// <summary>
        /// Holds both the cached transfer function and the remote get/set calls; TransferFunction
        /// returns its CurrentValue object as is.
        /// </summary>
        private OcaPropertySync<OcaTransferFunction> transferFunctionProp;

        /// <summary>
        /// TransferFunction changed event
        /// </summary>
        public event EventHandler TransferFunctionChanged
        {
            // OcaRoot.eventLock is shared, so adding or removing a handler waits for any other
            // code holding that lock.
            add { lock (OcaRoot.eventLock) transferFunctionProp.ValueChanged += value; }
            remove { lock (OcaRoot.eventLock) transferFunctionProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get the TransferFunction
        /// </summary>
        /// <returns></returns>
        public async Task<(OcaStatus status, OcaTransferFunction value)> GetTransferFunction()
        {
            // Awaited with ConfigureAwait(false), so the logging and return below may run on a
            // thread-pool thread instead of the caller's context.
            OcaStatus response = await transferFunctionProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, transferFunctionProp.ToString(), "GetTransferFunction");
            // TransferFunction is read after the await, so the value is whatever the sync object
            // holds then; check the status before trusting it.
            return (response, TransferFunction);
        }

        /// <summary>
        /// Set the TransferFunction
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<(OcaStatus status, OcaTransferFunction value)> SetTransferFunction(OcaTransferFunction value)
        {
            // The caller's object is handed to the sync object directly, without being wrapped or
            // copied here.
            OcaStatus response = await transferFunctionProp.SetValueAsync(value).ConfigureAwait(false);
            LogResponse(response, transferFunctionProp.ToString(), "SetTransferFunction");
            return (response, TransferFunction);
        }
        #endregion

        #region SampleRate
        /// <summary>
        /// Sample frequency for this filter
        /// </summary>
        public float SampleRate => sampleRateProp.CurrentValue.Value;

        /// <summary>
        /// The minimum possible SampleRate
        /// </summary>
        public float MinSampleRate => sampleRateProp.MinValue.Value;

        /// <summary>
        /// The maximum possible SampleRate
        /// </summary>
        public float MaxSampleRate => sampleRateProp.MaxValue.Value;

        /// <summary>
        /// Keeps the cached frequency plus MinValue and MaxValue, which the Min/Max accessors above
        /// unwrap to float.
        /// </summary>
        private OcaValuePropertySync<OcaFrequency> sampleRateProp;

        /// <summary>
        /// SampleRate changed event
        /// </summary>
        public event EventHandler SampleRateChanged
        {
            add { lock (OcaRoot.eventLock) sampleRateProp.ValueChanged += value; }
            remove { lock (OcaRoot.eventLock) sampleRateProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get the SampleRate.
        /// </summary>
        /// <returns></returns>
        public async Task<(OcaStatus status, float value)> GetSampleRate()
        {
            OcaStatus response = await sampleRateProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, sampleRateProp.ToString(), "GetSampleRate");
            return (response, SampleRate);
        }

        /// <summary>
        /// Set the SampleRate
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public async Task<(OcaStatus status, float value)> SetSampleRate(float value)
        {
            // The float is wrapped in a new OcaFrequency and is not checked against MinSampleRate
            // or MaxSampleRate before it is sent.
            OcaStatus response = await sampleRateProp.SetValueAsync(new OcaFrequency(value)).ConfigureAwait(false);
            LogResponse(response, sampleRateProp.ToString(), "SetSampleRate");
            // The returned value is the cached SampleRate after the call, which may differ from
            // the requested value.
            return (response, SampleRate);
        }
        #endregion

        #region TFMinLength
        /// <summary>
        /// TFMinLength
        /// </summary>
        public ushort TFMinLength => tfMinLengthProp.CurrentValue.Value;

        private OcaPropertySync<OcaUInt16> tfMinLengthProp;

        /// <summary>
        /// TFMinLength changed event
        /// </summary>
        public event EventHandler TFMinLengthChanged
        {
            add { lock (OcaRoot.eventLock) tfMinLengthProp.ValueChanged += value; }
            remove { lock (OcaRoot.eventLock) tfMinLengthProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get the TFMinLength.
        /// </summary>
        /// <returns></returns>
        public async Task<(OcaStatus status, ushort value)> GetTFMinLength()
        {
            OcaStatus response = await tfMinLengthProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, tfMinLengthProp.ToString(), "GetTFMinLength");
            // Returns the status with the cached ushort; on a failed status this is whatever value
            // was held before.
            return (response, TFMinLength);
        }
        #endregion

        #region TFMaxLength
        /// <summary>
        /// TFMaxLength
        /// </summary>
        public ushort TFMaxLength => tfMaxLengthProp.CurrentValue.Value;

        private OcaPropertySync<OcaUInt16> tfMaxLengthProp;

        /// <summary>
        /// TFMaxLength changed event
        /// </summary>
        public event EventHandler TFMaxLengthChanged
        {
            add { lock (OcaRoot.eventLock) tfMaxLengthProp.ValueChanged += value; }
            remove { lock (OcaRoot.eventLock) tfMaxLengthProp.ValueChanged -= value; }
        }

        /// <summary>
        /// Get the TFMaxLength.
        /// </summary>
        /// <returns></returns>
        public async Task<(OcaStatus status, ushort value)> GetTFMaxLength()
        {
            OcaStatus response = await tfMaxLengthProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, tfMaxLengthProp.ToString(), "GetTFMaxLength");
            // Like GetTFMinLength, this only reads; the maximum length cannot be written through
            // this class.
            return (response, TFMaxLength);
        }
        #endregion

        #endregion

        /// <summary>
        /// Runs the base class's initial reads first, then starts the four property reads here.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // The four reads are not awaited, so they run concurrently and may finish in any
            // order; SafeFireAndForget sends any exception to LogException instead of leaving it
            // unobserved.
            GetTransferFunction().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetSampleRate().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetTFMinLength().SafeFireAndForget(ex => LogException(ex.ToString()));
            GetTFMaxLength().SafeFireAndForget(ex => LogException(ex.ToString()));
        }

        /// <summary>
        /// Overrides ClassIdentification
        /// </summary>
        public new static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.1.1.13", 2);
    }
}
