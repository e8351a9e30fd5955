using System;
using System.Threading.Tasks;

using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// An ActiveObject that defines a "Identification Actuator".
    /// </summary>
    /// <remarks>
    /// <para>
    /// This control defines the Object Number and OcaBoolean properties as well as a the ability to SET the Active
    /// property. This component is a specialized OcaActuator.
    /// </para>
    /// </remarks>
    [OcaControlClass]
    public class OcaIdentificationActuator : OcaActuator<OcaBoolean>
    {
        /// <summary>
        /// Gets the current state to our internal variable ("Active").
        /// </summary>
        public bool Active => settingProp.CurrentValue.Value;
        /// <summary>
        /// Constructs the OcaIdentificationActuator object with default values.
        /// </summary>
        public OcaIdentificationActuator() : this(null, 0, null) { }
        /// <summary>
        /// Constructs a OcaIdentificationActuator object.
        /// </summary>
        /// <param name="gateway">Reference to an IOcpGateway implementation.</param>
        public OcaIdentificationActuator(IOcpGateway gateway) : this(gateway, 0, null) { }
        /// <summary>
        /// Constructs a OcaIdentificationActuator object.
        /// </summary>
        /// <param name="gateway">Reference to an IOcpGateway implementation</param>
        /// <param name="handler">Reference to function to call with change notifications</param>
        public OcaIdentificationActuator(IOcpGateway gateway, EventHandler handler = null) : this(gateway, 0, handler) { }
        /// <summary>
        /// Constructs a OcaIdentificationActuator object.
        /// </summary>
        /// <param name="gateway">Reference to an IOcpGateway implementation.</param>
        /// <param name="oNo">Object number used to locate this object in a remote device.</param>
        /// <param name="handler">Reference to function to call with change notifications.</param>
        public OcaIdentificationActuator(IOcpGateway gateway, uint oNo, EventHandler handler = null) : base(gateway)
        {
            // The name is set before Init for the same reason as in the other control classes:
            // Init uses it.
            ClassName = nameof(OcaIdentificationActuator);
            ObjectNumber.Value = oNo;
            // These indexes must match the class definition on the remote device for the Active
            // property.
            Init(this, DefLevel, 1, 1, 2);
            if (handler != null) ActiveChanged += handler;
        }
        /// <summary>
        /// Definition level of this class.
        /// </summary>
        private const ushort DefLevel = 4;
        /// <summary>
        /// Class identification value.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.21", 2);

        /// <summary>
        /// Triggered when our internal state has changed.
        /// </summary>
        public event EventHandler ActiveChanged
        {
            // The event forwards to the cached property's change event under the shared event
            // lock.
            add { lock (OcaRoot.eventLock) { settingProp.ValueChanged += value; } }
            remove { lock (OcaRoot.eventLock) { settingProp.ValueChanged -= value; } }
        }
        /// <summary>
        /// Sends a request to a remote AES70 device to return the status of the "Active" property.
        /// </summary>
        public async Task<(OcaStatus response, bool active)> GetActive()
        {
            // Active is read back from the cache after the reply, so a failed request returns the
            // previous state together with the failure status.
            var response = await settingProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), nameof(GetActive));
            return (response, Active);
        }
        /// <summary>
        /// Sets the state of the internal "Active" variable.
        /// </summary>
        /// <param name="active">Identify (True) or Stop (False).</param>
        public async Task<(OcaStatus response, bool active)> SetActive(bool active)
        {
            // No range check is done because a boolean has no range to clamp.
            var response = await settingProp.SetValueAsync(new OcaBoolean(active)).ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), nameof(SetActive));
            return (response, Active);
        }
        /// <summary>
        /// This method is used internally by the framework during it's connection process and should not be called
        /// directly by your application.
        /// </summary>
        protected override void GetInitialValue()
        {
            base.GetInitialValue();
            // The request is not awaited so connection setup continues; any exception is sent to
            // the log instead of the caller.
            GetActive().SafeFireAndForget(ex => LogException(ex.ToString()), false);
        }
    }
}
