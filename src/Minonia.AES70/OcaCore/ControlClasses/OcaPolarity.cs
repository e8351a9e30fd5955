using System;
using System.Threading.Tasks;

using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// An ActiveObject that represents the polarity setting (Inverted or not
    /// Inverted) of an Actuator. Derived from the base OcaActuator.
    /// </summary>
    [OcaControlClass]
    public class OcaPolarity : OcaActuator<OcaEnumItem>
    {
        /// <summary>
        /// Get the current state (Inverted or not Inverted) of this actuator.
        /// </summary>
        public OcaPolarityState State => (OcaPolarityState) settingProp.CurrentValue.Value;
        /// <summary>
        /// Get a description of the current state (Inverted or not Inverted) of this actuator.
        /// </summary>
        public string StateDescription => ((OcaPolarityState)settingProp.CurrentValue.Value).GetDescription();

        /// <summary>
        /// Constructs a new OcaPolarity object with default values
        /// </summary>
        public OcaPolarity() : this(null, 0, null) { }
        /// <summary>
        /// Constructs a new OcaPolarity object with default values.
        /// </summary>
        /// <param name="gateway">Reference to device that hosts this object.</param>
        public OcaPolarity(IOcpGateway gateway) : this(gateway, 0, null) { }
        /// <summary>
        /// Constructs a new OcaPolarity object with default values.
        /// </summary>
        /// <param name="gateway">Reference to device that hosts this object.</param>
        /// <param name="handler">Function to call when polarity state changes</param>
        public OcaPolarity(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }
        /// <summary>
        /// Constructs a new OcaPolarity object with default values.
        /// </summary>
        /// <param name="gateway">Reference to device that hosts this object.</param>
        /// <param name="ONo">Object number of this object (must match the remote device)</param>
        /// <param name="handler">Function to call when polarity state changes</param>
        public OcaPolarity(IOcpGateway gateway, uint ONo, EventHandler handler = null) : base(gateway)
        {
            // The name is set before Init so that initialisation sees it.
            ClassName = nameof(OcaPolarity);
            ObjectNumber.Value = ONo;
            // The indexes address the polarity State property on the remote device and must match
            // its definition.
            Init(this, DefLevel, 1, 1, 2);
            if (handler != null) StateChanged += handler;
        }
        /// <summary>
        /// Definition level of this class.
        /// </summary>
        private const ushort DefLevel = 4;
        /// <summary>
        /// Class identification for this control class (AES70 class)
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.3", 2);

        /// <summary>
        /// Event handler for change in polarity state.
        /// </summary>
        public event EventHandler StateChanged
        {
            // The event forwards to the cached property's change event under the shared event
            // lock.
            add { lock (OcaRoot.eventLock) { settingProp.ValueChanged += value; } }
            remove { lock (OcaRoot.eventLock) { settingProp.ValueChanged -= value; } }
        }

        /// <summary>
        /// Requests state property from the remote device.
        /// </summary>
        public async Task<(OcaStatus response, OcaPolarityState value)> GetState()
        {
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            // The description is taken from the cache after the reply, so a failed request logs
            // the prior state.
            LogResponse(response, $"[{settingProp.Name}:{StateDescription}]", nameof(GetState));
            return (response, State);
        }
        /// <summary>
        /// Requests to set a new polarity state (True is inverted, False is not inverted)
        /// </summary>
        /// <param name="state">New polarity state</param>
        public Task<(OcaStatus response, OcaPolarityState value)> SetState(bool state) =>
            SetState(state ? OcaPolarityState.Inverted : OcaPolarityState.NonInverted);
        /// <summary>
        /// Requests to set a new polarity state.
        /// </summary>
        /// <param name="state">New polarity state</param>
        public async Task<(OcaStatus response, OcaPolarityState value)> SetState(OcaPolarityState state)
        {
            // The state is narrowed to a byte to fit the enum item wire type.
            var response = await settingProp.SetValueAsync(new OcaEnumItem((byte) state)).ConfigureAwait(false);
            LogResponse(response, $"[{settingProp.Name}:{StateDescription}]", nameof(SetState));
            return (response, State);
        }
        /// <summary>
        /// This method is used internally by the framework during it's connection process and should not be called
        /// directly by your application.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // The read is not awaited, so a failure reaches only the log and does not affect
            // connection setup.
            GetState().SafeFireAndForget(ex => LogException(ex.ToString()), false);
        }
        /// <summary>
        /// Assigns the cached value to the specified parameters.
        /// </summary>
        /// <param name="state">True indicates Inverted, False indicates NotInverted.</param>
        public void AssignValue(bool state)
        {
            // A value of true maps to Inverted, matching the SetState(bool) overload.
            var polarityState = state ? OcaPolarityState.Inverted : OcaPolarityState.NonInverted;
            AssignValue(polarityState);
        }
        /// <summary>
        /// Assigns the cached value to the specified parameters.
        /// </summary>
        /// <param name="state">State to assign.</param>
        public void AssignValue(OcaPolarityState state) => settingProp.AssignValue(new OcaEnumItem((byte) state));
    }
}
