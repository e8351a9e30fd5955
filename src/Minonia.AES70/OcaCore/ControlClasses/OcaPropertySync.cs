using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;
using System;
using System.Threading.Tasks;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Keeps one property of a remote object in step with the device; T must have a public
    /// parameterless constructor because values are built through Activator.CreateInstance.
    /// </summary>
    public class OcaPropertySync<T> : IOcaPropertySubscriber
        where T : OcaDatatypesBase
    {
        /// <summary>
        /// The property ID also yields Key, the slot this object takes in the parent's property
        /// table.
        /// </summary>
        protected OcaPropertyID propertyID;
        /// <summary>
        /// Left at its default when no getter index is given; the getter methods test MethodIndex
        /// for 0 to detect that case.
        /// </summary>
        protected OcaMethodID getterMethodId;
        protected OcaMethodID setterMethodId;

        public string Name { get; set; }

        public T CurrentValue { get; protected set; }

        public OcaRoot Parent { get; private set; }

        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Set from outside; while true, device notifications drive ValueChanged and successful
        /// sets do not raise it themselves.
        /// </summary>
        public bool IsSubscribed { get; set; }

        /// <summary>
        /// Definition level in the high 16 bits and property index in the low bits, e.g. level 5,
        /// index 1 gives 0x50001 = 327681.
        /// </summary>
        public int Key
        {
            get { return propertyID.GetPropertyKey(); }
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// The handler is copied under the lock and invoked outside it, so a handler that
        /// subscribes or unsubscribes cannot deadlock against the lock.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            EventHandler handler = null;
            lock (eventLock)
            {
                handler = ValueChanged;
            }

            // Raised with Parent as the sender rather than this object, so handlers see the owning
            // device object.
            handler?.Marshall(Parent, EventArgs.Empty);
        }

        private readonly object eventLock = new object();

        /// <summary>
        /// Creates a property synchronization object for an OCA (Open Control Architecture) object property.
        /// </summary>
        /// <param name="parent">The parent OCA object that owns this property</param>
        /// <param name="name">Human-readable name for this property</param>
        /// <param name="defLevel">Definition level for the property ID</param>
        /// <param name="propertyIndex">Index of this property within its definition level</param>
        /// <param name="getterMethodIndex">Optional index of the getter method, or 0 if not implemented</param>
        /// <param name="setterMethodIndex">Optional index of the setter method, or 0 if not implemented</param>
        /// <remarks>
        /// This class provides synchronization between a local property value and an OCA device.
        /// It handles getting and setting property values via OCA method calls and responds to property change events.
        /// The property is automatically registered with its parent object upon construction.
        /// </remarks>
        public OcaPropertySync(OcaRoot parent, string name, ushort defLevel, ushort propertyIndex = 1, ushort getterMethodIndex = 0, ushort setterMethodIndex = 0)
        {
            Parent = parent;
            Name = name;
            // Starts from a default-constructed value so CurrentValue is never null before the
            // first read; IsInitialized tells the two states apart.
            CurrentValue = (T)Activator.CreateInstance(typeof(T));
            propertyID = new OcaPropertyID(defLevel, propertyIndex);
            if (getterMethodIndex > 0) this.getterMethodId = new OcaMethodID(defLevel, getterMethodIndex);
            if (setterMethodIndex > 0) this.setterMethodId = new OcaMethodID(defLevel, setterMethodIndex);
            // TryAdd keeps the first registration, so a second property with the same level and
            // index is silently not registered.
            parent.Properties.TryAdd(Key, this);
        }

        /// <summary>
        /// Asynchronously retrieves the current value of the OCA property.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation. The task result contains the OCA status code.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the getter method ID is not defined.</exception>
        /// <remarks>
        /// This method executes the property's getter method and updates the current value if successful.
        /// The operation is performed asynchronously without capturing the current synchronization context.
        /// </remarks>
        public virtual async Task<OcaStatus> GetValueAsync()
        {
            // Only checks for a missing getter; method index 0 is never used for a real getter
            // here.
            if (getterMethodId.MethodIndex.Value == 0) throw new InvalidOperationException("GetValueAsync methodID is not defined");
            var p = new Ocp1OutboundParameters(1);
            // A null parameter stands in for an empty argument list while the parameter count
            // stays at 1.
            p.ParameterList.Add(new Ocp1NullParam());
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, getterMethodId, p).ConfigureAwait(false);
            // On a non-OK status the previous value, IsInitialized and listeners are all left
            // untouched.
            if (response.StatusCode == OcaStatus.OK) DecodeParameters(response.Parameters);
            return response.StatusCode;
        }

        /// <summary>
        /// Decodes the response parameters from an OCA command and updates the current value.
        /// </summary>
        /// <param name="parameters">The Ocp1 response parameters containing the encoded value.</param>
        /// <remarks>
        /// This method processes the parameters received from an OCA command response and updates
        /// the current value of the property. After decoding, it marks the parameter as initialized
        /// and raises the ValueChanged event to notify subscribers.
        /// </remarks>
        protected virtual void DecodeParameters(Ocp1Parameters parameters)
        {
            // Decodes in place into the existing CurrentValue object, so references held by
            // callers see the new contents.
            CurrentValue.Decode(parameters.Parameters, 0);
            IsInitialized = true;
            OnValueChanged();
        }

        /// <summary>
        /// Asynchronously retrieves the value of a paired property from an OCA object using its getter method.
        /// </summary>
        /// <typeparam name="TDatatype">The type of the paired OCA datatype to retrieve.</typeparam>
        /// <returns>A tuple containing the OCA status code and the retrieved paired value.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the paired getter method ID is not defined.</exception>
        /// <remarks>
        /// This method is used to retrieve values from OCP1 properties that return paired (two) values.
        /// The method sends a command to the parent object using the configured getter method ID and decodes
        /// both the primary value and the paired value from the response if successful.
        /// </remarks>
        public virtual async Task<(OcaStatus, TDatatype)> GetValueAsync<TDatatype>()
            where TDatatype : OcaDatatypesBase
        {
            if (getterMethodId.MethodIndex.Value == 0) throw new InvalidOperationException("GetValueAsync methodID is not defined");
            var value = (TDatatype)Activator.CreateInstance(typeof(TDatatype));
            var p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(new Ocp1NullParam());
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, getterMethodId, p).ConfigureAwait(false);
            if (response.StatusCode == OcaStatus.OK)
            {
                CurrentValue.Decode(response.Parameters.Parameters, 0);
                // The second value starts right after the first, so its offset is the encoded size
                // of the value just decoded.
                value.Decode(response.Parameters.Parameters, CurrentValue.EncodedSize);
                IsInitialized = true;
                OnValueChanged();
            }
            return (response.StatusCode, value);
        }

        /// <summary>
        /// Asynchronously sets the value of the OCA property.
        /// </summary>
        /// <param name="value">The new value to set for the property.</param>
        /// <returns>The OCA status code indicating the result of the set operation.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the setter method ID is not defined.</exception>
        /// <remarks>
        /// This method sends a command to the OCA device to update the property value.
        /// If successful and no subscription is active, it will trigger the OnValueChanged event.
        /// </remarks>
        public virtual async Task<OcaStatus> SetValueAsync(T value)
        {
            if (setterMethodId.MethodIndex.Value == 0) throw new InvalidOperationException("SetValueAsync methodID is not defined");
            var p = new Ocp1OutboundParameters(1);
            // The caller's object is both sent and, on success, stored as CurrentValue, so later
            // changes to it by the caller alter the cached value.
            p.ParameterList.Add(value);
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, setterMethodId, p).ConfigureAwait(false);
            if (response.StatusCode == OcaStatus.OK)
            {
                CurrentValue = value;
                // When subscribed, the device's change notification is expected to raise the event
                // instead, which avoids raising it twice.
                if (!IsSubscribed) OnValueChanged(); // Raise ValueChanged if not subscribed to property changes
            }
            return response.StatusCode;
        }

        /// <summary>
        /// Asynchronously sets the value of the OCA property using the provided Ocp1 outbound parameters.
        /// </summary>
        /// <param name="parameters">The Ocp1 outbound parameters containing the value to set.</param>
        /// <returns>The OCA status code indicating the result of the operation.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the setter method ID is not defined.</exception>
        /// <remarks>
        /// This method sends a command to the OCA device to set the property value.
        /// If the operation is successful, it updates the current value and triggers the ValueChanged event
        /// if the property is not subscribed to change notifications.
        /// </remarks>
        public virtual async Task<OcaStatus> SetValueAsync(Ocp1OutboundParameters parameters)
        {
            if (setterMethodId.MethodIndex.Value == 0) throw new InvalidOperationException("SetValueAsync methodID is not defined");
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, setterMethodId, parameters).ConfigureAwait(false);
            if (response.StatusCode == OcaStatus.OK)
            {
                // Assumes the first outbound parameter is a T; any other type makes this cast
                // throw after the device has already accepted the set.
                CurrentValue = (T)parameters.ParameterList[0];
                if (!IsSubscribed) OnValueChanged(); // Raise ValueChanged if not subscribed to property changes
            }
            return response.StatusCode;
        }

        /// <summary>
        /// Executes a command on the parent OCA object without parameters and returns only the status.
        /// </summary>
        /// <param name="methodID">The OCA method identifier to execute.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the OCA status code.</returns>
        /// <remarks>
        /// This method sends an OCP.1 command with no parameters to the parent OCA object and awaits the response.
        /// It's commonly used for simple OCA methods that don't require input parameters but only need to return a status.
        /// </remarks>
        public async Task<OcaStatus> ExecuteCommand(OcaMethodID methodID)
        {
            var p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(new Ocp1NullParam());
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, methodID, p).ConfigureAwait(false);
            return response.StatusCode;
        }

        /// <summary>
        /// Asynchronously executes an OCP.1 method call on the parent device with specified outbound parameters.
        /// </summary>
        /// <param name="methodID">The OCA method identifier to execute.</param>
        /// <param name="parameters">The outbound parameters to send with the method call.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the OCA status code indicating the result of the operation.</returns>
        public async Task<OcaStatus> ExecuteCommand(OcaMethodID methodID, Ocp1OutboundParameters parameters)
        {
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, methodID, parameters).ConfigureAwait(false);
            return response.StatusCode;
        }

        /// <summary>
        /// Executes an OCA method command and returns the command's execution status along with the decoded result data.
        /// </summary>
        /// <typeparam name="TDatatype">The type of OCA datatype expected to be returned from the method execution.</typeparam>
        /// <param name="methodID">The OCA method identifier to execute.</param>
        /// <returns>A tuple containing the OCA status code and the decoded return value of the method execution.</returns>
        /// <remarks>
        /// This method sends an OCA command to the device via the parent object's gateway.
        /// If the command execution is successful (OcaStatus.OK), the return value is decoded from the response parameters.
        /// </remarks>
        public async Task<(OcaStatus Status, TDatatype Item)> ExecuteCommand<TDatatype>(OcaMethodID methodID) where TDatatype : OcaDatatypesBase
        {
            // On a non-OK status the returned value is still the default-constructed instance, not
            // null.
            var value = (TDatatype)Activator.CreateInstance(typeof(TDatatype));
            var p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(new Ocp1NullParam());
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, methodID, p).ConfigureAwait(false);
            if (response.StatusCode == OcaStatus.OK) value.Decode(response.Parameters.Parameters, 0);
            return (response.StatusCode, value);
        }

        /// <summary>
        /// Executes an OCA method that returns two values and handles the response.
        /// </summary>
        /// <typeparam name="TDatatype1">The type of the first OCA datatype to be returned.</typeparam>
        /// <typeparam name="TDatatype2">The type of the second OCA datatype to be returned.</typeparam>
        /// <param name="methodID">The OCA method identifier to execute.</param>
        /// <returns>A tuple containing the OCA status code and the two return values from the method execution.</returns>
        /// <remarks>
        /// This method sends an OCA command and decodes the response parameters into the specified datatype instances.
        /// If the command execution is successful (OcaStatus.OK), both return values are decoded from the response data.
        /// </remarks>
        public async Task<(OcaStatus, TDatatype1, TDatatype2)> ExecuteCommand<TDatatype1, TDatatype2>(OcaMethodID methodID) where TDatatype1 : OcaDatatypesBase
                                                                                         where TDatatype2 : OcaDatatypesBase
        {
            var value1 = (TDatatype1)Activator.CreateInstance(typeof(TDatatype1));
            var value2 = (TDatatype2)Activator.CreateInstance(typeof(TDatatype2));
            var p = new Ocp1OutboundParameters(1);
            p.ParameterList.Add(new Ocp1NullParam());
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, methodID, p).ConfigureAwait(false);
            if (response.StatusCode == OcaStatus.OK)
            {
                value1.Decode(response.Parameters.Parameters, 0);
                // value2 is read at the end of value1, so value1 has to be decoded first.
                value2.Decode(response.Parameters.Parameters, value1.EncodedSize);
            }
            return (response.StatusCode, value1, value2);
        }

        /// <summary>
        /// Executes an OCA method command with the specified parameters and returns the command's response status.
        /// </summary>
        /// <typeparam name="TDatatype">The type of OCA datatype expected to be returned from the command execution.</typeparam>
        /// <param name="methodID">The OCA method identifier to execute.</param>
        /// <param name="parameters">The OCP1 outbound parameters to send with the command.</param>
        /// <returns>A tuple containing the OCA status code and the decoded return value from the command execution.</returns>
        /// <remarks>
        /// This method sends an OCA command to the object's gateway and decodes the response parameters into an instance of the specified datatype if the execution was successful.
        /// </remarks>
        public async Task<(OcaStatus Status, TDatatype Item)> ExecuteCommand<TDatatype>(OcaMethodID methodID, Ocp1OutboundParameters parameters) where TDatatype : OcaDatatypesBase
        {
            var value = (TDatatype)Activator.CreateInstance(typeof(TDatatype));
            var response = await Parent.Gateway.SendCommandAsync(Parent.ObjectNumber, methodID, parameters).ConfigureAwait(false);
            if (response.StatusCode == OcaStatus.OK) value.Decode(response.Parameters.Parameters, 0);
            return (response.StatusCode, value);
        }

        /// <summary>
        /// Processes property change notifications from an OCA device and updates the local property value accordingly.
        /// </summary>
        /// <param name="eventData">The event data containing information about the property change, including the decoded property value.</param>
        /// <remarks>
        /// This method is only processed when the property is subscribed. It handles events with ChangeType of CurrentChanged
        /// by updating the local CurrentValue and triggering the OnValueChanged notification.
        /// </remarks>
        public virtual void HandlePropertyChanged(OcaEventData eventData)
        {
            // Notifications that arrive while unsubscribed are ignored, so CurrentValue only
            // follows the device through reads and sets in that state.
            if (!IsSubscribed) return;
            var propData = new OcaPropertyChangedEventData<T>();
            propData.Event = eventData.Event;
            propData.Decode(eventData.RawData, 0);
            // Only CurrentChanged updates the value; other change types, such as limit changes,
            // are decoded and then dropped.
            if (propData.ChangeType == OcaPropertyChangeType.CurrentChanged)
            {
                // Replaces CurrentValue with a new instance instead of decoding into it, unlike
                // the getter path.
                CurrentValue = propData.PropertyValue;
                OnValueChanged();
            }
        }

        /// <summary>
        /// Assigns a value to the property and notifies subscribers.
        /// </summary>
        /// <param name="value">The new value to assign to the property.</param>
        /// <remarks>
        /// This method sets the <see cref="CurrentValue"/> to the specified <paramref name="value"/> and triggers the <see cref="ValueChanged"/> event to notify subscribers of the change.
        /// </remarks>
        public void AssignValue(T value)
        {
            AssignValue(value, true);
        }

        /// <summary>
        /// Assigns a value to the property and optionally raises the change event.
        /// </summary>
        /// <param name="value">The value to assign to the property.</param>
        /// <param name="willRaiseEvent">Whether to raise the ValueChanged event after assignment.</param>
        /// <remarks>
        /// This method updates the internal <see cref="CurrentValue"/> property and optionally triggers the <see cref="ValueChanged"/> event to notify subscribers of the change.
        /// </remarks>
        public void AssignValue(T value, bool willRaiseEvent)
        {
            CurrentValue = value;
            // Only local state changes; nothing is sent to the device.
            if (willRaiseEvent) OnValueChanged();
        }

        public override string ToString()
        {
            return string.Format("[{0}:{1}]", Name, CurrentValue);
        }
    }
}
