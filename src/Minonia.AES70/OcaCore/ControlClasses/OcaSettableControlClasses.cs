/*
 * Defines AES70 actuator proxies for bitstring, boolean, 64-bit float and 16-bit integer settings,
 * plus thin abstract bases that only pass the gateway on to OcaActuator or OcaValueActuator. Each
 * concrete class sets ClassName, stores its object number, calls Init with its definition level
 * and numeric arguments, and attaches a SettingChanged handler if one is given. Its Get and Set
 * methods await an operation on the shared settingProp, log the status through
 * OcaRoot.LogResponse, and return that status with a value. OcaRoot.AddPropertyChangedSubscription
 * calls GetInitialValue whether or not the subscription succeeded. Each class overrides it to let
 * the base fetch the role, then fetch its own setting in the background.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    public abstract class OcaBasicActuator : OcaActuator
    {
        protected OcaBasicActuator(IOcpGateway gateway) : base(gateway) { }
    }

    public abstract class OcaBasicActuator<T> : OcaActuator<T> where T : OcaDatatypesBase
    {
        protected OcaBasicActuator(IOcpGateway gateway) : base(gateway) { }
    }

    /// <summary>
    /// The value variant requires T to derive from OcaValueTypeBase. The float and integer
    /// actuators use it, and they read MinValue and MaxValue from settingProp, which the bitstring
    /// and boolean actuators never do.
    /// </summary>
    public abstract class OcaBasicValueActuator<T> : OcaValueActuator<T> where T : OcaValueTypeBase
    {
        protected OcaBasicValueActuator(IOcpGateway gateway) : base(gateway) { }
    }

    [OcaControlClass]
    public class OcaBitstringActuator : OcaBasicActuator<OcaBitstring>
    {
        #region Constants
        private const UInt16 DefLevel = 5;
        #endregion Constants

        #region Declarations
        /// <summary>
        /// This static field hides OcaRoot.ClassIdentification. Code that reads it through the base
        /// type gets the root's identification, not this one.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.1.1.1.13", 2);

        /// <summary>
        /// All three method IDs share definition level 5 and differ only in method index 1, 2 and
        /// 3. Changing DefLevel therefore moves every command this class sends.
        /// </summary>
        private readonly OcaMethodID getNrBitsMethodId = new OcaMethodID(DefLevel,1);
        private readonly OcaMethodID getBitMethodId = new OcaMethodID(DefLevel, 2);
        private readonly OcaMethodID setBitMethodId = new OcaMethodID(DefLevel, 3);
        #endregion //Declarations

        #region Constructors
        /// <summary>
        /// The parameterless constructor resolves to the single-gateway overload, because C#
        /// prefers an overload that needs no optional argument. The result is a null gateway,
        /// object number 0 and no handler.
        /// </summary>
        public OcaBitstringActuator() : this(null) { }

        public OcaBitstringActuator(IOcpGateway gateway) : this(gateway, 0, null) {}

        /// <summary>
        /// A call with only a gateway never reaches this overload. It applies only when a handler
        /// is passed explicitly, and the object number stays 0.
        /// </summary>
        public OcaBitstringActuator(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }

        public OcaBitstringActuator(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway)
        {
            ClassName = "OcaBitstringActuator";
            ObjectNumber.Value = oNo;
            Init(this, DefLevel, 1, 4, 5);

            // A handler is attached only when it is not null. Callers can still subscribe to
            // SettingChanged later.
            if (handler != null) SettingChanged += handler;
        }
        #endregion Constructors

        #region Properties
        public UInt16 NrBits { get { return settingProp.CurrentValue.NrBits.Value; } }

        public async Task<(OcaStatus, UInt16)> GetNrBits()
        {
            // The bit count is returned from the command reply's OcaUInt16. The log text, however,
            // reads NrBits from the cached setting, so the two can differ.
            var response = await settingProp.ExecuteCommand<OcaUInt16>(getNrBitsMethodId).ConfigureAwait(false);
            LogResponse(response.Item1, $"[NrBits:{NrBits}]");
            return (response.Item1, response.Item2.Value);
        }

        public byte[] Bitstring { get { return settingProp.CurrentValue.Bitstring; } }

        public async Task<(OcaStatus, byte[])> GetBitstring()
        {
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"[Bitstring:{Bitstring}]");
            return (response, Bitstring);
        }

        /// <summary>
        /// The raw bytes are wrapped in an OcaBitstring before sending. The returned array is
        /// whatever settingProp caches after the await, not necessarily the array passed in.
        /// </summary>
        public async Task<(OcaStatus, byte[])> SetBitstring(byte[] value)
        {
            var response = await settingProp.SetValueAsync(new OcaBitstring(value)).ConfigureAwait(false);
            LogResponse(response, $"[Bitstring:{Bitstring}]");
            return (response, Bitstring);
        }
        #endregion //Properties

        #region Methods
        public async Task<(OcaStatus, bool)> GetBit(UInt16 bitNr)
        {
            // The remote getter receives one argument, the bit number as an OcaUInt16. The reply
            // is decoded as an OcaBoolean.
            var p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(new OcaUInt16(bitNr));

            var response = await settingProp.ExecuteCommand<OcaBoolean>(getBitMethodId, p).ConfigureAwait(false);
            LogResponse(response.Item1, $"[Bit{bitNr}:{response.Item2.Value}]");
            return (response.Item1, response.Item2.Value);
        }

        public async Task<(OcaStatus, bool)> SetBit(UInt16 bitNr, bool value)
        {
            // The bit number is added before the value. The order of ParameterList is the order in
            // which the remote method receives its arguments.
            var p = new Ocp1OutboundParameters(2);
            p.ParameterList.Add(new OcaUInt16(bitNr));
            p.ParameterList.Add(new OcaBoolean(value));

            var response = await settingProp.ExecuteCommand(setBitMethodId, p).ConfigureAwait(false);
            LogResponse(response);
            // The returned bool is the value the caller requested, not one read back from the
            // device. Check the status to learn whether it was applied.
            return (response, value);
        }

        /// <summary>
        /// The base call runs first and may start a role fetch. The bitstring fetch is then started
        /// without awaiting, and exceptions are only logged, so this returns before either
        /// completes.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();

            GetBitstring().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
        #endregion Methods
    }

    [OcaControlClass]
    public class OcaBooleanActuator : OcaBasicActuator<OcaBoolean>
    {
        #region Constants
        protected const UInt16 DefLevel = 5;
        #endregion Constants

        #region Declarations
        public static readonly OcaClassIdentification ClassIdentification =
                new OcaClassIdentification("1.1.1.1.1", 2);
        #endregion //Declarations

        #region Constructors
        /// <summary>
        /// Without arguments this chains through the gateway overload to object number 0 with a
        /// null gateway and no handler.
        /// </summary>
        public OcaBooleanActuator() : this(null) { }

        public OcaBooleanActuator(IOcpGateway gateway) : this(gateway, 0, null) { }

        public OcaBooleanActuator(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }

        public OcaBooleanActuator(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway)
        {
            ClassName = "OcaBooleanActuator";
            ObjectNumber.Value = oNo;
            Init(this, DefLevel, 1, 1, 2);

            if (handler != null) SettingChanged += handler;
        }
        #endregion Constructors

        #region Properties
        public bool Setting { get { return settingProp.CurrentValue.Value; } }

        public async Task<(OcaStatus, bool)> GetSetting()
        {
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"{settingProp}");
            return (response, Setting);
        }

        /// <summary>
        /// Setting is read after SetValueAsync completes, so callers get whatever settingProp holds
        /// then. That need not equal the requested value, for example when the device refuses it.
        /// </summary>
        public async Task<(OcaStatus, bool)> SetSetting(bool value)
        {
            var response = await settingProp.SetValueAsync(new OcaBoolean(value)).ConfigureAwait(false);
            LogResponse(response, $"{settingProp}");
            return (response, Setting);
        }
        #endregion Properties

        #region Methods
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // The setting fetch is fire-and-forget. Setting keeps its earlier cached value until
            // the fetch's response is processed.
            GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
        #endregion Methods
    }

    [OcaControlClass]
    public class OcaFloat64Actuator : OcaBasicValueActuator<OcaFloat64>
    {
        #region Constants
        protected const UInt16 DefLevel = 5;
        #endregion Constants

        #region Declarations
        public static readonly OcaClassIdentification ClassIdentification =
                new OcaClassIdentification("1.1.1.1.11", 2);
        #endregion //Declarations

        #region Constructors
        public OcaFloat64Actuator() : this(null) { }

        public OcaFloat64Actuator(IOcpGateway gateway) : this(gateway, 0, null) { }

        public OcaFloat64Actuator(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }

        public OcaFloat64Actuator(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway)
        {
            ClassName = "OcaFloat64Actuator";
            ObjectNumber.Value = oNo;
            Init(this, DefLevel, 1, 1, 2);

            if (handler != null) SettingChanged += handler;
        }
        #endregion Constructors

        #region Properties
        public double Setting { get { return settingProp.CurrentValue.Value; } }

        /// <summary>
        /// These limits come from settingProp's cached bounds. Nothing in this class fetches them,
        /// so they reflect whatever settingProp has stored.
        /// </summary>
        public double MinSetting { get { return settingProp.MinValue.Value; } }
        public double MaxSetting { get { return settingProp.MaxValue.Value; } }

        public async Task<(OcaStatus, double)> GetSetting()
        {
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"{settingProp}");
            return (response, Setting);
        }

        public async Task<(OcaStatus, double)> SetSetting(double value)
        {
            var response = await settingProp.SetValueAsync(new OcaFloat64(value)).ConfigureAwait(false);
            LogResponse(response, $"{settingProp}");
            return (response, Setting);
        }
        #endregion Properties

        #region Methods
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
        #endregion Methods
    }

    [OcaControlClass]
    public class OcaInt16Actuator : OcaBasicValueActuator<OcaInt16>
    {
        #region Constants
        protected const UInt16 DefLevel = 5;
        #endregion Constants

        #region Declarations
        public static readonly OcaClassIdentification ClassIdentification =
                new OcaClassIdentification("1.1.1.1.3", 2);
        #endregion //Declarations
    
        #region Constructors
        public OcaInt16Actuator() : this(null) { }

        public OcaInt16Actuator(IOcpGateway gateway) : this(gateway, 0, null) { }

        public OcaInt16Actuator(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }

        public OcaInt16Actuator(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway)
        {
            ClassName = "OcaInt16Actuator";
            ObjectNumber.Value = oNo;
            Init(this, DefLevel, 1, 1, 2);

            if (handler != null) SettingChanged += handler;
        }
        #endregion Constructors

        #region Properties
        public short Setting { get { return settingProp.CurrentValue.Value; } }

        /// <summary>
        /// The bounds are returned as short, the same type as Setting, so callers can compare them
        /// directly with a value they intend to pass to SetSetting.
        /// </summary>
        public short MinSetting { get { return settingProp.MinValue.Value; } }
        public short MaxSetting { get { return settingProp.MaxValue.Value; } }

        public async Task<(OcaStatus, short)> GetSetting()
        {
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"{settingProp}");
            return (response, Setting);
        }

        /// <summary>
        /// The short parameter limits the request to the 16-bit signed range, -32768 to 32767,
        /// before it is wrapped in an OcaInt16. Any tighter device limits show up only in the
        /// returned status.
        /// </summary>
        public async Task<(OcaStatus, short)> SetSetting(short value)
        {
            var response = await settingProp.SetValueAsync(new OcaInt16(value)).ConfigureAwait(false);
            LogResponse(response, $"{settingProp}");
            return (response, Setting);
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// The base call runs first, as in the other actuators. GetSetting then refreshes the
        /// cached integer in the background, and any exception is logged rather than thrown.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
        #endregion Methods
    }
}
