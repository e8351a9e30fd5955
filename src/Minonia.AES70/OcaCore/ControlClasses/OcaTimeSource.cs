/*
 * Client-side proxy for a device's time-source object: it keeps a local copy of six properties and
 * reads or writes them over the gateway. Each property lives in an OcaPropertySync that holds the
 * cached value, raises ValueChanged and carries out the get or set exchange. The public accessors
 * only cast that cached value to the matching enum or string. Every Get and Set method awaits the
 * exchange, logs the status, then returns it paired with the cached value. GetInitialValue starts
 * all six reads without waiting for them, and Reset sends a method call through one of the
 * property objects.
 */
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// The top class of network time and synchronization. This class and its subclasses provide
    /// abstraction of time receiving methods, and serve as the interface for other junction-specific
    /// device objects to use when time-dependent actions must be scheduled, or when time must be
    /// reported for monitoring or logging events.
    /// </summary>
    [OcaControlClass]
    public class OcaTimeSource : OcaAgent
    {
        /// <summary>
        /// This level is used in every property and method identifier of this class.
        /// </summary>
        private const ushort DefLevel = 3;
        /// <summary>
        /// This must stay a public static field with this name: ControlClassFactory reads it by
        /// reflection to register the type, keyed on its hash.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.2.16", 1);

        /// <summary>
        /// Fits ControlClassFactory.CreateManagerClass, which passes only the gateway; the object
        /// number then defaults to 0.
        /// </summary>
        public OcaTimeSource(IOcpGateway gateway) : this(gateway, 0) { }

        /// <summary>
        /// Matches the (IOcpGateway, uint) shape that CreateControlClass looks for. The base
        /// constructor runs before these assignments.
        /// </summary>
        public OcaTimeSource(IOcpGateway gateway, uint oNo) : base(gateway)
        {
            ClassName = "OcaTimeSource";
            ObjectNumber.Value = oNo;

            // All six properties share one layout after the level: a running index from 1 to 6,
            // then two numbers. Across the properties, the non-zero ones of those two run from 1
            // to 10, each used once; Availability and SyncStatus have 0 in the last slot.
            availabilityProp = new OcaPropertySync<OcaEnumItem>(this, "Availability", DefLevel, 1,
                1, 0);
            protocolProp = new OcaPropertySync<OcaEnumItem>(this, "Protocol", DefLevel, 2,
                2, 3);
            parametersProp = new OcaPropertySync<OcaSDPString>(this, "Parameters", DefLevel, 3,
                4, 5);
            referenceTypeProp = new OcaPropertySync<OcaEnumItem>(this, "ReferenceType", DefLevel, 4,
                6, 7);
            referenceIDProp = new OcaPropertySync<OcaString>(this, "ReferenceID", DefLevel, 5,
                8, 9);
            syncStatusProp = new OcaPropertySync<OcaEnumItem>(this, "SyncStatus", DefLevel, 6,
                10, 0);
        }


        #region Properties
        private OcaPropertySync<OcaEnumItem> availabilityProp;
        /// <summary>
        /// Reads the cached value without a network call. The enum cast does not check that the
        /// byte is a defined member.
        /// </summary>
        public OcaTimeSourceAvailability Availability => (OcaTimeSourceAvailability)availabilityProp.CurrentValue.Value;
        public string AvailabilityDescription => ((OcaTimeSourceAvailability)availabilityProp.CurrentValue.Value).GetDescription();
        /// <summary>
        /// Handlers attach straight to the property's ValueChanged, under the eventLock used by
        /// every event of this class.
        /// </summary>
        public event System.EventHandler AvailabilityChanged { add { lock (eventLock) { availabilityProp.ValueChanged += value; } } remove { lock (eventLock) { availabilityProp.ValueChanged -= value; } } }
        public async Task<(OcaStatus, OcaTimeSourceAvailability)> GetAvailability()
        {
            // ConfigureAwait(false) lets the logging and the value read below run on any thread
            // instead of the caller's context.
            OcaStatus response = await availabilityProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, availabilityProp.ToString(), nameof(GetAvailability));

            // The value comes from CurrentValue after the exchange, not from the response itself,
            // so callers should check the status before relying on it.
            return (response, Availability);
        }

        public async Task<(OcaStatus, OcaTimeSourceAvailability)> SetAvailability(OcaTimeSourceAvailability value)
        {
            // The enum is narrowed to a byte to build the OcaEnumItem. The returned value is again
            // the cache, read after the exchange.
            OcaStatus response = await availabilityProp.SetValueAsync(new OcaEnumItem((byte)value)).ConfigureAwait(false);
            LogResponse(response, availabilityProp.ToString(), nameof(SetAvailability));

            return (response, Availability);
        }

        private OcaPropertySync<OcaEnumItem> protocolProp;
        public OcaTimeProtocol Protocol => (OcaTimeProtocol)protocolProp.CurrentValue.Value;
        public string ProtocolDescription => ((OcaTimeProtocol)protocolProp.CurrentValue.Value).GetDescription();
        public event System.EventHandler ProtocolChanged { add { lock (eventLock) { protocolProp.ValueChanged += value; } } remove { lock (eventLock) { protocolProp.ValueChanged -= value; } } }
        public async Task<(OcaStatus, OcaTimeProtocol)> GetProtocol()
        {
            OcaStatus response = await protocolProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, protocolProp.ToString(), nameof(GetProtocol));

            return (response, Protocol);
        }

        public async Task<(OcaStatus, OcaTimeProtocol)> SetProtocol(OcaTimeProtocol value)
        {
            OcaStatus response = await protocolProp.SetValueAsync(new OcaEnumItem((byte)value)).ConfigureAwait(false);
            LogResponse(response, protocolProp.ToString(), nameof(SetProtocol));

            return (response, Protocol);
        }

        private OcaPropertySync<OcaSDPString> parametersProp;
        /// <summary>
        /// A plain read of the cached SDP text; unlike the enum properties, there is no description
        /// helper.
        /// </summary>
        public string Parameters => parametersProp.CurrentValue.Value;
        public event System.EventHandler ParametersChanged { add { lock (eventLock) { parametersProp.ValueChanged += value; } } remove { lock (eventLock) { parametersProp.ValueChanged -= value; } } }
        public async Task<(OcaStatus, string)> GetParameters()
        {
            OcaStatus response = await parametersProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, parametersProp.ToString(), nameof(GetParameters));

            return (response, Parameters);
        }

        public async Task<(OcaStatus, string)> SetParameters(string value)
        {
            // Wraps the text as OcaSDPString for the exchange.
            OcaStatus response = await parametersProp.SetValueAsync(new OcaSDPString(value)).ConfigureAwait(false);
            LogResponse(response, parametersProp.ToString(), nameof(SetParameters));

            return (response, Parameters);
        }

        private OcaPropertySync<OcaEnumItem> referenceTypeProp;
        public OcaTimeReferenceType ReferenceType => (OcaTimeReferenceType)referenceTypeProp.CurrentValue.Value;
        public string ReferenceTypeDescription => ((OcaTimeReferenceType)referenceTypeProp.CurrentValue.Value).GetDescription();
        public event System.EventHandler ReferenceTypeChanged { add { lock (eventLock) { referenceTypeProp.ValueChanged += value; } } remove { lock (eventLock) { referenceTypeProp.ValueChanged -= value; } } }
        public async Task<(OcaStatus, OcaTimeReferenceType)> GetReferenceType()
        {
            OcaStatus response = await referenceTypeProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, referenceTypeProp.ToString(), nameof(GetReferenceType));

            return (response, ReferenceType);
        }

        public async Task<(OcaStatus, OcaTimeReferenceType)> SetReferenceType(OcaTimeReferenceType value)
        {
            OcaStatus response = await referenceTypeProp.SetValueAsync(new OcaEnumItem((byte)value)).ConfigureAwait(false);
            LogResponse(response, referenceTypeProp.ToString(), nameof(SetReferenceType));

            return (response, ReferenceType);
        }

        private OcaPropertySync<OcaString> referenceIDProp;
        public string ReferenceID => referenceIDProp.CurrentValue.Value;
        public event System.EventHandler ReferenceIDChanged { add { lock (eventLock) { referenceIDProp.ValueChanged += value; } } remove { lock (eventLock) { referenceIDProp.ValueChanged -= value; } } }
        public async Task<(OcaStatus, string)> GetReferenceID()
        {
            OcaStatus response = await referenceIDProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, referenceIDProp.ToString(), nameof(GetReferenceID));

            return (response, ReferenceID);
        }

        /// <summary>
        /// This overload writes: it sends the given text through SetValueAsync, logs under the
        /// GetReferenceID name and returns the cached value.
        /// </summary>
        public async Task<(OcaStatus, string)> GetReferenceID(string value)
        {
            OcaStatus response = await referenceIDProp.SetValueAsync(new OcaString(value)).ConfigureAwait(false);
            LogResponse(response, referenceIDProp.ToString(), nameof(GetReferenceID));

            return (response, ReferenceID);
        }

        private OcaPropertySync<OcaEnumItem> syncStatusProp;
        public OcaTimeSouceSyncStatus SyncStatus => (OcaTimeSouceSyncStatus)syncStatusProp.CurrentValue.Value;
        public string SyncStatusDescription => ((OcaTimeSouceSyncStatus)syncStatusProp.CurrentValue.Value).GetDescription();
        public event System.EventHandler SyncStatusChanged { add { lock (eventLock) { syncStatusProp.ValueChanged += value; } } remove { lock (eventLock) { syncStatusProp.ValueChanged -= value; } } }
        /// <summary>
        /// SyncStatus only has a read method; no write method is offered for it.
        /// </summary>
        public async Task<(OcaStatus, OcaTimeSouceSyncStatus)> GetSyncStatus()
        {
            OcaStatus response = await syncStatusProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, syncStatusProp.ToString(), nameof(GetSyncStatus));

            return (response, SyncStatus);
        }
        #endregion


        #region Methods
        /// <summary>
        /// Index 11 follows the numbers 1 to 10 given to the property objects at the same level.
        /// </summary>
        private readonly OcaMethodID resetMethodId = new OcaMethodID(DefLevel, 11);
        public async Task<OcaStatus> Reset()
        {
            // The command goes through availabilityProp only as the carrier for the method call,
            // so an empty property name goes to the log.
            OcaStatus response = await availabilityProp.ExecuteCommand(resetMethodId).ConfigureAwait(false);
            LogResponse(response, "", nameof(Reset));
            return response;
        }
        #endregion

        protected override void GetInitialValue()
        {
            // Base values are requested first, then the six reads here.
            base.GetInitialValue();

            // Each read is started and not awaited, so the six run concurrently and finish in any
            // order. A failure goes to LogException instead of reaching the caller, and this
            // method returns before any value arrives, so cached values and change events come
            // later.
            GetAvailability().SafeFireAndForget((ex) => LogException(ex.ToString()));
            GetProtocol().SafeFireAndForget((ex) => LogException(ex.ToString()));
            GetParameters().SafeFireAndForget((ex) => LogException(ex.ToString()));
            GetReferenceType().SafeFireAndForget((ex) => LogException(ex.ToString()));
            GetReferenceID().SafeFireAndForget((ex) => LogException(ex.ToString()));
            GetSyncStatus().SafeFireAndForget((ex) => LogException(ex.ToString()));
        }

    }
}
