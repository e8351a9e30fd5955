using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlClasses;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;
using System;
using System.Threading.Tasks;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Standard OCA class for a 4-byte floating-point actuator.
    /// </summary>
    [OcaControlClass]
    public class OcaFloat32Actuator : OcaBasicValueActuator<OcaFloat32>
    {
        /// <summary>
        /// Definition level of the class
        /// </summary>
        protected const ushort DefLevel = 5;

        /// <summary>
        /// Constructor for OcaFloat32Actuator
        /// </summary>
        public OcaFloat32Actuator() : this(null, 0, null)
        {
        }

        /// <summary>
        /// Constructor for OcaFloat32Actuator
        /// </summary>
        public OcaFloat32Actuator(IOcpGateway gateway) : this(gateway, 0, null)
        {
        }

        /// <summary>
        /// Constructor for OcaFloat32Actuator
        /// </summary>
        public OcaFloat32Actuator(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler)
        {
        }

        /// <summary>
        /// Constructor for OcaFloat32Actuator
        /// </summary>
        public OcaFloat32Actuator(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway)
        {
            ClassName = "OcaFloat32Actuator";
            ObjectNumber.Value = oNo;
            // Definition level 5, with property index 1, getter 1 and setter 2 for the Setting
            // property.
            Init(this, 5, 1, 1, 2);
            // The handler is attached only after Init, so it gets no events raised while the
            // object is being set up.
            if (handler != null) SettingChanged += handler;
        }

        /// <summary>
        /// Gets the class identification for this class.
        /// </summary>
        public static new readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.1.10", 2);

        /// <summary>
        /// Gets the current value of the OcaFloat32 Actuator setting property.
        /// </summary>
        public float Setting
        {
            // Before the first successful read this is the default value of a new OcaFloat32, not
            // the device's setting.
            get { return settingProp.CurrentValue.Value; }
        }

        /// <summary>
        /// Gets the minimum allowed value of the OcaFloat32 Actuator setting property.
        /// </summary>
        public float MinSetting
        {
            get { return settingProp.MinValue.Value; }
        }

        /// <summary>
        /// Gets the maximum allowed value of the OcaFloat32 Actuator setting property.
        /// </summary>
        public float MaxSetting
        {
            get { return settingProp.MaxValue.Value; }
        }

        /// <summary>
        /// Gets the current value of Setting and the operation status
        /// </summary>
        /// <returns>Operation status and setting</returns>
        public async Task<(OcaStatus, float)> GetSetting()
        {
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), "GetSetting");
            // Returns the cached Setting even on error, so the float is meaningful only when the
            // status is OK.
            return (response, Setting);
        }

        /// <summary>
        /// Sets the value of Setting and returns the operation status
        /// </summary>
        /// <param name="value">Value to set</param>
        /// <returns>Operation status and setting</returns>
        public async Task<(OcaStatus, float)> SetSetting(float value)
        {
            var response = await settingProp.SetValueAsync(new OcaFloat32(value)).ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), "SetSetting");
            // After a successful set while subscribed, no event is raised here; the device's
            // notification is expected to follow.
            return (response, Setting);
        }

        /// <summary>
        /// Populates the Setting property value and its MinValue and MaxValue attributes upon connecting to the device
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // Runs without being awaited so connection setup is not blocked; failures are only
            // logged.
            GetSetting().SafeFireAndForget(ex => LogException(ex.ToString()));
        }
    }
}
