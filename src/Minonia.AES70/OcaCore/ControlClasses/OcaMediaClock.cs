/*
 * Marked obsolete, this is a client proxy for an AES70 media clock that keeps five properties
 * (type, domain ID, supported rates, current rate, lock state) in OcaPropertySync objects on
 * definition level 3. Each Get/Set awaits the sync object, logs the outcome and returns the status
 * with the cached value read afterwards. Enum-valued properties travel as OcaEnumItem bytes and
 * are cast to and from their enums. GetInitialValue adds a background fetch of the current rate on
 * top of the base initialization.
 */
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Minonia.Utilities;
using System;
using System.Threading.Tasks;
using static Minonia.AES70.OcaCore.ControlDatatypes.OcaMediaClockType;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    [Obsolete]
    [OcaControlClass]
    public class OcaMediaClock : OcaAgent
    {
        public static new readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification(classID: "1.2.6", classVersion: 2);

        private const ushort DefLevel = 3;
        private OcaPropertySync<OcaEnumItem> typeProp;
        private OcaPropertySync<OcaUInt16> domainIdProp;
        private OcaPropertySync<OcaList<OcaMediaClockRate>> ratesSupportedProp;
        private OcaPropertySync<OcaMediaClockRate> currentRateProp;
        private OcaPropertySync<OcaEnumItem> lockStateProp;

        /// <summary>
        /// With no gateway, null is passed through to the base and the object number is 0.
        /// </summary>
        public OcaMediaClock() : this(null, 0)
        { }

        public OcaMediaClock(IOcpGateway gateway) : this(gateway, 0)
        { }

        public OcaMediaClock(IOcpGateway gateway, uint oNo) : base(gateway)
        {
            ClassName = nameof(OcaMediaClock);
            // The object number is set before any sync object is built, so every property is
            // created against the final number.
            ObjectNumber.Value = oNo;
            // Arguments after the name are definition level, property index, getter index and
            // setter index; type is property 1 with getter 1 and setter 2.
            this.typeProp = new OcaPropertySync<OcaEnumItem>(this,
                name: nameof(Type), DefLevel, 1,1,2);
            this.domainIdProp = new OcaPropertySync<OcaUInt16>(this,
                name: nameof(DomainID), DefLevel, 2,3,4);
            // Supported rates and lock state pass 0 as the setter index, and this class has no
            // setter for either.
            this.ratesSupportedProp = new OcaPropertySync<OcaList<OcaMediaClockRate>>(this,
                name: nameof(RatesSupported), DefLevel, 3, 5, 0);
            this.currentRateProp = new OcaPropertySync<OcaMediaClockRate>(this,
                name: nameof(CurrentRate), DefLevel, 4,      6,7);
            this.lockStateProp = new OcaPropertySync<OcaEnumItem>(this,
                name: nameof(LockState), DefLevel, 5, 8, 0);
        }

        ////////////////////////////////////////////////////////////////////////
        // OcaMediaClock.Type: OcaMediaClockType
        public OcaMediaClockType Type => (OcaMediaClockType)this.typeProp.CurrentValue.Value;
        /// <summary>
        /// GetDescription is applied to the enum cast from the cached byte, so it reflects the last
        /// received or set value.
        /// </summary>
        public string TypeDescription => ((OcaMediaClockType)this.typeProp.CurrentValue.Value).GetDescription();

        public event EventHandler TypeChanged
        {
            add { lock (eventLock) { this.typeProp.ValueChanged += value; } }
            remove { lock (eventLock) { this.typeProp.ValueChanged -= value; } }
        }

        public async Task<(OcaStatus, OcaMediaClockType)> GetClockType()
        {
            var response = await this.typeProp.GetValueAsync().ConfigureAwait(false);
            // The log text is built after the await, so it shows the type held then, not
            // necessarily the type that was requested.
            LogResponse(response, $"[{this.typeProp.Name}:{TypeDescription}]", 
                nameof(this.GetClockType));
            return (response, Type);
        }

        public async Task<(OcaStatus, OcaMediaClockType)> SetType(OcaMediaClockType type)
        {
            // The enum is narrowed to a byte for the OcaEnumItem, so only enum values that fit in
            // a byte round-trip unchanged.
            var response = await this.typeProp.SetValueAsync(new OcaEnumItem((byte)type)).
                ConfigureAwait(false);
            LogResponse(response, $"[{this.typeProp.Name}:{TypeDescription}]",
                nameof(SetType));
            return (response, Type);
        }

        ////////////////////////////////////////////////////////////////////////
        // OcaMediaClock.DomainID: OcaUInt16
        public ushort DomainID => this.domainIdProp.CurrentValue.Value;

        public event EventHandler DomainIDChanged
        {
            add { lock (eventLock) { this.domainIdProp.ValueChanged += value; } }
            remove { lock (eventLock) { this.domainIdProp.ValueChanged -= value; } }
        }

        public async Task<(OcaStatus, ushort)> GetDomainID()
        {
            var response = await this.domainIdProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, this.domainIdProp.ToString(), 
                nameof(GetDomainID));
            return (response, DomainID);
        }

        public async Task<(OcaStatus, ushort)> SetDomainID(ushort domainID)
        {
            var response = await this.domainIdProp.SetValueAsync(
                new OcaUInt16(domainID)).ConfigureAwait(false);
            LogResponse(response, this.domainIdProp.ToString(),
                nameof(SetDomainID));
            return (response, DomainID);
        }

        ////////////////////////////////////////////////////////////////////////
        // OcaMediaClock.RatesSupported: OcaList<OcaMediaClockRate>
        public OcaList<OcaMediaClockRate> RatesSupported => this.ratesSupportedProp.CurrentValue;

        public event EventHandler RatesSupportedChanged
        {
            add { lock (eventLock) { this.ratesSupportedProp.ValueChanged += value; } }
            remove { lock (eventLock) { this.ratesSupportedProp.ValueChanged -= value; } }
        }

        public async Task<(OcaStatus, OcaList<OcaMediaClockRate>)> GetSupportedRates()
        {
            var response = await this.ratesSupportedProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, ":", nameof(GetSupportedRates));
            // Each supported rate is logged only when the status is OK; the list itself is
            // returned either way.
            if(response == OcaStatus.OK)
                foreach (OcaMediaClockRate rate in this.ratesSupportedProp.CurrentValue.Items)
                    LogVerbose(string.Format("\t  {0}",rate));
            return (response, RatesSupported);
        }

        ////////////////////////////////////////////////////////////////////////
        // OcaMediaClock.CurrentRate: OcaMediaClockRate
        public OcaMediaClockRate CurrentRate => this.currentRateProp.CurrentValue;
        /// <summary>
        /// These four accessors flatten the current rate's fields so bindings can read a float
        /// without touching the OcaMediaClockRate.
        /// </summary>
        public float CurrentRate_NominalRate => this.currentRateProp.CurrentValue.NominalRate;
        public float CurrentRate_PullRange => this.currentRateProp.CurrentValue.PullRange;
        public float CurrentRate_Accuracy => this.currentRateProp.CurrentValue.Accuracy;
        public float CurrentRate_JitterMax => this.currentRateProp.CurrentValue.JitterMax;

        public event EventHandler CurrentRateChanged
        {
            add { lock (eventLock) { this.currentRateProp.ValueChanged += value; } }
            remove { lock (eventLock) { this.currentRateProp.ValueChanged -= value; } }
        }

        public async Task<(OcaStatus, OcaMediaClockRate)> GetRate()
        {
            var response = await this.currentRateProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, this.currentRateProp.ToString(), 
                nameof(GetRate));
            return (response, CurrentRate);
        }

        public async Task<(OcaStatus, OcaMediaClockRate)> SetRate(OcaMediaClockRate rate)
        {
            // The caller's rate object is handed to the sync object as is, with no copy made here.
            var response = await this.currentRateProp.SetValueAsync(rate).ConfigureAwait(false);
            LogResponse(response, this.currentRateProp.ToString(), 
                nameof(SetRate));
            return (response, CurrentRate);
        }

        ////////////////////////////////////////////////////////////////////////
        // OcaMediaClock.LockState: OcaMediaClockLockState
        public OcaMediaClockLockState LockState => (OcaMediaClockLockState) this.lockStateProp.CurrentValue.Value;
        public string LockStateDescription => ((OcaMediaClockLockState)this.lockStateProp.CurrentValue.Value).GetDescription();

        public event EventHandler LockStateChanged
        {
            add { lock (eventLock) { this.lockStateProp.ValueChanged += value; } }
            remove { lock (eventLock) { this.lockStateProp.ValueChanged -= value; } }
        }

        public async Task<(OcaStatus, OcaMediaClockLockState)> GetLockState()
        {
            var response = await this.lockStateProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"[{this.lockStateProp.Name}:{LockStateDescription}]",
                nameof(GetLockState));
            return (response, LockState);
        }

        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // The rate fetch is not awaited: initialization returns at once, and any exception is
            // logged through LogException instead of reaching the caller.
            GetRate().SafeFireAndForget((ex) => LogException(ex.ToString()));
        }
    }
}
