#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.AES70.Ocp1;
using Minonia.Utilities;

#endregion

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// In general, the position of switches is identified by a numerical index starting at zero. 
    /// Additionally each switch position may be named and enabled or disabled.
    /// </summary>
    [OcaControlClass]
    public class OcaSwitch : OcaValueActuator<OcaUInt16>
    {
        #region Public Static Fields

        /// <summary>
        /// The class identification of the switch.
        /// </summary>
        public static readonly OcaClassIdentification ClassIdentification = new OcaClassIdentification("1.1.1.4", 2);

        #endregion

        #region Private Constants

        /// <summary>
        /// Default Level value.
        /// </summary>
        private const ushort DefLevel = 0x04;

        #endregion

        #region Events

        /// <summary>
        /// This event is triggered when the switch position changes.
        /// </summary>
        
        /// <summary>
        /// Event handler to report a change in the Positions value, the index of selected switch
        /// position.
        /// </summary>
        public event EventHandler PositionChanged
        {
            add
            {
                // Every subscribe and unsubscribe takes the shared eventLock, so handlers added
                // from several threads are not lost while the delegate list is being replaced.
                lock (eventLock)
                    settingProp.ValueChanged += value;
            }
            remove
            {
                lock (eventLock)
                    settingProp.ValueChanged -= value;
            }
        }

        /// <summary>
        /// This event is triggered when one of the switch position names changes.
        /// </summary>
        public event EventHandler PositionNamesChanged
        {
            // Subscribers are forwarded to positionNamesProp, so this fires whenever that property
            // sync object raises ValueChanged, not when the local positionNames list is edited.
            add
            {
                lock (eventLock)
                    positionNamesProp.ValueChanged += value;
            }
            remove
            {
                lock (eventLock)
                    positionNamesProp.ValueChanged -= value;
            }
        }

        /// <summary>
        /// This event is triggered when one of the switch positions become enabled or disabled.
        /// </summary>
        public event EventHandler PositionEnableChanged
        {
            // Subscribers are forwarded to positionEnableProp; the cached positionEnable list
            // itself raises nothing.
            add
            {
                lock (eventLock)
                    positionEnableProp.ValueChanged += value;
            }
            remove
            {
                lock (eventLock)
                    positionEnableProp.ValueChanged -= value;
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The Names Property field.
        /// </summary>
        private OcaPropertySync<OcaList<OcaString>> positionNamesProp;

        /// <summary>
        /// A list containing the names of all positions.
        /// </summary>
        private List<string> positionNames = new List<string>();

        /// <summary>
        /// Ocp1 method ID for GetPositionName method.
        /// </summary>
        private OcaMethodID getPositionNameMethodID = new OcaMethodID(DefLevel, 3);

        /// <summary>
        /// Ocp1 method ID for SetPositionName method.
        /// </summary>
        private OcaMethodID setPositionNameMethodID = new OcaMethodID(DefLevel, 4);

        /// <summary>
        /// The PositionEnable Property field.
        /// </summary>
        private OcaPropertySync<OcaList<OcaBoolean>> positionEnableProp;

        /// <summary>
        /// A list containing the enable state of all positions.
        /// </summary>
        private List<bool> positionEnable = new List<bool>();

        /// <summary>
        /// Ocp1 method ID for GetPositionEnabled method.
        /// </summary>
        private OcaMethodID getPositionEnabledMethodID = new OcaMethodID(DefLevel, 7);

        /// <summary>
        /// Ocp1 method ID for SetPositionEnabled method.
        /// </summary>
        private OcaMethodID setPositionEnabledMethodID = new OcaMethodID(DefLevel, 8);
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public OcaSwitch() 
            : this(null, 0) 
        { 
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gateway">The remote device gateway.</param>
        /// <param name="ONo">The unique ID (Localized Object Identification) of the switch.</param>
        /// <param name="handler">The event handler that will be triggered when the switch position changes.</param>
        public OcaSwitch(IOcpGateway gateway, uint ONo, EventHandler handler = null)
            : base(gateway)
        {
            ClassName = "OcaSwitch";
            ObjectNumber.Value = ONo;
            // Init sets up settingProp, which backs Position, MinPosition, MaxPosition and
            // PositionChanged, so it must run before the other property syncs are built and before
            // any handler is attached.
            Init(this, DefLevel, 1, 1, 2);

            // Names and enable states each get their own property sync object; its own
            // ValueChanged feeds the matching public event.
            positionNamesProp = new OcaPropertySync<OcaList<OcaString>>(this, "PositionNames", DefLevel, 2, 5, 6);

            positionEnableProp = new OcaPropertySync<OcaList<OcaBoolean>>(this, "PositionEnable", DefLevel, 3, 9, 10);

            // The handler is attached only after Init, because attaching it goes through
            // settingProp.
            if (handler != null)
                PositionChanged += handler;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gateway">The remote device gateway.</param>
        public OcaSwitch(IOcpGateway gateway)
            : this(gateway, 0, null) 
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gateway">The remote device gateway.</param>
        /// <param name="handler">The event handler that will be triggered when the switch position changes.</param>
        public OcaSwitch(IOcpGateway gateway, EventHandler handler = null)
            : this(gateway, 0, handler)
        {
        }
        #endregion

        #region Public Properties

        #region Switch position property

        /// <summary>
        /// The current position of the switch.
        /// </summary>
        public ushort Position => settingProp.CurrentValue.Value;

        /// <summary>
        /// The minimum position.
        /// </summary>
        public ushort MinPosition => settingProp.MinValue.Value;

        /// <summary>
        /// The maximum position.
        /// </summary>
        public ushort MaxPosition => settingProp.MaxValue.Value;

        /// <summary>
        /// Gets the current value of the Position property from the device.
        /// </summary>
        /// <returns>The current position of the switch.</returns>
        public async Task<(OcaStatus Status, ushort CurrentPosition)> GetPosition()
        {
            // After a successful read the position comes from settingProp.CurrentValue, so the
            // returned value is the cached one even when the status is not OK.
            var response = await settingProp.GetValueAsync()
                .ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(),nameof(GetPosition));
            return (response, Position);
        }
        
        /// <summary>
        /// Sets the position of the switch on the device.
        /// </summary>
        /// <returns>The current position of the switch.</returns>
        public async Task<(OcaStatus Status, ushort CurrentPosition)> SetPosition(ushort value)
        {
            // The returned position is read back from the cache after the call, so on failure it
            // still holds the previous value rather than the requested one.
            var response = await settingProp.SetValueAsync(new OcaUInt16(value)) 
                .ConfigureAwait(false);
            LogResponse(response, settingProp.ToString(), nameof(SetPosition));
            return (response, Position);
        }

        #endregion

        #region PositionNames property
        /// <summary>
        /// (Dynamic).A list containing the names of all positions.
        /// </summary>
        public List<string> PositionNames => positionNames;

        /// <summary>
        /// Gets the current value of the PositionsNames property from the device.
        /// </summary>
        /// <returns>The current values of PositionNames properties.</returns>
        public async Task<(OcaStatus Status, List<string> Values)> GetPositionNames()
        {
            var response = await positionNamesProp.GetValueAsync()
                .ConfigureAwait(false);

            LogResponse(response, ":",nameof(GetPositionNames));

            // The cached list is rebuilt only on OK; on any other status it keeps the last names
            // read, which may be empty if no read has succeeded yet.
            if (response == OcaStatus.OK)
            {
                // The same list instance is cleared and refilled, so a reference held from
                // PositionNames sees the new names without being fetched again.
                positionNames.Clear();
                foreach (var value in positionNamesProp.CurrentValue.Items)
                {
                    positionNames.Add(value.Value);
                    LogVerbose($"\t {value}");
                }
            }

            return (response, PositionNames);
        }
        
        /// <summary>
        /// Sets the the value of the Names property on the device.
        /// </summary>
        /// <param name="positionNames">A list containing the names of all positions.</param>
        /// <returns>The current values PositionNames properties.</returns>
        public async Task<(OcaStatus Status, List<string> Values)> SetPositionNames(List<string> positionNames)
        {
            // An empty list is allowed and is sent to the device as an empty list.
            if (positionNames is null) throw new ArgumentNullException(nameof(positionNames));


            var nameList = new OcaList<OcaString>();
            foreach(var item in positionNames)
            {
                nameList.Items.Add(new OcaString(item));
            }
            var p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(nameList);

            // The local positionNames cache is not touched here, so the returned list holds the
            // last values read, not the names just sent; call GetPositionNames to refresh it.
            var response = await positionNamesProp.SetValueAsync(p)
                .ConfigureAwait(false);

            LogResponse(response, positionNamesProp.ToString(),nameof(SetPositionNames));
            return (response, PositionNames);
        }

        /// <summary>
        /// Gets the current name of a position in the switch.
        /// </summary>
        /// <param name="index">Index of the the position in the switch.</param>
        /// <returns>The current name of the position.</returns>
        public async Task<(OcaStatus Status, string Values)> GetPositionName(ushort index)
        {
            // The bound comes from the cached names list, so every index is rejected until
            // GetPositionNames has succeeded at least once.
            if(index >= PositionNames.Count)
            {
                throw new IndexOutOfRangeException(nameof(index));
            }

            Ocp1OutboundParameters parameters = new Ocp1OutboundParameters(1);
            parameters.ParameterList.Add(new OcaUInt16(index));
            // The name is read from the device for this one position, and the cached positionNames
            // entry is not updated.
            var response = await positionNamesProp.ExecuteCommand<OcaString>(getPositionNameMethodID, parameters)
                .ConfigureAwait(false);

            LogResponse(response.Status, $"[Name:{response.Item}]",nameof(GetPositionName));

            return (response.Status, response.Item.Value);
        }

        /// <summary>
        /// Sets the name of a position in the switch
        /// </summary>
        /// <param name="index">Index of the the position in the switch.</param>
        /// <param name="name">String name of the switch position.</param>
        /// <returns>The name that was set.</returns>
        public async Task<(OcaStatus Status, string Values)> SetPositionName(ushort index, string name)
        {
            // As in GetPositionName, the index is checked against the cached names, which stay
            // empty until a successful GetPositionNames.
            if (index >= PositionNames.Count)
            {
                throw new IndexOutOfRangeException(nameof(index));
            }

            Ocp1OutboundParameters parameters = new Ocp1OutboundParameters(2);
            parameters.ParameterList.Add(new OcaUInt16(index));
            parameters.ParameterList.Add(new OcaString(name));
            var response = await positionNamesProp.ExecuteCommand(setPositionNameMethodID, parameters)
                .ConfigureAwait(false);

            LogResponse(response, $"Name:{name}",nameof(SetPositionName));
            // The returned name is the one requested, whatever status the device gave back.
            return (response, name);
        }
       #endregion

        #region PositionEnable property
        /// <summary>
        /// (Dynamic).List containing the enable state of all positions.
        /// </summary>
        public List<bool> PositionEnable => positionEnable;

        /// <summary>
        /// Gets the current value of the Enable property from the device.
        /// </summary>
        /// <returns>Current values of PositionEnable properties.</returns>
        public async Task<(OcaStatus Status, List<bool> Values)> GetPositionEnableds()
        {
            var response = await positionEnableProp.GetValueAsync()
                .ConfigureAwait(false);

            LogResponse(response, ":",nameof(GetPositionEnableds));

            // The enable cache is rebuilt only on OK; otherwise it keeps the last states read.
            if (response == OcaStatus.OK)
            {
                positionEnable.Clear();
                foreach (var value in positionEnableProp.CurrentValue.Items)
                {
                    positionEnable.Add(value.Value);
                    LogVerbose($"\t {value}");
                }
            }

            return (response, PositionEnable);
        }

        /// <summary>
        /// Sets the current value of the Enable property on the device.
        /// </summary>
        /// <returns>Current values of PositionEnable properties.</returns>
        public async Task<(OcaStatus Status, List<bool> Values)> SetPositionEnableds(List<bool> positionEnable)
        {
            if (positionEnable is null) throw new ArgumentNullException(nameof(positionEnable));


            var enabledList = new OcaList<OcaBoolean>();
            foreach (var item in positionEnable)
            {
                enabledList.Items.Add(new OcaBoolean(item));
            }
            var p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(enabledList);

            // The cached positionEnable list is not updated by a set, so the returned list
            // reflects the last read.
            var response = await positionEnableProp.SetValueAsync(p)
                .ConfigureAwait(false);
            
            LogResponse(response, positionEnableProp.ToString(),nameof(SetPositionEnableds));
            return (response, PositionEnable);
        }

        /// <summary>
        /// Gets the current enable state of a position in the switch.
        /// </summary>
        /// <param name="index">Index of the the position in the switch.</param>
        /// <returns>The current enable state of the position.</returns>
        public async Task<(OcaStatus Status, bool Values)> GetPositionEnabled(ushort index)
        {
            // The index is checked against the cached enable states, so every index fails until
            // GetPositionEnableds has succeeded at least once.
            if (index >= PositionEnable.Count)
            {
                throw new IndexOutOfRangeException(nameof(index));
            }

            Ocp1OutboundParameters parameters = new Ocp1OutboundParameters(1);
            parameters.ParameterList.Add(new OcaUInt16(index));
            var response = await positionEnableProp.ExecuteCommand<OcaBoolean>(getPositionEnabledMethodID, parameters)
                .ConfigureAwait(false);

            LogResponse(response.Status, $"[Enabled:{response.Item}]",nameof(GetPositionEnabled));

            return (response.Status, response.Item.Value);
        }

        /// <summary>
        /// Sets the enable state of a position in the switch
        /// </summary>
        /// <param name="index">Index of the the position in the switch.</param>
        /// <param name="state">true to place the switch in the enable state.</param>
        /// <returns>The enable state that was set.</returns>
        public async Task<(OcaStatus Status, bool Values)> SetPositionEnabled(ushort index, bool state)
        {
            // The bound again comes from the cache; a position whose enable state has never been
            // read cannot be set.
            if (index >= PositionEnable.Count)
            {
                throw new IndexOutOfRangeException(nameof(index));
            }

            Ocp1OutboundParameters parameters = new Ocp1OutboundParameters(2);
            parameters.ParameterList.Add(new OcaUInt16(index));
            parameters.ParameterList.Add(new OcaBoolean(state));
            var response = await positionEnableProp.ExecuteCommand(setPositionEnabledMethodID, parameters)
                .ConfigureAwait(false);

            LogResponse(response, $"Enabled:{state}",nameof(SetPositionEnabled));
            // The returned state is the one requested, not one confirmed by the device.
            return (response, state);
        }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the current state of the switch from the device.
        /// </summary>
        protected override void GetInitialValue()
        {
            try
            {
                // The base class loads its own state first, then the three reads below are started
                // without waiting for each other, so they can finish in any order.
                base.GetInitialValue();

                // Each read is fire-and-forget with its own logger, so a failure in one does not
                // stop the others, and this method returns before any of them has completed.
                GetPosition().SafeFireAndForget(ex => LogException(ex.ToString()));

                GetPositionNames().SafeFireAndForget(ex => LogException(ex.ToString()));

                GetPositionEnableds().SafeFireAndForget(ex => LogException(ex.ToString()));

            }
            catch (Exception ex)
            {
                // This only catches errors thrown while the reads are being started; errors raised
                // inside a running read go to the handler passed to SafeFireAndForget.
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
        public void AssignValue(ushort value)
        {
            // This only wraps the raw number in OcaUInt16 for the base AssignValue, which sets the
            // cached value without calling the device.
            AssignValue(new OcaUInt16(value));
        }
        #endregion
    }
}
