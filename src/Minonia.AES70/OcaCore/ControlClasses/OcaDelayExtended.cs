/*
 * Wraps a remote delay control so callers can read, set and convert its delay value through an OCP
 * gateway. A synchronized property object holds the current, minimum and maximum delay and
 * performs the get and set round trips. The async methods return the reply status paired with the
 * property's cached value. The unit conversion sends its request through that same property's
 * command path. Initial loading starts a get without awaiting it.
 */
namespace Minonia.AES70.OcaCore.ControlClasses
{
  using System;
  using System.Threading.Tasks;
  using Minonia.AES70.Ocp1;
  using Minonia.AES70.OcaCore;
  using Minonia.AES70.OcaCore.ControlDatatypes;
  using Minonia.Utilities;

  [OcaControlClass]
  public class OcaDelayExtended : OcaDelay
  {
    private const ushort DefLevel = 5;
    public OcaDelayExtended() : this(null) { }
    /// <summary>
    /// Defaults the object number to 0; the parameterless constructor also passes a null gateway.
    /// </summary>
    public OcaDelayExtended(IOcpGateway gateway) : this(gateway, 0) { }
    private OcaValuePropertySync<OcaDelayValue> delayValueProp;
    public OcaDelayExtended(IOcpGateway gateway, uint oNo) : base(gateway)
    {
      ClassName = "OcaDelayExtended";
      ObjectNumber.Value = oNo;
      // DefLevel (5) is also the level of the method IDs used here; 1 and 2 follow the AES70
      // getter/setter numbering for this property.
      delayValueProp = new OcaValuePropertySync<OcaDelayValue>(this, "DelayValue", DefLevel, 1, 1, 2);
    }

    public OcaDelayValue DelayValue => delayValueProp.CurrentValue;

    public float MinValue => delayValueProp.MinValue.DelayValue;

    public float MaxValue => delayValueProp.MaxValue.DelayValue;

    /// <summary>
    /// Method index 3 sits beside the getter (1) and setter (2) indices given to the property.
    /// </summary>
    private OcaMethodID getDelayValueConvertedMethodID = new OcaMethodID(DefLevel, 3);

    public event EventHandler DelayValueChanged
    {
      add
      {
        // Handlers go straight onto the property's ValueChanged, guarded by the shared eventLock
        // so concurrent add and remove do not race.
        lock (eventLock)
        {
          delayValueProp.ValueChanged += value;
        }
      }
      remove
      {
        lock (eventLock)
        {
          delayValueProp.ValueChanged -= value;
        }
      }
    }


    public async Task<(OcaStatus status, OcaDelayValue delay)> GetDelayValue()
    {
      OcaStatus response = await delayValueProp.GetValueAsync().ConfigureAwait(false);
      LogResponse(response, delayValueProp.ToString(), nameof(GetDelayValue));
      // The cached DelayValue is returned whatever the status is.
      return (response, DelayValue);
    }

    public Task<(OcaStatus status, OcaDelayValue delay)> SetDelayValue(float delayValue, OcaDelayUnit delayUnit)
    {
      // For example, 2.5 becomes an OcaFloat32 paired with the unit, then the other overload sends
      // it.
      OcaDelayValue temp = new OcaDelayValue(new OcaFloat32(delayValue), delayUnit);
      return SetDelayValue(temp);
    }

    public async Task<(OcaStatus status, OcaDelayValue delay)> SetDelayValue(OcaDelayValue value)
    {
      OcaStatus response = await delayValueProp.SetValueAsync(value).ConfigureAwait(false);
      LogResponse(response, delayValueProp?.ToString(), nameof(SetDelayValue));
      return (response, DelayValue);
    }

    public async Task<(OcaStatus status, OcaDelayValue delay)> GetDelayValueConverted(OcaDelayUnit delayUnit)
    {
      Ocp1OutboundParameters p = new Ocp1OutboundParameters(1);
      // The single parameter is the target unit, cast to its byte enum value.
      p.ParameterList.Add(new OcaEnumItem((byte)delayUnit));

      (OcaStatus status, OcaDelayValue result) = await delayValueProp.ExecuteCommand<OcaDelayValue>(getDelayValueConvertedMethodID, p).ConfigureAwait(false);
      LogResponse(status, $"{result}", nameof(GetDelayValueConverted));
      return (status, result);
    }

    public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.7.1", 2);
    protected override void GetInitialValue()
    {
      base.GetInitialValue();

      // Not awaited, so initialization continues before the reply; exceptions are logged through
      // HandleException.
      GetDelayValue().SafeFireAndForget(HandleException);
    }

    private void HandleException(Exception ex) => LogException(ex.ToString());
  }
}
