/*
 * Each class here is a thin typed client for one remote actuator object. It pairs a setting
 * property, created by Init, with wrappers that read the property's cached value and range and
 * that fetch or change it through the property's async calls. Every constructor ends in the
 * four-argument one, which names the class, stores the object number and calls Init, and only then
 * attaches an optional change handler. GetSetting and SetSetting await the property, log the
 * returned status and hand back that status with the cached setting, while GetInitialValue runs
 * the base step and then starts GetSetting without waiting. OcaStringActuator adds a second
 * property, MaxLen, fetched by GetMaxLen and forwarded through its own change event.
 */
using System;
using System.Threading.Tasks;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{

	/// <summary>
	/// OcaInt32Actuator (class 1.1.1.1.4)
	/// </summary>
	[OcaControlClass]
	public class OcaInt32Actuator : OcaBasicValueActuator<Minonia.AES70.OcaCore.ControlDatatypes.OcaInt32>
	{
		/// <summary>
		/// Static identity for the class: the class ID string and version 2, readable without
		/// creating an instance.
		/// </summary>
		public static readonly Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification ClassIdentification = new Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification("1.1.1.1.4", 2);
	/// <summary>
	/// Matches the 5 passed to Init below, but Init receives a literal, so changing this constant
	/// alone does not change the property's level.
	/// </summary>
	protected const UInt16 DefLevel = 5;
	/// <summary>
	/// Parameterless form: no gateway, object number 0 and no handler, all passed through to the
	/// four-argument constructor.
	/// </summary>
	public OcaInt32Actuator()
		: this(null, 0, null)
	{
	}

	public OcaInt32Actuator(IOcpGateway gateway)
		: this(gateway, 0, null)
	{
	}

	public OcaInt32Actuator(IOcpGateway gateway, System.EventHandler handler = default(System.EventHandler))
		: this(gateway, 0, handler)
	{
	}

	/// <summary>
	/// Every other constructor ends here, so the class name, object number and Init are set in one
	/// place.
	/// </summary>
	public OcaInt32Actuator(IOcpGateway gateway, UInt32 oNo, System.EventHandler handler = null)
		: base(gateway)
	{
		ClassName = "OcaInt32Actuator";
		ObjectNumber.Value = oNo;
		// Creates the setting property with level 5, property index 1, getter method index 1 and
		// setter method index 2. Setting, the Min/Max getters and the Get/Set calls all read this
		// property, so Init must come before anything that touches it.
		Init(this, 5, 1, 1, 2);
		// The handler is attached only after Init, because the change event is routed to the
		// setting property that Init has just created.
		if (handler != null)
			SettingChanged += handler;
	}

	public int Setting
	{
		get
		{
			// Reads the property's CurrentValue without awaiting anything, so it shows whatever
			// was last stored there.
			return settingProp.CurrentValue.Value;
		}
	}

	public int MinSetting
	{
		get
		{
			// Lower bound from the same setting property; MaxSetting below reads the upper bound
			// the same way.
			return settingProp.MinValue.Value;
		}
	}

	public int MaxSetting
	{
		get
		{
			return settingProp.MaxValue.Value;
		}
	}

	/// <summary>
	/// Awaits the property's fetch and logs the status under the name GetSetting. It then reads
	/// Setting after the await, so the tuple carries the cached value as it stands once the call
	/// has finished, whatever the status.
	/// </summary>
	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, int Setting)> GetSetting()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "GetSetting");
		return (response, Setting);
	}

	/// <summary>
	/// The argument is wrapped in an OcaInt32 before the awaited set. The returned setting is read
	/// back from the cache afterwards rather than echoed from value, so check status before
	/// assuming the two agree.
	/// </summary>
	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, int Setting)> SetSetting(int value)
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.SetValueAsync(new Minonia.AES70.OcaCore.ControlDatatypes.OcaInt32(value)).ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "SetSetting");
		return (response, Setting);
	}

    protected override void GetInitialValue()
    {
		base.GetInitialValue();
		// base.GetInitialValue runs first. The fetch is then started without waiting, and the
		// lambda logs the text of any exception it receives, so this method returns before the
		// value arrives.
		GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
	}
	}

	/// <summary>
	/// OcaInt64Actuator (class 1.1.1.1.5)
	/// </summary>
	[OcaControlClass]
	public class OcaInt64Actuator : OcaBasicValueActuator<Minonia.AES70.OcaCore.ControlDatatypes.OcaInt64>
	{
		public static readonly Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification ClassIdentification = new Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification("1.1.1.1.5", 2);
	protected const UInt16 DefLevel = 5;
	public OcaInt64Actuator()
		: this(null, 0, null)
	{
	}

	public OcaInt64Actuator(IOcpGateway gateway)
		: this(gateway, 0, null)
	{
	}

	public OcaInt64Actuator(IOcpGateway gateway, System.EventHandler handler = default(System.EventHandler))
		: this(gateway, 0, handler)
	{
	}

	/// <summary>
	/// Same chain and Init arguments as the 32-bit class; only the wrapped type and the long
	/// members differ.
	/// </summary>
	public OcaInt64Actuator(IOcpGateway gateway, UInt32 oNo, System.EventHandler handler = null)
		: base(gateway)
	{
		ClassName = "OcaInt64Actuator";
		ObjectNumber.Value = oNo;
		Init(this, 5, 1, 1, 2);
		if (handler != null)
			SettingChanged += handler;
	}

	public long Setting
	{
		get
		{
			return settingProp.CurrentValue.Value;
		}
	}

	public long MinSetting
	{
		get
		{
			return settingProp.MinValue.Value;
		}
	}

	public long MaxSetting
	{
		get
		{
			return settingProp.MaxValue.Value;
		}
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, long Setting)> GetSetting()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "GetSetting");
		return (response, Setting);
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, long Setting)> SetSetting(long value)
	{
		// OcaInt64 wraps value, and the Setting in the returned tuple is read from the cache after
		// the await.
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.SetValueAsync(new Minonia.AES70.OcaCore.ControlDatatypes.OcaInt64(value)).ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "SetSetting");
		return (response, Setting);
	}

    protected override void GetInitialValue()
    {
		base.GetInitialValue();
		// This only starts the first fetch. Callers that need the value must await GetSetting
		// themselves instead of relying on it.
		GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
	}
	}

	/// <summary>
	/// OcaInt8Actuator (class 1.1.1.1.2)
	/// </summary>
	[OcaControlClass]
	public class OcaInt8Actuator : OcaBasicValueActuator<Minonia.AES70.OcaCore.ControlDatatypes.OcaInt8>
	{
		public static readonly Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification ClassIdentification = new Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification("1.1.1.1.2", 2);
	/// <summary>
	/// Private here, while most numeric actuators in this file declare it protected, so subclasses
	/// of this class cannot read it.
	/// </summary>
	private const UInt16 DefLevel = 5;
	public OcaInt8Actuator()
		: this(null, 0, null)
	{
	}

	public OcaInt8Actuator(IOcpGateway gateway)
		: this(gateway, 0, null)
	{
	}

	public OcaInt8Actuator(IOcpGateway gateway, System.EventHandler handler = default(System.EventHandler))
		: this(gateway, 0, handler)
	{
	}

	public OcaInt8Actuator(IOcpGateway gateway, UInt32 oNo, System.EventHandler handler = null)
		: base(gateway)
	{
		ClassName = "OcaInt8Actuator";
		ObjectNumber.Value = oNo;
		Init(this, 5, 1, 1, 2);
		if (handler != null)
			SettingChanged += handler;
	}

	/// <summary>
	/// sbyte spans -128 to 127. SetSetting takes sbyte, so the caller must cast an int such as 200,
	/// which wraps to -56.
	/// </summary>
	public sbyte Setting
	{
		get
		{
			return settingProp.CurrentValue.Value;
		}
	}

	public sbyte MinSetting
	{
		get
		{
			return settingProp.MinValue.Value;
		}
	}

	public sbyte MaxSetting
	{
		get
		{
			return settingProp.MaxValue.Value;
		}
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, sbyte Setting)> GetSetting()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "GetSetting");
		return (response, Setting);
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, sbyte Setting)> SetSetting(sbyte value)
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.SetValueAsync(new Minonia.AES70.OcaCore.ControlDatatypes.OcaInt8(value)).ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "SetSetting");
		return (response, Setting);
	}

    protected override void GetInitialValue()
    {
		base.GetInitialValue();
		// Same deferred first fetch as the other actuators.
		GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
	}
	}

	/// <summary>
	/// OcaStringActuator (class 1.1.1.1.12)
	/// </summary>
	[OcaControlClass]
	public class OcaStringActuator : OcaBasicActuator<Minonia.AES70.OcaCore.ControlDatatypes.OcaString>
	{
		public static readonly Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification ClassIdentification = new Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification("1.1.1.1.12", 2);
	private const UInt16 DefLevel = 5;
	/// <summary>
	/// Second synchronized property, for the maximum string length. It is created in the
	/// constructor after Init, so it is null until then.
	/// </summary>
	private OcaPropertySync<Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt16> maxLenProp;

	public OcaStringActuator()
		: this(null, 0, null)
	{
	}

	public OcaStringActuator(IOcpGateway gateway)
		: this(gateway, 0, null)
	{
	}

	public OcaStringActuator(IOcpGateway gateway, System.EventHandler handler = default(System.EventHandler))
		: this(gateway, 0, handler)
	{
	}

	/// <summary>
	/// Unlike the numeric classes, this one also builds maxLenProp here, after Init. It wires that
	/// property's change event before the optional Setting handler is attached.
	/// </summary>
	public OcaStringActuator(IOcpGateway gateway, UInt32 ONo, System.EventHandler handler = null)
		: base(gateway)
	{
		ClassName = "OcaStringActuator";
		ObjectNumber.Value = ONo;
		Init(this, 5, 1, 1, 2);
		// MaxLen uses level DefLevel (5), property index 2, getter method index 3 and setter
		// method index 0; the class offers no method that sets MaxLen.
		maxLenProp = new OcaPropertySync<Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt16>(this, "MaxLen", DefLevel, 2, 3, 0);
		// Forwards each MaxLen change into OnMaxLenChanged, which raises the public MaxLenChanged
		// event with this actuator as sender.
		maxLenProp.ValueChanged += (s, e) => OnMaxLenChanged();
		if (handler != null)
			SettingChanged += handler;
	}

	public string Setting
	{
		get
		{
			// This reads settingProp, which the OcaBasicActuator path populates.
			return settingProp.CurrentValue.Value;
		}
	}

	/// <summary>
	/// Same pattern as the numeric classes, but there are no Min/Max members; the only limit
	/// exposed is MaxLen.
	/// </summary>
	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, string Setting)> GetSetting()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "GetSetting");
		return (response, Setting);
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, string Setting)> SetSetting(string value)
	{
		// The string is wrapped in an OcaString, and the tuple's Setting is the cached value read
		// after the call.
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.SetValueAsync(new Minonia.AES70.OcaCore.ControlDatatypes.OcaString(value)).ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "SetSetting");
		return (response, Setting);
	}

	public UInt16 MaxLen
	{
		get
		{
			// Cached length read from maxLenProp; call GetMaxLen to refresh it.
			return maxLenProp.CurrentValue.Value;
		}
	}

	public event System.EventHandler MaxLenChanged;
	/// <summary>
	/// Returns at once when nobody has subscribed. Otherwise it copies the delegate under
	/// OcaRoot.eventLock, the shared lock the actuators' event accessors use, then checks the copy
	/// again and passes it to EventMarshaller.Marshall with this and EventArgs.Empty.
	/// </summary>
	protected virtual void OnMaxLenChanged()
	{
		if (MaxLenChanged == null)
			return;
		System.EventHandler handler = null;
		lock (OcaRoot.eventLock)
		{
			handler = MaxLenChanged;
		}
		// The copy is checked again because a handler removed between the first check and the lock
		// leaves null here.
		if (handler != null)
			Minonia.Utilities.EventMarshaller.Marshall(handler, this, System.EventArgs.Empty);
	}

	/// <summary>
	/// Same shape as GetSetting but against maxLenProp, logged under GetMaxLen.
	/// </summary>
	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, UInt16 MaxLen)> GetMaxLen()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await maxLenProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, maxLenProp.ToString(), "GetMaxLen");
		return (response, MaxLen);
	}

    protected override void GetInitialValue()
    {
		base.GetInitialValue();
		// Fetches the setting after the base step, as the numeric classes do.
		GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
	}
	}

	/// <summary>
	/// OcaUInt16Actuator (class 1.1.1.1.7)
	/// </summary>
	[OcaControlClass]
	public class OcaUInt16Actuator : Minonia.AES70.OcaCore.ControlClasses.OcaBasicValueActuator<Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt16>
	{
		public static readonly Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification ClassIdentification = new Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification("1.1.1.1.7", 2);
	protected const UInt16 DefLevel = 5;
	public OcaUInt16Actuator()
		: this(null, 0, null)
	{
	}

	public OcaUInt16Actuator(IOcpGateway gateway)
		: this(gateway, 0, null)
	{
	}

	public OcaUInt16Actuator(IOcpGateway gateway, System.EventHandler handler = default(System.EventHandler))
		: this(gateway, 0, handler)
	{
	}

	/// <summary>
	/// Same construction sequence; an oNo of 0 is what the shorter overloads supply.
	/// </summary>
	public OcaUInt16Actuator(IOcpGateway gateway, UInt32 oNo, System.EventHandler handler = null)
		: base(gateway)
	{
		ClassName = "OcaUInt16Actuator";
		ObjectNumber.Value = oNo;
		Init(this, 5, 1, 1, 2);
		if (handler != null)
			SettingChanged += handler;
	}

	public UInt16 Setting
	{
		get
		{
			return settingProp.CurrentValue.Value;
		}
	}

	public UInt16 MinSetting
	{
		get
		{
			return settingProp.MinValue.Value;
		}
	}

	public UInt16 MaxSetting
	{
		get
		{
			return settingProp.MaxValue.Value;
		}
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, UInt16 Setting)> GetSetting()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "GetSetting");
		return (response, Setting);
	}

	/// <summary>
	/// SetSetting takes UInt16, so the caller must cast a negative or larger value; (UInt16)70000
	/// becomes 4464.
	/// </summary>
	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, UInt16 Setting)> SetSetting(UInt16 value)
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.SetValueAsync(new Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt16(value)).ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "SetSetting");
		return (response, Setting);
	}

    protected override void GetInitialValue()
    {
		base.GetInitialValue();
		GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
	}
	}

	/// <summary>
	/// OcaUInt32Actuator (class 1.1.1.1.8)
	/// </summary>
	[OcaControlClass]
	public class OcaUInt32Actuator : OcaBasicValueActuator<Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt32>
	{
		public static readonly Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification ClassIdentification = new Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification("1.1.1.1.8", 2);
	protected const UInt16 DefLevel = 5;
	public OcaUInt32Actuator()
		: this(null, 0, null)
	{
	}

	public OcaUInt32Actuator(IOcpGateway gateway)
		: this(gateway, 0, null)
	{
	}

	public OcaUInt32Actuator(IOcpGateway gateway, System.EventHandler handler = default(System.EventHandler))
		: this(gateway, 0, handler)
	{
	}

	public OcaUInt32Actuator(IOcpGateway gateway, UInt32 oNo, System.EventHandler handler = null)
		: base(gateway)
	{
		ClassName = "OcaUInt32Actuator";
		ObjectNumber.Value = oNo;
		Init(this, 5, 1, 1, 2);
		if (handler != null)
			SettingChanged += handler;
	}

	/// <summary>
	/// Unsigned 32-bit cached value; MinSetting and MaxSetting below bound it as the property
	/// reports.
	/// </summary>
	public UInt32 Setting
	{
		get
		{
			return settingProp.CurrentValue.Value;
		}
	}

	public UInt32 MinSetting
	{
		get
		{
			return settingProp.MinValue.Value;
		}
	}

	public UInt32 MaxSetting
	{
		get
		{
			return settingProp.MaxValue.Value;
		}
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, UInt32 Setting)> GetSetting()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "GetSetting");
		return (response, Setting);
	}

	/// <summary>
	/// The status comes from the awaited set; if it reports failure, the returned UInt32 is still
	/// just the current cache.
	/// </summary>
	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, UInt32 Setting)> SetSetting(UInt32 value)
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.SetValueAsync(new Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt32(value)).ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "SetSetting");
		return (response, Setting);
	}

    protected override void GetInitialValue()
    {
		base.GetInitialValue();
		GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
	}
	}

	/// <summary>
	/// OcaUInt64Actuator (class 1.1.1.1.9)
	/// </summary>
	[OcaControlClass]
	public class OcaUInt64Actuator : OcaBasicValueActuator<Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt64>
	{
		public static readonly Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification ClassIdentification = new Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification("1.1.1.1.9", 2);
	protected const UInt16 DefLevel = 5;
	public OcaUInt64Actuator()
		: this(null, 0, null)
	{
	}

	public OcaUInt64Actuator(IOcpGateway gateway)
		: this(gateway, 0, null)
	{
	}

	public OcaUInt64Actuator(IOcpGateway gateway, System.EventHandler handler = default(System.EventHandler))
		: this(gateway, 0, handler)
	{
	}

	public OcaUInt64Actuator(IOcpGateway gateway, UInt32 oNo, System.EventHandler handler = null)
		: base(gateway)
	{
		ClassName = "OcaUInt64Actuator";
		ObjectNumber.Value = oNo;
		Init(this, 5, 1, 1, 2);
		if (handler != null)
			SettingChanged += handler;
	}

	public UInt64 Setting
	{
		get
		{
			return settingProp.CurrentValue.Value;
		}
	}

	public UInt64 MinSetting
	{
		get
		{
			return settingProp.MinValue.Value;
		}
	}

	public UInt64 MaxSetting
	{
		get
		{
			return settingProp.MaxValue.Value;
		}
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, UInt64 Setting)> GetSetting()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "GetSetting");
		return (response, Setting);
	}

	/// <summary>
	/// Wraps value in OcaUInt64 before the awaited set and logs under SetSetting.
	/// </summary>
	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, UInt64 Setting)> SetSetting(UInt64 value)
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.SetValueAsync(new Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt64(value)).ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "SetSetting");
		return (response, Setting);
	}

    /// <summary>
    /// Order matters here: base.GetInitialValue runs before the setting fetch is started.
    /// </summary>
    protected override void GetInitialValue()
    {
		base.GetInitialValue();
		GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
	}
	}

	/// <summary>
	/// OcaUInt8Actuator (class 1.1.1.1.6)
	/// </summary>
	[OcaControlClass]
	public class OcaUInt8Actuator : Minonia.AES70.OcaCore.ControlClasses.OcaBasicValueActuator<Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt8>
	{
		public static readonly Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification ClassIdentification = new Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification("1.1.1.1.6", 2);
	protected const UInt16 DefLevel = 5;
	public OcaUInt8Actuator()
		: this(null, 0, null)
	{
	}

	public OcaUInt8Actuator(IOcpGateway gateway)
		: this(gateway, 0, null)
	{
	}

	public OcaUInt8Actuator(IOcpGateway gateway, System.EventHandler handler = default(System.EventHandler))
		: this(gateway, 0, handler)
	{
	}

	public OcaUInt8Actuator(IOcpGateway gateway, UInt32 oNo, System.EventHandler handler = null)
		: base(gateway)
	{
		// Init gets the same literal arguments as every other actuator in this file.
		ClassName = "OcaUInt8Actuator";
		ObjectNumber.Value = oNo;
		Init(this, 5, 1, 1, 2);
		if (handler != null)
			SettingChanged += handler;
	}

	public byte Setting
	{
		get
		{
			return settingProp.CurrentValue.Value;
		}
	}

	public byte MinSetting
	{
		get
		{
			return settingProp.MinValue.Value;
		}
	}

	public byte MaxSetting
	{
		get
		{
			return settingProp.MaxValue.Value;
		}
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, byte Setting)> GetSetting()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "GetSetting");
		return (response, Setting);
	}

	/// <summary>
	/// byte spans 0 to 255, so 300 cast to byte before being passed here becomes 44.
	/// </summary>
	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, byte Setting)> SetSetting(byte value)
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.SetValueAsync(new Minonia.AES70.OcaCore.ControlDatatypes.OcaUInt8(value)).ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "SetSetting");
		return (response, Setting);
	}

    protected override void GetInitialValue()
    {
		base.GetInitialValue();
		// The last class ends the same way: the base step, then an unawaited GetSetting whose
		// exceptions go to LogException.
		GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
	}
	}

}
