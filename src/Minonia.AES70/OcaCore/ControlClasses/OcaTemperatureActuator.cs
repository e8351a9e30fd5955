#region Using Directives

using System;
using System.Threading.Tasks;

using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Minonia.Utilities;

#endregion

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// The OcaTemperatureActuator class specifies an actuator to set the temperature measured in degree Celsius. 
    /// Selecting a fixed (preset) temperature may be seen as a kind of isochronous (or synchronous) control. 
    /// However, in order to design the user interface more flexibly, this class is specified to accept 
    /// discrete (asynchronous) commands with a direct effect.
    /// </summary>
    [OcaControlClass]
    public class OcaTemperatureActuator : OcaValueActuator<OcaTemperature>
    {
        #region Public Static Fields

        /// <summary>
        /// The class identification of the temperature actuator.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.20", 2);

        #endregion

        #region Private Constants

        /// <summary>
        /// Default Level value.
        /// </summary>
        private const ushort DefLevel = 0x04;

        #endregion
        #region Events 

        /// <summary>
        /// This event is triggered when the value of Temperature property changes.
        /// </summary>
        
        /// <summary>
        /// Event handler to report a change in the Temperature value of actuator.
        /// </summary>
        public event EventHandler TemperatureChanged
        {
            add
            {
                // Subscribers are forwarded to settingProp under the shared eventLock, so
                // TemperatureChanged fires whenever the setting's property sync reports a change.
                lock (eventLock)
                    settingProp.ValueChanged += value;
            }
            remove
            {
                lock (eventLock)
                    settingProp.ValueChanged -= value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public OcaTemperatureActuator() 
            : this(null, 0) 
        { 
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gateway">The remote device gateway.</param>
        /// <param name="oNo">The unique ID (Localized Object Identification) of the actuator.</param>
        /// <param name="handler">The event handler that will be triggered when the temperature changes.</param>
        public OcaTemperatureActuator(IOcpGateway gateway, uint oNo, EventHandler handler = null)
            : base(gateway)
        {
            ClassName = "OcaTemperatureActuator";
            ObjectNumber.Value = oNo;
            // Init sets up settingProp; the handler below is attached through it, so this call
            // must come first.
            Init(this, DefLevel, 1, 1, 2);

            if (handler != null)
                TemperatureChanged += handler;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gateway">The remote device gateway.</param>
        public OcaTemperatureActuator(IOcpGateway gateway)
            : this(gateway, 0, null) 
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gateway">The remote device gateway.</param>
        /// <param name="handler">The event handler that will be triggered when the temperature changes.</param>
        public OcaTemperatureActuator(IOcpGateway gateway, EventHandler handler = null)
            : this(gateway, 0, handler)
        {
        }
        #endregion

        #region Public Properties

        #region Temperature property
        
        /// <summary>
        /// The current value of the Temperature property.
        /// </summary>
        public float Temperature => settingProp.CurrentValue.Value;

        /// <summary>
        /// The lower limit of the range.
        /// </summary>
        public float MinTemperature => settingProp.MinValue.Value;

        /// <summary>
        /// The upper limit of the range.
        /// </summary>
        public float MaxTemperature => settingProp.MaxValue.Value;

        /// <summary>
        /// Gets the current value of the Temperature property from the device.
        /// </summary>
        /// <returns>Current value of the Temperature property.</returns>
        public async Task<(OcaStatus Status, float CurrentTemperature)> GetTemperature()
        {
            // The temperature is returned from settingProp's cache after the call, so on a failed
            // read it is the previous value, in degrees Celsius.
            var response = await settingProp.GetValueAsync()
                .ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), nameof(GetTemperature));
            return (response, Temperature);
        }
        
        /// <summary>
        /// Sets the provided value for the Temperature property. 
        /// </summary>
        /// <param name="value">The provided temperature value.</param>
        /// <returns>Current value of the Temperature property.</returns>
        public async Task<(OcaStatus Status, float CurrentTemperature)> SetTemperature(float value)
        {
            // Any range check against MinTemperature and MaxTemperature is left to the device or
            // the property sync object, because the value is sent here as given.
            var response = await settingProp.SetValueAsync(new OcaTemperature(value))
                .ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), nameof(SetTemperature));
            // This reads the cache again after the set, so on a failed status the caller gets the
            // old temperature back, not the one requested.
            return (response, Temperature);
        }



        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the current state of the actuator from the device.
        /// </summary>
        protected override void GetInitialValue()
        {
            try
            {
                // The base state is loaded first, then the temperature read is started in the
                // background, so this method can return before Temperature holds a device value.
                base.GetInitialValue();

                GetTemperature().SafeFireAndForget(ex => LogException(ex.ToString()));


            }
            catch (Exception ex)
            {
                // This catches only errors raised while starting the read; a failure inside
                // GetTemperature goes to the SafeFireAndForget handler.
                LogException(ex.ToString());
            }
        }
        #endregion

        #region Public overrides

        /// <summary>
        /// Assigns the specified value to the CurrentValue property of the active 
        /// <see cref="OcaPropertySync{T}"/> object.
        /// </summary>
        /// <param name="value">The specified value.</param>
        public void AssignValue(float value)
        {
            // This wraps the float in OcaTemperature for the base AssignValue, which updates the
            // cached value locally without sending anything to the device.
            AssignValue(new OcaTemperature(value));
        }
        #endregion
    }
}
