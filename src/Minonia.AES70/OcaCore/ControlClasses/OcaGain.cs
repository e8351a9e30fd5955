using System;
using System.Threading.Tasks;

using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// An ActiveObject that defines a "Gain", a variable attenuation such as a "Fader" or a "Master Volume".
    /// </summary>
    /// <remarks>
    /// <para>
    /// This control defines Object Number and OcaDB Gain properties as well as a the ability to SET the Gain property.
    /// This component is a specialized OcaValueActuator.
    /// </para>
    /// </remarks>
    [OcaControlClass]
    public class OcaGain : OcaValueActuator<OcaDB>
    {
        /// <summary>
        /// Gets the current gain (dB).
        /// </summary>
        public float Gain => settingProp.CurrentValue.Value;
        /// <summary>
        /// Gets the minimum dB gain setting.
        /// </summary>
        public float MinGain => settingProp.MinValue.Value;
        /// <summary>
        /// Gets the maximum dB gain setting.
        /// </summary>
        public float MaxGain => settingProp.MaxValue.Value;
        /// <summary>
        /// Constructs the OcaGain object with default values.
        /// </summary>
        public OcaGain() : this(null, 0, null) { }
        /// <summary>
        /// Constructs a OcaGain object.
        /// </summary>
        /// <param name="gateway">Reference to an IOcpGateway implementation.</param>
        public OcaGain(IOcpGateway gateway) : this(gateway, 0, null) { }
        /// <summary>
        /// Constructs a OcaGain object.
        /// </summary>
        /// <param name="gateway">Reference to an IOcpGateway implementation</param>
        /// <param name="handler">Reference to function to call with change notifications</param>
        public OcaGain(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }
        /// <summary>
        /// Constructs a OcaGain object.
        /// </summary>
        /// <param name="gateway">Reference to an IOcpGateway implementation.</param>
        /// <param name="oNo">Object number used to locate this object in a remote device.</param>
        /// <param name="handler">Reference to function to call with change notifications.</param>
        public OcaGain(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway)
        {
            // ClassName is set before Init so that Init and any logging it does see this class's
            // name rather than a base default.
            ClassName = nameof(OcaGain);
            ObjectNumber.Value = oNo;
            // The trailing numbers pass this class's definition level and the property and method
            // indexes the remote device uses for the setting; changing them addresses a different
            // member on the device.
            Init(this, DefLevel, 1, 1, 2);
            if (handler != null) GainChanged += handler;
        }
        /// <summary>
        /// Definition level of this class.
        /// </summary>
        private const ushort DefLevel = 4;
        /// <summary>
        /// Class identification value.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.5", 2);

        /// <summary>
        /// Triggered when the level changes.
        /// </summary>
        public event EventHandler GainChanged
        {
            // Handlers attach to the setting property's own event, so the shared lock keeps
            // subscription changes from racing with change notifications raised elsewhere.
            add { lock (OcaRoot.eventLock) { settingProp.ValueChanged += value; } }
            remove { lock (OcaRoot.eventLock) { settingProp.ValueChanged -= value; } }
        }

        /// <summary>
        /// Gets the current level (dB)
        /// </summary>
        public async Task<(OcaStatus response, float gain)> GetGain()
        {
            // The cached Gain is read after the await, so the returned value reflects whatever the
            // reply left in the cache, even when the status reports a failure.
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), nameof(GetGain));
            return (response, Gain);
        }

        /// <summary>
        /// Sets the current level (dB).
        /// </summary>
        /// <param name="value">Level to set to (in dB).</param>
        public async Task<(OcaStatus response, float gain)> SetGain(float value)
        {
            // Clamping happens only when the cached range is valid; before the range is known, Min
            // and Max can be equal and the value goes out unclamped. For example, with a range of
            // -80 to 10, a request of 20 is sent as 10.
            if (MaxGain > MinGain) value = Math.Min(MaxGain, Math.Max(value, MinGain));
            var response = await settingProp.SetValueAsync(new OcaDB(value)).ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), nameof(SetGain));
            return (response, Gain);
        }
        /// <summary>
        /// This method is used internally by the framework during it's connection process and should not be called
        /// directly by your application.
        /// </summary>
        protected override void GetInitialValue()
        {
            // The base call runs first so any base initial reads start before this class's own
            // request.
            base.GetInitialValue();
            // This is deliberately not awaited so connection setup is not held up by a device
            // reply; failures only reach the log.
            GetGain().SafeFireAndForget(ex => LogException(ex.ToString()), true);
        }
        /// <summary>
        /// Assigns the cached value to the specified parameters.
        /// </summary>
        /// <param name="value">Control DataType parameter to assign cached value to.</param>
        public void AssignValue(float value) => AssignValue(new OcaDB(value));
    }
}
