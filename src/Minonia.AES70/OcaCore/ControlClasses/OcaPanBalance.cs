using System;
using System.Threading.Tasks;

using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// An ActiveObject that defines an variable attenuation between two signals, "Pan Balance".
    /// </summary>
    /// <remarks>
    /// This control defines Object Number and OcaFloat32 Position properties as well as a the ability to SET the
    /// Position property. This component is a specialized OcaValueActuator.
    /// </remarks>
    [OcaControlClass]
    public class OcaPanBalance : OcaValueActuator<OcaFloat32>
    {
        /// <summary>
        /// Definition level of this class.
        /// </summary>
        private const ushort DefLevel = 4;
        /// <summary>
        /// Class identification value.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.6", 2);

        /// <summary>
        /// Gets the current position (-1, center, +1) 
        /// </summary>
        public float Position => settingProp.CurrentValue.Value;
        /// <summary>
        /// Gets the minimum allowable position value
        /// </summary>
        public float MinPosition => settingProp.MinValue.Value;
        /// <summary>
        /// Gets the maximum allowable position value
        /// </summary>
        public float MaxPosition => settingProp.MaxValue.Value;

        /// <summary>
        /// Constructs the OcaPanBalance object with default values.
        /// </summary>
        public OcaPanBalance() : this(null, 0, null) { }
        /// <summary>
        /// Constructs the OcaPanBalance object.
        /// </summary>
        /// <param name="gateway">Reference to device hosting the object</param>
        public OcaPanBalance(IOcpGateway gateway) : this(gateway, 0, null) { }
        /// <summary>
        /// Constructs the OcaPanBalance object.
        /// </summary>
        /// <param name="gateway">Reference to device hosting the object</param>
        /// <param name="handler">Reference to function to call with change notifications</param>
        public OcaPanBalance(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }
        /// <summary>
        /// Constructs the OcaPanBalance object.
        /// </summary>
        /// <param name="gateway">Reference to device hosting the object</param>
        /// <param name="oNo">Object number of object</param>
        /// <param name="handler">Reference to function to call with change notifications</param>
        public OcaPanBalance(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway)
        {
            // The name is set before Init so that initialisation uses it.
            ClassName = nameof(OcaPanBalance);
            ObjectNumber.Value = oNo;
            // Indexes 1, 1, 2 bind the Position property; MidpointGain is bound separately below.
            Init(this, DefLevel, 1, 1, 2);
            // The midpoint gain uses property index 2 with method indexes 3 and 4, and it must be
            // created after Init so the object is initialised before a second property is
            // attached.
            midpointGainProp = new OcaValuePropertySync<OcaDB>(this, nameof(MidpointGain), DefLevel, 2, 3, 4);
            if (handler != null) PositionChanged += handler;
        }

        /// <summary>
        /// Triggered when the position changes.
        /// </summary>
        public event EventHandler PositionChanged
        {
            // Only position changes raise this event; midpoint gain changes use their own event.
            add { lock (OcaRoot.eventLock) { settingProp.ValueChanged += value; } }
            remove { lock (OcaRoot.eventLock) { settingProp.ValueChanged -= value; } }
        }

        /// <summary>
        /// Gets the current position.
        /// </summary>
        public async Task<(OcaStatus response, float position)> GetPosition()
        {
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), nameof(GetPosition));
            return (response, Position);
        }

        /// <summary>
        /// Sets the current position.
        /// </summary>
        /// <param name="value">Position to set to.</param>
        public async Task<(OcaStatus response, float position)> SetPosition(float value)
        {
            // The value is clamped only after a valid range has been received. For example, with a
            // range of -1 to 1, a request of 1.5 becomes 1.
            if (MaxPosition > MinPosition) value = Math.Min(MaxPosition, Math.Max(value, MinPosition));
            var response = await settingProp.SetValueAsync(new OcaFloat32(value)).ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), nameof(SetPosition));
            return (response, Position);
        }
        
        #region Optional Properties and Methods
        /// <summary>
        /// Gets the current level (dB)
        /// </summary>
        public float MidpointGain => midpointGainProp.CurrentValue.Value;
        /// <summary>
        /// Gets the minimum level (dB).
        /// </summary>
        public float MinGain => midpointGainProp.MinValue.Value;
        /// <summary>
        /// Gets the maximum level (dB).
        /// </summary>
        public float MaxGain => midpointGainProp.MaxValue.Value;
        /// <summary>
        /// Property to synchronize with remote control property
        /// </summary>
        private OcaValuePropertySync<OcaDB> midpointGainProp;
        /// <summary>
        /// Triggered when the level changes.
        /// </summary>
        public event EventHandler MidpointGainChanged
        {
            add { lock (OcaRoot.eventLock) { midpointGainProp.ValueChanged += value; } }
            remove { lock (OcaRoot.eventLock) { midpointGainProp.ValueChanged -= value; } }
        }
        /// <summary>
        /// Gets the current level (dB)
        /// </summary>
        public async Task<(OcaStatus response, float gain)> GetMidpointGain()
        {
            var response = await midpointGainProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, midpointGainProp.ToString(), nameof(GetMidpointGain));
            return (response, MidpointGain);
        }
        /// <summary>
        /// Sets the current level (dB).
        /// </summary>
        /// <param name="value">Level to set to (in dB).</param>
        public async Task<(OcaStatus response, float gain)> SetMidpointGain(float value)
        {
            // The midpoint gain is clamped against its own range, which is independent of the
            // position range.
            if (MaxGain > MinGain) value = Math.Min(MaxGain, Math.Max(value, MinGain));
            var response = await midpointGainProp.SetValueAsync(new OcaDB(value)).ConfigureAwait(false);
            LogResponse(response, midpointGainProp.ToString(), nameof(SetMidpointGain));
            return (response, MidpointGain);
        }
        #endregion

        /// <summary>
        /// This method is used internally by the framework during it's connection process and should not be called
        /// directly by your application.
        /// </summary>
        protected override void GetInitialValue()
        {
            // Only the position is read at connection; the optional midpoint gain is fetched only
            // when requested.
            base.GetInitialValue();
            // The read is not awaited, and any exception goes to the log.
            GetPosition().SafeFireAndForget(ex => LogException(ex.ToString()), true);
        }
        /// <summary>
        /// Assigns the cached value to the specified parameters.
        /// </summary>
        /// <param name="value">Control DataType parameter to assign cached value to.</param>
        public void AssignValue(float value) => AssignValue(new OcaFloat32(value));
    }
}
