using System;
using System.Threading.Tasks;

using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// An ActiveObject that defines a switchable attenuation, "Mute".
    /// </summary>
    /// <remarks>
    /// <para>
    /// This control defines the Object Number and OcaEnumItem properties as well as a the ability to SET the State
    /// property, described in the related DataType OcaMuteState. This component is a specialized OcaActuator.
    /// </para>
    /// </remarks>
    [OcaControlClass]
    public class OcaMute : OcaActuator<OcaEnumItem>
    {
        /// <summary>
        /// Gets the current state to our internal variable ("State").
        /// </summary>
        public OcaMuteState State => (OcaMuteState) settingProp.CurrentValue.Value;
        /// <summary>
        /// Gets a description of the current state to our internal variable ("State").
        /// </summary>
        public string StateDescription => ((OcaMuteState)settingProp.CurrentValue.Value).GetDescription();
        /// <summary>
        /// Constructs the OcaMute object with default values.
        /// </summary>
        public OcaMute() : this(null, 0, null) { }
        /// <summary>
        /// Constructs a OcaMute object.
        /// </summary>
        /// <param name="gateway">Reference to an IOcpGateway implementation.</param>
        public OcaMute(IOcpGateway gateway) : this(gateway, 0, null) { }
        /// <summary>
        /// Constructs a OcaMute object.
        /// </summary>
        /// <param name="gateway">Reference to an IOcpGateway implementation</param>
        /// <param name="handler">Reference to function to call with change notifications</param>
        public OcaMute(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }
        /// <summary>
        /// Constructs a OcaMute object.
        /// </summary>
        /// <param name="gateway">Reference to an IOcpGateway implementation.</param>
        /// <param name="ONo">Object number used to locate this object in a remote device.</param>
        /// <param name="handler">Reference to function to call with change notifications.</param>
        public OcaMute(IOcpGateway gateway, uint ONo, EventHandler handler = null) : base(gateway)
        {
            // The name is set before Init so that initialisation and its log entries carry this
            // class name.
            ClassName = nameof(OcaMute);
            ObjectNumber.Value = ONo;
            // The indexes select the State property on the device; they must agree with the remote
            // class definition.
            Init(this, DefLevel, 1, 1, 2);
            if (handler != null) StateChanged += handler;
        }
        /// <summary>
        /// Definition level of this class.
        /// </summary>
        private const ushort DefLevel = 4;
        /// <summary>
        /// Class identification value.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.2", 2);

        /// <summary>
        /// Triggered when our internal state has changed.
        /// </summary>
        public event EventHandler StateChanged
        {
            // Subscriptions go straight to the cached property's event, guarded by the lock shared
            // across all control objects.
            add { lock (OcaRoot.eventLock) { settingProp.ValueChanged += value; } }
            remove { lock (OcaRoot.eventLock) { settingProp.ValueChanged -= value; } }
        }

        /// <summary>
        /// Sends a request to a remote AES70 device to return the status of the "State" property.
        /// </summary>
        public async Task<(OcaStatus response, OcaMuteState value)> GetState()
        {
            // The log line shows the description of the cached state after the reply, which is the
            // old state if the request failed.
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"[{settingProp.Name}:{StateDescription}]", nameof(GetState));
            return (response, State);
        }

        /// <summary>
        /// Sets the state of the internal "State" variable.
        /// </summary>
        /// <param name="state">Mute (True) or Unmute (False).</param>
        public Task<(OcaStatus response, OcaMuteState value)> SetState(bool state) =>
            SetState(state ? OcaMuteState.Muted : OcaMuteState.Unmuted);
        /// <summary>
        /// Sets the state of the internal "State" variable.
        /// </summary>
        /// <param name="state">State to set (see OcaMuteState enumeration).</param>
        public async Task<(OcaStatus response, OcaMuteState value)> SetState(OcaMuteState state)
        {
            // The enum is narrowed to a byte because the wire type is an enum item; a state value
            // above 255 would be truncated.
            var response = await settingProp.SetValueAsync(new OcaEnumItem((byte) state)).ConfigureAwait(false);
            // The logged description comes from the cache after the reply, not from the requested
            // state.
            LogResponse(response, $"[{nameof(State)}:{StateDescription}]", nameof(SetState));
            return (response, State);
        }

        /// <summary>
        /// This method is used internally by the framework during it's connection process and should not be called
        /// directly by your application.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // Fire-and-forget keeps connection setup from waiting on this read, and errors are
            // logged.
            GetState().SafeFireAndForget(ex => LogException(ex.ToString()), false);
        }

        /// <summary>
        /// Assigns the cached value to the specified parameters.
        /// </summary>
        /// <param name="state">True indicates Mute, False indicates Unmute.</param>
        public void AssignValue(bool state)
        {
            // A value of true maps to Muted, and false maps to Unmuted, matching the
            // SetState(bool) overload.
            var muteState = state ? OcaMuteState.Muted : OcaMuteState.Unmuted;
            AssignValue(muteState);
        }

        /// <summary>
        /// Assigns the cached value to the specified parameters.
        /// </summary>
        /// <param name="state">Mute state to assign.</param>
        public void AssignValue(OcaMuteState state) => settingProp.AssignValue(new OcaEnumItem((byte) state));
    }
}
