/*
 * Acts as a client-side proxy for a remote media clock object and keeps a local cached copy of
 * five of its properties, each held by an OcaPropertySync bound to this instance. Each Get method
 * asks the sync object to fetch the value, logs the status and returns that status along with the
 * cached value as it stands after the await. The setters send a value through the same sync
 * object, and the Availability and Offset setters also return the cache. GetCurrentRate also
 * returns the time source object number and writes it into the separate time source cache.
 * GetInitialValue starts four of these fetches without awaiting them.
 */
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// OCC for Media Clock
    /// </summary>
    [OcaControlClass]
    public class OcaMediaClock3 : OcaAgent
    {
        /// <summary>
        /// Passed as the first numeric argument of three property syncs; the other two pass the
        /// same value 3 as a literal.
        /// </summary>
        private const ushort DefLevel = 3;
        public new static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.2.15", 1);

        /// <summary>
        /// Each sync object caches one property value and exposes ValueChanged, which the public
        /// Changed events below forward to.
        /// </summary>
        private OcaPropertySync<OcaEnumItem> availabilityProp;
        private OcaPropertySync<OcaONo> timeSourceONoProp;
        private OcaPropertySync<OcaTimePTP> offsetProp;
        private OcaPropertySync<OcaMediaClockRate> currentRateProp;
        private OcaPropertySync<OcaMap<OcaONo, OcaList<OcaMediaClockRate>>> supportedRatesProp;

        /// <summary>
        /// Chains to the main constructor with object number 0.
        /// </summary>
        public OcaMediaClock3(IOcpGateway gateway) : this(gateway, 0u) { }
        public OcaMediaClock3(IOcpGateway gateway, uint ONo) : base(gateway)
        {
            ClassName                   = nameof(OcaMediaClock3);
            // Set before the property syncs are created, which all receive this instance.
            ObjectNumber.Value          = ONo;
            // Availability is cached as a generic enum item and cast to OcaMediaClockAvailability
            // by the Availability getter.
            availabilityProp            = new OcaPropertySync<OcaEnumItem>(this, nameof(Availability)   , DefLevel, 1, 1, 2);
            timeSourceONoProp           = new OcaPropertySync<OcaONo>     (this, nameof(TimeSourceONo)  , 3, 2, 0, 0);
            offsetProp                  = new OcaPropertySync<OcaTimePTP> (this, nameof(Offset)         , 3, 3, 5, 6);
            currentRateProp             = new OcaPropertySync<OcaMediaClockRate>(this, nameof(CurrentRate)    , DefLevel, 4, 3, 4);
            supportedRatesProp          = new OcaPropertySync<OcaMap<OcaONo, OcaList<OcaMediaClockRate>>>(this, nameof(SupportedRates) , DefLevel, 5, 7, 0);
        }

        //- Properties ---------------------------------------------------------

        #region Availability

        public OcaMediaClockAvailability Availability { get => (OcaMediaClockAvailability)availabilityProp.CurrentValue.Value; }

        /// <summary>
        /// Subscriptions are changed under eventLock so that concurrent add and remove calls do not
        /// race on the sync object's delegate.
        /// </summary>
        public event EventHandler AvailabilityChanged {
            add    { lock (eventLock) availabilityProp.ValueChanged += value; }
            remove { lock (eventLock) availabilityProp.ValueChanged -= value; }
        }
        public async Task<(OcaStatus response, OcaMediaClockAvailability)> GetAvailability()
        {
            var response = await availabilityProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, availabilityProp.ToString(), nameof(GetAvailability));
            // Reads the cache after the await, so a failed fetch returns the previously cached
            // value alongside the error status.
            return (response, Availability);
        }
        public async Task<(OcaStatus response, OcaMediaClockAvailability)> SetAvailability(OcaMediaClockAvailability availability)
        {
            // The enum value is narrowed to a byte before being wrapped as an enum item.
            var response = await availabilityProp.SetValueAsync(new OcaEnumItem((byte)availability)).ConfigureAwait(false);
            LogResponse(response, availabilityProp.ToString(), nameof(SetAvailability));
            return (response, Availability);
        }

        #endregion

        #region TimeSourceONo

        /// <summary>
        /// Has no getter or setter method here; in this class it is filled only by GetCurrentRate.
        /// </summary>
        public uint TimeSourceONo { get => timeSourceONoProp.CurrentValue.Value; }

        public event EventHandler TimeSourceONoChanged {
            add    { lock (eventLock) timeSourceONoProp.ValueChanged += value; }
            remove { lock (eventLock) timeSourceONoProp.ValueChanged -= value; }
        }
        #endregion

        #region Offset

        /// <summary>
        /// The Offset_ accessors each read one field of the cached PTP time on every call.
        /// </summary>
        public OcaTimePTP Offset { get => offsetProp.CurrentValue; }
        public bool   Offset_Negative { get => offsetProp.CurrentValue.Negative; }
        public ulong  Offset_Seconds { get => offsetProp.CurrentValue.Seconds; }
        public uint   Offset_Nanoseconds { get => offsetProp.CurrentValue.Nanoseconds; }

        public event EventHandler OffsetChanged {
            add { lock (eventLock) offsetProp.ValueChanged += value; }
            remove { lock (eventLock) offsetProp.ValueChanged -= value; }
        }
        public async Task<(OcaStatus response, OcaTimePTP)> GetOffset()
        {
            var response = await offsetProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, offsetProp.ToString(), nameof(GetOffset));
            return (response, Offset);
        }
        public async Task<(OcaStatus response, OcaTimePTP)> SetOffset(OcaTimePTP offset)
        {
            var response = await offsetProp.SetValueAsync(offset).ConfigureAwait(false);
            LogResponse(response, offsetProp.ToString(), nameof(SetOffset));
            return (response, Offset);
        }
        #endregion

        #region CurrentRate

        public OcaMediaClockRate CurrentRate { get => currentRateProp.CurrentValue; }
        public float CurrentRate_NominalRate { get => currentRateProp.CurrentValue.NominalRate; }
        public float CurrentRate_PullRange { get => currentRateProp.CurrentValue.PullRange; }
        public float CurrentRate_Accuracy { get => currentRateProp.CurrentValue.Accuracy; }
        public float CurrentRate_JitterMax { get => currentRateProp.CurrentValue.JitterMax; }

        public event EventHandler CurrentRateChanged {
            add    { lock (eventLock) currentRateProp.ValueChanged += value; }
            remove { lock (eventLock) currentRateProp.ValueChanged -= value; }
        }
        /// <summary>
        /// The generic fetch returns a tuple of the status and the extra ONo value that the device
        /// returns with the rate.
        /// </summary>
        public async Task<(OcaStatus response, OcaMediaClockRate, OcaONo timeSourceONo)> GetCurrentRate()
        {
            var response = await currentRateProp.GetValueAsync<OcaONo>().ConfigureAwait(false);
            // The time source cache is updated only on OK, so a failed call leaves the previous
            // TimeSourceONo in place.
            if (response.Item1 == OcaStatus.OK) timeSourceONoProp.AssignValue(response.Item2);
            // The null-conditional keeps logging working when no ONo came back.
            LogResponse(response.Item1, currentRateProp.ToString() + response.Item2?.ToString(), nameof(GetCurrentRate));
            return (response.Item1, CurrentRate, response.Item2);
        }
        public async Task<OcaStatus> SetCurrentRate(OcaMediaClockRate rate, OcaONo timeSourceONo)
        {
            // The rate and the time source are sent together as two parameters, in the order they
            // are added.
            var p = new Ocp1OutboundParameters(2);
            p.ParameterList.Add(rate);
            p.ParameterList.Add(timeSourceONo);
            var response = await currentRateProp.SetValueAsync(p).ConfigureAwait(false);
            // Unlike the other setters, this returns only the status and no cached value.
            LogResponse(response, "", nameof(SetCurrentRate));
            return response;
        }
        #endregion

        #region SupportedRates

        /// <summary>
        /// Returns the cache's own dictionary, so callers see later updates and any change they
        /// make affects the cache.
        /// </summary>
        public Dictionary<OcaONo, OcaList<OcaMediaClockRate>> SupportedRates { get => supportedRatesProp.CurrentValue.Items; }

        public async Task<(OcaStatus response, Dictionary<OcaONo, OcaList<OcaMediaClockRate>>)> GetSupportedRates()
        {
            var response = await supportedRatesProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, ":", nameof(GetSupportedRates));
            // On OK, every rate of every time source is logged verbosely.
            if (response == OcaStatus.OK)
                foreach (var sr in supportedRatesProp.CurrentValue.Items.Values)
                    foreach (var rate in sr.Items)
                        LogVerbose($"\t  [Rate:{rate}]");
            return (response, SupportedRates);
        }
        #endregion

        //- Methods ------------------------------------------------------------
        protected override void GetInitialValue()
        {
            // The base class runs its own initial loading first.
            base.GetInitialValue();
            // Each fetch runs unawaited and its exception goes to LogException, so the four may
            // complete in any order.
            GetAvailability()                 .SafeFireAndForget(ex => LogException(ex.ToString()));
            GetOffset()                       .SafeFireAndForget(ex => LogException(ex.ToString()));
            GetCurrentRate()                  .SafeFireAndForget(ex => LogException(ex.ToString()));
            GetSupportedRates()               .SafeFireAndForget(ex => LogException(ex.ToString()));
        }
    }
}
