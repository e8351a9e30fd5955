/*
 * Typed client for a delay whose setting is a time interval exposed as a float. Init from
 * OcaValueActuator creates one value property and stores it in both the hiding field and the base
 * field. DelayTime, the range getters, both change events and AssignValue therefore all act on
 * that one object. GetDelayTime and SetDelayTime await the property, log the status and return it
 * with the cached value.
 */
using System;
using System.Threading.Tasks;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
	/// <summary>
	/// OcaDelay (class 1.1.1.7)
	/// </summary>
	[OcaControlClass]
	public class OcaDelay : OcaValueActuator<Minonia.AES70.OcaCore.ControlDatatypes.OcaTimeInterval>
	{
		public static readonly Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification ClassIdentification = new Minonia.AES70.OcaCore.ControlDatatypes.OcaClassIdentification("1.1.1.7", 2);
	/// <summary>
	/// Level 4 here, unlike the 5 of the plain datatype actuators; Init below receives the literal,
	/// not this constant.
	/// </summary>
	private const UInt16 DefLevel = 4;
	public OcaDelay()
		: this(null, 0, null)
	{
	}

	public OcaDelay(IOcpGateway gateway)
		: this(gateway, 0, null)
	{
	}

	public OcaDelay(IOcpGateway gateway, System.EventHandler handler = default(System.EventHandler))
		: this(gateway, 0, handler)
	{
	}

	public OcaDelay(IOcpGateway gateway, UInt32 oNo, System.EventHandler handler = null)
		: base(gateway)
	{
		ClassName = "OcaDelay";
		ObjectNumber.Value = oNo;
		Init(this, 4, 1, 1, 2);
		if (handler != null)
			DelayTimeChanged += handler;
	}

	public float DelayTime
	{
		get
		{
			return settingProp.CurrentValue.Value;
		}
	}

	public float MinDelay
	{
		get
		{
			return settingProp.MinValue.Value;
		}
	}

	public float MaxDelay
	{
		get
		{
			return settingProp.MaxValue.Value;
		}
	}

	/// <summary>
	/// Adds to the same ValueChanged as SettingChanged, so one handler added through both events
	/// runs twice per change.
	/// </summary>
	public event System.EventHandler DelayTimeChanged
	{
		add
		{
			lock (OcaRoot.eventLock)
			{
				settingProp.ValueChanged += value;
			}
		}
		remove
		{
			lock (OcaRoot.eventLock)
			{
				settingProp.ValueChanged -= value;
			}
		}
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, float DelayTime)> GetDelayTime()
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.GetValueAsync().ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "GetDelayTime");
		return (response, DelayTime);
	}

	public async Task<(Minonia.AES70.Ocp1.OcaStatus status, float DelayTime)> SetDelayTime(float value)
	{
		Minonia.AES70.Ocp1.OcaStatus response = await settingProp.SetValueAsync(new Minonia.AES70.OcaCore.ControlDatatypes.OcaTimeInterval(value)).ConfigureAwait(false);
		LogResponse(response, settingProp.ToString(), "SetDelayTime");
		return (response, DelayTime);
	}

    protected override void GetInitialValue()
    {
		base.GetInitialValue();
		GetDelayTime().SafeFireAndForget(ex => LogException(ex.ToString()));
	}


		/// <summary>
		/// The argument becomes an OcaTimeInterval, so overload resolution picks the inherited
		/// AssignValue(T) rather than calling this method again.
		/// </summary>
		public void AssignValue(float value)
		{
			AssignValue(new Minonia.AES70.OcaCore.ControlDatatypes.OcaTimeInterval(value));
		}
	}

}
