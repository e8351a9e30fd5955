using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Minonia.AES70.Ocp1;
using Minonia.AES70.OcaCore.ControlDatatypes;
using Minonia.Utilities;

namespace Minonia.AES70.OcaCore.ControlClasses
{
    /// <summary>
    /// Reference:
    /// https://docs.aes.org/publish/content/d1-_-4-08-2017-audio-escape-#9-Subscription%20Manager%20Class
    /// </summary>
    [OcaControlClass]
    public class OcaSubscriptionManager : OcaManager, IOcpNotificationObserver
    {
        /// <summary>
        /// Tracks which event keys this client has asked the device to notify it about;
        /// RemoveSubscription reads it to refuse removing an event that is not marked subscribed.
        /// </summary>
        private Dictionary<ulong, bool> eventSubscribers = new Dictionary<ulong, bool>(); // true=subscribed; false=not subscribed
        /// <summary>
        /// Same bookkeeping for property-change subscriptions, keyed by object number and property
        /// ID; a key stays present with false after removal so it can be re-added.
        /// </summary>
        private Dictionary<ulong, bool> propSubscribers = new Dictionary<ulong, bool>(); // true=subscribed; false=not subscribed
        /// <summary>
        /// Maps a method key (object number plus method ID) to the local handler; concurrent
        /// because HandleNotificationMessage reads it from the notification path while subscribe
        /// and unsubscribe calls write it.
        /// </summary>
        private ConcurrentDictionary<ulong, OcpNotificationCallback> ocpNotificationCallbacks =
            new ConcurrentDictionary<ulong, OcpNotificationCallback>();

        // Reference to default levels:
        // https://docs.aes.org/publish/content/d1-_-4-08-2017-audio-escape-Default_object_numbers.pdf

        // Level #3 -
        // https://docs.aes.org/publish/content/d1-_-4-08-2017-audio-escape-#9-Subscription%20Manager%20Class
        private const ushort DefLevel = 3;

        // Methods
        private OcaMethodID handleNotificationsDisabledMethodID = new OcaMethodID(DefLevel, 1);
        /// <summary>
        /// These handler IDs share values 1 and 2 with the add and remove command IDs below; they
        /// only build callback keys and the method named in each subscription, and are never sent
        /// as commands.
        /// </summary>
        private OcaMethodID handleSynchronizeStateMethodID = new OcaMethodID(DefLevel, 2);

        /// <summary>
        /// Command IDs sent to the device's subscription manager object.
        /// </summary>
        private OcaMethodID addSubscriptionMethodID = new OcaMethodID(DefLevel, 1);
        private OcaMethodID removeSubscriptionMethodID = new OcaMethodID(DefLevel, 2);
        private OcaMethodID disableNotificationsMethodID = new OcaMethodID(DefLevel, 3);
        private OcaMethodID reEnableNotificationsMethodID = new OcaMethodID(DefLevel, 4);
        private OcaMethodID addPropertyChangeSubscriptionMethodID = new OcaMethodID(DefLevel, 5);
        private OcaMethodID removePropertyChangeSubscriptionMethodID = new OcaMethodID(DefLevel, 6);

        // Event
        private OcaEventID notificationsDisabledEventID = new OcaEventID(DefLevel, 1);
        /// <summary>
        /// Event IDs raised by this manager; each is paired with the handler method of the same
        /// index when subscribing.
        /// </summary>
        private OcaEventID synchronizeStateEventID = new OcaEventID(DefLevel, 2);

        // Event Data
        private OcaObjectListEventData objectList = new OcaObjectListEventData();

        // Control Class Identification
        public static readonly OcaClassIdentification ClassIdentification =
            new OcaClassIdentification("1.3.4", 2);

        /// <summary>
        /// State is never fetched here; it only changes locally when a notifications-disabled or
        /// synchronize-state notification arrives.
        /// </summary>
        private OcaPropertySync<OcaEnumItem> stateProp;
        /// <summary>
        /// Until fetched with GetMaximumSubscriberContextLength this holds whatever the property
        /// starts with, and the context length checks in the add methods compare against it.
        /// </summary>
        private OcaPropertySync<OcaUInt16> maxSubscriberContextLengthProp;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gateway"></param>
        public OcaSubscriptionManager(IOcpGateway gateway) : base(gateway)
        {
            // Trace threshold makes every command response of this manager get logged.
            LogLevelThreshold = LogLevel.Trace;
            ClassName = nameof(OcaSubscriptionManager);
            ObjectNumber = OcaManagerDefaultObjectNumbers.SubscriptionManager;
            // Registers before the properties are created, so a notification could reach
            // HandleNotificationMessage while stateProp is still null.
            gateway.RegisterNotificationObserver(this);

            stateProp = new OcaPropertySync<OcaEnumItem>(this, nameof(State), DefLevel, 1);
            maxSubscriberContextLengthProp = new OcaPropertySync<OcaUInt16>(this, nameof(MaxSubscriberContextLength),
                DefLevel, 2, 7);
        }

        /// <summary>
        /// State
        /// </summary>
        public OcaSubscriptionManagerState State => (OcaSubscriptionManagerState) stateProp.CurrentValue.Value;

        /// <summary>
        /// On Control State Changed
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// On Control State Changed Handler
        /// </summary>
        protected virtual void OnStateChanged()
        {
            // Unlocked early exit when nobody listens; the copy below is taken under the lock so a
            // handler removed concurrently is not invoked through a stale field read.
            if (StateChanged == null) return;
            EventHandler handler;
            lock (eventLock)
                handler = StateChanged;
            if (handler != null)
                EventMarshaller.Marshall(handler, this, EventArgs.Empty);
        }

        /// <summary>
        /// HandleNotificationsDisabled
        /// </summary>
        /// <param name="eventData"></param>
        private void HandleNotificationsDisabled(OcaEventData eventData)
        {
            // The device paused notifications, so local state is flipped without a round trip.
            stateProp.AssignValue(new OcaEnumItem((byte) OcaSubscriptionManagerState.EventsDisabled));
            OnStateChanged();
        }

        /// <summary>
        /// HandleSynchronizeState
        /// </summary>
        /// <param name="eventData"></param>
        private void HandleSynchronizeState(OcaEventData eventData)
        {
            stateProp.AssignValue(new OcaEnumItem((byte) OcaSubscriptionManagerState.Normal));
            OnStateChanged();
            // Decoded after StateChanged is raised, so handlers see the previous object list, not
            // the one carried by this event.
            objectList.Decode(eventData.RawData, 0);
        }

        /// <summary>
        /// Add notification handler for AddStateSubscriptions
        /// </summary>
        /// <returns></returns>
        public async Task<OcaStatus> AddStateSubscriptions()
        {
            ulong key;

            // Notifications Disabled

            key = Utilities.GetMethodKey(ObjectNumber, handleNotificationsDisabledMethodID);
            // Handler is registered before the device is asked to subscribe so a notification
            // arriving right after the request is not dropped; on failure the entry stays.
            ocpNotificationCallbacks.AddOrUpdate(key, HandleNotificationsDisabled, (k, oldValue) => HandleNotificationsDisabled);

            // Empty context, reliable delivery and an empty address are used for both state
            // subscriptions.
            OcaEvent ocaEvent = new OcaEvent(ObjectNumber, notificationsDisabledEventID);
            OcaMethod ocaMethod = new OcaMethod(ObjectNumber, handleNotificationsDisabledMethodID);
            OcaBlob context = new OcaBlob();
            OcaNotificationDeliveryMode deliveryMode = OcaNotificationDeliveryMode.Reliable;
            OcaNetworkAddress address = new OcaNetworkAddress();

            var response = await AddSubscription(ocaEvent, ocaMethod, context, deliveryMode, address);
            if (response != OcaStatus.OK)
            {
                LogWarning($"{ClassName}.{nameof(AddStateSubscriptions)} failed " +
                           $"[Reason:{response.GetDescription()}]");
                // Stops before subscribing to synchronize-state, so a failure leaves only the
                // first handler registered locally.
                return response;
            }

            // Synchronize State

            key = Utilities.GetMethodKey(ObjectNumber, handleSynchronizeStateMethodID);
            // The context, mode and address objects from the first subscription are reused.
            ocpNotificationCallbacks.AddOrUpdate(key, HandleSynchronizeState, (k, oldValue) => HandleSynchronizeState);

            ocaEvent = new OcaEvent(ObjectNumber, synchronizeStateEventID);
            ocaMethod = new OcaMethod(ObjectNumber, handleSynchronizeStateMethodID);

            response = await AddSubscription(ocaEvent, ocaMethod, context, deliveryMode, address);
            LogResponse(response);
            return response;
        }

        /// <summary>
        /// Remove state subscriptions
        /// </summary>
        /// <returns></returns>
        public async Task<OcaStatus> RemoveStateSubscriptions()
        {
            OcaEvent ocaEvent = new OcaEvent(ObjectNumber, notificationsDisabledEventID);
            OcaMethod ocaMethod = new OcaMethod(ObjectNumber, handleNotificationsDisabledMethodID);

            // RemoveSubscription drops the local handler before checking anything, so the handler
            // is gone even if it returns InvalidRequest.
            var response = await RemoveSubscription(ocaEvent, ocaMethod);

            if (response != OcaStatus.OK)
            {
                LogWarning($"{ClassName}.{nameof(RemoveStateSubscriptions)} failed " +
                           $"[Reason:{response.GetDescription()}]");
                // On failure the synchronize-state subscription is left in place on the device.
                return response;
            }

            ocaEvent = new OcaEvent(ObjectNumber, synchronizeStateEventID);
            ocaMethod = new OcaMethod(ObjectNumber, handleSynchronizeStateMethodID);

            response = await RemoveSubscription(ocaEvent, ocaMethod);
            LogResponse(response);
            return response;
        }

        /// <summary>
        /// Adds a subscriber (called by OCA Device Managers to subscribe itself) (ExecOnlySecured).
        /// </summary>
        /// <param name="ocaEvent">
        /// Object number and ID of the event to which the subscriber must be subscribed.
        /// </param>
        /// <param name="ocaMethod">
        /// Object number and ID of the method to be called when the event fires.
        /// </param>
        /// <param name="callback">
        /// Callback invoked when the notification arrives.
        /// </param>
        public Task<OcaStatus> AddSubscription(OcaEvent ocaEvent, OcaMethod ocaMethod, OcpNotificationCallback callback)
        {
            // Keyed by the method, not the event, because incoming notifications carry the target
            // object number and method ID.
            ulong key = Utilities.GetMethodKey(ocaMethod);
            ocpNotificationCallbacks.AddOrUpdate(key, callback, (k, oldValue) => callback);

            OcaBlob context = new OcaBlob();
            OcaNotificationDeliveryMode mode = OcaNotificationDeliveryMode.Reliable;
            OcaNetworkAddress OcaNetworkAddress = new OcaNetworkAddress();

            return AddSubscription(ocaEvent, ocaMethod, context, mode, OcaNetworkAddress);
        }

        /// <summary>
        /// Adds a subscriber (called by OCA Device Managers to subscribe itself) (ExecOnlySecured).
        /// </summary>
        /// <param name="ocaEvent">
        /// Object number and ID of the event to which the subscriber must be subscribed.
        /// </param>
        /// <param name="ocaMethod">
        /// Object number and ID of the method to be called when the event fires.
        /// </param>
        /// <param name="subscriberContext">
        /// Context to be included in any notifications sent to the address specified.
        /// </param>
        /// <param name="mode">
        /// Requested notification delivery mode.
        /// </param>
        /// <param name="networkAddress">
        /// Destination network address for notifications.
        /// </param>
        public async Task<OcaStatus> AddSubscription(OcaEvent ocaEvent, OcaMethod ocaMethod, OcaBlob subscriberContext,
            OcaNotificationDeliveryMode mode, OcaNetworkAddress networkAddress)
        {
            // Marked subscribed before validation and before the device answers; an InvalidRequest
            // on context length or a device error clears the flag again.
            ulong key = Utilities.GetEventKey(ocaEvent);
            if (eventSubscribers.ContainsKey(key)) eventSubscribers[key] = true;
            else eventSubscribers.Add(key, true);

            // Five parameters: event, method, context, delivery mode byte, network address.
            Ocp1OutboundParameters p = new Ocp1OutboundParameters(5);
            p.ParameterList.Add(ocaEvent);
            p.ParameterList.Add(ocaMethod);

            // The context must fit the device limit; with an empty context of size zero this
            // always passes.
            if (subscriberContext.DataSize.Value > MaxSubscriberContextLength) { eventSubscribers[key] = false; return OcaStatus.InvalidRequest; }
            p.ParameterList.Add(subscriberContext);
            p.ParameterList.Add(new OcaUInt8((byte) mode));
            p.ParameterList.Add(networkAddress.Value);

            var response = await stateProp.ExecuteCommand(addSubscriptionMethodID, p).ConfigureAwait(false);
            if (response != OcaStatus.OK) eventSubscribers[key] = false;
            LogResponse(response, $"[EventID{ocaEvent}, Method:{ocaMethod}]");
            return response;
        }

        /// <summary>
        /// Removes a subscriber (called by OCA Device Managers to unsubscribe itself().
        /// </summary>
        public async Task<OcaStatus> RemoveSubscription(OcaEvent ocaEvent, OcaMethod ocaMethod)
        {
            // Callback is removed first and independently of the event check below.
            ulong key = Utilities.GetMethodKey(ocaMethod);
            ocpNotificationCallbacks.TryRemove(key, out var _);

            key = Utilities.GetEventKey(ocaEvent);
            // Unknown or already-removed events give InvalidRequest without contacting the device.
            if (!eventSubscribers.ContainsKey(key) || !eventSubscribers[key]) return OcaStatus.InvalidRequest;

            // Flag cleared before the device answers, so a failed remove still counts as removed
            // locally.
            eventSubscribers[key] = false;
            Ocp1OutboundParameters p = new Ocp1OutboundParameters(2);
            p.ParameterList.Add(ocaEvent);
            p.ParameterList.Add(ocaMethod);
            var response = await stateProp.ExecuteCommand(removeSubscriptionMethodID, p).ConfigureAwait(false);
            LogResponse(response, $"[EventID{ocaEvent}, Method:{ocaMethod}]");
            return response;
        }

        /// <summary>
        /// Disable (pause) notifications (ExecOnlySecured).
        /// </summary>
        public async Task<OcaStatus> DisableNotifications()
        {
            var response = await stateProp.ExecuteCommand(disableNotificationsMethodID).ConfigureAwait(false);
            LogResponse(response);
            return response;
        }

        /// <summary>
        /// Reenable notifications (ExecOnlySecured).
        /// </summary>
        public async Task<OcaStatus> ReEnableNotifications()
        {
            var response = await stateProp.ExecuteCommand(reEnableNotificationsMethodID).ConfigureAwait(false);
            LogResponse(response);
            return response;
        }

        /// <summary>
        /// Add property change subscription (ExecOnlySecured).
        /// </summary>
        /// <param name="oNo">
        /// Object number of object containing the desired event.
        /// </param>
        /// <param name="propertyID">
        /// Property ID of the property for which changes will trigger notifications
        /// </param>
        /// <param name="ocaMethod">
        /// Object number and method ID of the control method to be called in the subscriber for a reliable notification.
        /// </param>
        /// <param name="subscriberContext">
        /// Context to be included in a reliable notifications to the subscriber.
        /// </param>
        /// <param name="mode">
        /// Requested notification delivery mode.
        /// </param>
        /// <param name="networkAddress">
        /// Destination network address for notifications.
        /// </param>
        public async Task<OcaStatus> AddPropertyChangeSubscription(OcaONo oNo, OcaPropertyID propertyID,
            OcaMethod ocaMethod, OcaBlob subscriberContext, OcaNotificationDeliveryMode mode,
            OcaNetworkAddress networkAddress)
        {
            // Unlike AddSubscription, a second add for a key already marked true throws rather
            // than resending.
            ulong key = Utilities.GetPropertyKey(oNo, propertyID);
            if (propSubscribers.ContainsKey(key))
            {
                if (propSubscribers[key])
                    throw new InvalidOperationException(
                        $"Object is already subscribed [ONo:{oNo.Value}, PropID:{propertyID}]");
                // A key previously removed (false) is reused by setting it back to true.
                propSubscribers[key] = true;
            }
            else
                propSubscribers.Add(key, true);

            Ocp1OutboundParameters p = new Ocp1OutboundParameters(6);
            p.ParameterList.Add(oNo);
            p.ParameterList.Add(propertyID);
            p.ParameterList.Add(ocaMethod);

            // The subscription is flagged before this check, so a too-long context clears it again.
            if (subscriberContext.DataSize.Value > MaxSubscriberContextLength) { propSubscribers[key] = false; return OcaStatus.InvalidRequest; }
            p.ParameterList.Add(subscriberContext);

            // Delivery mode goes on the wire as a single byte.
            p.ParameterList.Add(new OcaUInt8((byte) mode));
            p.ParameterList.Add(networkAddress.Value);

            var response = await stateProp.ExecuteCommand(addPropertyChangeSubscriptionMethodID, p).ConfigureAwait(false);
            if (response != OcaStatus.OK) propSubscribers[key] = false;
            LogResponse(response, $"[ONo:{oNo.Value}, PropID:{propertyID}]");
            return response;
        }

        /// <summary>
        /// Remove property change subscription.
        /// </summary>
        /// <param name="oNo">Object number of object containing event.</param>
        /// <param name="propertyID">ID of event to which this subscription will no longer exist.</param>
        /// <param name="ocaMethod">Object number and method ID of the control method to which this subscription will no longer exist.</param>
        public async Task<OcaStatus> RemovePropertyChangeSubscription(OcaONo oNo, OcaPropertyID propertyID,
            OcaMethod ocaMethod)
        {
            ulong key = Utilities.GetPropertyKey(oNo, propertyID);
            // Only a key currently flagged true can be removed; otherwise InvalidRequest with no
            // device call.
            if (!propSubscribers.ContainsKey(key) || !propSubscribers[key]) return OcaStatus.InvalidRequest;

            // Cleared before the device answers, so a failed remove still lets
            // AddPropertyChangeSubscription run again.
            propSubscribers[key] = false;
            Ocp1OutboundParameters p = new Ocp1OutboundParameters(3);
            p.ParameterList.Add(oNo);
            p.ParameterList.Add(propertyID);
            p.ParameterList.Add(ocaMethod);
            var response = await stateProp.ExecuteCommand(removePropertyChangeSubscriptionMethodID, p)
                .ConfigureAwait(false);
            LogResponse(response);
            return response;
        }

        /// <summary>
        /// Max Subscriber Context Length in Bytes (No methods; client doesn't need to send context that long).
        /// </summary>
        public ushort MaxSubscriberContextLength => maxSubscriberContextLengthProp.CurrentValue.Value;

        /// <summary>
        /// Get Maximum Subscriber Context Length in Bytes (No methods; client doesn't need to send context that long).
        /// </summary>
        /// <returns></returns>
        public async Task<(OcaStatus status, ushort value)> GetMaximumSubscriberContextLength()
        {
            // MaxSubscriberContextLength is read after the fetch so the returned value reflects
            // what was just fetched when the call succeeded.
            var response = await maxSubscriberContextLengthProp.GetValueAsync().ConfigureAwait(false);
            LogResponse(response, $"{MaxSubscriberContextLength}");
            return (response, MaxSubscriberContextLength);
        }

        /// <summary>
        /// Handle notification messages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleNotificationMessage(object sender, Ocp1NtfEventArgs e)
        {
            // Looks up by target object and method ID; notifications with no registered handler
            // are dropped silently.
            ulong key = Utilities.GetMethodKey(e.Notification.TargetONo, e.Notification.MethodID);
            if (ocpNotificationCallbacks.TryGetValue(key, out var callback))
            {
                // The callback runs synchronously on the thread that delivered the notification.
                callback(new OcaEventData(e.Notification.Parameters.EventData.Event,
                    e.Notification.Parameters.EventData.EventParameters));
            }
        }

        /// <summary>
        /// Unsubscribe
        /// </summary>
        public void ClearSubscribers()
        {
            // Only local bookkeeping is cleared; no remove commands are sent to the device.
            eventSubscribers.Clear();
            propSubscribers.Clear();
            ocpNotificationCallbacks.Clear();
        }
    }
}
